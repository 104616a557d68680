using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_EthernetSettings : Form
    {
        /// <summary>
        /// Shows the address and port MainForm connects to.
        /// </summary>
        public form_EthernetSettings()
        {
            InitializeComponent();

            IP_textBox.Text = Convert.ToString(Program.main_form._IPAddress);
            Port_textBox.Text = Convert.ToString(Program.main_form._Port);
        }

        /// <summary>
        /// Only a dotted IPv4 address and a port from 1 to 65535 are taken; anything else is
        /// reported and the dialog stays open.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            IPAddress ip_address;
            int port;
            if (!IPAddress.TryParse(IP_textBox.Text.Trim(), out ip_address) || ip_address.AddressFamily != AddressFamily.InterNetwork || IP_textBox.Text.Trim().Split('.').Length != 4)
            {
                MessageBox.Show("Invalid IP address: " + IP_textBox.Text);
                return;
            }
            if (!int.TryParse(Port_textBox.Text.Trim(), out port) || port < 1 || port > 65535)
            {
                MessageBox.Show("Invalid port: " + Port_textBox.Text);
                return;
            }

            Program.main_form._IPAddress = ip_address;
            Program.main_form._Port = port;
            this.DialogResult = DialogResult.OK;
        }
    }
}
