/*
 * Runs one of three modes chosen by the first argument. For ping, a RangePinger scans from the
 * address in args[1] to the one in args[2] and prints each tested and found address; the finish
 * handler closes the form, which ends the message loop and the program. For dns, a DnsLookup takes
 * its server and port from args[1] and args[2], and an optional record type and transport from
 * args[5] and args[6]. It then prints each name and value of the report kind in args[4] for the
 * domain in args[3]. For props, the lookup's settings dialog is shown and the resulting settings
 * are printed.
 */
using System;
using System.Net;
using System.Windows.Forms;
using pelmefen.SmallReportRenderer;
using AlroVex.NetworkLibrary.DnsEngine;
using AlroVex.NetworkLibrary.PingEngine;
using TransportType = AlroVex.NetworkLibrary.DnsEngine.TransportType;

namespace AlroVex.NetworkLibrary.Example
{
    /// <summary>
    /// A caller of the library: ping FIRST LAST | dns SERVER PORT DOMAIN KIND [TYPE] [TRANSPORT] | props
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // An empty args array throws here. An unknown first word matches no case, so the
            // program ends with no output.
            switch (args[0])
            {
                case "ping":
                    Form form = new Form();
                    RangePinger pinger = new RangePinger(form, IPAddress.Parse(args[1]), IPAddress.Parse(args[2]));
                    pinger.TestingAddress += (sender, e) => Console.WriteLine("Testing " + e.Address);
                    pinger.AddressFounded += (sender, e) => Console.WriteLine("Found " + e.Address);
                    pinger.ScanningHasFinished += (sender, e) =>
                    {
                        Console.WriteLine("Founded addresses: " + string.Join(", ", pinger.FoundedAddresses));
                        form.Close();
                    };
                    // The form has its handle once it loads, so the scan's events can go through it.
                    form.Load += (sender, e) => pinger.StartScanning();
                    // Blocks, pumping window messages, until the finish handler closes the form.
                    Application.Run(form);
                    break;
                case "dns":
                    DnsLookup lookup = new DnsLookup();
                    lookup.DnsServer = IPAddress.Parse(args[1]);
                    lookup.Port = int.Parse(args[2]);
                    if (args.Length > 5)
                        lookup.DnsType = (DnsRecordType)Enum.Parse(typeof(DnsRecordType), args[5]);
                    if (args.Length > 6)
                        lookup.Transport = (TransportType)Enum.Parse(typeof(TransportType), args[6]);
                    DnsLookup.DnsReportKind kind = (DnsLookup.DnsReportKind)Enum.Parse(typeof(DnsLookup.DnsReportKind), args[4]);
                    foreach (DataItem item in lookup.LookupInfo(args[3], kind))
                        Console.WriteLine(item.Name + "\t" + item.Value);
                    break;
                case "props":
                    DnsLookup settings = new DnsLookup();
                    // Settings are printed only after the dialog returns. After OK they show what
                    // was written back; after Cancel they show the values the lookup started with.
                    settings.ShowPropertiesDlg();
                    Console.WriteLine("DnsServer " + settings.DnsServer);
                    Console.WriteLine("Port " + settings.Port);
                    Console.WriteLine("Timeout " + settings.Timeout);
                    Console.WriteLine("Transport " + settings.Transport);
                    Console.WriteLine("DnsClass " + settings.DnsClass);
                    Console.WriteLine("DnsType " + settings.DnsType);
                    Console.WriteLine("Recursion " + settings.Recursion);
                    Console.WriteLine("CheckAllServers " + settings.CheckAllServers);
                    break;
            }
        }
    }
}
