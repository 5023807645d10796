/*
 * Shows a dialog of labelled rows, one for each DnsLookup setting, filled from the lookup it is
 * given. AddRow places each row 28 pixels below the last through the shared rows counter. It names
 * each control by its caption so the control can be found in Controls by that text. AddList builds
 * the enum rows on top of AddRow. OkButtonClick checks the server text before it writes anything,
 * then copies every control back into the lookup and sets DialogResult. The Cancel button closes
 * the dialog through its own DialogResult and writes nothing.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace AlroVex.NetworkLibrary.DnsEngine
{
    /// <summary>
    /// Dialog that edits the settings of a DnsLookup; OK writes them back, Cancel changes nothing
    /// </summary>
    public class DnsLookupPropertiesForm : Form
    {
        #region Private members
        /// <summary>
        /// The lookup being edited; the only writes to it are in OkButtonClick.
        /// </summary>
        DnsLookup lookup;

        ComboBox serverBox = new ComboBox();
        NumericUpDown portBox = new NumericUpDown();
        NumericUpDown timeoutBox = new NumericUpDown();
        ComboBox transportBox;
        ComboBox classBox;
        ComboBox typeBox;
        CheckBox recursionBox = new CheckBox();
        CheckBox checkAllServersBox = new CheckBox();

        /// <summary>
        /// Number of rows laid out so far
        /// </summary>
        int rows = 0;
        #endregion

        public DnsLookupPropertiesForm(DnsLookup lookup)
        {
            this.lookup = lookup;
            Text = "DNS lookup properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // The box keeps the default editable style, so any text can be typed as well as a
            // local server picked; OkButtonClick checks that text.
            serverBox.Items.AddRange(lookup.LocalDnsServers.ToArray());
            // A null server shows as empty text, which fails TryParse, so OK then keeps the dialog
            // open until an address is typed.
            serverBox.Text = lookup.DnsServer == null ? "" : lookup.DnsServer.ToString();
            AddRow("DNS server", serverBox);
            // Maximum is raised before Value is set because NumericUpDown's default Maximum is
            // 100, and a port such as 53 is fine but 10053 would throw
            // ArgumentOutOfRangeException.
            portBox.Maximum = 65535;
            portBox.Value = lookup.Port;
            AddRow("Port", portBox);
            // Same order for the same reason: a timeout such as 2000 ms is above the default
            // Maximum of 100.
            timeoutBox.Maximum = int.MaxValue;
            timeoutBox.Value = lookup.Timeout;
            AddRow("Timeout (ms)", timeoutBox);
            transportBox = AddList("Transport", typeof(TransportType), lookup.Transport);
            classBox = AddList("Class", typeof(DnsRecordClass), lookup.DnsClass);
            typeBox = AddList("Type", typeof(DnsRecordType), lookup.DnsType);
            recursionBox.Checked = lookup.Recursion;
            AddRow("Recursion", recursionBox);
            checkAllServersBox.Checked = lookup.CheckAllServers;
            AddRow("Check all servers", checkAllServersBox);

            // Buttons sit on the row after the last one; with eight rows, y = 12 + 8 * 28 = 236.
            Button okButton = new Button();
            // The Name "OK" lets the button be found through Controls["OK"], the same way as the
            // fields.
            okButton.Text = okButton.Name = "OK";
            okButton.Location = new Point(130, 12 + rows * 28);
            okButton.Click += new EventHandler(OkButtonClick);
            Button cancelButton = new Button();
            cancelButton.Text = cancelButton.Name = "Cancel";
            cancelButton.Location = new Point(215, 12 + rows * 28);
            // Clicking Cancel closes the dialog through this DialogResult alone, with no handler,
            // so the lookup is untouched.
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { okButton, cancelButton });
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            // With eight rows the height is 50 + 224 = 274, which leaves room under the buttons at
            // y = 236.
            ClientSize = new Size(302, 50 + rows * 28);
        }

        /// <summary>
        /// Adds a labelled control as the next row; the control is named by its caption
        /// </summary>
        private void AddRow(string caption, Control control)
        {
            Label label = new Label();
            label.Text = caption;
            // Labels sit 3 pixels lower than their controls, 15 against 12, so the text lines up
            // with the control's text.
            label.Location = new Point(12, 15 + rows * 28);
            label.Width = 115;
            // Naming by caption makes the caption the key that Controls[caption] looks up.
            control.Name = caption;
            control.Location = new Point(130, 12 + rows * 28);
            control.Width = 160;
            Controls.AddRange(new Control[] { label, control });
            rows++;
        }

        /// <summary>
        /// Adds a row with a list of the values of an enum, showing current
        /// </summary>
        private ComboBox AddList(string caption, Type enumType, object current)
        {
            ComboBox box = new ComboBox();
            // DropDownList allows only the listed enum values, so the casts in OkButtonClick read
            // one of them.
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object value in Enum.GetValues(enumType))
                box.Items.Add(value);
            // SelectedItem matches by Equals, so the boxed current value selects the equal boxed
            // item added above.
            box.SelectedItem = current;
            AddRow(caption, box);
            return box;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            IPAddress server;
            // The server is checked before any assignment, so a bad address leaves the lookup
            // wholly unchanged. The early return also leaves DialogResult unset, which keeps the
            // dialog open.
            if (!IPAddress.TryParse(serverBox.Text, out server))
            {
                MessageBox.Show(this, "The DNS server must be an IP address.", Text);
                return;
            }
            lookup.DnsServer = server;
            // The control bounds keep these decimal values within int range; the port stays within
            // 0 to 65535.
            lookup.Port = (int)portBox.Value;
            lookup.Timeout = (int)timeoutBox.Value;
            lookup.Transport = (TransportType)transportBox.SelectedItem;
            lookup.DnsClass = (DnsRecordClass)classBox.SelectedItem;
            lookup.DnsType = (DnsRecordType)typeBox.SelectedItem;
            lookup.Recursion = recursionBox.Checked;
            lookup.CheckAllServers = checkAllServersBox.Checked;
            // Setting DialogResult closes the modal dialog and reports OK to its caller.
            DialogResult = DialogResult.OK;
        }
    }
}
