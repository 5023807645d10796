/*
 * Tests RangePinger on the test thread with a form whose window handle is created but never shown.
 * PumpUntil runs that thread's window messages until a condition holds or time runs out. The tests
 * check which addresses are reported, that handlers run on the form's thread, that Abort stops a
 * scan without a finish event, and how IncAddress carries from one byte to the next.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AlroVex.NetworkLibrary.PingEngine;
using Xunit;

// Windows Forms tests pump their own messages, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlroVex.NetworkLibrary.Tests
{
    public class PingEngineTests
    {
        /// <summary>
        /// Pumps the form's messages until done is true or seconds pass
        /// </summary>
        internal static void PumpUntil(Func<bool> done, double seconds)
        {
            // The condition is checked before each pump, so an event that has already finished the
            // scan ends the wait at once.
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < deadline)
            {
                // DoEvents runs the queued messages on this thread, and the onFormThread check
                // expects the pinger's events to arrive through them.
                Application.DoEvents();
                // The sleep keeps the loop from spinning at full CPU.
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ScanReportsEachAddressUpToFinishAndThenFinishes()
        {
            using (Form form = new Form())
            {
                // Reading Handle creates the window, since the form is never shown.
                IntPtr handle = form.Handle;
                int formThread = Thread.CurrentThread.ManagedThreadId;
                List<string> tested = new List<string>();
                List<string> founded = new List<string>();
                bool onFormThread = true;
                bool finished = false;
                RangePinger pinger = new RangePinger(form, IPAddress.Parse("127.0.0.1"), IPAddress.Parse("127.0.0.5"));
                pinger.TestingAddress += (sender, e) =>
                {
                    // With &=, a single handler call on another thread leaves the flag false for
                    // good.
                    onFormThread &= formThread == Thread.CurrentThread.ManagedThreadId;
                    tested.Add(e.Address.ToString());
                };
                pinger.AddressFounded += (sender, e) => founded.Add(e.Address.ToString());
                pinger.ScanningHasFinished += (sender, e) => finished = true;

                pinger.StartScanning();
                PumpUntil(() => finished, 30);

                string[] expected = { "127.0.0.1", "127.0.0.2", "127.0.0.3", "127.0.0.4" };
                Assert.True(finished);
                Assert.True(onFormThread);
                Assert.Equal(expected, tested);
                Assert.Equal(expected, founded);
                Assert.Equal(expected, pinger.FoundedAddresses.ConvertAll(address => address.ToString()));
            }
        }

        [Fact]
        public void AbortStopsTheScanWithNoFinishEvent()
        {
            using (Form form = new Form())
            {
                IntPtr handle = form.Handle;
                int tested = 0;
                bool finished = false;
                RangePinger pinger = new RangePinger(form, IPAddress.Parse("127.0.0.1"), IPAddress.Parse("127.0.0.5"));
                pinger.TestingAddress += (sender, e) =>
                {
                    tested++;
                    // Aborting inside the first TestingAddress handler should stop all later
                    // addresses.
                    pinger.Abort();
                };
                pinger.ScanningHasFinished += (sender, e) => finished = true;

                pinger.StartScanning();
                // finished is expected to stay false, so this pump runs the full 3 seconds.
                PumpUntil(() => finished, 3);

                Assert.False(finished);
                Assert.Equal(1, tested);
                Assert.True(pinger.Aborted);
            }
        }

        [Theory]
        [InlineData("127.0.0.254", "127.0.0.255")]
        [InlineData("127.0.0.255", "127.0.1.1")]
        public void IncAddressStepsOverTheLastByte(string address, string next)
        {
            Assert.Equal(IPAddress.Parse(next), RangePinger.IncAddress(IPAddress.Parse(address)));
        }
    }
}
