namespace AlroVex.NetworkLibrary.DnsEngine
{
    /// <summary>
    /// Declares no members and carries no state or behaviour.
    /// </summary>
    internal class DnsEnums
    {
    }

    /// <summary>
    /// Class of a dns record, with its wire value
    /// </summary>
    public enum DnsRecordClass
    {
        IN = 1,
        CH = 3,
        HS = 4,
        ANY = 255
    }

    /// <summary>
    /// Type of a dns record, with its wire value
    /// </summary>
    public enum DnsRecordType
    {
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        AXFR = 252,
        ANY = 255
    }

    /// <summary>
    /// Transport of a dns query
    /// </summary>
    public enum TransportType
    {
        Auto,
        Udp,
        Tcp
    }

    /// <summary>
    /// Status of a dns response
    /// </summary>
    public enum DnsResponseStatus
    {
        Ok,
        Timeout,
        Error
    }
}
