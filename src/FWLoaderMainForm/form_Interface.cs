using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_Interface : Form
    {
        /// <summary>
        /// Shows the protocol in use as the checked choice.
        /// </summary>
        public form_Interface()
        {
            InitializeComponent();

            int protocol = Program.main_form.protocol;
            CANUSB_radioButton.Checked = (protocol == 0);
            Serial_radioButton.Checked = (protocol == 1);
            Ethernet_TCP_radioButton.Checked = (protocol == 2);
            Ethernet_RTU_radioButton.Checked = (protocol == 3);
        }

        /// <summary>
        /// Sets the protocol the caller connects with: 0 CANUSB, 1 serial port, 2 Modbus-TCP, 3
        /// ModBus-RTU over TCP.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            int protocol;
            if (CANUSB_radioButton.Checked) protocol = 0;
            else if (Serial_radioButton.Checked) protocol = 1;
            else if (Ethernet_TCP_radioButton.Checked) protocol = 2;
            else if (Ethernet_RTU_radioButton.Checked) protocol = 3;
            else
            {
                MessageBox.Show("Please select an interface");
                return;
            }

            Program.main_form.protocol = protocol;
            Program.main_form.ethernet_interface = (protocol == 2) || (protocol == 3);
            this.DialogResult = DialogResult.OK;
        }
    }
}
