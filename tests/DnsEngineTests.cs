/*
 * Checks DnsLookup reports against a DNS server on the loopback address. NewLookup points a
 * default lookup at a given port, and Lines flattens each report into "name value" strings, so
 * each test compares whole report text. The tests cover both transports, the Basic, Custom and
 * Subdomains report kinds, servers that do not answer, and the CheckAllServers setting.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using pelmefen.SmallReportRenderer;
using AlroVex.NetworkLibrary.DnsEngine;
using Xunit;
using TransportType = AlroVex.NetworkLibrary.DnsEngine.TransportType;

namespace AlroVex.NetworkLibrary.Tests
{
    /// <summary>
    /// Lookups against the test DNS server of stubs/dns at 127.0.0.1:10053
    /// </summary>
    public class DnsEngineTests
    {
        /// <summary>
        /// The expected value text of an SOA answer, since a record's value is its type, a space,
        /// then the record text.
        /// </summary>
        const string SOA = "SOA localhost hostmaster.example.test 2026121301 7200 3600 1209600 3600";

        /// <summary>
        /// Only the server and port are set; every other setting keeps the lookup's default.
        /// </summary>
        static DnsLookup NewLookup(int port)
        {
            DnsLookup lookup = new DnsLookup();
            lookup.DnsServer = IPAddress.Loopback;
            lookup.Port = port;
            return lookup;
        }

        static List<string> Lines(List<DataItem> report)
        {
            return report.ConvertAll(item => item.Name + " " + item.Value);
        }

        [Fact]
        public void NewLookupTakesTheFirstLocalServer()
        {
            DnsLookup lookup = new DnsLookup();
            // A new lookup is expected to use the first local server, or null when none is found.
            Assert.Equal(lookup.LocalDnsServers.Count > 0 ? lookup.LocalDnsServers[0] : null, lookup.DnsServer);
            int count = lookup.LocalDnsServers.Count;
            // Gathering the servers again must not add duplicates, so the count stays the same.
            lookup.GetDnsServers();
            Assert.Equal(count, lookup.LocalDnsServers.Count);
        }

        [Theory]
        [InlineData(TransportType.Udp)]
        [InlineData(TransportType.Tcp)]
        public void CustomLookupReportsServerCodeAndRecords(TransportType transport)
        {
            DnsLookup lookup = NewLookup(10053);
            lookup.Transport = transport;
            lookup.DnsType = DnsRecordType.A;
            List<string> report = Lines(lookup.LookupInfo("www.example.test", DnsLookup.DnsReportKind.Custom));
            // Custom is expected to list the server and response code, then the A answer, then the
            // NS authority record, in the same way over UDP and TCP.
            Assert.Equal(new[] { "Server 127.0.0.1:10053", "Response code 0", "www.example.test A 127.0.0.11", "example.test NS localhost" }, report);
        }

        [Fact]
        public void BasicLookupGivesTheSoa()
        {
            DnsLookup lookup = NewLookup(10053);
            lookup.DnsType = DnsRecordType.MX;
            // Basic is expected to disregard the MX type set above and give only the zone's SOA
            // answer, with no server or response code lines.
            Assert.Equal(new[] { "example.test " + SOA }, Lines(lookup.LookupInfo("example.test", DnsLookup.DnsReportKind.Basic)));
        }

        [Fact]
        public void SubdomainsListsTheZoneThroughItsOwnNameServer()
        {
            List<string> report = Lines(NewLookup(10053).LookupInfo("example.test", DnsLookup.DnsReportKind.Subdomains));
            // The list opens and closes with the SOA record and holds each record of the zone in
            // between.
            Assert.Equal(new[]
            {
                "example.test " + SOA,
                "example.test NS localhost",
                "example.test MX 10 mail.example.test",
                "example.test TXT \"AlroVex network library test zone\"",
                "mail.example.test A 127.0.0.12",
                "www.example.test A 127.0.0.11",
                "example.test " + SOA
            }, report);
        }

        [Fact]
        public void SubdomainsOfAZoneNotServedGivesError()
        {
            // "Status Error" is the single line a response with no parsed packet reports.
            Assert.Equal(new[] { "Status Error" }, Lines(NewLookup(10053).LookupInfo("other.test", DnsLookup.DnsReportKind.Subdomains)));
        }

        [Fact]
        public void SubdomainsKeepsEachMessageOfALargeZone()
        {
            List<string> report = Lines(NewLookup(10053).LookupInfo("big.test", DnsLookup.DnsReportKind.Subdomains));
            // The expected count only holds if records from every reply message are kept, not just
            // the first.
            Assert.Equal(2003, report.Count);
            Assert.Contains("host1.big.test A 127.0.1.2", report);
        }

        [Theory]
        [InlineData(TransportType.Udp, "Status Timeout")]
        [InlineData(TransportType.Tcp, "Status Error")]
        public void NoServerAnsweringGivesTimeoutOrError(TransportType transport, string status)
        {
            // Port 0 makes the listener take a free port. It accepts TCP connections but never
            // replies, and no UDP socket answers there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            DnsLookup lookup = NewLookup(((IPEndPoint)listener.LocalEndpoint).Port);
            // A 500 ms timeout keeps the wait short.
            lookup.Timeout = 500;
            lookup.Transport = transport;
            Assert.Equal(new[] { status }, Lines(lookup.LookupInfo("example.test", DnsLookup.DnsReportKind.Basic)));
            listener.Stop();
        }

        [Fact]
        public void CheckAllServersFallsThroughToDnsServer()
        {
            DnsLookup lookup = NewLookup(10053);
            lookup.Timeout = 500;
            // The only local server is now 127.0.0.2. With CheckAllServers on, the lookup is still
            // expected to get the SOA from DnsServer.
            lookup.LocalDnsServers.Clear();
            lookup.LocalDnsServers.Add(IPAddress.Parse("127.0.0.2"));
            lookup.CheckAllServers = true;
            Assert.Equal(new[] { "example.test " + SOA }, Lines(lookup.LookupInfo("example.test", DnsLookup.DnsReportKind.Basic)));
        }
    }
}
