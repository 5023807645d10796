/*
 * Tests the properties dialog by driving it as a user would. A Windows Forms timer ticks inside
 * the modal loop that ShowPropertiesDlg runs. On a tick it finds the open dialog, sets each
 * control through the caption names the dialog gave them, and clicks OK or Cancel. The tests then
 * check that OK copies every value into the lookup and that Cancel leaves the defaults in place.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AlroVex.NetworkLibrary.DnsEngine;
using Xunit;
using TransportType = AlroVex.NetworkLibrary.DnsEngine.TransportType;

namespace AlroVex.NetworkLibrary.Tests
{
    public class DnsLookupPropertiesFormTests
    {
        /// <summary>
        /// Shows the lookup's dialog, and from a timer fills its fields as a user would and presses
        /// the button named press
        /// </summary>
        static void ShowAndFill(DnsLookup lookup, string press)
        {
            // This is the Windows Forms timer, so Tick runs on this thread through the dialog's
            // message loop while ShowPropertiesDlg blocks.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.OfType<DnsLookupPropertiesForm>().FirstOrDefault();
                // The first ticks can come before the dialog opens; those ticks return and wait
                // for the next one.
                if (dialog == null)
                    return;
                // The timer is stopped first so that a later tick cannot fill the fields or click
                // a second time.
                timer.Stop();
                // Controls[name] looks up by Name, which the dialog set to each row's caption and
                // to "OK" and "Cancel" for the buttons.
                Func<string, Control> field = name => dialog.Controls[name];
                field("DNS server").Text = "127.0.0.7";
                ((NumericUpDown)field("Port")).Value = 10053;
                ((NumericUpDown)field("Timeout (ms)")).Value = 750;
                ((ComboBox)field("Transport")).SelectedItem = TransportType.Tcp;
                ((ComboBox)field("Class")).SelectedItem = DnsRecordClass.CH;
                ((ComboBox)field("Type")).SelectedItem = DnsRecordType.MX;
                ((CheckBox)field("Recursion")).Checked = true;
                ((CheckBox)field("Check all servers")).Checked = true;
                ((Button)field(press)).PerformClick();
            };
            timer.Start();
            // Returns once the clicked button has closed the dialog.
            lookup.ShowPropertiesDlg();
            timer.Dispose();
        }

        [Fact]
        public void OkWritesEverySettingBack()
        {
            DnsLookup lookup = new DnsLookup();
            ShowAndFill(lookup, "OK");
            // Every value checked differs from its default, so each assertion shows that its field
            // was written back.
            Assert.Equal(IPAddress.Parse("127.0.0.7"), lookup.DnsServer);
            Assert.Equal(10053, lookup.Port);
            Assert.Equal(750, lookup.Timeout);
            Assert.Equal(TransportType.Tcp, lookup.Transport);
            Assert.Equal(DnsRecordClass.CH, lookup.DnsClass);
            Assert.Equal(DnsRecordType.MX, lookup.DnsType);
            Assert.True(lookup.Recursion);
            Assert.True(lookup.CheckAllServers);
        }

        [Fact]
        public void CancelChangesNothing()
        {
            DnsLookup lookup = new DnsLookup();
            lookup.DnsServer = IPAddress.Loopback;
            ShowAndFill(lookup, "Cancel");
            Assert.Equal(IPAddress.Loopback, lookup.DnsServer);
            // The dialog's fields were changed before Cancel, yet the lookup keeps its defaults:
            // the default port, 2000 ms, Auto, SOA and false.
            Assert.Equal(DnsLookup.DEFAULT_DNS_PORT, lookup.Port);
            Assert.Equal(2000, lookup.Timeout);
            Assert.Equal(TransportType.Auto, lookup.Transport);
            Assert.Equal(DnsRecordType.SOA, lookup.DnsType);
            Assert.False(lookup.CheckAllServers);
        }
    }
}
