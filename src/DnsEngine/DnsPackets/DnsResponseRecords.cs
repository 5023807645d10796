namespace AlroVex.NetworkLibrary.DnsEngine.DnsPackets
{
    /// <summary>
    /// Decoded data of a resource record, as readable text
    /// </summary>
    public class DnsResponseRecordData
    {
        string text;

        public DnsResponseRecordData(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// Data of an NS record
    /// </summary>
    public class DnsResponseRecordNs : DnsResponseRecordData
    {
        public DnsResponseRecordNs(string nsName)
            : base(nsName)
        {
            NsName = nsName;
        }

        /// <summary>
        /// Name of the name server
        /// </summary>
        public string NsName { get; private set; }
    }

    /// <summary>
    /// Data of an SOA record
    /// </summary>
    public class DnsResponseRecordSoa : DnsResponseRecordData
    {
        public DnsResponseRecordSoa(string mname, string text)
            : base(text)
        {
            Mname = mname;
        }

        /// <summary>
        /// Name of the zone's primary name server
        /// </summary>
        public string Mname { get; private set; }
    }
}
