/*
 * Handles the form's calibration-constant work and its input fields. It refreshes the local
 * Calibration Files copies from a shared folder, imports a chosen master or module constants pair,
 * and backs up and restores each device's defaults and calibration over the connected interface.
 * The CAN ID, ModBus ID, serial and device ID boxes are kept within limits as they are edited.
 * Backup and restore share form fields: serial_read and ID_read are cleared, filled by
 * Read_Serial_Device for each address, then read back, and each successful backup stamps
 * lastBackupTime, which restore checks before offering to skip a backup. For masters, the typed
 * CAN ID range is shifted by 254 over Ethernet or 256 otherwise before devices are scanned, and a
 * loop test repeatedly loads and uploads master then module firmware until its button is toggled
 * back.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Linq;

using Latest_Version;
using Tracking;
namespace FWLoaderMainForm
{
    // *******************************************************
    //                        MainForm
    //               Class Definition -- Start
    // *******************************************************

    public partial class MainForm : Form
    {
        #region Methods

        // Miscellaneous
        // ---------------
        #region Old Constants Update
        private void Old_Constants_Update()
        {
            // Verify all constants files are located on Public directory
            // ------------------------------------------------------------ 
            if (!public_folder_exists)
            {
                // When the shared-folder flag is off, nothing is checked or copied.
                MessageBox.Show("public database not found", "ASD Firmware Loader Message");
                return;
            }

            // The six shared files are checked in turn, and the first one missing shows a warning
            // and returns, so a missing file stops the update before anything is copied.
            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_modules.csv"))
            {
                MessageBox.Show("No found file: dataBase_calibration_modules.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\database_defaults_modules.csv"))
            {
                MessageBox.Show("No found file: database_defaults_modules.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\modules_eeprom_struct.csv"))
            {
                MessageBox.Show("No found file: modules_eeprom_struct.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_master.csv"))
            {
                MessageBox.Show("No found file: dataBase_calibration_master.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\database_defaults_master.csv"))
            {
                MessageBox.Show("No found file: database_defaults_master.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!File.Exists(@"J:\Factory\ATE\ASD\calibration\master_eeprom_struct.csv"))
            {
                MessageBox.Show("No found file: master_eeprom_struct.csv", "Missing file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Download files
            // --------------

            string upper_directory = Application.StartupPath.Substring(0, Application.StartupPath.Length - 14);
            // Checked once here, and every copy into the second folder below depends on this
            // single result.
            bool upper_exists = Directory.Exists(upper_directory + "\\Calibration Files");

            // Each shared file is copied into the Calibration Files folder under the startup path,
            // and also into the one under upper_directory, which is the startup path with its last
            // 14 characters cut off, when that folder is there. If the startup path is shorter
            // than 14 characters, Substring throws, and no copy has been made yet.
            File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_modules.csv", Application.StartupPath + "\\Calibration Files\\dataBase_calibration_modules.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_modules.csv", upper_directory + "\\Calibration Files\\dataBase_calibration_modules.csv", true);

            File.Copy(@"J:\Factory\ATE\ASD\calibration\database_defaults_modules.csv", Application.StartupPath + "\\Calibration Files\\database_defaults_modules.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\database_defaults_modules.csv", upper_directory + "\\Calibration Files\\database_defaults_modules.csv", true);

            File.Copy(@"J:\Factory\ATE\ASD\calibration\modules_eeprom_struct.csv", Application.StartupPath + "\\Calibration Files\\modules_eeprom_struct.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\modules_eeprom_struct.csv", upper_directory + "\\Calibration Files\\modules_eeprom_struct.csv", true);

            File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_master.csv", Application.StartupPath + "\\Calibration Files\\dataBase_calibration_master.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_master.csv", upper_directory + "\\Calibration Files\\dataBase_calibration_master.csv", true);

            File.Copy(@"J:\Factory\ATE\ASD\calibration\database_defaults_master.csv", Application.StartupPath + "\\Calibration Files\\database_defaults_master.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\database_defaults_master.csv", upper_directory + "\\Calibration Files\\database_defaults_master.csv", true);

            File.Copy(@"J:\Factory\ATE\ASD\calibration\master_eeprom_struct.csv", Application.StartupPath + "\\Calibration Files\\master_eeprom_struct.csv", true);
            if (upper_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\master_eeprom_struct.csv", upper_directory + "\\Calibration Files\\master_eeprom_struct.csv", true);

            // Reached only if every copy returned without throwing; an exception from a copy
            // leaves the method with the earlier files already replaced.
            Show_and_Save_Log("Calibration files were updated from the public folder - OK \r\n", true);

            // The version record is updated only after all the copies have succeeded. If any
            // copy throws, the method leaves before this point, so the recorded versions never get
            // ahead of the files on disk.
            file_version_control.Update_Latest_Versions_File("master constants", @"J:\Factory\ATE\ASD\calibration\database_defaults_master.csv");
            // Both version records are keyed to the defaults files; the calibration and struct
            // files get no entry of their own here.
            file_version_control.Update_Latest_Versions_File("module constants", @"J:\Factory\ATE\ASD\calibration\database_defaults_modules.csv");
        }
        #endregion

        // Loader
        // -------------------------
        #region Button Get Public Calibration - Click
        private void get_public_calibration_button_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog's start folder: an empty memory picks the public firmware directory
                // when the shared folder is flagged present, else the startup path; a remembered
                // folder that no longer exists also falls back to the startup path.
                if (last_directory_constants.Length == 0)
                {
                    if (public_folder_exists)
                    {
                        last_directory_constants = PUBLIC_FIRMWARE_DIRECTORY;
                    }
                    else
                    {
                        last_directory_constants = Application.StartupPath;
                    }
                }
                else if (!PathExists(last_directory_constants))
                {
                    last_directory_constants = Application.StartupPath;
                }

                // The dialog starts in the chosen folder and lists only .csv files by default.
                openFileDialog1.InitialDirectory = last_directory_constants;
                openFileDialog1.FileName = "*.csv";
                openFileDialog1.Filter = "Comma-separated values files (*.csv)|*.csv|All files (*.*)|*.*";

                // Process open file dialog box results 
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileInfo File_upd = new FileInfo(openFileDialog1.FileName);

                    // Remembered so the next import opens in the same folder.
                    last_directory_constants = File_upd.DirectoryName;

                    string version;
                    string initial_path=Application.StartupPath;
                    // Names are compared in lower case, and picking either file of a pair imports
                    // both; the master test runs first, so a name matching both groups goes to the
                    // master branch.
                    if (File_upd.Name.ToLower().Contains("database_defaults_master") || File_upd.Name.ToLower().Contains("master_eeprom_struct"))
                    {
                        // Both companion files are copied from the chosen file's folder under
                        // their fixed names, whatever the chosen file was called; if either is
                        // missing there, File.Copy throws and the catch reports it, possibly after
                        // the first copy already overwrote the local file.
                        File.Copy(File_upd.Directory + "\\database_defaults_master.csv", initial_path+ "\\Calibration Files\\database_defaults_master.csv", true);
                        File.Copy(File_upd.Directory + "\\master_eeprom_struct.csv", initial_path+ "\\Calibration Files\\master_eeprom_struct.csv", true);
                        // The calibration database is refreshed from the shared folder only when
                        // that folder is flagged present; otherwise the local one is kept.
                        if (public_folder_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_master.csv", Application.StartupPath + "\\Calibration Files\\dataBase_calibration_master.csv", true);

                        // The version box is refreshed only when the defaults file itself was
                        // picked, not the struct file.
                        if (File_upd.Name.ToLower().Contains("database_defaults_master"))
                        {
                            // The version is read from the local copy just written, so the box
                            // shows what will be used; when the lookup fails, the box keeps its
                            // old text.
                            if (calibration.Read_From_EEPROM("device_id_key", initial_path + "\\Calibration Files\\database_defaults_master.csv", "version", out version))
                            {
                                Version_MasterDefault_textBox.Text = version;
                            }
                            else
                            {
                                Show_and_Save_Log("Master EEPROM version not found\r\n", true);
                            }
                        }
                        // The version record points at the source file in the chosen folder, not
                        // at the local copy.
                        file_version_control.Update_Latest_Versions_File("master constants", File_upd.Directory + "\\database_defaults_master.csv");

                        Show_and_Save_Log("Master constant files succesfully copied\r\n", true);
                    }
                    else if (File_upd.Name.ToLower().Contains("database_defaults_modules") || File_upd.Name.ToLower().Contains("modules_eeprom_struct"))
                    {
                        // Same steps as the master branch, using the module file names and the
                        // module version box.
                        File.Copy(File_upd.Directory + "\\database_defaults_modules.csv", initial_path + "\\Calibration Files\\database_defaults_modules.csv", true);
                        File.Copy(File_upd.Directory + "\\modules_eeprom_struct.csv", initial_path + "\\Calibration Files\\modules_eeprom_struct.csv", true);
                        if (public_folder_exists) File.Copy(@"J:\Factory\ATE\ASD\calibration\dataBase_calibration_modules.csv", Application.StartupPath + "\\Calibration Files\\dataBase_calibration_modules.csv", true);

                        if (File_upd.Name.ToLower().Contains("database_defaults_modules"))
                        {
                            if (calibration.Read_From_EEPROM("device_id_key", initial_path + "\\Calibration Files\\database_defaults_modules.csv", "version", out version))
                            {
                                Version_ModuleDefault_textBox.Text = version;
                            }
                            else
                            {
                                Show_and_Save_Log("Master EEPROM version not found\r\n", true);
                            }

                        }
                        file_version_control.Update_Latest_Versions_File("module constants", File_upd.Directory + "\\database_defaults_modules.csv");

                        Show_and_Save_Log("Module constant files succesfully copied\r\n", true);
                    }
                    else Show_and_Save_Log("No files copied\r\n", true);
                }

            }
            catch (Exception eX)
            {
                // Any failure, including a missing companion file, shows the full exception text,
                // and files copied before the failure stay in place.
                MessageBox.Show(eX.ToString(), "Error trying to copy constants files");
            }
        }
        #endregion

        #region Form Shown
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Form.ActiveForm is null when the application has no active window, and then the size
            // is left alone.
            if (Form.ActiveForm != null) Form.ActiveForm.Size = new System.Drawing.Size(660, 460);
        }
        #endregion

        #region DO backup
        private void DoCALandConstantBackUp(int Init_CAN_ID, int End_CAN_ID)
        {
            try
            {
                // The range is checked on the already-offset IDs passed in: a start of zero or
                // less, a start past the end, or a span larger than MAX_NUMBER_OF_DEVICES returns
                // with nothing logged.
                if ((Init_CAN_ID <= 0) || (End_CAN_ID - Init_CAN_ID > MAX_NUMBER_OF_DEVICES) || (Init_CAN_ID > End_CAN_ID))
                {
                    return;
                }

                if (Master_radioButton.Checked) Show_and_Save_Log("\r\nBackup master calibration data\r\n\r\n", true);
                else Show_and_Save_Log("\r\nBackup module calibration data\r\n\r\n", true);
                //     ---------------------------------------------------
                //     DO :  BACKUP for CAL DATA and defaults
                //     ---------------------------------------------------
                string download_path = Application.StartupPath+LOCAL_CALIBRATION_DIRECTORY;
                // The backups folder is created on demand; if it still isn't there afterwards, a
                // message is shown and nothing is backed up.
                string backupDir = Application.StartupPath + "\\Calibration Files\\backups";
                if (!PathExists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                    if (!Directory.Exists(backupDir))
                    {
                        MessageBox.Show("Unable to create backup folder: "+backupDir, "ASD Firmware Loader Message");
                        return;
                    }
                }
                master_active_exist = false;
                
                // A new calibration object is built for each run, for the device type chosen by
                // the radio buttons and rooted at the local calibration directory.
                if (Master_radioButton.Checked) calibration_upd_constant = new calibration("master", download_path);
                else calibration_upd_constant = new calibration("module", download_path);
                
                for (int Found_ID = Init_CAN_ID; Found_ID <= End_CAN_ID; Found_ID++)
                {
                    // The address is logged as three hex digits, e.g. 257 prints as 0x101.
                    Show_and_Save_Log("Reading defaults and calibration for Address_ID: " + string.Format("0x{0:X3}", Found_ID) + "\r\n\r\n", true);
                    //-------reads serial number and firmware ID--------
                    serial_read = 0;
                    // Clearing both shared fields first means an address that doesn't answer reads
                    // as serial 0, not as the previous device's values.
                    ID_read = 0;
                    Read_Serial_Device(Found_ID, false);
                    if (serial_read != 0)
                    {
                        // Only devices with a nonzero serial are backed up, and the serial and
                        // firmware ID are passed along with the address.
                        if (!calibration_upd_constant.Backup_DSP_Constants_to_File(Found_ID, serial_read, ID_read))
                        {
                            Show_and_Save_Log("Reading defaults and calibration failed\r\n", true);
                            // A failed backup ends the whole run, so later addresses in the range
                            // are not read.
                            return;
                        }
                        // keep track of last valid backup time
                        lastBackupTime = DateTime.Now;
                    }
                    else Show_and_Save_Log("No device with valid serial number to backup\r\n", true);
                }
            }
            catch (Exception)
            {
                // Any exception during the scan is reduced to this log line, without the
                // exception's text.
                Show_and_Save_Log("Calibration data couldn't be backuped\r\n", true);
                return;
            }
        }
        #endregion

        #region Button backup_constants Click
        private void backup_constants_button_Click(object sender, EventArgs e)
        {
            int Init_CAN_ID=0, End_CAN_ID=0;
            try
            {
                // The interface is set up on demand, and cancelling that setup cancels the backup.
                if (!interface_connected)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        return;
                    }
                }
                // Convert.ToInt32 throws on empty or non-numeric text, which the catch turns into
                // the range message.
                Init_CAN_ID = Convert.ToInt32(InitCAN_IDtextBox.Text);
                End_CAN_ID = Convert.ToInt32(EndCAN_IDtextBox.Text);

                if (Master_radioButton.Checked && ethernet_interface)
                {
                    // Example: a typed range of 1 to 1 becomes 255 to 255 (0x0FF) over Ethernet
                    // and 257 to 257 (0x101) otherwise.
                    Init_CAN_ID += 254;
                    End_CAN_ID += 254;
                }
                else if (Master_radioButton.Checked)
                {
                    Init_CAN_ID += 256;
                    End_CAN_ID += 256;
                }
            }
            catch
            {
                Show_and_Save_Log("Please check the CAN ID range\r\n", true);
                return;
            }

            // DoCALandConstantBackUp catches its own exceptions, so the re-enable step after it is
            // reached.
            ButtonsEnable(this, false, ((Button)sender).Text);
            DoCALandConstantBackUp(Init_CAN_ID, End_CAN_ID);
            ButtonsEnable(this, true, ((Button)sender).Text);
        }
        #endregion

        #region Button restore_constants Click
        private void restore_constants_button_Click(object sender, EventArgs e)
        {
            // auto_use_file is always false here, so the restore always asks for a file through the
            // dialog and never uses the automatic backup-file path.
            bool auto_use_file = false;
            // Interface setup runs only when no interface is connected.
            if (!interface_connected)
            {
                if (!auto_use_file)
                {
                    if (!SetInterface())
                    {
                        Show_and_Save_Log("Cancel update\r\n", true);
                        return;
                    }
                }
            }
            ButtonsEnable(this, false, ((Button)sender).Text);
            // RestoreBackUp catches its own exceptions, so the buttons are re-enabled afterwards.
            RestoreBackUp(sender,auto_use_file);
            ButtonsEnable(this, true, ((Button)sender).Text);
        }
        #endregion

        #region Button DO Restore
        private bool RestoreBackUp(object sender, bool IsAutoUseFile)
        {
            bool matching_unit_found = false;
            try
            {
                // Example: a backup stamped 3 minutes ago gives 3, below 5, so no prompt; one 7
                // minutes ago gives 7, and the prompt appears.
                DateTime currentTime = DateTime.Now;
                // we have a file name, so show the Use File(s)? message if the 
                // last backup occured > 5min ago
                bool show_use_file = true;
                // The prompt is skipped when a backup was made less than 5 minutes ago. Answering
                // No, which means do not skip the backup, cancels the restore and returns false.
                if (currentTime.Subtract(lastBackupTime).TotalMinutes < 5)
                {
                    show_use_file = false;
                }

                if (show_use_file)
                {
                    // Answering Yes goes on to choosing the file.
                    if (MessageBox.Show("Last constants and calibration backup were done 5min ago" +
                            "\r\nIt's highly recommended to do a backup first by clicking on the [Backup] " 
                            +"button on the master or module(s) to be updated" 
                            +"\r\nDo you really want to skip backup?",
                        "ASD Firmware Loader Message", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        return false;
                    }
                }
                

                string download_path = Application.StartupPath +LOCAL_CALIBRATION_DIRECTORY;
                
                // backup folder might not have been created yet if backup was skipped before
                if (!PathExists(download_path + "\\backups"))
                {
                    // The dialog falls back to the calibration directory itself, and the restore
                    // still continues.
                    MessageBox.Show("Unable to locate the default backup folder: "+
                                        download_path +
                                    "\r\nYou can still select any database file with a matching serial number record to download the calibation values into the DSP."
                                    , "ASD Firmware Loader Message");
                    openFileDialog1.InitialDirectory = download_path;
                }
                else
                {
                    openFileDialog1.InitialDirectory = download_path + "\\backups";
                }
                openFileDialog1.FileName = "*.csv";
                openFileDialog1.Filter = "Comma-separated values files (*.csv)|*.csv|All files (*.*)|*.*";

                // Process open file dialog box results 
                FileInfo FileBackup=null;
                // Cancelling the dialog returns false without touching any device.
                if (!IsAutoUseFile)
                {
                    
                    if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        FileBackup = new FileInfo(openFileDialog1.FileName);
                    }
                    else
                    {
                        return false;
                    }
                
                }
                else
                {
                    string FileName = string.Empty;
                    
                    if (Master_radioButton.Checked)
                        FileName = Application.StartupPath+ "\\Calibration Files\\backups\\Calibration_and_Default_Backup_master";

                    else
                        FileName = Application.StartupPath + "\\Calibration Files\\backups\\Calibration_and_Default_Backup_module";

                    // The automatic name ends with the serial_read value left by the last device
                    // read, e.g. master with serial 5012 gives
                    // Calibration_and_Default_Backup_master_5012.csv in the backups folder.
                    FileName += "_" + serial_read.ToString() + ".csv";
                    
                    FileBackup = new FileInfo(FileName);

                    // A missing automatic file is logged, and the restore stops with false.
                    if (!FileBackup.Exists)
                    {
                        Show_and_Save_Log("\r\nDefault and Calibration data was not found at backup file:" + FileName + "\r\n", true);
                        return false;
                    }
                    
                    MessageBox.Show("Default and Calibration data will be used from backup file:\r\n" + FileName);                    
                }
                
                master_active_exist = false;

                // Non-numeric ID text throws here and ends in the catch, which logs the message
                // and returns false.
                int Init_CAN_ID = Convert.ToInt32(InitCAN_IDtextBox.Text);
                int End_CAN_ID = Convert.ToInt32(EndCAN_IDtextBox.Text);

                // Check that CAN ID is in the right range
                // ---------------------------------------
                if ((Init_CAN_ID <= 0) || (End_CAN_ID < Init_CAN_ID) || (End_CAN_ID > MAX_NUMBER_OF_DEVICES))
                {
                    // This range is checked on the typed values before the master offset is added,
                    // and the end itself must not exceed MAX_NUMBER_OF_DEVICES.
                    return false;
                }
                if (Master_radioButton.Checked && ethernet_interface)
                {
                    Init_CAN_ID += 254;
                    End_CAN_ID += 254;
                }
                else if (Master_radioButton.Checked)
                {
                    Init_CAN_ID += 256;
                    End_CAN_ID += 256;
                }

                // The type test is a case-sensitive search of the full path, folder names
                // included.
                if ((!FileBackup.FullName.Contains("master")) && Master_radioButton.Checked)
                {
                    Show_and_Save_Log("\r\nThe file selected is not for a master device type\r\n", true);
                    return false;
                }
                if ((!FileBackup.FullName.Contains("module")) && !Master_radioButton.Checked)
                {
                    Show_and_Save_Log("\r\nThe file selected is not for a module device type\r\n", true);
                    return false;
                }

                if (Master_radioButton.Checked)
                    calibration_upd_constant = new calibration("master", download_path);
                else
                    calibration_upd_constant = new calibration("module", download_path);

                // Records whether any address in the range matched the serial in the file name.
                bool found_one_csv = false;
                for (int Found_ID = Init_CAN_ID; Found_ID <= End_CAN_ID; Found_ID++)
                {
                   
                    int New_Active_CAN_ID = Found_ID;
                    //-------reads serial number and firmware ID--------
                    ID_read = 0;
                    serial_read = 0;
                    Read_Serial_Device(New_Active_CAN_ID, false);
                    // Keeps the firmware ID as read, since ID_read may be rewritten below for the
                    // voltage passes.
                    UInt32 ID_Temp = ID_read;
                    // A unit matches when its serial number appears in the file name as a whole
                    // number, not as part of a longer one. A unit that did not answer (serial 0)
                    // never matches. Because only the first match is restored, later units in the
                    // range are never updated.
                    if (serial_read != 0 && System.Text.RegularExpressions.Regex.IsMatch(FileBackup.Name, "(?<![0-9])" + serial_read + "(?![0-9])"))
                    {
                        // Example: serial 123 matches
                        // Calibration_and_Default_Backup_module_123.csv but not ..._1234.csv or
                        // ..._0123.csv.
                        found_one_csv = true;
                        Show_and_Save_Log("\r\nUpdating defaults and calibration for Address_ID: "+string.Format("0x{0:X3}", Found_ID) + "\r\n", true);
                        // Lets the form repaint and handle pending messages before the device
                        // writes.
                        Application.DoEvents();

                        // Master types above PrimaryMaster28 are updated twice from the same file.
                        // Each pass uses the original ID with its low 4 bits replaced by an
                        // output-voltage code: first 60V, 55V or 160V into the second page, then
                        // 40V or 80V into the first. Both passes start from ID_Temp, so the first
                        // pass does not change the second.
                        if (Master_radioButton.Checked && GetDeviceType(ID_read) > DeviceType.PrimaryMaster28)
                        {
                            currentWritePage = EEPROMPages.Second;
                            // ID_read still equals ID_Temp here, so the type comes from the ID as
                            // read; the mask clears the low hex digit, e.g. 0x12345 becomes
                            // 0x12340, before the code is added.
                            if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD60)
                                ID_read = (ID_Temp & 0xFFFFFFF0) + VOUT_60V;
                            else if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD55)
                                ID_read = (ID_Temp & 0xFFFFFFF0) + VOUT_55V;
                            else
                                ID_read = (ID_Temp & 0xFFFFFFF0) + VOUT_160V;
                            if (!calibration_upd_constant.Update_DSP_From_DB(New_Active_CAN_ID, serial_read, ID_read, FileBackup.FullName))
                            {
                                Show_and_Save_Log("Found ID: " + ID_read.ToString() + " but updating defaults and calibration data failed\r\n", true);
                            }
                            else
                            {
                                // The update-status flag is written only when the device write
                                // reported success.
                                Write_Flags_Fw_Update_Status(New_Active_CAN_ID, FLAG_FW_STATUS_2);
                            }

                            // currentWritePage is left at First when this pass ends.
                            currentWritePage = EEPROMPages.First;
                            // ID_Temp is tested here because the first pass changed ID_read.
                            if (Program.main_form.GetDeviceType(ID_Temp) == DeviceType.FlexASD40)
                                ID_read = (ID_Temp & 0xFFFFFFF0) + VOUT_40V;
                            else 
                                ID_read = (ID_Temp & 0xFFFFFFF0) + VOUT_80V;
                            if (!calibration_upd_constant.Update_DSP_From_DB(New_Active_CAN_ID, serial_read, ID_read, FileBackup.FullName))
                            {
                                Show_and_Save_Log("Found ID: " + ID_read.ToString() + " but updating defaults and calibration data failed\r\n", true);
                            }
                            else
                            {
                                Write_Flags_Fw_Update_Status(New_Active_CAN_ID, FLAG_FW_STATUS_2);
                            }
                        }
                        else
                        {
                            // Modules and masters up to PrimaryMaster28 get a single pass with the
                            // ID as read.
                            if (!calibration_upd_constant.Update_DSP_From_DB(New_Active_CAN_ID, serial_read, ID_read, FileBackup.FullName))
                            {
                                Show_and_Save_Log("Found ID: " + serial_read.ToString() + " but updating defaults and calibration data failed\r\n", true);
                            }
                            else
                            {
                                Write_Flags_Fw_Update_Status(New_Active_CAN_ID, FLAG_FW_STATUS_2);
                            }
                        }
                        // matching_unit_found is set to true even if Update_DSP_From_DB failed.
                        matching_unit_found = true;                        
                        break;//********exits for loop

                    }
                }

                if (!found_one_csv)
                {
                    // Logged when no address in the range answered with the serial found in the
                    // file name.
                    Show_and_Save_Log("No matching or valid serial number to retrieve the defaults and calibration data"
                        +"\r\nUpdate defaults and calibration data failed"
                        +"\r\nSelect the file name to match the device type (master/module).",true);
                    matching_unit_found = false;
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged, and the method returns false.
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
                matching_unit_found = false;
                return matching_unit_found;
            }
            return matching_unit_found;
        }
        #endregion

        #region Radio Button Module_radioButton Changed
        private void Module_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Switching to modules sets the range end to 3, and switching to masters sets it to 1;
            // both handlers also disable Create_Device_ID_button.
            EndCAN_IDtextBox.Text = Convert.ToString(3);
            Create_Device_ID_button.Enabled = false;
        }
        #endregion

        #region Radio Button Master_radioButton Changed
        private void Master_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            EndCAN_IDtextBox.Text = Convert.ToString(1);
            Create_Device_ID_button.Enabled = false;
        }
        #endregion 
        
        #region CheckBox update_HW_constants Changed
        private void update_HW_constants_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors the checkbox into update_default_db on every change.
            update_default_db = update_HW_constants_checkBox.Checked;
        }
        #endregion

        #region CheckBox new_hwdID_checkBox Changed
        private void checkBox_new_hwdID_CheckedChanged(object sender, EventArgs e)
        {
            // Checking this forces the HW constants box on, whose own handler then sets
            // update_default_db; unchecking leaves that box as it is.
            if (checkBox_new_hwdID.Checked) update_HW_constants_checkBox.Checked = true;
        }
        #endregion 

        #region TextBox Init_CAN_ID Changed
        private void InitCAN_IDtextBox_TextChanged(object sender, EventArgs e)
        {
            uint Init_CAN_ID;
            UInt32.TryParse(InitCAN_IDtextBox.Text, out Init_CAN_ID);
            // Empty or unparsable text parses as 0 and, like anything above 255, is replaced by 1;
            // the replacement passes this test, so the handler doesn't keep resetting itself.
            if ((Init_CAN_ID <= 0) || (Init_CAN_ID > 255))
            {
                InitCAN_IDtextBox.Text = "1";
            }
        }
        #endregion

        #region TextBox End_CAN_ID Changed
        private void EndCAN_IDtextBox_TextChanged(object sender, EventArgs e)
        {
            uint End_CAN_ID;
            uint.TryParse(EndCAN_IDtextBox.Text, out End_CAN_ID);
            // Same 1 to 255 rule as the start box; start and end are not compared with each other
            // here.
            if ((End_CAN_ID <= 0) || (End_CAN_ID > 255))
            {
                EndCAN_IDtextBox.Text = "1";
            }
        }
        #endregion

        // Manual Update
        // -------------
        #region TextBox ID_textBox Changed
        private void textBox_ModBus_ID_TextChanged(object sender, EventArgs e)
        {
            uint Mod_Bus_ID;
            UInt32.TryParse(textBox_ModBus_ID.Text, out Mod_Bus_ID);
            // Accepted values are 2 to 255; 1, 0, unparsable text and anything above 255 leave the
            // box at 1.
            if ((Mod_Bus_ID <= 1) || (Mod_Bus_ID > 255))
            {
                textBox_ModBus_ID.Text = "1";
            }
        }
        #endregion
        
        #region TextBox Serial Changed
        private void Serial_textBox_TextChanged(object sender, EventArgs e)
        {
            uint Serial;
            string Serial_value;
            
            //Verifies if the Serial number is Flex, to convert the character for digit to read
            //=================================================================================
            try
            {
                Serial_value = Serial_textBox.Text;
                // A and a become 0 only in the copy used for parsing, e.g. A12345 parses as 12345
                // while the box keeps A12345.
                Serial_value = Serial_value.Replace('A', '0');
                Serial_value = Serial_value.Replace('a', '0');
            }
            catch (Exception EX)
            {
                Show_and_Save_Log("\r\nSerial number conversion: " + EX.Message + "\r\n", true);
                return;
            }

            // A serial that fails to parse or parses to 0 resets the box to 1; the nested
            // TextChanged from that reset parses 1 and disables the button, and this handler then
            // enables it again.
            UInt32.TryParse(Serial_value, out Serial);
            if (Serial<1 || Serial>0xFFFFFFFF)
            {
                Serial_textBox.Text = "1";
                Create_Device_ID_button.Enabled = true;                       
            }
            else Create_Device_ID_button.Enabled = false;
        }
        #endregion

        #region TextBox Device_ID Changed
        private void DeviceID_texBox_TextChanged(object sender, EventArgs e)
        {
            uint Device_ID;
            UInt32.TryParse(DeviceID_texBox.Text, out Device_ID);
            // Only a zero or unparsable value is corrected; there is no upper limit beyond what a
            // uint parse accepts.
            if (Device_ID < 1) DeviceID_texBox.Text = "1";
        }
        #endregion

        #region TextBox Local_CAN_ID Changed
        private void Local_CAN_ID_textBox_TextChanged(object sender, EventArgs e)
        {
            uint Local_CAN_ID;
            UInt32.TryParse(Local_CAN_ID_textBox.Text, out Local_CAN_ID);
            // Same 1 to 255 rule as the CAN ID range boxes, and any edit disables
            // Create_Device_ID_button.
            if ((Local_CAN_ID < 1) || (Local_CAN_ID > 255))
            {
                Local_CAN_ID_textBox.Text = "1";
            }
            Create_Device_ID_button.Enabled = false;
        }
        #endregion
        
        private void manageProjectsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Opened modally and disposed once closed; errors while opening are logged.
                form_projects = new Form_Projects();
                form_projects.ShowDialog();
                form_projects.Dispose();
                Application.DoEvents();

            }
            catch (Exception ex)
            {
                Show_and_Save_Log("\r\n" + ex.Message + "\r\n", true);
            }
        }

        #region Latest Firmware Version Textbox Changed        
        private void Version_Master_textBox_TextChanged(object sender, EventArgs e)
        {
            Double version;
            Double.TryParse(Version_Master_textBox.Text, out version);
            // Stored as an integer in thousandths, e.g. 2.5 becomes 2500 and 1.03 becomes 1030;
            // text that doesn't parse gives 0, and the decimal separator follows the current
            // culture.
            last_version_master = Convert.ToInt32(version * 1000);
        }

        private void Version_Module_textBox_TextChanged(object sender, EventArgs e)
        {
            Double version;
            Double.TryParse(Version_Module_textBox.Text, out version);
            // Same thousandths conversion as the master version box.
            last_version_module = Convert.ToInt32(version * 1000);
        }
        #endregion
        
        #region Button Exit Click
        private void exit_button_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        #endregion
        
        private void choose_database_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Checked for Flex modules mode -- WARNING The checbox at form load is checked -- 
                if (choose_database_checkBox.Checked)
                {
                    // Checked means local mode, where the public folder is treated as absent.
                    // Unchecked looks for the public calibration folder, and without it the local
                    // database stays in use.
                    FACTORY_MODE = false;
                    public_folder_exists = FACTORY_MODE;
                    // In local mode, firmware tracking uses a local folder path and factory
                    // commands are turned off.
                    firmware_tracking = new Tracking.InfoTracking(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\");
                    FactoryCommands(false);
                }
                else
                {
                    FACTORY_MODE = true;
                    // The shared folder is probed only in factory mode; tracking uses the network
                    // location when it is found and the local path otherwise, and factory commands
                    // are turned on either way.
                    public_folder_exists = PathExists(PUBLIC_CALIBRATION_DIRECTORY);
                    if (!public_folder_exists)
                    {
                        firmware_tracking = new Tracking.InfoTracking(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\");
                        MessageBox.Show("Public database not found, the program will continue using the local database");
                    }
                    else
                    {
                        firmware_tracking = new Tracking.InfoTracking(@"S:\SSG\alpha prime\firmware tracking\");
                    }
                FactoryCommands(true);
                }
                // Dont_Use_Network follows the checkbox directly, whether or not the shared folder
                // was found.
                Dont_Use_Network = choose_database_checkBox.Checked;
            }
            catch (Exception eX)
            {
                // Any failure while switching modes shows the full exception text.
                MessageBox.Show(eX.ToString(), "Error trying to copy constants files");
            }
        }

        private void LoopUnit_Test_button_Click(object sender, EventArgs e)
        {
            // Forces allow_all_vesions_checkBox on before each run.
            allow_all_vesions_checkBox.Checked = true;
            // The button text is the run state: a click while it reads Stop Unit Test takes the
            // else branch and sets it back, which ends the loop at its next check.
            if (LoopUnit_Test_button.Text == "Loop Unit Test" && !loop_unit_test_flag)
            {
                
                LoopUnit_Test_button.Text = "Stop Unit Test";
                loop_unit_test_flag = true;
                while (LoopUnit_Test_button.Text == "Stop Unit Test")
                {
                    // Each cycle runs the master upload then the module upload, and selecting the
                    // type through the radio buttons also resets the end CAN ID through their
                    // handlers.
                    Master_radioButton.Checked = true;
                    
                    
                    Auto_Update_groupBox.Enabled = false;
                    Manual_Update_groupBox.Enabled = false;

                    Show_and_Save_Log("---------------Master Firmware Update -- Current Time: " + DateTime.Now.ToLongTimeString() + "---------------\r\n", true);

                    Show_and_Save_Log("Step 1 opening master code file \r\n", true);

                    openFileDialog1.InitialDirectory = Application.StartupPath + "\\Master Firmware\\";
                    // No dialog is shown; the path is built from master_main_file_name with an
                    // .a00 extension in the Master Firmware folder.
                    openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + master_main_file_name + ".a00";

                    // flag_file_ready stays false while the archives are processed and is set true
                    // only after both return.
                    flag_file_ready = false;

                    // The process's current directory becomes that file's folder, found by cutting
                    // the file name off the end of the path.
                    Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));

                    ProcessProgramArchive();

                    ProcessDataArchive();


                    flag_file_ready = true;
                    Show_and_Save_Log("File opened correctly \r\n", true);



                    Show_and_Save_Log("\r\nStep 2 select interface and connect\r\n", true);
                    // Only the master step sets up the interface, and the module step reuses it.
                    if (!interface_connected)
                    {
                        if (!SetInterface())
                        {
                            Show_and_Save_Log("Cancel update\r\n", true);
                            LoopUnit_Test_button.Text = "Loop Unit Test";
                            loop_unit_test_flag = false;
                            Auto_Update_groupBox.Enabled = true;
                            Manual_Update_groupBox.Enabled = true;
                            return;
                        }
                    }
                    // A failed connect ends the loop and restores the groups and the flag.
                    if (!Procedure_Connect_Disconnect(true))
                    {
                        LoopUnit_Test_button.Text = "Loop Unit Test";
                        loop_unit_test_flag = false;
                        Auto_Update_groupBox.Enabled = true;
                        Manual_Update_groupBox.Enabled = true;
                        return;
                    }

                    Start_Automatic_Uploading();

                    // A stop requested during the master upload ends the loop here, before the
                    // module step.
                    if (LoopUnit_Test_button.Text == "Loop Unit Test")
                    {
                        loop_unit_test_flag = false;
                        Auto_Update_groupBox.Enabled = true;
                        Manual_Update_groupBox.Enabled = true;
                        return;
                    }


                    Module_radioButton.Checked = true;

                    Show_and_Save_Log("---------------Module Firmware Update -- Current Time: " + DateTime.Now.ToLongTimeString() + "---------------\r\n", true);

                    Show_and_Save_Log("Step 1 opening module code file \r\n", true);

                    openFileDialog1.InitialDirectory = Application.StartupPath + "\\Module Firmware\\";
                    openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\"+ module_main_file_name + ".a00";

                    flag_file_ready = false;

                    Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));

                    ProcessProgramArchive();

                    ProcessDataArchive();


                    flag_file_ready = true;
                    Show_and_Save_Log("File opened correctly \r\n", true);

                    Show_and_Save_Log("\r\nStep 2 select interface and connect\r\n", true);

                    // A failed module connect ends the loop the same way as the master one.
                    if (!Procedure_Connect_Disconnect(true))
                    {
                        LoopUnit_Test_button.Text = "Loop Unit Test";
                        loop_unit_test_flag = false;
                        Auto_Update_groupBox.Enabled = true;
                        Manual_Update_groupBox.Enabled = true;
                        return;
                    }

                    Start_Automatic_Uploading();

                }
                // Reached when the button text is switched back between cycles; the groups are
                // re-enabled and the flag is cleared.
                Auto_Update_groupBox.Enabled = true;
                Manual_Update_groupBox.Enabled = true;
                loop_unit_test_flag = false;
            }
            else
            {
                LoopUnit_Test_button.Text = "Loop Unit Test";

            }


        }

        // *******************************************************
        //             Methods -- End
        // *******************************************************
        #endregion
    }
    // *******************************************************
    //                        MainForm
    //               Class Definition -- End
    // *******************************************************
}
