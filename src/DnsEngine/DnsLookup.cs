/*
 * Builds DNS queries from the class and type held in its own properties, sends them to a list of
 * server endpoints and turns the first usable reply into report items. LookupInfo first calls
 * PrepareToTest to rebuild the endpoint list, then sets DnsClass and DnsType and calls SendQuery.
 * SendQuery picks UDP or TCP, and each transport walks the endpoint list in order until one server
 * answers. For the Subdomains report, GetAddressByDns first looks up the domain's name servers and
 * puts them at the front of the list, then an AXFR zone transfer is requested.
 */
using System.Net;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using pelmefen.SmallReportRenderer;
using AlroVex.NetworkLibrary.Common;
using AlroVex.NetworkLibrary.DnsEngine.DnsPackets;

namespace AlroVex.NetworkLibrary.DnsEngine
{
    public class DnsLookup
    {
        /// <summary>
        /// PrepareToTest gives the local servers this port, not the Port property, when
        /// CheckAllServers is set.
        /// </summary>
        public const int DEFAULT_DNS_PORT = 53;
        
        #region Private memebers

        /// <summary>
        /// Ip address of dns server
        /// </summary>
        IPAddress dnsServer;

        /// <summary>
        /// Port number of dns server
        /// </summary>
        int port = DEFAULT_DNS_PORT;

        /// <summary>
        /// Local dns servers addresses
        /// </summary>
        List<IPAddress> localDnsServers = new List<IPAddress>();

        /// <summary>
        /// If 'CheckAllServers' is true, send request to all servers
        /// </summary>
        List<IPEndPoint> testAddresses;

        /// <summary>
        /// Wait timout in msec
        /// </summary>
        int timeout = 2000;

        /// <summary>
        /// Auto sends AXFR over TCP and every other type over UDP.
        /// </summary>
        TransportType transport = TransportType.Auto;


        #endregion

        #region public members

        /// <summary>
        /// Ip address of dns server
        /// </summary>
        public IPAddress DnsServer
        {
            get { return dnsServer; }
            set { dnsServer = value; }
        }
        
        /// <summary>
        /// Port number of dns server
        /// </summary>
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        
        /// <summary>
        /// Local dns servers addresses
        /// </summary>
        public List<IPAddress> LocalDnsServers
        {
            get { return localDnsServers; }
        }
        
        /// <summary>
        /// If 'CheckAllServers' is true, send request to all servers
        /// </summary>
        public bool CheckAllServers { get; set; }
        
        /// <summary>
        /// Wait timout in msec
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        
        
        public TransportType Transport
        {
            get { return transport; }
            set { transport = value; }
        }
        
        public DnsRecordClass DnsClass { get; set; }
        public DnsRecordType DnsType { get; set; }


        /// <summary>
        /// Passed straight into each request packet; it stays false unless set.
        /// </summary>
        public bool Recursion { get; set; }
        #endregion


        /// <summary>
        /// Basic and Full take the same path in LookupInfo; Custom keeps whatever class and type
        /// the caller or the properties dialog set.
        /// </summary>
        public enum DnsReportKind
        {
            Custom,
            Basic,
            Full,
            Subdomains
        }
        
        /// <summary>
        /// Initializes a new 'DnsLookup' class
        /// </summary>
        public DnsLookup()
        {
            // If no adapter reports a DNS server, DnsServer stays null and must be set before a
            // lookup, since PrepareToTest builds an IPEndPoint from it.
            GetDnsServers();
            if (localDnsServers.Count > 0)
                DnsServer = localDnsServers[0];
            DnsClass = DnsRecordClass.IN;
            DnsType = DnsRecordType.SOA;
            
        }

        /// <summary>
        /// Gets a local dns servers addresses
        /// </summary>
        public void GetDnsServers()
        {
            // Only adapters that are up are read, and the Contains check means calling this again
            // adds no duplicates.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in nics)
            {
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                    foreach (IPAddress dns in adapterProperties.DnsAddresses)
                        if (!localDnsServers.Contains(dns))
                            localDnsServers.Add(dns);

                }

            }
        }

        /// <summary>
        /// Shows properties window
        /// </summary>
        public void ShowPropertiesDlg()
        {
            // The dialog gets this instance, so settings changed there apply to later lookups.
            DnsLookupPropertiesForm form = new DnsLookupPropertiesForm(this);
            form.ShowDialog();
        }

        /// <summary>
        /// Gets a report of dns info
        /// </summary>
        /// <param name="domain">A Domain name</param>
        public List<DataItem> LookupInfo(string domain, DnsReportKind reportKind)
        {
            List<DataItem> result = new List<DataItem>();

            // The endpoint list is rebuilt on every call, so servers added by an earlier
            // Subdomains lookup are dropped.
            PrepareToTest();

            DnsResponse response;
            switch (reportKind)
            {
                case DnsReportKind.Custom:
                    // The false flag is passed only for Custom reports; the other kinds pass true.
                    response = SendQuery(domain);
                    response.PrintResultToReport(result, false);
                    break;
                case DnsReportKind.Basic:
                    // These assignments overwrite the public properties, so the chosen class and
                    // type remain after the call returns.
                    DnsClass = DnsRecordClass.IN;
                    DnsType = DnsRecordType.SOA;
                    response = SendQuery(domain);
                    response.PrintResultToReport(result, true);
                    break;
                case DnsReportKind.Full:
                    DnsClass = DnsRecordClass.IN;
                    DnsType = DnsRecordType.SOA;
                    response = SendQuery(domain);
                    response.PrintResultToReport(result, true);
                    break;
                case DnsReportKind.Subdomains:
                    try
                    {
                        // This puts the domain's own name servers ahead of the configured ones, so
                        // the zone transfer asks them first.
                        GetAddressByDns(domain);
                        DnsClass = DnsRecordClass.IN;
                        DnsType = DnsRecordType.AXFR;

                        response = SendQuery(domain);
                        response.PrintResultToReport(result, true);
                    }
                    finally
                    {

                    }
                    break;
            }
            return result;
        }

        private void GetAddressByDns(string domain)
        {
            DnsClass = DnsRecordClass.IN;
            DnsType = DnsRecordType.NS;
            DnsResponse response = SendQuery(domain);
            // Each NS host name is resolved and inserted at index 0 with the Port property, which
            // reverses their order: answers ns1 and ns2 give a list of ns2, ns1, then the earlier
            // endpoints.
            if (response.Answers.Count > 0)
            {
                for (int i = 0; i < response.Answers.Count; i++)
                    if (response.Answers[i].Record is DnsResponseRecordNs)
                        testAddresses.Insert(0, new IPEndPoint(NetComponentsHelper.GetAddress(((DnsResponseRecordNs)response.Answers[i].Record).NsName),
                            Port));
            }
            else
            {
                // When there is no NS answer, the primary server named in the SOA record is used
                // instead.
                DnsClass = DnsRecordClass.IN;
                DnsType = DnsRecordType.SOA;
                response = SendQuery(domain);
                if (response.Answers.Count > 0)
                {
                    for (int i = 0; i < response.Answers.Count; i++)
                        if (response.Answers[i].Record is DnsResponseRecordSoa)
                            testAddresses.Insert(0, new IPEndPoint(NetComponentsHelper.GetAddress(((DnsResponseRecordSoa)response.Answers[i].Record).Mname),
                                Port));
                }
            }
        }

        private void PrepareToTest()
        {
            testAddresses = new List<IPEndPoint>();
            bool dnsserverisindnslist = false;
            if (CheckAllServers)
            {
                foreach (IPAddress dns in localDnsServers)
                {
                    testAddresses.Add(new IPEndPoint(dns, DEFAULT_DNS_PORT));
                    if (dns.Equals(DnsServer))
                        dnsserverisindnslist = true;
                }
            }
            if (!dnsserverisindnslist)
                testAddresses.Add(new IPEndPoint(DnsServer, Port));
        }

        private DnsResponse SendQuery(string domain)
        {
            // The packet takes the class, type and recursion flag as they stand at this moment.
            DnsRequestPacket request = new DnsRequestPacket(domain, DnsClass, DnsType, Recursion);
            if (transport == TransportType.Auto)
            {
                if (DnsType == DnsRecordType.AXFR)
                    return TcpRequest(request);
                else
                    return UdpRequest(request);
            }
            else if (transport == TransportType.Udp)
                return UdpRequest(request);
            else
                return TcpRequest(request);
        }

        private DnsResponse UdpRequest(DnsRequestPacket request)
        {
            // A 512-byte buffer matches the classic size limit of a DNS message over UDP.
            byte[] bufin = new byte[512];
            for (int i = 0; i < testAddresses.Count; i++)
            {
                Socket s = new Socket(testAddresses[i].AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                // A receive that times out raises SocketException, which is caught so the next
                // endpoint is tried.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
                try
                {
                    s.SendTo(request.Data, testAddresses[i]);
                    int count = s.Receive(bufin);
                    return new DnsResponse(testAddresses[i], bufin, count);
                }
                catch (SocketException)
                {

                }
                finally
                {
                    s.Close();
                }
            }
            // This is reached when every endpoint failed, and also when the list is empty.
            return new DnsResponse(DnsResponseStatus.Timeout);
        }

        private DnsResponse TcpRequest(DnsRequestPacket request)
        {
            // Stays the Error response if no endpoint connects.
            DnsResponse response = new DnsResponse(DnsResponseStatus.Error);
            byte[] bufin = new byte[512];
            for (int i = 0; i < testAddresses.Count; i++)
            {

                TcpClient s = new TcpClient(testAddresses[i].AddressFamily);
                s.ReceiveTimeout = timeout;
                try
                {

                    // The asynchronous connect combined with WaitOne limits the connect attempt to
                    // the timeout.
                    IAsyncResult result = s.BeginConnect(testAddresses[i].Address, testAddresses[i].Port, null, null);

                    bool success = result.AsyncWaitHandle.WaitOne(timeout, true);

                    // A connect that has not completed within the timeout skips this endpoint.
                    if (!success || !s.Connected)
                    {
                        s.Close();
                        continue;
                    }
                    BufferedStream recvStm = new BufferedStream(s.GetStream());

                    // Over TCP, each DNS message is preceded by a two-byte big-endian length.
                    // Example: a 29-byte request is sent as 0x00, 0x1D, then the 29 bytes.
                    bufin = request.Data;

                    recvStm.WriteByte((byte)(bufin.Length >> 8));
                    recvStm.WriteByte((byte)(bufin.Length & 0xFF));
                    recvStm.Write(bufin, 0, bufin.Length);
                    recvStm.Flush();

                    int totalread = 0;
                    int soaCount = 0;
                    while (true)
                    {

                        // Example: prefix bytes 0x01 and 0x2C give 300. At end of stream ReadByte
                        // returns -1, so the result is negative and the endpoint is abandoned.
                        int count = (recvStm.ReadByte() << 8) | (recvStm.ReadByte());
                        if (count <= 0)
                        {
                            s.Close();
                            throw new SocketException();
                        }
                        // After the first message, totalread equals count. Once it is larger, at
                        // least one earlier message was read.
                        totalread += count;
                        bufin = new byte[count];
                        // Read may return fewer bytes than asked for, so it is repeated until the
                        // whole message has come.
                        for (int read = 0, got; read < count; read += got)
                            if ((got = recvStm.Read(bufin, read, count - read)) <= 0)
                                throw new SocketException();

                        // Keeps the answers gathered so far, so they can be prepended to the
                        // answers of the next message.
                        DnsResponse previous = response;
                        response = new DnsResponse(testAddresses[i], bufin, count);

                        // A nonzero RCODE ends the request at once, without trying further
                        // endpoints.
                        if (response.Packet.RCODE != 0)
                            return new DnsResponse(DnsResponseStatus.Error);

                        // A zone transfer keeps the loop reading further messages, which may carry
                        // no question, until the SOA record that closes the zone has come. Any
                        // other type is returned at once.
                        if (DnsType != DnsRecordType.AXFR)
                        {
                            return response;
                        }
                        // A zone transfer begins and ends with the zone's SOA record, so a second
                        // SOA marks its end. Example: a single message holding SOA, records, SOA
                        // gives a count of 2 and returns after that one message.
                        soaCount += response.Answers.FindAll(answer => answer.Record is DnsResponseRecordSoa).Count;
                        // Each further message of a zone transfer keeps the answers read before it.
                        if (totalread > count)
                            response.Answers.InsertRange(0, previous.Answers);
                        if (soaCount > 1)
                            return response;

                    }
                }
                catch (SocketException)
                {

                }
                // A read that times out throws IOException; the next endpoint is tried as well.
                catch (IOException)
                {

                }
                finally
                {
                    // Runs on every path, including the returns inside the loop.
                    s.Close();

                }
            }
            // If a transfer fails partway and no later endpoint succeeds, the last message parsed
            // is returned rather than the Error response.
            return response;
        }
    }
}
