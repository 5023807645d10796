using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;


namespace AlroVex.NetworkLibrary.PingEngine
{
    public class EasyPingItem
    {
        public EasyPingItem(string address)
        {
            Address = address;
        }

        public string Address { get; set; }
    }




    /// <summary>
    /// Pings each address from StartAddress up to FinishAddress on a background thread and reports
    /// progress through the form given to the constructor.
    /// </summary>
    public class RangePinger
    {

        #region Private Members
        private TestingAdressDeligate AddressFoundedInternalDelegate;

        private Form messageform;

        private List<IPAddress> foundedAddresses = new List<IPAddress>();
        private bool aborted = false;
        #endregion


        #region Public members
        /// <summary>
        /// The start ip address of range
        /// </summary>
        public IPAddress StartAddress { get; set; }

        /// <summary>
        /// The finish ip address of range
        /// </summary>
        public IPAddress FinishAddress { get; set; }


        public bool Aborted
        {
            get { return aborted; }
        }


        public List<IPAddress> FoundedAddresses
        {
            get { return foundedAddresses; }
        }

        #endregion

        /// <summary>
        /// Occurs when the next ip address has verified
        /// </summary>
        public event TestingAdressDeligate TestingAddress;

        /// <summary>
        /// Occures when the next valid ip address has founded during scanning process
        /// </summary>
        public event TestingAdressDeligate AddressFounded;


        /// <summary>
        /// Occurs when the scanning process has finished
        /// </summary>
        public event EventHandler ScanningHasFinished;


        /// <summary>
        /// The form carries TestingAddress and ScanningHasFinished onto its UI thread through
        /// Invoke, so it needs a window handle before a scan raises its first event.
        /// </summary>
        public RangePinger(Form form)
        {
            aborted = false;
            messageform = form;
            AddressFoundedInternalDelegate = new TestingAdressDeligate(AddressFoundedInternal);
        }


        public RangePinger(Form form, IPAddress startAddress, IPAddress finishAddress)
            : this(form)
        {
            StartAddress = startAddress;
            FinishAddress = finishAddress;
        }


        /// <summary>
        /// Aborts current scanning process
        /// </summary>
        public void Abort()
        {
            aborted = true;
        }


        /// <summary>
        /// Begins scanning
        /// </summary>
        public void StartScanning()
        {
            aborted = false;
            // Results of an earlier scan are dropped here; the list then grows on the form's
            // thread while the scan runs.
            foundedAddresses.Clear();
            Thread scanningThread = new Thread(ScanThread);
            // A background thread, so a running sweep does not keep the process alive after the
            // window closes.
            scanningThread.IsBackground = true;
            scanningThread.Start();
        }


        private void AddressFoundedInternal(object sender, AddressPingEventArgs address)
        {
            ((RangePinger)sender).foundedAddresses.Add(address.Address);
        }


        private void ScanThread()
        {
            IPAddress testAddress = StartAddress;
            Ping pingEngine = new Ping();
            // FinishAddress itself is never pinged; the loop ends once the address reaches or
            // passes it, or on Abort.
            while (IsBefore(testAddress, FinishAddress) && !Aborted)
            {
                if (TestingAddress != null && !Aborted)
                    messageform.Invoke(TestingAddress, this, new AddressPingEventArgs(testAddress));

                // Each ping waits up to 2000 ms, so 254 silent hosts take about eight and a half
                // minutes.
                PingReply reply = pingEngine.Send(testAddress, 2000);
                if (reply.Status == IPStatus.Success)
                {
                    messageform.Invoke(AddressFoundedInternalDelegate, this, new AddressPingEventArgs(testAddress));
                    // AddressFounded is raised directly on the scan thread, not through the form,
                    // so its handlers run off the UI thread.
                    if (AddressFounded != null)
                        AddressFounded(this, new AddressPingEventArgs(testAddress));
                }
                testAddress = IncAddress(testAddress);
            }
            pingEngine.Dispose();

            // No finish event is raised after Abort.
            if (ScanningHasFinished != null && !Aborted)
                messageform.Invoke(ScanningHasFinished, this, new EventArgs());


        }

        /// <summary>
        /// Whether address comes before limit
        /// </summary>
        private static bool IsBefore(IPAddress address, IPAddress limit)
        {
            byte[] ip = address.GetAddressBytes(), last = limit.GetAddressBytes();
            int i = 0;
            while (i < ip.Length - 1 && ip[i] == last[i])
                i++;
            return ip[i] < last[i];
        }

        public static IPAddress IncAddress(IPAddress address)
        {
            byte[] ip = address.GetAddressBytes();
            for (int i = ip.Length - 1; i > 0; i--)
            {
                if (ip[i] < 255)
                {
                    ip[i]++;
                    break;
                }
                ip[i] = (byte)((i == ip.Length - 1) ? 1 : 0);
            }
            return new IPAddress(ip);
        }
    }
}
