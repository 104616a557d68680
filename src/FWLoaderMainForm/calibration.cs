/*
 * Reads, backs up, restores and verifies the constants block held in a DSP's EEPROM, which carries
 * default and calibration values. It talks to the unit through CAN commands sent by
 * Program.main_form and uses CSV files as its databases. Each public entry point first stores the
 * CAN node, serial number and device ID in fields. It then runs read, write, reboot-check and
 * verify steps that share four 200-word buffers and four constants_eeprom windows. Values travel
 * from the DSP or a CSV row into a window, from that window into memory_buffer, and from
 * memory_buffer to the DSP, packed four 16-bit words to each 64-bit message. In Update_Defaults
 * and Update_DSP_From_DB, every write is followed by a boot wait, a device ID check and a
 * read-back comparison, and this sequence is tried up to four times.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;


namespace FWLoaderMainForm 
{
    public class calibration
    {
        /// <summary>
        /// CAN command codes for the read and write handshakes. The BLOCK2 set is chosen only when
        /// what is "master" and GetDeviceType(dsp_ID) reports FlexASD60, FlexASD160 or FlexASD55;
        /// every other unit uses the plain set. STEP_1 opens a transfer and returns the word count,
        /// STEP_2 carries the middle rows, and STEP_3 carries the last written row.
        /// </summary>
        const int MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_1 = 138;
        const int MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_2 = 139;
        const int MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_3 = 140;
        const int MASTER_CAN1_READ_CONSTANTS_BLOCK2_STEP_1 = 141;
        const int MASTER_CAN1_READ_CONSTANTS_BLOCK2_STEP_2 = 142;
        const int MASTER_CAN1_WRITE_CONSTANTS_STEP_1 = 30;
        const int MASTER_CAN1_WRITE_CONSTANTS_STEP_2 = 31;
        const int MASTER_CAN1_WRITE_CONSTANTS_STEP_3 = 32;
        const int MASTER_CAN1_READ_CONSTANTS_STEP_1 = 33;
        const int MASTER_CAN1_READ_CONSTANTS_STEP_2 = 34;

        /// <summary>
        /// db_filename and db_defaults_filename begin with a backslash and are appended to root_dir
        /// or to StartupPath + "\\Calibration Files". backup_db_filename is a base name that
        /// Write_To_DB extends with "_serial.csv". struct_filename is a full path that is handed to
        /// every constants_eeprom window.
        /// </summary>
        string db_filename, backup_db_filename, db_defaults_filename, struct_filename;

        /// <summary>
        /// Windows that hold parsed constants: defaults from the local file, a calibration row from
        /// the database, the read-back from the DSP, and the working image that gets written.
        /// Open_Constants_Form may replace them, so they are always reassigned from its return
        /// value.
        /// </summary>
        public constants_eeprom form_defaults_constants, form_db_constants, form_dsp_constants, form_memory_constants;

        /// <summary>
        /// Each buffer holds 200 16-bit words and is reused across calls. memory_buffer is the
        /// working image that is read from and written to the DSP. db_buffer and default_buffer
        /// receive CSV rows, and dsp_buffer receives the read-back that Step 4 compares.
        /// </summary>
        short[] memory_buffer, db_buffer, dsp_buffer, default_buffer;

        /// <summary>
        /// CAN_ID_cal is the node addressed by every Send_Command here. CAN_cmd is reassigned
        /// before each send, so it holds whichever command was used last.
        /// </summary>
        int CAN_ID_cal, CAN_cmd;
        string what ;//Module or Master
        string root_dir;
        /// <summary>
        /// is_dsp_calibrated is taken from the sign of the second word read from the DSP.
        /// is_dsp_cal_data_read_OK records whether the latest Read_From_DSP call succeeded.
        /// </summary>
        bool is_dsp_cal_data_read_OK, is_dsp_calibrated;

        /// <summary>
        /// Set by the public entry points before any step runs. When the backup flow handles a
        /// two-page master, dsp_ID is rewritten for each page.
        /// </summary>
        uint serial_number, dsp_ID;
        //--------------------------------------------------------------------------
        public calibration(string input_what, string Path)
        {
            // Any what other than "module" or "master" leaves all four file names null.
            is_dsp_cal_data_read_OK = false;
            what = input_what;
            root_dir = Path;
            
            if (what == "module")
            {
                db_filename = "\\dataBase_calibration_modules.csv";
                backup_db_filename = Application.StartupPath + "\\Calibration Files\\backups\\Calibration_and_Default_Backup_module";
                db_defaults_filename = "\\database_defaults_modules.csv";
                struct_filename = root_dir + "\\modules_eeprom_struct.csv";
            }
            else if (what == "master")
            {
                db_filename = "\\dataBase_calibration_master.csv";
                backup_db_filename = Application.StartupPath + "\\Calibration Files\\backups\\Calibration_and_Default_Backup_master";

                db_defaults_filename = "\\database_defaults_master.csv";
                struct_filename = root_dir + "\\master_eeprom_struct.csv";
            }

            // All four buffers are sized at 200 words. Any transfer whose word count needs more
            // than 200 entries, counted in whole rows of four, would not fit.
            memory_buffer = new short[200];
            db_buffer = new short[200];
            dsp_buffer = new short[200];
            default_buffer = new short[200];
            
        }


        //--------------------------------------------------------------------------
        bool Read_From_DSP(short[] buffer)
        {

            // sends the command to read the default "num_cal_data" + calibration data 
            // the Controller will fills up the CAN queue with 1 + num_cal_data [32 bit] words farther reading the EEPROM
            // the Controller will seng about (1 + num_cal_data)/4 packet of 64 bits

            int row;
            
            // Reads the constants block from the DSP into buffer, four words for each reply. The
            // first STEP_1 reply carries the word count N in its low 16 bits and also supplies
            // buffer[0..3]. Each further STEP_2 request returns the next 64-bit row. The method
            // returns false if the first request fails twice, if any later row gets no answer, or
            // if N is zero.
            bool timeout_listening = true;

            int time_counter = 0;

            // The command set depends on the device type, so the same code serves single-block
            // units and the second block of larger masters.
            if (what == "master" && (Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD60 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD160 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD55))
                CAN_cmd = MASTER_CAN1_READ_CONSTANTS_BLOCK2_STEP_1;
            else
                CAN_cmd = MASTER_CAN1_READ_CONSTANTS_STEP_1;
            // Tries the opening request at most twice, waiting 50 ms after each failure. A
            // successful reply clears timeout_listening so that the loop ends.
            while (time_counter < 2 && timeout_listening)
            {
                if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(50);//needed prior to step1
                if (!Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, CAN_cmd, 1, 0, null, MainForm.RPDO1, CAN_ID_cal, CAN_cmd, 1, Program.main_form.data_in))
                {
                    time_counter++;
                    System.Threading.Thread.Sleep(50);
                }
                else
                    timeout_listening = false;//gets out of while
            }
            // When the loop gives up, time_counter equals 2, so the inner test is true and the log
            // line is always written.
            if (time_counter >= 2)
            {
                if (time_counter <= 3) Program.main_form.Show_and_Save_Log("No response from DSP: reading EEPROM first word\r\n", Program.main_form.show_debug_messages);
                return false;
            }
            else
            {
                // The 64-bit reply is split into four 16-bit words, lowest bits first. buffer[0]
                // therefore holds the same value as NumberWordsDsp.
                buffer[0] = (short)Program.main_form.data_in[0];//16 first bits
                buffer[1] = (short)(Program.main_form.data_in[0] >> 16); //next 16 bits
                buffer[2] = (short)(Program.main_form.data_in[0] >> 32);//next
                buffer[3] = (short)(Program.main_form.data_in[0] >> 48);//next 16 last bits
                int NumberWordsDsp = (int)(Program.main_form.data_in[0] & 0x000000000000FFFF);

                if (NumberWordsDsp > 0)
                {
                    // The row count is rounded up. For example, N = 10 gives ceil(2.5) = 3 rows,
                    // which fill buffer[0..11], and the last two entries are whatever the DSP
                    // sent.
                    int num_rows = System.Convert.ToInt32(Math.Ceiling((double)NumberWordsDsp / 4.0));
                    if (what == "master" && (Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD60 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD160 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD55))
                        CAN_cmd = MASTER_CAN1_READ_CONSTANTS_BLOCK2_STEP_2;
                    else
                        CAN_cmd = MASTER_CAN1_READ_CONSTANTS_STEP_2;
                    // Row 0 already arrived with the STEP_1 reply, so the requests start at row 1.
                    // With N = 10, rows 1 and 2 are requested.
                    for (row = 1; row < num_rows; row++)
                    {
                        // sends the command to read the first uint32 of calibrtation values
                        if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(20);
                        // Each reply fills buffer[row*4] through buffer[row*4+3]. Any missed reply
                        // aborts the read, leaving earlier rows in place.
                        if (Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, CAN_cmd, 1, 0, null, MainForm.RPDO1, CAN_ID_cal, CAN_cmd, 1, Program.main_form.data_in))
                        {
                            buffer[(row * 4)] = (short)Program.main_form.data_in[0];//16 first bits
                            buffer[row * 4 + 1] = (short)(Program.main_form.data_in[0] >> 16); //next 16 bits
                            buffer[row * 4 + 2] = (short)(Program.main_form.data_in[0] >> 32);//next
                            buffer[row * 4 + 3] = (short)(Program.main_form.data_in[0] >> 48);//next 16 last bits
                        }
                        else
                        {
                            Program.main_form.Show_and_Save_Log("No response from the DSP: reading EEPROM data\r\n", Program.main_form.show_debug_messages);
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    Program.main_form.Show_and_Save_Log("Number of words read by the DSP was zero\r\n", Program.main_form.show_debug_messages);
                    return false;
                }
            }//end else error


        }//end Read_from_DSP



        //---------------------------------Read_From_DB----------------------------------------------

        static string Get_Next_Element(ref string line)
        {
            // Splits off the first comma-separated field of line and returns it. The ref argument
            // keeps only the text after that comma. For example, "1234,5,6" returns "1234" and
            // leaves "5,6". A line with no comma is returned whole and becomes "".
            string next; //return value

            int index = 0;
            int i;
            bool found = false;
            char[] Spliters = { ',' };
            // The splitter array holds only a comma. The first splitter that is found decides
            // where the cut is made.
            for (i = 0; i < Spliters.Length; i++)
            {
                index = line.IndexOf(Spliters[i]);
                if (index >= 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                index = line.Length;
                next = line.Substring(0, index);
                line = line.Substring(index);// return the rest
            }
            else
            {
                next = line.Substring(0, index);
                line = line.Substring(index + 1);// return the rest

            }
            return next;
        }//end string
        //---------------------------------------------------
        void UpdateDatabase(ArrayList lines, string filename)
        {
            // File.CreateText truncates or creates filename, then writes every entry of lines, one
            // per line, in order.
            StreamWriter sw = File.CreateText(filename);

            foreach (string line in lines) sw.WriteLine(line);
            sw.Close();
        }


        //---------------------------------------------------
        bool Read_From_DB(uint serial_or_device_key, constants_eeprom form, string filename, string step)
        {
            // Fills form from the CSV row whose first field equals serial_or_device_key. It
            // returns false if the file cannot be opened, if no row matches, or if
            // Update_From_Line rejects the row. The step argument only picks the log wording:
            // "step1" speaks of a calibration serial number, and any other value speaks of a
            // default device ID.
            StreamReader sr_temp = null;
            
            try
            {
                sr_temp = File.OpenText(filename);
            }
            catch (Exception)
            {
                Program.main_form.Show_and_Save_Log("\r\nRead_From_DB: problem with the database file: " + filename + "\r\n", Program.main_form.show_debug_messages);
                return false;
            }
            ArrayList lines = new ArrayList();
            String line;

            // Every line, header included, is kept, so indexes into lines match the zero-based row
            // numbers that Search_Serial returns.
            while ((line = sr_temp.ReadLine()) != null)
                lines.Add(line);
            sr_temp.Close();
            int row;

            // Search_Serial opens the file a second time and scans it separately. The row it
            // returns indexes the lines list read above.
            if ((row = Search_Serial(serial_or_device_key, filename)) >= 0)
            {
                line = Convert.ToString(lines[row]);

                if (!form.constants.Update_From_Line(line)) return false;
                else
                {
                    // The key is padded to ten digits, so 1234 is logged as 0000001234.
                    if (step != "step1") Program.main_form.Show_and_Save_Log("\r\nFound the default data of the hardware device ID = "
                        + String.Format("{0:0000000000}", serial_or_device_key) + " in:\r\n" + filename + "\r\n",
                        Program.main_form.show_debug_messages);
                    else Program.main_form.Show_and_Save_Log("\r\nFound calibration data for the serial number = "
                        + String.Format("{0:0000000000}", serial_or_device_key) + " in:\r\n" + filename, Program.main_form.show_debug_messages);
                    return true;
                }
            }
            else
            {
                if (step != "step1") Program.main_form.Show_and_Save_Log("\r\nNot found the default data for the hardware device ID = "
                    + String.Format("{0:0000000000}", serial_or_device_key) + " in:\r\n" + filename + "\r\n", Program.main_form.show_debug_messages);
                else Program.main_form.Show_and_Save_Log("\r\nNot found calibration data for the serial number = "
                    + String.Format("{0:0000000000}", serial_or_device_key) + " in:\r\n" + filename, Program.main_form.show_debug_messages);
                return false;
            }
        }//end read from DB
        //--------------------------------------------------------------------------
        constants_eeprom Open_Constants_Form(constants_eeprom form, string title)
        {
            // Reuses form while it is still visible. A null form, or one the user has closed,
            // which is no longer visible, is replaced with a new window built from
            // struct_filename. Callers must store the return value, because the argument is not
            // updated. Debug builds show the window normally, and other builds minimize it.
            if (form == null)
            {
                form = new constants_eeprom(struct_filename, title);
                form.Show();
                
            }
            else if (!form.Visible)
            {
                form = new constants_eeprom(struct_filename, title);
                form.Show();
            }
            form.Activate();
            form.TopMost = false;
            if(Program.main_form.DEBUG_BUILD)
                form.WindowState = FormWindowState.Normal;
            else	
                form.WindowState = FormWindowState.Minimized;
            return form;
        }//end Open Constants Form
        //--------------------------------------------------------------------------
        void calibration_FormsClosing()
        {
            // In a debug build, the windows are left open after a flow ends.
            if (!Program.main_form.DEBUG_BUILD)
            {
                Close_Constants_Form(form_db_constants);
                Close_Constants_Form(form_defaults_constants);
                Close_Constants_Form(form_dsp_constants);
                Close_Constants_Form(form_memory_constants);

            }
        }//end calibration FromClosing

        /// <summary>
        /// Null windows are skipped, so this may be called before a window was ever opened.
        /// </summary>
        void Close_Constants_Form(constants_eeprom form)
        {
            if (form != null) 
                form.Close() ;
        }

        /// <summary>
        /// Waits for the DSP to answer after a write, using the firmware version and device ID
        /// command, up to four tries one second apart. The "retrying" message is logged only on the
        /// first miss. A mismatched ID is only logged, so any reply makes the method return true.
        /// </summary>
        bool Check_After_Reboot()
        {
            uint ID_at_boot = 0;
            int time_counter = 0;
            bool timeout_listening = true;

            // look for the answer of DSP after the reboot
            while (time_counter < 4 && timeout_listening)
            {

                // The firmware version and device ID command returns the device ID in the low 32
                // bits. A reply proves that the unit has restarted.
                if (!Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, MainForm.CMD_FIRMWARE_VERSION_AND_DEVICE_ID, 1, 0, null, MainForm.RPDO1, CAN_ID_cal, MainForm.CMD_FIRMWARE_VERSION_AND_DEVICE_ID, 1, Program.main_form.data_in))
                {
                    time_counter++;
                    if (time_counter < 4)
                    {
                        if(time_counter <= 1) Program.main_form.Show_and_Save_Log("No answer after reboot, retrying...\r\n", true);
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                else
                {
                    // The low 32 bits of the reply are the ID that the unit booted with.
                    ID_at_boot = (uint)(Program.main_form.data_in[0] & 0x00000000FFFFFFFF);
                    Program.main_form.Show_and_Save_Log("Reboot OK\r\n", Program.main_form.show_debug_messages);

                    // With an active master present and the Master option selected, the unit is
                    // turned off once it has answered.
                    if (Program.main_form.master_active_exist && Program.main_form.Master_radioButton.Checked)
                    {
                        Program.main_form.Turn_Off_Unit();
                    }

                    timeout_listening = false;
                }
            }
            if (time_counter >= 4)
            {
                Program.main_form.Show_and_Save_Log("No answer after reboot.\r\n", true);
                return false;
            }
            else
            {

                // Modules and devices up to FlexASD20 must report exactly dsp_ID. Other masters
                // are checked only while the second page is being written, and there a difference
                // of one is accepted. For example, an expected ID ending in 0x12 with a reported
                // ID ending in 0x13 gives |diff| = 1, which passes. The cast to long keeps the
                // subtraction from wrapping as uint.
                if (what == "module" || Program.main_form.GetDeviceType(dsp_ID) <= MainForm.DeviceType.FlexASD20 ) 
                {
                    if (ID_at_boot != dsp_ID)
                    {
                        Program.main_form.Show_and_Save_Log("After reboot the dsp_ID read does not match with the previous in PC.\r\n", true);
                    }
                }
                else// master
                {
                    if ( (Program.main_form.currentWritePage == MainForm.EEPROMPages.Second && Math.Abs((long)ID_at_boot - dsp_ID) > 1))
                    {
                        Program.main_form.Show_and_Save_Log("After reboot the dsp_ID read does not match with the previous in PC.\r\n", true);
                    }
                }
                // The 100 ms pause runs only on the success path, just before the method returns
                // true.
                System.Threading.Thread.Sleep(100);//to avoid an exception after the answer from DSP arrives to quikly
                return true;
            }
        }
        //--------------------------------------------------------------------------


        //--------------------------------------------------------------------------
        public bool Calibration_Step1()
        {
            // reads the "default" + "calibration" data from DSP memory
            // compares these data with the database
            // copies data into form_memory, form_default and optionally into form_dsp
            //
            uint dsp_default_ID;
            // Builds the Memory window's working image. It reads the DSP block with up to ten
            // Read_From_DSP attempts, each of which may send two requests, then overlays data from
            // files. A calibrated unit takes its calibration row from the factory database when it
            // is reachable, and takes defaults only when update_default_db is set. An uncalibrated
            // unit takes calibration, then defaults, from the database; if its serial is absent or
            // the database is unreachable, it falls back to the local defaults file.
            is_dsp_calibrated = false;
            is_dsp_cal_data_read_OK = false;

            // read from DSP
            int time_counter = 0;
            bool timeout_listening = true;
            while (time_counter < 10 && timeout_listening)
            {
                is_dsp_cal_data_read_OK = Read_From_DSP(memory_buffer);

                if (!is_dsp_cal_data_read_OK)
                {
                    time_counter++;
                    // Before each retry, the communication buffers are cleared so that a late
                    // reply from the failed attempt is not read as the next answer.
                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(100);
                    Program.main_form.Clear_Buffer_Communications();

                    if (time_counter < 10)
                    {
                        if (time_counter <= 1) Program.main_form.Show_and_Save_Log("retry read (Step1)...\r\n", Program.main_form.show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }


                }
                else
                {
                    // The second word read from the DSP decides the calibrated state: a negative
                    // value, such as 0xFFFF read as -1, counts as not calibrated.
                    is_dsp_calibrated = memory_buffer[1] >= 0;
                    timeout_listening = false;//gets out of while
                }
            }
            if (!is_dsp_cal_data_read_OK)
                Program.main_form.Show_and_Save_Log("Problem reading DSP default calibration data in Step1 \r\n", Program.main_form.show_debug_messages);
            
            else
              Program.main_form.Show_and_Save_Log("Read DSP default and calibration data OK in Step1 \r\n", Program.main_form.show_debug_messages);



            // This runs whether or not the read succeeded, and it loads the Memory window from
            // whatever memory_buffer now holds.
            form_memory_constants = Open_Constants_Form(form_memory_constants, "Memory");
            if (!form_memory_constants.constants.Update_From_Buffer(memory_buffer, false))
            {
                Program.main_form.Show_and_Save_Log("\r\nStep 1 Update_From_Buffer issue\r\n", Program.main_form.show_debug_messages);
                return false;
            }


            // The ID is masked with the master or module mask before it is used as the key into
            // the defaults file and shown in the window title.
            if (what == "master") dsp_default_ID = dsp_ID & MainForm.MASTER_ID_DB_MASK;
            else dsp_default_ID = dsp_ID & MainForm.MODULE_ID_DB_MASK;

            form_defaults_constants = Open_Constants_Form(form_defaults_constants,
                                     String.Format("Defaults for ID 0x{0:X8}", dsp_default_ID));


            if (is_dsp_calibrated)
            {
                // open form_db_constants
                form_db_constants = Open_Constants_Form(form_db_constants,
                          String.Format("Database values for s/n: {0:0}", serial_number));

                if (Program.main_form.public_folder_exists)
                {
                    // reads from the calibration database and fills the constants form
                    //searches first serial_number
                    if (Read_From_DB(serial_number, form_db_constants, root_dir + db_filename, "step1"))
                    {
                        // The database row is copied out of its window into db_buffer and then
                        // loaded into the Memory window. The Memory window therefore ends up
                        // holding the database values rather than those read from the board.
                        form_db_constants.constants.Update_Buffer(db_buffer);

                        if (!form_memory_constants.constants.Update_From_Buffer(db_buffer, false))
                        {
                            Program.main_form.Show_and_Save_Log("\r\nThe device is calibrated but is unable to update the calibration data with the factory calibration\r\nThe current DSP calibration data on the board will be used\r\n", true);
                            return false;
                        }

                        Program.main_form.Show_and_Save_Log("\r\nLoading the calibration data from the factory database\r\n", Program.main_form.show_debug_messages);

                    }
                    else
                    {
                        Program.main_form.Show_and_Save_Log("\r\nThe device is calibrated but the calibration data cannot be found in the factory database\r\nThe current DSP calibration data on the board will be used\r\n", true);
                    }

                }//public_folder_exists
                else
                {
                    Program.main_form.Show_and_Save_Log("\r\nThe device is calibrated but the tool doesn't have access to the factory calibration database\r\nThe current DSP calibration data on the board will be used\r\n", true);
                }

                if (Program.main_form.update_default_db)
                {
                    if (Read_From_DB(dsp_default_ID, form_defaults_constants,
                                  Application.StartupPath + "\\Calibration Files" + db_defaults_filename, "step0"))
                    {
                        form_defaults_constants.constants.Update_Buffer(default_buffer);

                        // Defaults are loaded with the second argument true, while every
                        // calibration load in this method passes false.
                        if (!form_memory_constants.constants.Update_From_Buffer(default_buffer, true))
                        {
                            Program.main_form.Show_and_Save_Log("\r\nUnable to update the default HW data with the local default file\r\n", Program.main_form.show_debug_messages);
                        }
                        else
                            Program.main_form.Show_and_Save_Log("\r\nLoading the default HW data from the local default file\r\n", Program.main_form.show_debug_messages);
                    }
                    else
                    {
                        Program.main_form.Show_and_Save_Log("\r\nThe default HW data cannot be found in the local default file\r\nThe current DSP default HW data on the board will be used\r\n", true);
                        if (!Program.main_form.public_folder_exists)
                        {
                            Program.main_form.Show_and_Save_Log("If necessary, contact Cyrivik PPD tech support for obtaining a factory default file\r\n", true);
                            Program.main_form.Show_and_Save_Log("If necessary, use [Restore] command to select a backup calibration file to force updating\r\n\r\n", true);
                        }
                    }
         

                }

            }
            else//Not calibrated yet
            {
                // open form_db_constants
                form_db_constants = Open_Constants_Form(form_db_constants,
                          String.Format("Database values for s/n: {0:0}", serial_number));

                if (Program.main_form.public_folder_exists)
                {
                    // reads from the calibration database and fills the constants form
                    //searches first serial_number
                    if (Read_From_DB(serial_number, form_db_constants, root_dir + db_filename, "step1"))
                    {
                        form_db_constants.constants.Update_Buffer(db_buffer);

                        // On this path, a failed load is not treated as an error. The method goes
                        // on to the defaults and can still return true.
                        if (form_memory_constants.constants.Update_From_Buffer(db_buffer, false))
                        {
                            Program.main_form.Show_and_Save_Log("\r\nLoading calibration from the factory database\r\n", Program.main_form.show_debug_messages);
                        }

                        if (Program.main_form.update_default_db)
                        {
                            if (Read_From_DB(dsp_default_ID, form_defaults_constants,
                                          Application.StartupPath + "\\Calibration Files" + db_defaults_filename, "step0"))
                            {
                                form_defaults_constants.constants.Update_Buffer(default_buffer);

                                if (!form_memory_constants.constants.Update_From_Buffer(default_buffer, true))
                                {
                                    Program.main_form.Show_and_Save_Log("\r\nUnable to update the default HW data with the local default file\r\n", Program.main_form.show_debug_messages);
                                }
                                else
                                    Program.main_form.Show_and_Save_Log("\r\nLoading the default HW data from the local default file\r\n", Program.main_form.show_debug_messages);
                            }
                            else
                            {
                                Program.main_form.Show_and_Save_Log("\r\nUnable to update the default HW data with the local default file\r\n", Program.main_form.show_debug_messages);
                            }
                        }
                    }
                    else//serial not found
                    {
                        // With no database row for the serial, the defaults row is loaded with
                        // false, as the full image, and the log reports it as default and
                        // calibration data.
                        if (Read_From_DB(dsp_default_ID, form_defaults_constants,
                                      Application.StartupPath + "\\Calibration Files" + db_defaults_filename, "step0"))
                        {
                            form_defaults_constants.constants.Update_Buffer(default_buffer);

                            if (!form_memory_constants.constants.Update_From_Buffer(default_buffer, false))
                            {
                                Program.main_form.Show_and_Save_Log("\r\nUnable to update the default and calibration data with the local default file\r\n", Program.main_form.show_debug_messages);
                                return false;
                            }
                            Program.main_form.Show_and_Save_Log("\r\nLoading default and calibration data from the local default file\r\n", Program.main_form.show_debug_messages);
                        }
                        else
                        {
                            Program.main_form.Show_and_Save_Log("\r\nThe device is not calibrated and the default HW constant data cannot be found in the factory or local default file\r\nThis step is skipped\r\n", true);
                            return false;
                        }
                    }

                }
                else//database is not available
                {
                    if (Read_From_DB(dsp_default_ID, form_defaults_constants,
                                                  Application.StartupPath + "\\Calibration Files" + db_defaults_filename, "step0"))
                    {
                        form_defaults_constants.constants.Update_Buffer(default_buffer);

                        if (!form_memory_constants.constants.Update_From_Buffer(default_buffer, false))
                        {
                            Program.main_form.Show_and_Save_Log("\r\nUnable to update the default and calibration data with the local default file\r\n", Program.main_form.show_debug_messages);
                            return false;
                        }
                        Program.main_form.Show_and_Save_Log("\r\nLoading default and calibration data from the local default file\r\n", Program.main_form.show_debug_messages);
                    }
                    else
                    {
                        Program.main_form.Show_and_Save_Log("\r\nThe device is not calibrated and the default HW constant data cannot be found in the local default file\r\nThis step is skipped\r\n", true);
                        Program.main_form.Show_and_Save_Log("If necessary, contact Cyrivik PPD tech support for obtaining a factory default and calibration file\r\n", true);
                        Program.main_form.Show_and_Save_Log("If necessary, use [Restore] command to select a backup calibration file to force updating\r\n\r\n", true);
                        return false;
                    }


                }//database is not available
            }
            // Reaching this line means the Memory window holds the image that Step 3 will write.
            return true;
        }//end Step1
        //--------------------------------------------------------------------------


        //--------------------------------------------------------------------------
        public bool Calibration_Step3()// Write default and calibration to DSP
        {
            // Writes the Memory window to the DSP. The serial number and the module_id or
            // master_id fields are stamped first, and the window is then copied into
            // memory_buffer. The write is attempted up to ten times, with 250 ms between tries.
            // Both the Memory and Defaults windows must exist, even though only the Memory window
            // is written.
            if (form_memory_constants == null)
            {
                MessageBox.Show("Memory window is not open", "Error");
                Program.main_form.Show_and_Save_Log("Calibration Step 3 Memory window is not open\r\n", Program.main_form.show_debug_messages);
                return false;
            }


            // The values are stamped before the Defaults check, so the Memory window already
            // carries them even if this method returns false at that check.
            form_memory_constants.constants.Set_Value("serial_number", Convert.ToDouble(serial_number));
            if (what == "module") form_memory_constants.constants.Set_Value("module_id", Convert.ToDouble(dsp_ID));
            else if (what == "master") form_memory_constants.constants.Set_Value("master_id", Convert.ToDouble(dsp_ID));


            if (form_defaults_constants == null)
            {
                MessageBox.Show("Defaults window is not open", "Error");
                Program.main_form.Show_and_Save_Log("Calibration Step 3 Defaults window is not open\r\n", Program.main_form.show_debug_messages);
                return false;
            }

            // The window is copied into memory_buffer, which is the buffer that Upload_Calibration
            // packs and sends.
            form_memory_constants.constants.Update_Buffer(memory_buffer);

            Program.main_form.Show_and_Save_Log("Calibration Step 3 Write default and calibration data to DSP\r\n", Program.main_form.show_debug_messages);
            // and then writes all the data from form_memory_constants to the EEPROM

            int time_counter = 0;
            bool timeout_listening = true;
            while (time_counter < 10 && timeout_listening)
            {
                if (!Upload_Calibration(memory_buffer))
                {
                    time_counter++;

                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(100);
                    Program.main_form.Clear_Buffer_Communications();

                    if (time_counter < 10)
                    {
                        if (time_counter <= 1) Program.main_form.Show_and_Save_Log("retry Upload (Step3)...\r\n", Program.main_form.show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }
                }
                else timeout_listening = false;
            }
            if (time_counter >= 10)
            {
                return false;
            }
            else
                return true;

        }//end Step3
        //--------------------------------------------------------------------------


        //--------------------------------------------------------------------------
        public bool Calibration_Step4()//Verify the default and calibration values into DSP
        {
            // Reads the block back into dsp_buffer with up to ten attempts, then compares it with
            // the Memory window. Compare_Buffer returns a negative value when the two match;
            // otherwise its result is logged as the index of the word that differs.
            int time_counter = 0;
            bool timeout_listening = true;


            while (time_counter < 10 && timeout_listening)
            {
                is_dsp_cal_data_read_OK = Read_From_DSP(dsp_buffer);

                if (!is_dsp_cal_data_read_OK)
                {
                    time_counter++;
                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(100);
                    Program.main_form.Clear_Buffer_Communications();

                    if (time_counter < 10)
                    {
                        if (time_counter <= 1) Program.main_form.Show_and_Save_Log("retry read (Step4)...\r\n", Program.main_form.show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }

                }
                else timeout_listening = false;
            }
            if (time_counter >= 10)
            {
                Program.main_form.Show_and_Save_Log("Problem reading DSP constants and calibration data in Step 4\r\n\r\n", Program.main_form.show_debug_messages);
                return false;
            }
            else
            {
                // Only debug builds show the read-back in its own window. Application.DoEvents
                // lets that window repaint while this method is still running.
                if (Program.main_form.DEBUG_BUILD)
                {
                    form_dsp_constants = Open_Constants_Form(form_dsp_constants,
                         String.Format("DSP Read for ID 0x{0:X8}", dsp_ID));

                    form_dsp_constants.constants.Update_From_Buffer(dsp_buffer, false);
                    Application.DoEvents();//to update the values in the interface
                }

                // compare what has been written to the EEPROM with what is in the temporal memory constants array
                if (form_memory_constants == null)
                {
                    Program.main_form.Show_and_Save_Log("Calibration Step 4 Memory window is not open to verify data write\r\n", Program.main_form.show_debug_messages);
                    return false;
                }

                int diff = form_memory_constants.constants.Compare_Buffer(dsp_buffer);
                if (diff < 0)//no differences
                {
                    Program.main_form.Show_and_Save_Log("Data verification successful\r\n", true);
                    return true;
                }
                else
                {
                    Program.main_form.Show_and_Save_Log("Data verification failed in word #" + Convert.ToString(diff) + "\r\n", true);

                    return false;
                }
            }

        }//end step4
        //--------------------------------------------------------------------------


        //--------------------------------------------------------------------------
        public bool Update_Defaults(int CAN_ID_temp, uint serial_temp, uint device_id_temp)
        {

            // The fields must be set first, because every step reads CAN_ID_cal, serial_number and
            // dsp_ID. Step 1 runs once. Steps 3 and 4 then repeat with a reboot check between
            // them: repeat reaches 4 after four failed verifications, which ends the loop and
            // returns false. The windows are closed on every exit.
            CAN_ID_cal = CAN_ID_temp;
            serial_number = serial_temp;
            dsp_ID = device_id_temp;

            // Step 1 reads the embedded page data to be shown and the DB1 page2 data
            if (!Calibration_Step1())
            {
                Program.main_form.Show_and_Save_Log("Step 1: stopped\r\n\r\n", true);
                calibration_FormsClosing();
                return false;
            }
            Program.main_form.Show_and_Save_Log("Step 1: done\r\n\r\n", true);
            bool loop = true;
            int repeat = 0;
            while (loop)
            {
                // Step 3 writes to the DSP the data collected in Step 1 and mdified by the operator in the Setup window
                if (!Calibration_Step3())
                {
                    Program.main_form.Show_and_Save_Log("Step 3: stopped\r\n\r\n", true);
                    calibration_FormsClosing();
                    return false;
                }
                Program.main_form.Show_and_Save_Log("Step 3: done\r\n\r\n", true);

                // it's necessary to wait for a timer to expire after the first write to eeprom and before sending the first snjb command

                System.Threading.Thread.Sleep(Program.main_form.TIME_FOR_BOOTING);
                Program.main_form.Clear_Buffer_Communications();


                // A unit that does not answer ends the flow at once, with no retry.
                if (!Check_After_Reboot())
                {
                    calibration_FormsClosing();
                    return false;
                }

                // Step 4 compares the calibration saved in DSP and the information in PC

                if (!Calibration_Step4())
                {
                    Program.main_form.Show_and_Save_Log("Step 4: failed\r\n\r\n", true);
                    repeat++;
                    if (repeat > 3)
                    {
                        loop = false;
                    }
                    else
                    {
                        Program.main_form.Show_and_Save_Log("Retrying Step 3 and Step 4...\r\n\r\n", true);
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else
                {
                    Program.main_form.Show_and_Save_Log("Step 4: done\r\n\r\n", true);

                    loop = false;
                }
            }//end while loop
            calibration_FormsClosing();
            if(repeat > 3)
                return false;
            else
                return true;


        }//end Updatedefaults
        //--------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        public bool Backup_DSP_Constants_to_File(int CAN_ID_temp, uint serial_temp, uint device_id_temp)
        {

            // Reads the DSP block and saves it as one row of a backup CSV. Masters above FlexASD20
            // hold two pages, and each page is read under its own derived dsp_ID. The first page
            // creates the backup file, and page2_name passes its path on, so the second page's row
            // goes into the same file.
            string page2_name = "";
            CAN_ID_cal = CAN_ID_temp;
            serial_number = serial_temp;

            // to enable "STEP_1 + SNJB" for the master page 1
            if (what == "master" && Program.main_form.GetDeviceType(device_id_temp) > MainForm.DeviceType.FlexASD20)
            {
                // currentWritePage selects behavior elsewhere: Write_To_DB copies a fresh backup
                // file only on the First page, and Check_After_Reboot compares IDs only on the
                // Second page.
                Program.main_form.currentWritePage = MainForm.EEPROMPages.First;
                // The low four bits of the device ID are cleared and a VOUT value is added, so
                // 0x12345678 becomes 0x12345670 plus that value.
                if (Program.main_form.GetDeviceType(device_id_temp) == MainForm.DeviceType.FlexASD40) dsp_ID = (device_id_temp & 0xFFFFFFF0) + Program.main_form.VOUT_40V;
                else dsp_ID = (device_id_temp & 0xFFFFFFF0) + Program.main_form.VOUT_80V;
                if (!Read_in_DSP_Calibration(serial_temp))
                {
                    Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                        ", ID# " + dsp_ID.ToString() + " incomplete\r\n", true);
                    calibration_FormsClosing();
                    return false;
                }

                Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                    ", ID# " + dsp_ID.ToString() + " OK\r\n", true);

               // The source file is the local defaults file. Write_To_DB copies it to a new backup
               // named after the serial and returns that file's path in page2_name.
               if (!Write_To_DB(serial_temp, dsp_ID, form_memory_constants, Application.StartupPath + "\\Calibration Files\\" +
                    db_defaults_filename, backup_db_filename, ref page2_name))
               {
                   MessageBox.Show("Backup failed. Check connection or file write access right.", "ASD Firmware Loader Message");
                   calibration_FormsClosing();
                   return false;
               }

                // to enable SNJB for the master page 2
                Program.main_form.currentWritePage = MainForm.EEPROMPages.Second;
                // Devices of other types keep the first-page dsp_ID for the second read.
                if (Program.main_form.GetDeviceType(device_id_temp) == MainForm.DeviceType.FlexASD60) dsp_ID = (device_id_temp & 0xFFFFFFF0) + Program.main_form.VOUT_60V;
                else if(Program.main_form.GetDeviceType(device_id_temp) == MainForm.DeviceType.FlexASD160) dsp_ID = (device_id_temp & 0xFFFFFFF0) + Program.main_form.VOUT_160V;
                else if(Program.main_form.GetDeviceType(device_id_temp) == MainForm.DeviceType.FlexASD55) dsp_ID = (device_id_temp & 0xFFFFFFF0) + Program.main_form.VOUT_55V;
                if (!Read_in_DSP_Calibration(serial_temp))
                {
                    Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                        ", ID# " + dsp_ID.ToString() + " incomplete\r\n", true);
                    calibration_FormsClosing();
                    return false;
                }

                Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                    ", ID# " + dsp_ID.ToString()  + " OK\r\n", true);

                //page2_name: because it internally writes inside this reference
                if (!Write_To_DB(serial_temp, dsp_ID, form_memory_constants, page2_name, backup_db_filename, ref page2_name))
                {
                    MessageBox.Show("Backup failed. Check connection or file write access right.", "ASD Firmware Loader Message");
                    calibration_FormsClosing();
                    return false;
                }
            }
            else
            {
                Program.main_form.currentWritePage = MainForm.EEPROMPages.First;
                dsp_ID = device_id_temp;
                if (!Read_in_DSP_Calibration(serial_temp))
                {
                    Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                       ", ID# " + dsp_ID.ToString() + " incomplete\r\n", true);
                    calibration_FormsClosing();
                    return false;
                }

                Program.main_form.Show_and_Save_Log("Read DSP: serial# " + serial_temp.ToString() +
                   ", ID# " + dsp_ID.ToString() + " OK\r\n", true);

                // Single-page units use the device ID unchanged and write a single row.
                if (!Write_To_DB(serial_number, dsp_ID, form_memory_constants, Application.StartupPath + "\\Calibration Files\\" +
                    db_defaults_filename, backup_db_filename, ref page2_name))
                {
                    MessageBox.Show("Backup failed. Check connection or file write access right.", "ASD Firmware Loader Message");
                    calibration_FormsClosing();
                    return false;
                }
            }

            calibration_FormsClosing();
            return true;
        }//end Backup_DSP constants

        //--------------------------------------------------------------------------
        public bool Read_in_DSP_Calibration(uint serial_temp)
        {

            // Reads the DSP block into memory_buffer with up to ten attempts, loads it into the
            // Memory window, and stamps serial_temp together with the current dsp_ID. This method
            // does not set any of the ID fields, so callers set them first.
            is_dsp_calibrated = false;


            // read from DSP
            int time_counter = 0;
            bool timeout_listening = true;
            while (time_counter < 10 && timeout_listening)
            {
                is_dsp_cal_data_read_OK = Read_From_DSP(memory_buffer);

                if (!is_dsp_cal_data_read_OK)
                {
                    time_counter++;
                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(100);
                    Program.main_form.Clear_Buffer_Communications();

                    if (time_counter < 10)
                    {
                        if (time_counter <= 1) Program.main_form.Show_and_Save_Log("retry read (Step1)...\r\n", Program.main_form.show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }


                }
                else
                {
                    is_dsp_calibrated = memory_buffer[1] >= 0;
                    timeout_listening = false;//gets out of while
                }
            }
            // A failed read is logged and fails the read, so no backup row is made from whatever
            // memory_buffer already holds.
            if (time_counter >= 10)
            {
                Program.main_form.Show_and_Save_Log("Problem reading the data\r\n", Program.main_form.show_debug_messages);
                return false;
            }

            form_memory_constants = Open_Constants_Form(form_memory_constants, "Memory");
            if (!form_memory_constants.constants.Update_From_Buffer(memory_buffer, false))
            {
                Program.main_form.Show_and_Save_Log("\r\nUpdate From_Buffer issue\r\n", Program.main_form.show_debug_messages);
                return false;
            }
            // These values overwrite whatever serial and ID fields were in the block read from the
            // DSP.
            form_memory_constants.constants.Set_Value("serial_number", serial_temp);
            if (what == "module") form_memory_constants.constants.Set_Value("module_id", dsp_ID);
            else if (what == "master") form_memory_constants.constants.Set_Value("master_id", dsp_ID);
            return true;
        }//end Read_in_DSP_Calibration


        //--------------------------------------Update DSP From DB---------------------------------

        public bool Update_DSP_From_DB(int CAN_ID_temp, uint serial_temp, uint device_id_temp, string backup_calibration_file)
        {

            // Restores a backup file to the DSP, reboot-checks the unit and verifies it, using the
            // same retry structure as Update_Defaults. The whole write, reboot and verify sequence
            // is tried up to four times, and the retry notice is logged only once.
            CAN_ID_cal = CAN_ID_temp;
            serial_number = serial_temp;
            dsp_ID = device_id_temp;

            bool loop = true;
            int repeat = 0;

            while (loop)
            {
                if (!Write_Calibration_To_DSP(serial_temp, device_id_temp, backup_calibration_file))
                {
                    Program.main_form.Show_and_Save_Log("Downloading calibaration data to the DSP failed\r\n", true);
                    calibration_FormsClosing();
                    return false;
                }

                Program.main_form.Show_and_Save_Log("Downloading calibaration data to the DSP OK\r\n", true);


                // it's necessary to wait for a timer to expire after the first write to eeprom and before sending the first snjb command
                System.Threading.Thread.Sleep(Program.main_form.TIME_FOR_BOOTING);
                Program.main_form.Clear_Buffer_Communications();


                if (!Check_After_Reboot())
                {
                    calibration_FormsClosing();
                    return false;
                }

                // Step 4 compares the calibration saved in DSP and the information in PC

                if (!Calibration_Step4())
                {
                    Program.main_form.Show_and_Save_Log("Downloading calibaration data to the DSP failed\r\n", true);

                    repeat++;
                    if (repeat > 3)
                    {
                        loop = false;
                    }
                    else
                    {
                        if(repeat <= 1)Program.main_form.Show_and_Save_Log("Retrying downloading calibaration data to the DSP...\r\n", true);
                        System.Threading.Thread.Sleep(500);
                    }

                }
                else
                {
                    loop = false;
                }
            }//end while loop
            calibration_FormsClosing();
            if (repeat > 3)
                return false;
            else
                return true;

        }//end Update_DSP_From_DB

        /// <summary>
        /// Loads the backup row whose first field is device_id_temp, not the serial, because
        /// Write_To_DB keys backup rows by device ID. The row passes through the database window
        /// into memory_buffer and is copied into the Memory window. memory_buffer is then written
        /// with up to ten attempts.
        /// </summary>
        public bool Write_Calibration_To_DSP(uint serial_num_temp, uint device_id_temp, string dsp_calibration_file)
        {

            form_memory_constants = Open_Constants_Form(form_memory_constants, "Memory");
             form_db_constants = Open_Constants_Form(form_db_constants,
                          String.Format("Database values for s/n: {0:0}", serial_num_temp));
            if (Read_From_DB(device_id_temp, form_db_constants, dsp_calibration_file, "step3"))
            {
                // memory_buffer is filled straight from the database window, so the bytes sent are
                // the file row. Loading the Memory window keeps it in step for Step 4's
                // comparison.
                form_db_constants.constants.Update_Buffer(memory_buffer);
                if (!form_memory_constants.constants.Update_From_Buffer(memory_buffer, false))
                {
                    Program.main_form.Show_and_Save_Log("\r\nWrite_Calibration_To_DSP: update buffer issue\r\n", Program.main_form.show_debug_messages);
                    return false;
                }
                Program.main_form.Show_and_Save_Log("\r\nLoading calibration data from the database\r\n", Program.main_form.show_debug_messages);
            }
            else
            {
                Program.main_form.Show_and_Save_Log("The backup database may not contain the calibration and default data for the device_ID(s) specified\r\n", true);
                Program.main_form.Show_and_Save_Log("Please ensure the backup database to contain the serial number in the file name and device_ID(s) in the data needed\r\n", true);
                return false;
            }

            int time_counter = 0;
            bool timeout_listening = true;
            while (time_counter < 10 && timeout_listening)
            {
                if (!Upload_Calibration(memory_buffer))
                {
                    time_counter++;

                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(100);
                    Program.main_form.Clear_Buffer_Communications();

                    if (time_counter < 10)
                    {
                        if (time_counter <= 1) Program.main_form.Show_and_Save_Log("retry Upload (Step3)...\r\n", Program.main_form.show_debug_messages);
                        System.Threading.Thread.Sleep(250);

                    }
                }
                else timeout_listening = false;
            }
            if (time_counter >= 10)
            {
                return false;
            }

            else
                return true;

        }//end write_calibration_to_DSP
        //--------------------------------Read_From_EEPROM--------------------------------
        public static bool Read_From_EEPROM(string serial_or_device_key, string filename, string search_key, out string version_value)
        {
            // Looks for search_key as a header field in the first line of a CSV and returns the
            // value in that column of the second line. The match ignores case. An empty key, a
            // missing file, a key not in the header, or a file with no second line gives false and
            // "". Exceptions are caught, logged and returned as false.
            try
            {
            ArrayList lines = new ArrayList();//Lines will have the whole table organized by lines
            string[] temp_fields;
            String line;
            int search_row=0, search_col=0;
            // The empty-key check is inside the try block, so it returns before the file is
            // opened.
            if (search_key == "")
            {
                version_value = "";
                return false;
            }
            search_key = search_key.ToLower();
            StreamReader sr = File.OpenText(filename);

            while ((line = sr.ReadLine()) != null)
            {
                lines.Add(line);
                // Only the first line is searched, because search_row is 0 only for that line. The
                // key must equal a whole field. For example, with the header "id,fw_version" and
                // the key "FW_Version", search_col becomes 1.
                if (line.ToLower().Contains(search_key) && search_row < 1)
                {
                    temp_fields = line.Split(new char[] { ',' });
                    for (int i = 0; i < temp_fields.Length; i++)
                    {
                        if (temp_fields[i].ToLower() == search_key)
                        {
                            search_col = i;
                            break;
                        }
                    }   
                }
                search_row++;
                // Reading stops once the header column is known and a second line has been read.
                // Column 0 never counts as found, because search_col must be greater than 0.
                if (search_col > 0 && search_row > 1)
                {
                    break;
                    
                }
            }
            sr.Close();
            if (search_col > 0 && search_row > 0)
            {
                // If the file has only a header line, lines[1] throws, and the catch block turns
                // that into a false result.
                temp_fields = lines[1].ToString().Split(new char[] { ',' });
                version_value = temp_fields[search_col];
                return true;
            }
            else
            {
                version_value = "";
                return false;
            }
            }//end try
            catch 
            {
                Program.main_form.Show_and_Save_Log("\r\nRead_From_EEPROM: problem with the database file: " + filename + "\r\n", Program.main_form.show_debug_messages);

                version_value = "";
                return false;
            }
        }

        //--------------------------------------DSP UpLoadCalibration---------------------------------------------------
        public bool Upload_Calibration(short[] buffer)
        {
            //Sends the data form parameters buffer
            //NumberWordsDsp = number of bytes in the "parameter data" and "default data", doesn't include the pair "number of words + id".

            int i, num_rows;
            // Writes buffer to the DSP. A STEP_1 request returns the word count N, which is taken
            // from the device and not from the buffer. N is stored in buffer[0], the buffer is
            // packed into 64-bit rows, rows 0 to num_rows-2 go out with STEP_2, and the last row
            // goes out with STEP_3. Only the STEP_1 reply is awaited, so the result shows that the
            // handshake started; Step 4 checks the data itself.
            ulong[] row_data = null;

            int NumberWordsDsp = 0;//NumberWordsDsp = first 2 bytes in the buffer
            int time_counter = 0;
            bool timeout_listening = true;

            if (what == "master" && (Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD60 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD160 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD55))
                CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_1;
            else
                CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_STEP_1;
            // The opening request is tried at most twice, 50 ms apart. When the loop gives up,
            // time_counter equals 2, so the log line below is always written.
            while (time_counter < 2 && timeout_listening)
            {
                if (!Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, CAN_cmd, 1, 0, null, MainForm.RPDO1, CAN_ID_cal, CAN_cmd, 1, Program.main_form.data_in))
                {
                    time_counter++;
                    System.Threading.Thread.Sleep(50);
                }
                else timeout_listening = false;//gets out of while if the answer arrives
            }
            if (time_counter >= 2)
            {
                if (time_counter <= 3) Program.main_form.Show_and_Save_Log("Upload calibration no response from DSP: reading EEPROM first word.\r\n", Program.main_form.show_debug_messages);
                return false;
            }

            NumberWordsDsp = (int)(Program.main_form.data_in[0] & 0x000000000000FFFF);


            if (NumberWordsDsp > 0)
            {
                //write NumberWordsDsp
                buffer[0] = (short)NumberWordsDsp;


                //num_rows is the number lines of data are going to be sent by the 64 bit Message
                num_rows = Convert.ToInt32(Math.Ceiling((double)NumberWordsDsp / 4.0));
                row_data = new ulong[num_rows];
                // Four words make one row, lowest word in the lowest bits. The mask after each
                // shift is needed because a negative short sign-extends when cast to ulong:
                // (short)-1 becomes 0xFFFFFFFFFFFFFFFF, and the mask keeps only its 16 bits. With
                // N = 10 there are 3 rows, built from buffer[0..11].
                for (i = 0; i < num_rows; i++)
                {
                    row_data[i] = (ulong)buffer[i * 4] & 0x000000000000FFFF;//16 bits
                    row_data[i] |= ((ulong)buffer[i * 4 + 1] << 16) & 0x00000000FFFF0000;
                    row_data[i] |= ((ulong)buffer[i * 4 + 2] << 32) & 0x0000FFFF00000000;
                    row_data[i] |= ((ulong)buffer[i * 4 + 3] << 48) & 0xFFFF000000000000;
                }

                if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(30);//needed before step2
                if (what == "master" && (Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD60 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD160 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD55))
                    CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_2;
                else
                    CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_STEP_2;
                // The middle rows are sent with no reply expected. With 3 rows, rows 0 and 1 go
                // out here, and with 1 row this loop does not run.
                for (i = 0; i < num_rows-1; i++)
                {
                    Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, CAN_cmd, 1, row_data[i], null, 0, 0, 0, 0, null);
                    if (Program.main_form.protocol > 0) System.Threading.Thread.Sleep(30);//needed before step2
                }

                if (what == "master" && (Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD60 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD160 || Program.main_form.GetDeviceType(dsp_ID) == MainForm.DeviceType.FlexASD55))
                    CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_BLOCK2_STEP_3;
                else
                    CAN_cmd = MASTER_CAN1_WRITE_CONSTANTS_STEP_3;
                // After the loop, i equals num_rows-1, so this sends the final row. When N is 1 to
                // 4, that is row 0.
                Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, CAN_ID_cal, CAN_cmd, 1, row_data[i], null, 0, 0, 0, 0, null);

                return true;

            }//end of datawordspDsp>0
            else
            {
                Program.main_form.Show_and_Save_Log("Upload calibration the NumberWordsDsp reading was cero: \r\n", Program.main_form.show_debug_messages);
                return false;
            }


        }//end upload_calibration()


        /// <summary>
        /// Writes the Memory window as one CSV row, keyed by device_ID, into a backup file and
        /// returns that file's path through page2_backupname. A source file that does not contain
        /// backupname in its path gets a new name, backupname_serial.csv. A source file that does
        /// contain it is edited in place. Any exception is shown in a message box and returns
        /// false.
        /// </summary>
        public bool Write_To_DB(uint serial, uint device_ID, constants_eeprom form, string filename, string backupname, ref string page2_backupname)
        {
            int row;
            ArrayList temp = new ArrayList();
            ArrayList lines = null;
            StreamReader sr_temp = null;
            try
            {
                sr_temp = File.OpenText(filename);
                lines = new ArrayList();
                String line;

                while ((line = sr_temp.ReadLine()) != null)
                    lines.Add(line);
                sr_temp.Close();

                if (!filename.Contains(backupname))
                    backupname = backupname + "_" + serial.ToString() + ".csv";
                else
                    backupname = filename;
                page2_backupname = backupname;

                // On the first page the backup is recreated as a copy of the source, so lines and
                // the backup file start out identical. File.Delete does not fail if the file is
                // missing.
                if (Program.main_form.currentWritePage == MainForm.EEPROMPages.First)
                {
                    File.Delete(backupname);
                    File.Copy(filename, backupname);
                }

                // An existing row for device_ID is replaced at its zero-based index, using
                // SetRange with a one-element list; otherwise the row is appended. The whole file
                // is then rewritten.
                if ((row = Search_Serial(device_ID, backupname)) >= 0)
                {
                    temp.Add(form_memory_constants.constants.Write_To_Line(device_ID));
                    lines.SetRange(row, temp);
                    UpdateDatabase(lines, backupname);
                }
                else
                {
                    lines.Add(form_memory_constants.constants.Write_To_Line(device_ID));
                    UpdateDatabase(lines, backupname);
                }

                if (what == "master")
                {
                    Program.main_form.Show_and_Save_Log("\r\nMaster: the default and calibration data has been backed up in:\r\n" + 
                        backupname + "\r\n\r\n", true);
                }
                else
                {
                    Program.main_form.Show_and_Save_Log("\r\nModule: the default and calibration data has been backed up in:\r\n" + 
                        backupname + "\r\n\r\n", true);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Convert.ToString(ex), "Problem with the backup database file");
                return false;
            }
        }//end writeToDB

        /// <summary>
        /// Returns the zero-based line index of the first line whose first field parses as a uint
        /// equal to serial, or -1. For example, a match on the file's third line returns 2, which
        /// indexes the lines lists read by the callers. A file that cannot be opened shows a
        /// message box and returns -1.
        /// </summary>
        public static int Search_Serial(uint serial, string filename)
        {
            uint serial_db;
            int line_num;
            bool found = false;
            String line, temp;
            StreamReader sr_temp;
            try
            {
                sr_temp = File.OpenText(filename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Convert.ToString(ex), "\r\nSearch_Serial: problem with the database file");
                return -1;
            }

            // The header line is read into the loop and tested like the others. A first field that
            // does not parse, as in the header or a blank line, matches no key, not even 0.
            line = sr_temp.ReadLine(); //jumps the first line

            line_num = 1;//it start from second line

            while (line != null)
            {
                temp = Get_Next_Element(ref line);
                // TryParse rejects fields that are not numbers, such as "", letters or negative
                // values, so those lines never match.
                if (uint.TryParse(temp, out serial_db) && serial_db == serial)
                {
                    found = true;
                    break;
                }
                line = sr_temp.ReadLine();
                line_num++;
            }
            sr_temp.Close();
            if (found)
                return line_num - 1;
            else
                return -1;
        }//end serialdb
    }
}//end namespace
