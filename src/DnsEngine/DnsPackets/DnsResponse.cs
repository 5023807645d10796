using System.Collections.Generic;
using System.Net;
using pelmefen.SmallReportRenderer;

namespace AlroVex.NetworkLibrary.DnsEngine.DnsPackets
{
    /// <summary>
    /// A reply of a dns server, or the status of a query that got none
    /// </summary>
    public class DnsResponse
    {
        #region Public members
        public DnsResponseStatus Status { get; private set; }

        /// <summary>
        /// The server that replied
        /// </summary>
        public IPEndPoint Server { get; private set; }

        /// <summary>
        /// The parsed reply; null for a status alone
        /// </summary>
        public DnsResponsePacket Packet { get; private set; }

        public List<DnsResourceRecord> Answers
        {
            get { return Packet != null ? Packet.Answers : new List<DnsResourceRecord>(); }
        }
        #endregion

        /// <summary>
        /// Parses the first count bytes of data, a reply of server
        /// </summary>
        public DnsResponse(IPEndPoint server, byte[] data, int count)
        {
            Status = DnsResponseStatus.Ok;
            Server = server;
            Packet = new DnsResponsePacket(data, count);
        }

        public DnsResponse(DnsResponseStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Adds an item for each record; unless answersOnly, opens with the server and response
        /// code, and adds the authority and additional records too
        /// </summary>
        public void PrintResultToReport(List<DataItem> report, bool answersOnly)
        {
            if (Packet == null)
            {
                report.Add(new DataItem("Status", Status.ToString()));
                return;
            }
            List<DnsResourceRecord> records = new List<DnsResourceRecord>(Packet.Answers);
            if (!answersOnly)
            {
                report.Add(new DataItem("Server", Server.ToString()));
                report.Add(new DataItem("Response code", Packet.RCODE.ToString()));
                records.AddRange(Packet.Authorities);
                records.AddRange(Packet.Additionals);
            }
            foreach (DnsResourceRecord record in records)
                report.Add(new DataItem(record.Name, record.DnsType + " " + record.Record));
        }
    }
}
