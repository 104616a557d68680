/*
 * Lets the user pick which link MainForm connects through. The constructor checks the button
 * matching MainForm.protocol, and OK writes the chosen value back along with the
 * ethernet_interface flag; Cancel leaves both unchanged.
 */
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

            // A protocol value that matches none of the four choices leaves every button
            // unchecked, so OK then shows the prompt instead of closing.
            int protocol = Program.main_form.protocol;
            CANUSB_radioButton.Checked = (protocol == 0);
            Serial_radioButton.Checked = (protocol == MainForm.PROTOCOLO_MOD_RS232);
            Ethernet_TCP_radioButton.Checked = (protocol == MainForm.PROTOCOLO_STANDARD_CANU2);
            Ethernet_RTU_radioButton.Checked = (protocol == MainForm.PROTOCOLO_CAN_NATIVE);
        }

        /// <summary>
        /// Sets the protocol the caller connects with: 0 CANUSB, 1 serial port, 2 Modbus-TCP, 3
        /// ModBus-RTU over TCP.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            int protocol;
            if (CANUSB_radioButton.Checked) protocol = 0;
            else if (Serial_radioButton.Checked) protocol = MainForm.PROTOCOLO_MOD_RS232;
            else if (Ethernet_TCP_radioButton.Checked) protocol = MainForm.PROTOCOLO_STANDARD_CANU2;
            else if (Ethernet_RTU_radioButton.Checked) protocol = MainForm.PROTOCOLO_CAN_NATIVE;
            else
            {
                // Returning without setting DialogResult keeps the dialog open.
                MessageBox.Show("Please select an interface");
                return;
            }

            Program.main_form.protocol = protocol;
            // Only the two TCP choices set this flag; CANUSB and serial clear it.
            Program.main_form.ethernet_interface = (protocol == MainForm.PROTOCOLO_STANDARD_CANU2) || (protocol == MainForm.PROTOCOLO_CAN_NATIVE);
            this.DialogResult = DialogResult.OK;
        }
    }
}
