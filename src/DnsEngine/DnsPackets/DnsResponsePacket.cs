/*
 * Parses a DNS reply by moving one cursor, position, through a private copy of the bytes. The
 * constructor reads the header, skips the questions, and then reads the answer, authority and
 * additional sections in that order. Each section goes through ReadRecords, which uses ReadName
 * and ReadRecordData. Because every reader advances the shared cursor, the order of calls is the
 * order of the bytes on the wire. ReadRecords resets the cursor from each record's data length, so
 * a decoder that reads more or less data does not shift the next record.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace AlroVex.NetworkLibrary.DnsEngine.DnsPackets
{
    /// <summary>
    /// A resource record of a dns response
    /// </summary>
    public class DnsResourceRecord
    {
        /// <summary>
        /// Dotted name with no trailing dot; the root name is "".
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Cast straight from the 16-bit wire value, so a type with no enum name is kept as an
        /// unnamed value.
        /// </summary>
        public DnsRecordType DnsType { get; set; }

        /// <summary>
        /// Decoded data of the record
        /// </summary>
        public DnsResponseRecordData Record { get; set; }
    }


    /// <summary>
    /// A dns message parsed from its wire format (RFC 1035)
    /// </summary>
    public class DnsResponsePacket
    {
        #region Private members
        /// <summary>
        /// Holds exactly count bytes, so a read past the end of the reply throws
        /// IndexOutOfRangeException instead of reading stale buffer bytes.
        /// </summary>
        byte[] data;

        /// <summary>
        /// Read position in data
        /// </summary>
        int position;
        #endregion

        #region Public members
        /// <summary>
        /// The low 4 bits of the flags word: flags 0x8183 give 3, a name error in RFC 1035; 0 means
        /// no error.
        /// </summary>
        public int RCODE { get; private set; }

        public List<DnsResourceRecord> Answers { get; private set; }
        public List<DnsResourceRecord> Authorities { get; private set; }
        public List<DnsResourceRecord> Additionals { get; private set; }
        #endregion

        public DnsResponsePacket(byte[] data, int count)
        {
            this.data = new byte[count];
            Array.Copy(data, this.data, count);
            // The id is skipped; the response code ends the flags.
            position = 2;
            // Starting at offset 2, this reads the flags at bytes 2 and 3 and leaves the cursor at
            // 4.
            RCODE = ReadUInt16() & 0xF;
            // The four counts follow in wire order at offsets 4 to 11: questions, answers,
            // authorities, additionals.
            int questions = ReadUInt16();
            int answers = ReadUInt16();
            int authorities = ReadUInt16();
            int additionals = ReadUInt16();
            // Questions are skipped: a name, then type and class
            for (int i = 0; i < questions; i++)
            {
                ReadName();
                // Skips QTYPE and QCLASS, two bytes each.
                position += 4;
            }
            // The sections must be read in this order because each one starts where the previous
            // one left the cursor.
            Answers = ReadRecords(answers);
            Authorities = ReadRecords(authorities);
            Additionals = ReadRecords(additionals);
        }

        private int ReadUInt16()
        {
            position += 2;
            // Big-endian: bytes 0x01 0xBB give 443.
            return (data[position - 2] << 8) | data[position - 1];
        }

        private uint ReadUInt32()
        {
            // C# evaluates the left operand first, so the high word is read first: 0x00 0x00 0x0E
            // 0x10 gives 3600.
            return ((uint)ReadUInt16() << 16) | (uint)ReadUInt16();
        }

        /// <summary>
        /// Reads a name, following compression pointers, without the trailing dot
        /// </summary>
        private string ReadName()
        {
            // A length byte with its top two bits set, 0xC0, starts a 2-byte pointer instead of a
            // label; 0 ends the name.
            int length = data[position++];
            if (length == 0)
                return "";
            if ((length & 0xC0) == 0xC0)
            {
                // The cursor is on the pointer's second byte, so next is the byte after the
                // pointer. For C0 0C the target offset is 12, the first name after the header.
                int next = position + 1;
                position = ((length & 0x3F) << 8) | data[position];
                string name = ReadName();
                // Restores the cursor to just after the pointer, so the caller resumes there and
                // not after the target name.
                position = next;
                return name;
            }
            string label = Encoding.ASCII.GetString(data, position, length);
            position += length;
            string rest = ReadName();
            return rest.Length == 0 ? label : label + "." + rest;
        }

        private List<DnsResourceRecord> ReadRecords(int count)
        {
            List<DnsResourceRecord> records = new List<DnsResourceRecord>();
            for (int i = 0; i < count; i++)
            {
                DnsResourceRecord record = new DnsResourceRecord();
                record.Name = ReadName();
                record.DnsType = (DnsRecordType)ReadUInt16();
                // Class and time to live are skipped
                position += 6;
                int length = ReadUInt16();
                // end comes from RDLENGTH and is applied after decoding, so the next record always
                // starts right after this one's data.
                int end = position + length;
                record.Record = ReadRecordData(record.DnsType, length);
                position = end;
                records.Add(record);
            }
            return records;
        }

        private DnsResponseRecordData ReadRecordData(DnsRecordType dnsType, int length)
        {
            switch (dnsType)
            {
                case DnsRecordType.A:
                case DnsRecordType.AAAA:
                    byte[] address = new byte[length];
                    Array.Copy(data, position, address, 0, length);
                    // IPAddress takes 4 bytes for IPv4 or 16 for IPv6; any other length throws
                    // ArgumentException.
                    return new DnsResponseRecordData(new IPAddress(address).ToString());
                case DnsRecordType.NS:
                    return new DnsResponseRecordNs(ReadName());
                case DnsRecordType.CNAME:
                case DnsRecordType.PTR:
                    return new DnsResponseRecordData(ReadName());
                case DnsRecordType.MX:
                    // The preference is read before the exchange name, giving text such as "10
                    // mail.example.test".
                    return new DnsResponseRecordData(ReadUInt16() + " " + ReadName());
                case DnsRecordType.TXT:
                    // One or more character strings, each led by its length
                    List<string> texts = new List<string>();
                    int end = position + length;
                    // Each string is one length byte followed by its bytes; two strings give
                    // "\"a\" \"b\"".
                    while (position < end)
                    {
                        int size = data[position++];
                        texts.Add("\"" + Encoding.ASCII.GetString(data, position, size) + "\"");
                        position += size;
                    }
                    return new DnsResponseRecordData(string.Join(" ", texts));
                case DnsRecordType.SOA:
                    string mname = ReadName();
                    // Arguments are evaluated left to right, so the fields come out in wire order:
                    // mname (read first so it can also be kept on its own), rname, then serial,
                    // refresh, retry, expire and minimum.
                    return new DnsResponseRecordSoa(mname, string.Join(" ", mname, ReadName(), ReadUInt32(), ReadUInt32(), ReadUInt32(), ReadUInt32(), ReadUInt32()));
                default:
                    // Unknown types show as hex without dashes: bytes 0A FF give "0AFF".
                    return new DnsResponseRecordData(BitConverter.ToString(data, position, length).Replace("-", ""));
            }
        }
    }
}
