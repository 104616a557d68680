using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_write_serial_master : Form
    {
        int can_id;
        uint device_id;
        bool update_asd_device_ID;
        uint[] vout_values, vin_values, interface_values, hw_id_values, default_config_values;

        /// <summary>
        /// Shows the serial number and device ID of the master at can_id. Each combo box shows one
        /// field of the ID; choosing in any of them rebuilds the ID from the fields alone, and the
        /// ID box can also be typed. update_asd_device_ID false (the Create Device ID button, which
        /// reruns step 2 with the new ID itself) leaves Update_ASD_Device_ID as it is.
        /// </summary>
        public form_write_serial_master(int can_id, uint serial, uint device_id, bool update_asd_device_ID = true)
        {
            InitializeComponent();

            this.can_id = can_id;
            this.device_id = device_id;
            this.update_asd_device_ID = update_asd_device_ID;
            this.Text = "Master Serial Number and Device ID, Address_ID: " + String.Format("0x{0:X3}", can_id);
            Serial_textBox.Text = Convert.ToString(serial);
            New_ASD_Device_ID_textBox.Text = Convert.ToString(device_id);

            MainForm m = Program.main_form;
            vout_values = new uint[] { m.VOUT_40V, m.VOUT_55V, m.VOUT_60V, m.VOUT_80V, m.VOUT_160V, m.VOUT_None };
            vin_values = new uint[] { m.VIN_WR, m.VIN_400V, m.VIN_480V, m.VIN_None };
            interface_values = new uint[] { m.INTERFACE_SERIAL, m.INTERFACE_ETHERNET, m.INTERFACE_ETHERIP, m.INTERFACE_ETHERCAT, m.INTERFACE_None };
            hw_id_values = new uint[] { m.HW_ID_Pilot, m.HW_ID_ASD, m.HW_ID_FLEX_ASD40_60, m.HW_ID_FLEX_ASD40_55, m.HW_ID_FLEX_ASD80_160, m.HW_ID_None };
            default_config_values = new uint[] { m.DEFAULT_CONFIG_IMODE_ONLY, m.DEFAULT_CONFIG_STANDARD, m.DEFAULT_CONFIG_VMODE_ONLY, m.DEFAULT_CONFIG_NONE };
            Fill_Field(VOUT_comboBox, new string[] { "40V", "55V", "60V", "80V", "160V", "None" }, vout_values, device_id, MainForm.MASTER_ID_VOUT_MASK, 0);
            Fill_Field(VIN_comboBox, new string[] { "Wide Range", "400V", "480V", "None" }, vin_values, device_id, MainForm.MASTER_ID_VIN_MASK, 4);
            Fill_Field(INTERFACE_comboBox, new string[] { "N1 / Serial", "Ethernet", "EtherNet/IP", "EtherCAT", "None" }, interface_values, device_id, MainForm.MASTER_ID_INTERFACE_MASK, 6);
            Fill_Field(HW_ID_comboBox, new string[] { "Pilot", "ASD", "FlexASD 40/60", "FlexASD 40/55", "FlexASD 80/160", "None" }, hw_id_values, device_id, MainForm.MASTER_ID_HW_TYPE_MASK, 9);
            Fill_Field(DEFAULT_CONFIG_comboBox, new string[] { "I-Mode Only", "Standard", "V-Mode Only", "None" }, default_config_values, device_id, MainForm.MASTER_ID_DEFAULT_CONFIG_MASK, 16);

            // Hooked only after the fields are shown, so that opening leaves the ID as read.
            VOUT_comboBox.SelectedIndexChanged += Build_Device_ID;
            VIN_comboBox.SelectedIndexChanged += Build_Device_ID;
            INTERFACE_comboBox.SelectedIndexChanged += Build_Device_ID;
            HW_ID_comboBox.SelectedIndexChanged += Build_Device_ID;
            DEFAULT_CONFIG_comboBox.SelectedIndexChanged += Build_Device_ID;
        }

        /// <summary>
        /// Selects the entry whose value the field holds in device_id, none if no entry matches.
        /// The module dialog shares it.
        /// </summary>
        internal static void Fill_Field(ComboBox box, string[] names, uint[] values, uint device_id, uint mask, int shift)
        {
            box.Items.AddRange(names);
            box.SelectedIndex = Array.IndexOf(values, (device_id & mask) >> shift);
        }

        /// <summary>
        /// A field with no entry selected keeps its bits of the ID the dialog opened with.
        /// </summary>
        internal static uint Field(ComboBox box, uint[] values, uint device_id, uint mask, int shift)
        {
            if (box.SelectedIndex < 0) return device_id & mask;
            return (values[box.SelectedIndex] << shift) & mask;
        }

        private void Build_Device_ID(object sender, EventArgs e)
        {
            New_ASD_Device_ID_textBox.Text = Convert.ToString(Field(VOUT_comboBox, vout_values, device_id, MainForm.MASTER_ID_VOUT_MASK, 0)
                | Field(VIN_comboBox, vin_values, device_id, MainForm.MASTER_ID_VIN_MASK, 4)
                | Field(INTERFACE_comboBox, interface_values, device_id, MainForm.MASTER_ID_INTERFACE_MASK, 6)
                | Field(HW_ID_comboBox, hw_id_values, device_id, MainForm.MASTER_ID_HW_TYPE_MASK, 9)
                | Field(DEFAULT_CONFIG_comboBox, default_config_values, device_id, MainForm.MASTER_ID_DEFAULT_CONFIG_MASK, 16));
        }

        /// <summary>
        /// Writes the serial number and device ID to the master. Write_Serial_Device leaves them in
        /// serial_read and ID_read when the unit echoes them, and zeros otherwise; a failed write
        /// is reported and the dialog stays open.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            if (Write_Serial_And_ID(Serial_textBox.Text, New_ASD_Device_ID_textBox.Text, can_id, update_asd_device_ID)) this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The write of both serial dialogs: true when the unit at can_id took the serial number
        /// and device ID, which MainForm then keeps as its comments describe.
        /// </summary>
        internal static bool Write_Serial_And_ID(string serial_text, string device_id_text, int can_id, bool update_asd_device_ID)
        {
            uint serial, new_device_id;
            if (!uint.TryParse(serial_text.Trim(), out serial) || serial == 0)
            {
                MessageBox.Show("Invalid serial number: " + serial_text);
                return false;
            }
            if (!uint.TryParse(device_id_text.Trim(), out new_device_id) || new_device_id == 0)
            {
                MessageBox.Show("Invalid device ID: " + device_id_text);
                return false;
            }

            Program.main_form.Write_Serial_Device(new_device_id, serial, can_id);
            if (Program.main_form.ID_read != new_device_id)
            {
                MessageBox.Show("Serial number and device ID write failed");
                return false;
            }

            Program.main_form.DeviceID_texBox.Text = Convert.ToString(new_device_id);
            Program.main_form.New_ASD_Serial_Num = serial;
            Program.main_form.New_ASD_Device_ID = new_device_id;
            if (update_asd_device_ID) Program.main_form.Update_ASD_Device_ID = true;
            return true;
        }
    }
}
