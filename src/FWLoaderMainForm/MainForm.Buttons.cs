/*
 * Runs the main form's button and menu handlers for a firmware loader that reaches master and
 * module devices over a USB adapter, a serial RS422/RS485 port or Ethernet. Most device handlers
 * follow one pattern: they disable the buttons, connect through SetInterface when no interface is
 * up, and read a CAN ID range from the text boxes. They shift that range into the master address
 * range when Master is selected, act on each address, log any exception and re-enable the buttons.
 * The shared fields new_device_ID_to_wirte, currentWritePage and Update_ASD_Device_ID carry state
 * from a handler into the device routines. The serial-writing handlers chain into step 2 through
 * PerformClick; other handlers build firmware images with an external converter, show versions,
 * toggle the advanced view and release the connection on close.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace FWLoaderMainForm
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Step 2 writes defaults and calibration constants to every device in the entered CAN ID
        /// range. For Flex ASD masters it writes two EEPROM pages, each with its own calibration
        /// ID. On success it marks the device with FLAG_FW_STATUS_2.
        /// </summary>
        private void step2_button_Click(object sender, EventArgs e)
        {
            // The device status scan runs here only when the public folder is absent. It scans the
            // master range (256) or the module range (0), depending on the radio button.
            if (public_folder_exists == false)
            {
                if (Master_radioButton.Checked)
                    Look_For_All_Device_Status(256);
                else
                    Look_For_All_Device_Status(0);
            }
            // Buttons are disabled for the whole run. Every exit path below re-enables them,
            // including the cancel returns, because those returns skip the final ButtonsEnable
            // call.
            ButtonsEnable(this, false, ((Button)sender).Text);
            Update_ASD_Device_ID = false;
            // Writes start on the first EEPROM page. The Flex ASD branch switches to the second
            // page partway through each device.
            currentWritePage = EEPROMPages.First;
            try
            {
                if (!interface_connected)
                {
                    // SetInterface returns the connection flag. False means the user cancelled or
                    // the connection failed, so the update is abandoned.
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        ButtonsEnable(this, true, ((Button)sender).Text);
                        return;
                    }
                }
                master_active_exist = false;
                int i, initCanId, endCanId;
                // Non-numeric text makes Convert.ToInt32 throw. The catch below logs the
                // exception, so the loop never starts.
                initCanId = Convert.ToInt32(InitCAN_IDtextBox.Text);
                endCanId = Convert.ToInt32(EndCAN_IDtextBox.Text);
                // A valid range needs 1 <= init <= end <= MAX_NUMBER_OF_DEVICES. Any other range
                // returns silently with nothing logged, and the finally block still clears
                // new_device_ID_to_wirte.
                if (initCanId <= 0 || endCanId > MAX_NUMBER_OF_DEVICES || initCanId > endCanId)
                {
                    ButtonsEnable(this, true, ((Button)sender).Text);
                    return; // Cancel
                }
                int adress_id;
                string calPath;
                // Calibration data is read from the shared public directory when it exists.
                // Otherwise it is read from the calibration folder under the application's startup
                // path.
                if (public_folder_exists)
                    calPath = PUBLIC_CALIBRATION_DIRECTORY;
                else
                    calPath = Application.StartupPath + LOCAL_CALIBRATION_DIRECTORY;
                if (Master_radioButton.Checked)
                    this.calibration_upd_constant = new calibration("master", calPath);
                else
                    this.calibration_upd_constant = new calibration("module", calPath);
                // Masters sit above the module addresses: 254 higher over Ethernet and 256 higher
                // otherwise. For example, an entered range 1..3 becomes 257..259 over CAN and
                // 255..257 over Ethernet. The text boxes keep the unshifted numbers.
                if ((Master_radioButton.Checked == true) && (ethernet_interface == true))
                {
                    initCanId += 254;
                    endCanId += 254;
                }
                else if (Master_radioButton.Checked == true)
                {
                    initCanId += 256;
                    endCanId += 256;
                }
                for (i = initCanId; i <= endCanId; i++)
                {
                    // The address is logged in hex with three digits. For example, address 257
                    // prints as 0x101.
                    Show_and_Save_Log("\r\nUpdating defaults and calibration for Address_ID: " + String.Format("0x{0:X3}", i) + "\r\n", true);
                    // Both values are cleared before each read, so a value left from the previous
                    // address is never reused. Only a nonzero serial_read after Read_Serial_Device
                    // leads to a write for this address.
                    serial_read = 0;
                    ID_read = 0;
                    adress_id = i;
                    Read_Serial_Device(adress_id, false);
                    if (serial_read != 0)
                    {
                        // A device ID just written by the serial-writing handlers replaces the one
                        // read back from the device. This lets the constants match the new ID
                        // before the device is rebooted.
                        if (new_device_ID_to_wirte != 0)
                            ID_read = new_device_ID_to_wirte;
                        // A master is handled as a Flex ASD when its device type ranks above
                        // Master, or when last_version_master is at least FLEXASD_VERSION_LOW. A
                        // module always takes the single-write branch.
                        if ((Master_radioButton.Checked == true) && (GetDeviceType(ID_read) > DeviceType.Master || last_version_master >= FLEXASD_VERSION_LOW)) // Flex ASD
                        {
                            currentWritePage = EEPROMPages.First;
                            // The calibration ID keeps the device ID with its low four bits
                            // cleared and adds a voltage constant. For example, an ID ending in
                            // hex 7 becomes one ending in hex 0, plus VOUT_40V or VOUT_80V, for
                            // page one.
                            if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD40)
                                flex_asd_db_cal_ID = (ID_read & 0xFFFFFFF0) + VOUT_40V;
                            else
                                flex_asd_db_cal_ID = (ID_read & 0xFFFFFFF0) + VOUT_80V;
                            // A failed page is logged but does not stop the second page or the
                            // next address. Only a successful page sets the status flag.
                            if (calibration_upd_constant.Update_Defaults(adress_id, serial_read, flex_asd_db_cal_ID) == false)
                            {
                                Show_and_Save_Log("Update defaults and calibration incomplete\r\n", true);
                            }
                            else
                            {
                                Write_Flags_Fw_Update_Status(adress_id, FLAG_FW_STATUS_2);
                            }

                            // The second page takes its calibration ID from the 60 V, 55 V or 160
                            // V constant. Any Flex type other than FlexASD60 or FlexASD55 gets
                            // VOUT_160V.
                            currentWritePage = EEPROMPages.Second;
                            if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD60)
                                flex_asd_db_cal_ID = (ID_read & 0xFFFFFFF0) + VOUT_60V;
                            else
                                if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD55)
                                flex_asd_db_cal_ID = (ID_read & 0xFFFFFFF0) + VOUT_55V;
                            else
                                flex_asd_db_cal_ID = (ID_read & 0xFFFFFFF0) + VOUT_160V;
                            if (calibration_upd_constant.Update_Defaults(adress_id, serial_read, flex_asd_db_cal_ID) == false)
                            {
                                Show_and_Save_Log("Update defaults and calibration incomplete\r\n", true);
                            }
                            else
                            {
                                Write_Flags_Fw_Update_Status(adress_id, FLAG_FW_STATUS_2);
                            }
                        }
                        else
                        {
                            // Non-Flex devices get one write that uses the device ID itself as the
                            // calibration ID.
                            if (calibration_upd_constant.Update_Defaults(adress_id, serial_read, ID_read) == false)
                            {
                                Show_and_Save_Log("Update defaults and calibration incomplete\r\n", true);
                            }
                            else
                            {
                                Write_Flags_Fw_Update_Status(adress_id, FLAG_FW_STATUS_2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole range, not just the current address. Only the
                // message is logged.
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            finally
            {
                // new_device_ID_to_wirte is cleared on every exit, so an override set by a
                // serial-writing handler applies to this single step 2 run only.
                new_device_ID_to_wirte = 0;
            }
            ButtonsEnable(this, true, ((Button)sender).Text);

        }

        /// <summary>
        /// Step 3 runs Step3 for each address in the entered range. It uses the same range checks
        /// and the same master offset as step 2.
        /// </summary>
        private void step3_button_Click(object sender, EventArgs e)
        {
            ButtonsEnable(this, false, ((Button)sender).Text);
            try
            {
                // master_active_exist is cleared before each run, the same as in step 2.
                master_active_exist = false;
                if (!interface_connected)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        ButtonsEnable(this, true, ((Button)sender).Text);
                        return;
                    }
                }
                // DoEvents lets the form repaint after any connection dialogs closed, before the
                // loop blocks the UI thread.
                Application.DoEvents();
                int i, initCanId, endCanId;
                initCanId = Convert.ToInt32(InitCAN_IDtextBox.Text);
                endCanId = Convert.ToInt32(EndCAN_IDtextBox.Text);
                // An invalid range returns silently, the same as in step 2.
                if (initCanId <= 0 || endCanId > MAX_NUMBER_OF_DEVICES || initCanId > endCanId)
                {
                    ButtonsEnable(this, true, ((Button)sender).Text);
                    return; // Cacnel
                }
                if ((Master_radioButton.Checked == true) && (ethernet_interface == true))
                {
                    initCanId += 254;
                    endCanId += 254;
                }
                else if (Master_radioButton.Checked == true)
                {
                    initCanId += 256;
                    endCanId += 256;
                }
                for (i = initCanId; i <= endCanId; i++)
                {
                    // Each device gets a 50 ms pause before Step3. This blocks the UI thread, so a
                    // range of n devices waits at least n × 50 ms.
                    System.Threading.Thread.Sleep(50);
                    Step3(i);
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            ButtonsEnable(this, true, ((Button)sender).Text);
        }

        /// <summary>
        /// Reads the version of the module and master firmware images and shows them in the About
        /// box. Each image is processed with about_form_flag set, and its version is taken from
        /// version_temp.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int module_new_version = 0, master_new_version = 0;
            about_form_flag = true;
            openFileDialog1.InitialDirectory = Application.StartupPath + "\\Module Firmware\\";
            // FileName is the .a00 image under the firmware folder. Cutting SafeFileName off the
            // end leaves that folder, which becomes the current directory while ProcessDataArchive
            // runs.
            openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
            System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
            this.ProcessDataArchive();
            // version_temp is read right after each ProcessDataArchive call, because the next call
            // overwrites it.
            module_new_version = version_temp;
            openFileDialog1.InitialDirectory = Application.StartupPath + "\\Master Firmware\\";
            openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + master_main_file_name + ".a00";
            System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
            this.ProcessDataArchive();
            master_new_version = version_temp;
            form_about = new AboutBox1(module_new_version, master_new_version);
            form_about.Show();
            // The master image is processed second. Reprocessing the module image when Module is
            // selected means the last image processed matches the selected device type either way.
            if (Module_radioButton.Checked)
            {
                openFileDialog1.InitialDirectory = Application.StartupPath + "\\Module Firmware\\";
                openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
                System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                this.ProcessDataArchive();
            }
            // about_form_flag is reset only on a normal return. An exception thrown above leaves
            // it set.
            about_form_flag = false;
        }

        /// <summary>
        /// The menu item's own text is the toggle state. "Show Advanced" reveals the advanced
        /// groups, enlarges the window and turns on debug logging; any other text reverses all
        /// three.
        /// </summary>
        private void showAdvancedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (showAdvancedToolStripMenuItem.Text == "Show Advanced")
            {
                // Show
                Advanced_Tools_groupBox.Visible = true;
                // The form grows to 820×640 to fit the advanced groups. Hiding them shrinks it
                // back to 660×460 below.
                Form.ActiveForm.Size = new Size(820, 640);
                Check_Status_groupBox.Visible = true;
                Load_File_button.Visible = true;
                Manual_Update_groupBox.Visible = true;
                Last_Versions_groupBox.Visible = true;
                Include_in_update_groupBox.Visible = true;
                disconnect_button.Visible = true;

                showAdvancedToolStripMenuItem.Text = "Hide Advanced";
                // show_debug_messages is the flag several handlers pass to Show_and_Save_Log, so
                // their detail messages follow this toggle.
                show_debug_messages = true;
            }
            else
            {
                // Hide
                Advanced_Tools_groupBox.Visible = false;
                Form.ActiveForm.Size = new Size(660, 460);
                Check_Status_groupBox.Visible = false;
                Load_File_button.Visible = false;
                Manual_Update_groupBox.Visible = false;
                Last_Versions_groupBox.Visible = false;
                Include_in_update_groupBox.Visible = false;
                disconnect_button.Visible = false;

                showAdvancedToolStripMenuItem.Text = "Show Advanced";
                show_debug_messages = false;
            }

        }

        private void Clear_Log_button_Click(object sender, EventArgs e)
        {
            // Clearing the log changes its line count, so source_TextChanged runs and records the
            // new count.
            source.Text = "";
        }

        /// <summary>
        /// Shows the interface chooser, then the settings dialogs for the chosen protocol, and
        /// connects on OK. It returns interface_connected as it stands afterwards. After a cancel
        /// or a logged exception, the result is whatever connection state already existed.
        /// </summary>
        public bool SetInterface()
        {
            try
            {
                form_Int = new form_Interface();

                if (form_Int.ShowDialog() == DialogResult.OK)
                {
                    // protocol is read after the chooser closes. 0 connects over USB straight
                    // away, 1 asks for serial port settings first, and 2 or 3 ask for Ethernet
                    // settings and then a Modbus address.
                    if (protocol == 0) // USB port
                    {
                        this.Procedure_Connect_Disconnect(true);
                    }
                    else if (protocol == 1) // RS422 /  RS485
                    {
                        // A serial settings dialog that is already open is not opened again. In
                        // that case nothing connects and no message is logged.
                        if (form_ss == null || !form_ss.Visible)
                        {
                            this.changingSettings = true;

                            form_ss = new form_SerialCOMSettings();
                            if (form_ss.ShowDialog() == DialogResult.OK)
                            {
                                this.Procedure_Connect_Disconnect(true);
                            }
                            else Show_and_Save_Log("Cancel Setting \r\n", true);
                        }
                    }
                    // This check is a separate if rather than an else if, but protocol values 0
                    // and 1 never match it, so only one branch runs.
                    if ((protocol == 2) || (protocol == 3)) // Ethernet
                    {
                        if (form_es == null || !form_es.Visible)
                        {
                            changingSettings = true;
                            form_es = new form_EthernetSettings();
                            if (form_es.ShowDialog() == DialogResult.OK)
                            {
                                form_mdbus_addr = new form_modbus_address();
                                // The Ethernet path needs OK on both dialogs. Cancelling either
                                // dialog logs the cancel and leaves the interface unconnected.
                                if (form_mdbus_addr.ShowDialog() == DialogResult.OK)
                                {
                                    this.Procedure_Connect_Disconnect(true);
                                }
                                else Show_and_Save_Log("Cancel interface setting \r\n", true);
                            }
                            else
                            {
                                Show_and_Save_Log("Cancel interface setting \r\n", true);
                            }

                        }
                    }
                }
                else
                {
                    Show_and_Save_Log("Cancel Setting \r\n", true);
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            // A caller that gets false treats it as a cancel. The handlers above then re-enable
            // their buttons and return.
            return interface_connected;
        }

        private void interfaceSettingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item only opens the dialogs. It ignores the result, because no device work
            // follows.
            SetInterface();
        }

        private void catchBootMenuToolStripMenuItem_Click(object sender, EventArgs e)
        {
            form_catch_boot = new Form_Catch_Boot();
            // The boot-catching form is modal, so the main form waits until it closes.
            form_catch_boot.ShowDialog();
        }

        /// <summary>
        /// Converts a compiled .out file into .a00 and .a10 firmware images with the bundled
        /// hex2000.exe converter. It installs the images in the master or module firmware folder,
        /// records the latest version, and shows the new version number.
        /// </summary>
        private void generate_file_button_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty last_directory starts the dialog in the public firmware folder, or in
                // the startup folder when there is no public folder. A remembered directory that
                // no longer exists falls back to the startup folder.
                if (last_directory.Length == 0)
                {
                    if (public_folder_exists)
                    {
                        last_directory = PUBLIC_FIRMWARE_DIRECTORY;
                    }
                    else
                    {
                        last_directory = Application.StartupPath;
                    }
                }
                else if (PathExists(last_directory) == false)
                {
                    last_directory = Application.StartupPath;
                }
                // The converter must sit next to the application. Without it, a message box is
                // shown and nothing else happens.
                if (System.IO.File.Exists(Application.StartupPath + "\\hex2000.exe") == false)
                {
                    MessageBox.Show("This application is not available: " + Application.StartupPath + "\\hex2000.exe");
                    return;
                }


                openFileDialog1.FileName = "SSG*.out";
                openFileDialog1.InitialDirectory = last_directory;
                openFileDialog1.Filter = "out files (*.out)|*.out|All files (*.*)|*.*";

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    System.IO.FileInfo out_file = new FileInfo(openFileDialog1.FileName);
                    last_directory = out_file.DirectoryName;
                    // The file type is chosen by name. A name containing "SSG_master" is a master
                    // image, and otherwise one containing "SSG_module" is a module image. The main
                    // file name is the file name with ".out" removed, so "SSG_master_x.out" gives
                    // "SSG_master_x".
                    if (out_file.Name.Contains("SSG_master") && out_file.Name.Contains(".out") == true)
                    {
                        master_main_file_name = out_file.Name.Replace(".out", "");
                    }
                    else if (out_file.Name.Contains("SSG_module") && out_file.Name.Contains(".out") == true)
                    {
                        module_main_file_name = out_file.Name.Replace(".out", "");
                    }

                    // This path has no drive letter, so it resolves against the root of the
                    // current drive. Both branches end with the tempHex2000 folder existing, and
                    // tempdir pointing to it with a trailing backslash.
                    string tempdir = "\\documents\\SSG";
                    if (System.IO.Directory.Exists(tempdir) == false)
                    {
                        System.IO.Directory.CreateDirectory(tempdir);
                        tempdir = "\\documents\\SSG\\tempHex2000\\";
                        if (System.IO.Directory.Exists(tempdir) == false)
                        {
                            System.IO.Directory.CreateDirectory(tempdir);
                        }
                    }
                    else
                    {
                        tempdir = "\\documents\\SSG\\tempHex2000\\";
                        if (System.IO.Directory.Exists(tempdir) == false)
                        {
                            System.IO.Directory.CreateDirectory(tempdir);
                        }
                    }
                    // The converter and the .out file are copied into the temporary folder, and
                    // that folder becomes the current directory, so the converter works on local
                    // copies.
                    System.IO.File.Copy(Application.StartupPath + "\\hex2000.exe", tempdir + "hex2000.exe", true);
                    System.IO.Directory.SetCurrentDirectory(tempdir);
                    if (out_file.Name.Contains("SSG_master") && out_file.Name.Contains(".out") == true)
                    {
                        System.IO.File.Copy(openFileDialog1.FileName, tempdir + master_main_file_name + ".out", true);
                        // The converter is awaited, so its .a00 and .a10 outputs are complete
                        // before they are copied; a missing output throws into the catch.
                        System.Diagnostics.Process.Start(tempdir + "hex2000.exe", "\"" + tempdir + master_main_file_name + ".out\" -gpio16 -a").WaitForExit();
                    }
                    else if (out_file.Name.Contains("SSG_module") && out_file.Name.Contains(".out") == true)
                    {
                        System.IO.File.Copy(openFileDialog1.FileName, tempdir + module_main_file_name + ".out", true);
                        System.Diagnostics.Process.Start(tempdir + "hex2000.exe", "\"" + tempdir + module_main_file_name + ".out\" -gpio16 -a").WaitForExit();
                    }
                    else
                    {
                        // A name that matches neither pattern returns after the converter was
                        // already copied. The main file names are left unchanged.
                        Show_and_Save_Log("\r\nThe file name should contain either \"SSG_master\" or \"SSG_module\", and \".out\" as parts of its file name \r\n", true);
                        return;
                    }

                    // After the converter exits, the handler waits another 400 ms before its
                    // outputs are copied.
                    System.Threading.Thread.Sleep(400);
                    // Images go first to the firmware folders under the startup path, overwriting
                    // any earlier copies.
                    string tempdir2 = Application.StartupPath;

                    if (out_file.Name.Contains("SSG_master") && out_file.Name.Contains(".out") == true)
                    {
                        System.IO.File.Copy(tempdir + master_main_file_name + ".a00", tempdir2 + "\\Master Firmware\\" + master_main_file_name + ".a00", true);
                        System.IO.File.Copy(tempdir + master_main_file_name + ".a10", tempdir2 + "\\Master Firmware\\" + master_main_file_name + ".a10", true);
                        // Strips 13 characters from the startup path to reach a parent folder. The
                        // images are copied there as well only when that folder ends in "\Load"
                        // followed by one more character; a path too short for that is skipped.
                        tempdir2 = tempdir2.Substring(0, Math.Max(Application.StartupPath.Length - 13, 0));
                        if (tempdir2.Length >= 6 && tempdir2.Substring(tempdir2.Length - 6, 5) == "\\Load")
                        {
                            System.IO.File.Copy(tempdir + master_main_file_name + ".a00", tempdir2 + "\\Master Firmware\\" + master_main_file_name + ".a00", true);
                            System.IO.File.Copy(tempdir + master_main_file_name + ".a10", tempdir2 + "\\Master Firmware\\" + master_main_file_name + ".a10", true);
                        }
                        // The version record is updated from the selected .out file's path, not
                        // from the generated images.
                        file_version_control.Update_Latest_Versions_File("master firmware", openFileDialog1.FileName);
                    }
                    else if (out_file.Name.Contains("SSG_module") && out_file.Name.Contains(".out") == true)
                    {
                        System.IO.File.Copy(tempdir + module_main_file_name + ".a00", tempdir2 + "\\Module Firmware\\" + module_main_file_name + ".a00", true);
                        System.IO.File.Copy(tempdir + module_main_file_name + ".a10", tempdir2 + "\\Module Firmware\\" + module_main_file_name + ".a10", true);
                        tempdir2 = tempdir2.Substring(0, Math.Max(Application.StartupPath.Length - 13, 0));
                        if (tempdir2.Length >= 6 && tempdir2.Substring(tempdir2.Length - 6, 5) == "\\Load")
                        {
                            System.IO.File.Copy(tempdir + module_main_file_name + ".a00", tempdir2 + "\\Module Firmware\\" + module_main_file_name + ".a00", true);
                            System.IO.File.Copy(tempdir + module_main_file_name + ".a10", tempdir2 + "\\Module Firmware\\" + module_main_file_name + ".a10", true);
                        }
                        file_version_control.Update_Latest_Versions_File("module firmware", openFileDialog1.FileName);
                    }

                    if (out_file.Name.Contains("SSG_master") && out_file.Name.Contains(".out") == true)
                    {
                        // The fresh .a00 image is processed the same way as in the About handler,
                        // so version_temp holds its version. The version is shown as thousandths;
                        // for example, 1234 appears as 1.234.
                        about_form_flag = true;
                        openFileDialog1.InitialDirectory = Application.StartupPath + "\\Master Firmware\\";
                        openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + master_main_file_name + ".a00";
                        System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                        ProcessDataArchive();
                        Version_Master_textBox.Text = String.Format("{0:0.000}", version_temp / 1000.0);
                        about_form_flag = false;
                        Show_and_Save_Log("\r\nThe files (*a00 *a10) for master were generated.\r\n", true);
                    }
                    else if (out_file.Name.Contains("SSG_module") && out_file.Name.Contains(".out") == true)
                    {
                        about_form_flag = true;
                        openFileDialog1.InitialDirectory = Application.StartupPath + "\\Module Firmware\\";
                        openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
                        System.IO.Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                        ProcessDataArchive();
                        Version_Module_textBox.Text = string.Format("{0:0.000}", version_temp / 1000.0);
                        about_form_flag = false;
                        Show_and_Save_Log("\r\nThe files (*a00 *a10) for module were generated.\r\n", true);
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure anywhere, such as a missing converter output or a failed copy, stops
                // the remaining steps and is only logged.
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
        }

        /// <summary>
        /// Disconnects only when an interface is up; otherwise it logs that the interface is
        /// already disconnected.
        /// </summary>
        private void disconnect_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (interface_connected)
                {
                    this.Connect_Disconnect_To_Interface(false);
                    // Moving the caret to the start of the log, then running DoEvents, lets the
                    // form refresh before the handler returns.
                    source.Select(0, 0);
                    Application.DoEvents();
                }
                else
                    Show_and_Save_Log("\r\nThe interface is disconnected\r\n", true);
            }
            catch (Exception e1)
            {
                Show_and_Save_Log("\r\n" + e1.Message + "\r\n", true);
            }
        }

        /// <summary>
        /// Lists the connected masters and then the connected modules, logging how many of each
        /// were found.
        /// </summary>
        private void button_status_Click(object sender, EventArgs e)
        {
            ButtonsEnable(this, false, ((Button)sender).Text);
            try
            {
                if (!interface_connected)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        ButtonsEnable(this, true, ((Button)sender).Text);
                        return; // cancel
                    }
                }
                // CAN_ID is set to 257, the first master address over CAN, before the scans run.
                CAN_ID = 257;

                Show_and_Save_Log("\r\nSearching for connected devices...\r\n", true);
                Application.DoEvents();
                // The master range (256) is scanned twice, and only the second scan's count is
                // used.
                int devices_found = this.Read_All_Device_Status_Only(256);
                devices_found = this.Read_All_Device_Status_Only(256);

                if (devices_found == 0) Show_and_Save_Log("No master found\r\n", true);
                else
                {
                    if (devices_found > 1) Show_and_Save_Log("\r\nFound masters:\r\n", true);
                    else Show_and_Save_Log("\r\nFound master:\r\n", true);
                    // Show_Info_Devices_Detected receives only the count; it is called once for
                    // masters and once for modules.
                    Show_Info_Devices_Detected(devices_found);
                }

                // The module range (0) is scanned twice the same way; its count replaces the
                // master count.
                devices_found = this.Read_All_Device_Status_Only(0);
                devices_found = this.Read_All_Device_Status_Only(0);

                if (devices_found == 0) Show_and_Save_Log("No module found\r\n", true);
                else
                {
                    if (devices_found > 1) Show_and_Save_Log("\r\nFound modules:\r\n", true);
                    else Show_and_Save_Log("\r\nFound module:\r\n", true);
                    Show_Info_Devices_Detected(devices_found);
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            // The serial-number status label is cleared after every run, whether the scans
            // succeeded or not.
            toolStripStatus_SN_Label.Text = "";
            ButtonsEnable(this, true, ((Button)sender).Text);
        }

        /// <summary>
        /// Writes a new serial number and device ID to one device through the master or module
        /// writing form. It can then rerun step 2 so the constants follow the new ID.
        /// </summary>
        private void Create_Device_ID_button_Click(object sender, EventArgs e)
        {
            ButtonsEnable(this, false, ((Button)sender).Text);
            try
            {
                if (!interface_connected)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        ButtonsEnable(this, true, ((Button)sender).Text);
                        return;
                    }
                }
                int local_canId;
                uint serial_number;
                // TryParse leaves 0 on bad input. A zero CAN ID is not rejected here, but a zero
                // or unparsable serial number is.
                int.TryParse(Local_CAN_ID_textBox.Text, out local_canId);
                uint.TryParse(Serial_textBox.Text, out serial_number);
                // User_Update_ASD_Device_ID stays set while the writing form and any chained step
                // 2 run. The finally block clears it.
                User_Update_ASD_Device_ID = true;
                if (serial_number == 0)
                {
                    Show_and_Save_Log("\r\nInvalid serial number value\r\n", true);
                    ButtonsEnable(this, true, ((Button)sender).Text);
                    return; // cancel
                }
                if (Master_radioButton.Checked)
                {
                    // Only the Master branch adds the address offset: 254 over Ethernet and 256
                    // otherwise. The module branch below passes the entered CAN ID unchanged.
                    if ((Master_radioButton.Checked == true) && (ethernet_interface == true))
                    {
                        local_canId += 254;
                    }
                    else if (Master_radioButton.Checked == true)
                    {
                        local_canId += 256;
                    }
                    // Convert.ToUInt32 throws on empty or non-numeric serial or device ID text,
                    // which ends the handler in the catch.
                    form_master_id = new form_write_serial_master(local_canId, Convert.ToUInt32(Serial_textBox.Text), Convert.ToUInt32(DeviceID_texBox.Text), false);
                    if (form_master_id.ShowDialog() == DialogResult.OK)
                    {
                        new_device_ID_to_wirte = 0;
                        if (MessageBox.Show(String.Format("Do you want to update the constants that are associated with the new ID?\r\n"),
                                                    "Confirm Selection", MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.Yes)
                        {
                            // The step 2 range becomes the single unshifted CAN ID, because step 2
                            // applies the master offset itself. The range boxes keep this single
                            // value afterwards.
                            InitCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            EndCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            // The new ID is stored just before the chained step 2 runs, and that
                            // run uses it in place of the ID read from the device. Step 2's own
                            // finally clears it again.
                            uint.TryParse(DeviceID_texBox.Text, out new_device_ID_to_wirte);
                            // Button.PerformClick raises Click only for a button that can be
                            // selected, so step 2 is enabled first. The serial read that follows
                            // shows the updated values.
                            step2_button.Enabled = true;
                            step2_button.PerformClick();
                            GetDeviceSerial_button.PerformClick();
                        }
                    }
                }
                else
                {
                    // The module writing form receives the entered CAN ID without any offset.
                    form_module_id = new form_write_serial_module(local_canId, Convert.ToUInt32(Serial_textBox.Text), Convert.ToUInt32(DeviceID_texBox.Text), false);
                    if (form_module_id.ShowDialog() == DialogResult.OK)
                    {
                        new_device_ID_to_wirte = 0;
                        if (MessageBox.Show(String.Format("Do you want to update the constants that are associated with the new ID?\r\n"),
                                                    "Confirm Selection", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            InitCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            EndCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            uint.TryParse(DeviceID_texBox.Text, out new_device_ID_to_wirte);
                            step2_button.Enabled = true;
                            step2_button.PerformClick();
                            GetDeviceSerial_button.PerformClick();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            finally
            {
                // Both the ID override and the user-update flag are cleared on every exit,
                // including the cancel returns.
                new_device_ID_to_wirte = 0;
                User_Update_ASD_Device_ID = false;
            }
            toolStripStatus_SN_Label.Text = "";
            ButtonsEnable(this, true, ((Button)sender).Text);
        }

        /// <summary>
        /// Saves the log window's text to a file the user picks.
        /// </summary>
        private void save_screen_button_Click(object sender, EventArgs e)
        {
            try
            {
                saveFileDialog1.Filter = "|*.txt";
                saveFileDialog1.Title = "Save an text File";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    if (saveFileDialog1.FileName != "")
                    {
                        using (StreamWriter w = new System.IO.StreamWriter(saveFileDialog1.FileName))
                        {
                            // WriteLine adds one line break after the log text. The using block
                            // closes the writer even when writing fails.
                            w.WriteLine(source.Text);
                            w.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
        }

        /// <summary>
        /// Scrolls the log to its end only when the number of lines changed. Edits that keep the
        /// line count leave the view where it is.
        /// </summary>
        private void source_TextChanged(object sender, EventArgs e)
        {
            if (source_lines_before != source.Lines.Count())
            {
                source.SelectionStart = source.Text.Length;
                source.ScrollToCaret();
            }
            source_lines_before = source.Lines.Count();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A nonzero handle marks an open USB adapter. The working directory is set back to the
            // startup folder before that adapter is closed.
            if (handle != 0)
            {
                System.IO.Directory.SetCurrentDirectory(Application.StartupPath);
                LAWICEL.canusb_Close(handle);
            }
            // A socket error while closing is shown in a message box and does not stop the form
            // from closing.
            if (_Socket != null)
            {
                try
                {
                    _Socket.Close();
                    _Socket = null;
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    MessageBox.Show(se.Message);
                }
            }
            if (comPort != null)
            {
                // The serial port is closed and released only if it is still open; a closed port
                // object is left as it is.
                if (comPort.IsOpen)
                {
                    comPort.Close();
                    comPort = null;
                }
            }
        }


        /// <summary>
        /// Selects Module and runs the automatic update sequence on the module devices.
        /// </summary>
        private void Update_Modules_Click(object sender, EventArgs e)
        {
            this.Module_radioButton.Checked = true;
            ButtonsEnable(this, false, ((Button)sender).Text);
            Update_ASD_Device_ID = false;
            try
            {
                // Version checks against the public folder run first, and only when that folder
                // exists.
                if (public_folder_exists)
                    file_version_control.Check_Latest_Versions(master_main_file_name, module_main_file_name);
                Automatic_Sequence(sender, e);
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            ButtonsEnable(this, true, ((Button)sender).Text);
        }

        /// <summary>
        /// Selects Master and runs the automatic update sequence. Writes start on the first EEPROM
        /// page, as in step 2.
        /// </summary>
        private void Update_Master_Click(object sender, EventArgs e)
        {
            this.Master_radioButton.Checked = true;
            ButtonsEnable(this, false, ((Button)sender).Text);
            Update_ASD_Device_ID = false;
            currentWritePage = EEPROMPages.First;
            try
            {
                if (public_folder_exists)
                    file_version_control.Check_Latest_Versions(master_main_file_name, module_main_file_name);
                Automatic_Sequence(sender, e);
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            ButtonsEnable(this, true, ((Button)sender).Text);
        }

        /// <summary>
        /// Writes a serial number and device ID directly to one device after confirmation. It can
        /// then rerun step 2 for that device only.
        /// </summary>
        private void Write_New_Serial_Click(object sender, EventArgs e)
        {

            int local_canId;
            string local_initCanId, local_endCanId;
            // The original range is saved before anything changes, and the finally block restores
            // it after step 2 narrowed it to one device.
            local_initCanId = InitCAN_IDtextBox.Text;
            local_endCanId = EndCAN_IDtextBox.Text;
            try
            {
                Show_and_Save_Log("\r\n", show_debug_messages);
                int.TryParse(Local_CAN_ID_textBox.Text, out local_canId);
                // The CAN ID must be 1..MAX_NUMBER_OF_DEVICES and the device ID nonzero.
                // Unparsable device ID text throws into the catch instead of reaching this check.
                if (local_canId <= 0 ||
                    local_canId > MAX_NUMBER_OF_DEVICES ||
                    Convert.ToUInt32(DeviceID_texBox.Text) <= 0 ||
                    Convert.ToUInt32(DeviceID_texBox.Text) > UInt32.MaxValue)
                {
                    // This early return re-enables the buttons before they were ever disabled; the
                    // finally block still restores the range boxes.
                    ButtonsEnable(this, true, ((Button)sender).Text);
                    Show_and_Save_Log("Invaid device ID or CAN ID\r\n", show_debug_messages);
                    return; // Cacnel
                }
                ButtonsEnable(this, false, ((Button)sender).Text);
                if (!interface_connected)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        ButtonsEnable(this, true, ((Button)sender).Text);
                        return; // cancel
                    }
                }
                // This check is reached only with a live connection, because a failed SetInterface
                // has already returned.
                if (interface_connected == true)
                {
                    // The confirmation shows the serial number in decimal and the device ID in
                    // hex; for example, ID 255 appears as 0xFF.
                    if (MessageBox.Show(String.Format("Are you sure you want to write the following information to this device?\r\n" +
                                                    "Serial number: {0:0}\r\nDevice ID: 0x{1:X}\r\n" +
                                                    "You can only write this information after flashing the firmware",
                                                    Convert.ToUInt32(Serial_textBox.Text),
                                                    Convert.ToUInt32(DeviceID_texBox.Text)), "Confirm Selection", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        if (Master_radioButton.Checked)
                        {
                            // The same master offset as the other write paths: 254 over
                            // Ethernet and 256 otherwise.
                            local_canId += ethernet_interface ? 254 : 256;
                        }
                        // Arguments go in the order device ID, serial number, address. For a
                        // master, the address is the shifted one.
                        Write_Serial_Device(Convert.ToUInt32(DeviceID_texBox.Text), Convert.ToUInt32(Serial_textBox.Text), local_canId);
                        new_device_ID_to_wirte = 0;
                        if (MessageBox.Show(String.Format("Do you want to update the constants that are associated with the new ID?\r\n"),
                                                    "Confirm Selection", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // As in Create_Device_ID, the unshifted CAN ID becomes the
                            // single-address step 2 range, and the new ID replaces the one read
                            // from the device.
                            InitCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            EndCAN_IDtextBox.Text = Local_CAN_ID_textBox.Text;
                            uint.TryParse(DeviceID_texBox.Text, out new_device_ID_to_wirte);
                            step2_button.Enabled = true;
                            step2_button.PerformClick();
                            GetDeviceSerial_button.PerformClick();
                        }
                        // The reboot reminder goes through the debug flag, the same as the other
                        // messages in this handler.
                        Show_and_Save_Log("Please reboot the device for the change to take into effect\r\n", show_debug_messages);
                    }
                }
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            finally
            {
                // new_device_ID_to_wirte is cleared again here in case step 2 never ran. The range
                // boxes get back the values saved at entry.
                new_device_ID_to_wirte = 0;
                InitCAN_IDtextBox.Text = local_initCanId;
                EndCAN_IDtextBox.Text = local_endCanId;
                new_device_ID_to_wirte = 0;
            }
            ButtonsEnable(this, true, ((Button)sender).Text);
        }


        /// <summary>
        /// Flashes a loaded firmware file to the masters or modules. It requires that the Load File
        /// step has set flag_file_ready.
        /// </summary>
        private void Start_Manual_Uploading_button_Click(object sender, EventArgs e)
        {
            ButtonsEnable(this, false, ((Button)sender).Text);
            try
            {

                if (flag_file_ready == true)
                {
                    if (!interface_connected)
                    {
                        if (!SetInterface())
                        {
                            Show_and_Save_Log("Cancel update\r\n", true);
                            ButtonsEnable(this, true, ((Button)sender).Text);
                            return; // Cancel
                        }
                    }
                    if (Master_radioButton.Checked == true)
                    {
                        // The loaded file name must contain both the current main file name and
                        // ".a00". A module image therefore cannot be sent to masters, or the
                        // reverse.
                        if (!fileName.Text.Contains(master_main_file_name) || !fileName.Text.Contains(".a00"))
                        {
                            MessageBox.Show("The selected file is not a master firmware file: " + master_main_file_name + ".out", "ASD Firmware Loader Message");
                            ButtonsEnable(this, true, ((Button)sender).Text);
                            return; // cancel
                        }
                        Update_Manual_Masters();
                    }
                    else
                    {
                        if (!fileName.Text.Contains(module_main_file_name) || !fileName.Text.Contains(".a00"))
                        {
                            MessageBox.Show("The selected file is not a module firmware file: " + module_main_file_name + ".out", "ASD Firmware Loader Message");
                            ButtonsEnable(this, true, ((Button)sender).Text);
                            return; // cancel
                        }
                        Update_Manual_Modules();
                    }
                }
                else
                {
                    MessageBox.Show("Please click on [Load File] command first", "ASD Firmware Loader Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // The three status labels are cleared after each attempt, including when no file
                // was loaded.
                toolStripStatus_ID_Label.Text = "";
                toolStripStatus_SN_Label.Text = "";
                toolStripStatus_Op_Label.Text = "";
            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
            ButtonsEnable(this, true, ((Button)sender).Text);
        }        

    }
}
