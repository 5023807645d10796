using System;
using System.Collections.Generic;
using System.Text;

namespace AlroVex.NetworkLibrary.DnsEngine.DnsPackets
{
    /// <summary>
    /// A dns query with one question, in the wire format of RFC 1035
    /// </summary>
    public class DnsRequestPacket
    {
        static Random random = new Random();

        byte[] data;

        /// <summary>
        /// The query bytes
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }

        public DnsRequestPacket(string domain, DnsRecordClass dnsClass, DnsRecordType dnsType, bool recursion)
        {
            int id = random.Next(0x10000);
            // Header: id, flags with RD from recursion, one question and no records.
            List<byte> packet = new List<byte> { (byte)(id >> 8), (byte)id, (byte)(recursion ? 1 : 0), 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (string label in domain.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(label);
                packet.Add((byte)bytes.Length);
                packet.AddRange(bytes);
            }
            packet.AddRange(new byte[] { 0, (byte)((int)dnsType >> 8), (byte)dnsType, (byte)((int)dnsClass >> 8), (byte)dnsClass });
            data = packet.ToArray();
        }
    }
}
