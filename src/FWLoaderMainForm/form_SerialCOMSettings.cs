using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_SerialCOMSettings : Form
    {
        /// <summary>
        /// Shows the port settings MainForm keeps. The port list holds the ports found on this PC;
        /// the port name and baud rate can also be typed.
        /// </summary>
        public form_SerialCOMSettings()
        {
            InitializeComponent();

            PortName_comboBox.Items.AddRange(SerialPort.GetPortNames());
            PortName_comboBox.Text = Program.main_form.PortName;
            BaudRate_comboBox.Text = Convert.ToString(Program.main_form.BaudRate);
            DataBits_comboBox.SelectedItem = Convert.ToString(Program.main_form.DataBits);
            StopBits_comboBox.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
            StopBits_comboBox.SelectedItem = Program.main_form.NStopBits;
            foreach (Parity parity in Enum.GetValues(typeof(Parity))) Parity_comboBox.Items.Add(parity);
            Parity_comboBox.SelectedItem = Program.main_form.Parity_Type;
        }

        /// <summary>
        /// Writes the settings back to MainForm, which applies them when it opens the port. A
        /// baud rate that is not a positive number or an empty choice keeps the dialog open.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            int baud_rate;
            if (!int.TryParse(BaudRate_comboBox.Text, out baud_rate) || baud_rate <= 0)
            {
                MessageBox.Show("Invalid baud rate: " + BaudRate_comboBox.Text);
                return;
            }
            if (PortName_comboBox.Text.Trim() == "" || DataBits_comboBox.SelectedItem == null || StopBits_comboBox.SelectedItem == null || Parity_comboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select the port name, data bits, stop bits and parity");
                return;
            }

            Program.main_form.PortName = PortName_comboBox.Text.Trim();
            Program.main_form.BaudRate = baud_rate;
            Program.main_form.DataBits = Convert.ToInt32(DataBits_comboBox.SelectedItem);
            Program.main_form.NStopBits = (StopBits)StopBits_comboBox.SelectedItem;
            Program.main_form.Parity_Type = (Parity)Parity_comboBox.SelectedItem;
            this.DialogResult = DialogResult.OK;
        }
    }
}
