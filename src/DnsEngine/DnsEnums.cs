namespace AlroVex.NetworkLibrary.DnsEngine
{
    /// <summary>
    /// Declares no members and carries no state or behaviour.
    /// </summary>
    internal class DnsEnums
    {
    }
}
