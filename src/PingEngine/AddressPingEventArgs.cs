using System;
using System.Net;


namespace AlroVex.NetworkLibrary.PingEngine
{
    /// <summary>
    /// Represents the method that handles the address events of RangePinger
    /// </summary>
    public delegate void TestingAdressDeligate(object sender, AddressPingEventArgs address);


    /// <summary>
    /// Carries the ip address that a RangePinger event reports
    /// </summary>
    public class AddressPingEventArgs : EventArgs
    {
        public AddressPingEventArgs(IPAddress address)
        {
            Address = address;
        }

        /// <summary>
        /// The tested or founded ip address
        /// </summary>
        public IPAddress Address { get; set; }
    }
}
