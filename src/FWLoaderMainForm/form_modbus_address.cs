using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_modbus_address : Form
    {
        /// <summary>
        /// Shows the Modbus address MainForm addresses the unit with.
        /// </summary>
        public form_modbus_address()
        {
            InitializeComponent();

            address_textBox.Text = Convert.ToString(Program.main_form.SlaveModBusAddress);
        }

        /// <summary>
        /// Takes an address from 1 to 255, the range MainForm's own Modbus ID box keeps. The
        /// original is stored too, and the box gets the same value, because MainForm reads the
        /// address back from it.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            byte address;
            if (!byte.TryParse(address_textBox.Text.Trim(), out address) || address < 1)
            {
                MessageBox.Show("Invalid Modbus address: " + address_textBox.Text);
                return;
            }

            Program.main_form.SlaveModBusAddress = address;
            Program.main_form.SlaveModBusAddress_Orig = address;
            Program.main_form.textBox_ModBus_ID.Text = Convert.ToString(address);
            this.DialogResult = DialogResult.OK;
        }
    }
}
