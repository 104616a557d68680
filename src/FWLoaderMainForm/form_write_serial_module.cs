using System;
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_write_serial_module : Form
    {
        int can_id;
        uint device_id;
        bool update_asd_device_ID;
        uint[] vout_values, vin_values, hw_id_values;

        /// <summary>
        /// Shows the serial number and device ID of the module at can_id. Each combo box shows one
        /// field of the ID; choosing in any of them rebuilds the ID from the fields alone, and the
        /// ID box can also be typed. update_asd_device_ID false (the Create Device ID button, which
        /// reruns step 2 with the new ID itself) leaves Update_ASD_Device_ID as it is.
        /// </summary>
        public form_write_serial_module(int can_id, uint serial, uint device_id, bool update_asd_device_ID = true)
        {
            InitializeComponent();

            this.can_id = can_id;
            this.device_id = device_id;
            this.update_asd_device_ID = update_asd_device_ID;
            this.Text = "Module Serial Number and Device ID, Address_ID: " + String.Format("0x{0:X3}", can_id);
            Serial_textBox.Text = Convert.ToString(serial);
            New_ASD_Device_ID_textBox.Text = Convert.ToString(device_id);

            MainForm m = Program.main_form;
            vout_values = new uint[] { m.VOUT_40V, m.VOUT_55V, m.VOUT_60V, m.VOUT_80V, m.VOUT_160V, m.VOUT_None };
            vin_values = new uint[] { m.VIN_WR, m.VIN_400V, m.VIN_480V, m.VIN_None };
            hw_id_values = new uint[] { m.HW_ID_Pilot, m.HW_ID_ASD, m.HW_ID_FLEX_ASD40_60, m.HW_ID_FLEX_ASD40_55, m.HW_ID_FLEX_ASD80_160, m.HW_ID_None };
            form_write_serial_master.Fill_Field(VOUT_comboBox, new string[] { "40V", "55V", "60V", "80V", "160V", "None" }, vout_values, device_id, MainForm.MODULE_ID_VOUT_MASK, 0);
            form_write_serial_master.Fill_Field(VIN_comboBox, new string[] { "Wide Range", "400V", "480V", "None" }, vin_values, device_id, MainForm.MODULE_ID_VIN_MASK, 4);
            form_write_serial_master.Fill_Field(HW_ID_comboBox, new string[] { "Pilot", "ASD", "FlexASD 40/60", "FlexASD 40/55", "FlexASD 80/160", "None" }, hw_id_values, device_id, MainForm.MODULE_ID_HW_TYPE_MASK, 6);

            // Hooked only after the fields are shown, so that opening leaves the ID as read.
            VOUT_comboBox.SelectedIndexChanged += Build_Device_ID;
            VIN_comboBox.SelectedIndexChanged += Build_Device_ID;
            HW_ID_comboBox.SelectedIndexChanged += Build_Device_ID;
        }

        private void Build_Device_ID(object sender, EventArgs e)
        {
            New_ASD_Device_ID_textBox.Text = Convert.ToString(form_write_serial_master.Field(VOUT_comboBox, vout_values, device_id, MainForm.MODULE_ID_VOUT_MASK, 0)
                | form_write_serial_master.Field(VIN_comboBox, vin_values, device_id, MainForm.MODULE_ID_VIN_MASK, 4)
                | form_write_serial_master.Field(HW_ID_comboBox, hw_id_values, device_id, MainForm.MODULE_ID_HW_TYPE_MASK, 6));
        }

        /// <summary>
        /// Writes the serial number and device ID to the module, as the master dialog does.
        /// </summary>
        private void ok_button_Click(object sender, EventArgs e)
        {
            if (form_write_serial_master.Write_Serial_And_ID(Serial_textBox.Text, New_ASD_Device_ID_textBox.Text, can_id, update_asd_device_ID)) this.DialogResult = DialogResult.OK;
        }
    }
}
