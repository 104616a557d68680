/*
 * Puts CAN nodes into their boot state and then feeds them firmware through the main form. Catch
 * Boot opens the CANUSB adapter and reads frames in a loop that keeps the UI alive with
 * Application.DoEvents until Stop Catch or form closing clears flag_catch. Each frame is logged,
 * and for each update-state frame the sending node is asked to stop in boot and its CAN ID and
 * serial are recorded. After the loop, check_boards_catched keeps the nodes that answer a version
 * request in array_boards_final and number_boards_cached. Process Capture then walks that list,
 * loading master or module firmware and handing each board to the main form's manual update.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace FWLoaderMainForm
{
    public partial class Form_Catch_Boot : Form
    {
        /// <summary>
        /// Set true when capture starts; the capture loop runs while it stays true, and the Stop
        /// Catch handler and form closing clear it, which takes effect at the loop's next
        /// Application.DoEvents pass.
        /// </summary>
        bool flag_catch;

        /// <summary>
        /// One board seen during capture: its 9-bit CAN ID taken from the frame ID, and its serial
        /// taken from the low 32 bits of the byte-swapped payload.
        /// </summary>
        struct board_detected 
    {
        public Int32 can_id_catched;
        public Int32 serial_number_catched;
    }

        /// <summary>
        /// Boards that answered the version request, filled by check_boards_catched and read by the
        /// Process Capture handler; only the first number_boards_cached entries are filled, the
        /// rest stay zeroed.
        /// </summary>
        board_detected[] array_boards_final;
        Int32 number_boards_cached;


        public Form_Catch_Boot()
        {
            InitializeComponent();
        }

        private void catch_boot_button_Click(object sender, EventArgs e)
        {     
             // Disabled at the start because a new capture replaces array_boards_final;
             // check_boards_catched enables it again only when at least one board answered.
             process_capture_button.Enabled = false;
             
            Int32 status;
            String canStatusReadMsg; // for debug

            // At most eight boards are recorded per capture; further boards are still logged and
            // sent the boot request but not stored.
            board_detected[] array_boards = new board_detected [8];
            Int32 counter = 0;

            Program.main_form.protocol = 0;

            // Passing the negation of interface_connected, which is true here, asks the main form
            // to disconnect.
            if (Program.main_form.interface_connected) 
            {
                Program.main_form.Connect_Disconnect_To_Interface (!Program.main_form.interface_connected );
            }

            // force close before opening
 
            if (Program.main_form.handle != 0)
            {
                // A leftover open handle is closed first; canusb_Close returns 1 on success, and
                // on any other result the capture is abandoned without opening.
                status = LAWICEL.canusb_Close(Program.main_form.handle);

                    if (1 == status)
                    {
                        Program.main_form.Show_and_Save_Log("Closed CAN OK" + "\r\n", true);
                        Program.main_form.handle = 0;
                    }
                    else
                    {
                         Program.main_form.Show_and_Save_Log("Failed to Close CANUSB" + "\r\n", true);
                        return;
                    }
            }

            // Opens with no adapter ID, bit-rate setting "250" and acceptance mask 0xFFFFFFFF; a
            // returned handle of 0 means the open failed.
            Program.main_form.handle = LAWICEL.canusb_Open(IntPtr.Zero, "250", 0, 0xFFFFFFFF, 3);

            if (Program.main_form.handle != 0)
                        {
                            LAWICEL.CANMsg amsg = new LAWICEL.CANMsg();
                            Int32 number_messages = 0;

                            // Catch Boot is disabled while looping so a second click cannot start
                            // a nested capture through DoEvents.
                            catch_boot_button.Enabled = false;
                            stop_catch_button.Enabled = true;
                            
                            Program.main_form.Show_and_Save_Log("\r\nCapturing CAN data message.......\r\n================================================\r\n", true);
                           flag_catch = true;
                            while (flag_catch)
                            {
                               
                                canStatusReadMsg = "";

                                // canusb_Read returns 1 when a frame was taken; any other result
                                // skips the frame handling and the loop polls again.
                                status = LAWICEL.canusb_Read(Program.main_form.handle, out amsg);

                                if (status == 1)
                               {

                                number_messages++;

                                    canStatusReadMsg = string.Format("{0:D5}", number_messages) + ": ";
                                    canStatusReadMsg += "time: " + string.Format("{0:D6}", amsg.timestamp) ;
                                    canStatusReadMsg += " ID:" + string.Format("0x{0:X8}", amsg.id);
                                    // The frame ID is split into bit fields: bits 0-4 give C1, bit
                                    // 4 is R, bits 5-13 are the node CAN ID and bits 14-21 are C2.
                                    // For example ID 0x000B6030 gives C1 0x10, R 1, CAN_ID 0x101
                                    // and C2 45.
                                    canStatusReadMsg += " C1:" + string.Format("0x{0:X2}", Filter_Command1(amsg.id));
                                    UInt32 R = Filter_Response (amsg.id);
                                    canStatusReadMsg += " R:" + string.Format("{0:D1}", R);    
                                    UInt32 C2 = Filter_Command2 (amsg.id);
                                    canStatusReadMsg += " C2:" + string.Format("{0:D3}", C2);   
                                    canStatusReadMsg += "\r\n";

                                // Bits 5 to 13 of the frame ID, a 9-bit node ID from 0x000 to
                                // 0x1FF; its bit 0x100 later marks a master.
                                Int32 CAN_ID_out = (Int32)((amsg.id >> 5) & 0x000001FF);

                                    canStatusReadMsg +=(" CAN_ID: " + string.Format("0x{0:X3}", CAN_ID_out)); 
                                    canStatusReadMsg += ("\r\n"); 

                                    UInt64 swapped_data;
                                    // Reverses the byte order inside each 32-bit half of the
                                    // payload without swapping the halves, so a low half of
                                    // 0x11223344 becomes 0x44332211. The bits of the two halves
                                    // never overlap, so the += on the next line combines them like
                                    // an OR.
                                    swapped_data = ((amsg.data & 0x00000000000000FF) << 24) | ((amsg.data & 0x000000000000FF00) << 8) | ((amsg.data & 0x0000000000FF0000) >> 8) | ((amsg.data & 0x00000000FF000000) >> 24);
                                    swapped_data += ((amsg.data & 0x000000FF00000000) << 24) | ((amsg.data & 0x0000FF0000000000) << 8) | ((amsg.data & 0x00FF000000000000) >> 8) | ((amsg.data & 0xFF00000000000000) >> 24);
                                    canStatusReadMsg += " dataH: " + string.Format("0x{0:X8}", ((swapped_data >> 32) & 0xFFFFFFFF));
                                    canStatusReadMsg += "\r\n";
                                    canStatusReadMsg += " dataL: " + string.Format("0x{0:X8}", (swapped_data & 0xFFFFFFFF));
                                    canStatusReadMsg += "\r\n";  
                                    canStatusReadMsg += " data_length: " + Convert.ToString(amsg.len) + "bytes";
                                    canStatusReadMsg += "\r\n";  

                                    Program.main_form.Show_and_Save_Log(canStatusReadMsg, true);

                                    if (C2 == 45 && R == 1) // Digital input message / update state
                                    {
                                        send_message_to_catch (CAN_ID_out); // request the node to stop in boot

                                        // Each board is stored once, while one of the eight slots
                                        // is free. A board that announces again is not stored again.
                                        if (counter < array_boards.Length && Array.FindIndex(array_boards, 0, counter, b => b.can_id_catched == CAN_ID_out) < 0)
                                        {
                                        array_boards[counter].can_id_catched = CAN_ID_out;
                                        array_boards[counter].serial_number_catched = (Int32)Convert.ToUInt32(swapped_data & 0xFFFFFFFF);

                                        counter++;
                                        }

                                    }

                                }

                                // Lets the form process clicks and closing while the loop runs;
                                // without it Stop Catch could never clear flag_catch and the
                                // window would stop responding.
                                Application.DoEvents();
                            }

                            Program.main_form.Show_and_Save_Log("Stop Capture.\r\n", true);

                            catch_boot_button.Enabled = true;
                            stop_catch_button.Enabled = false;

                            // Board filtering happens here, before the adapter handle is closed
                            // below.
                            check_boards_catched (counter, array_boards);

                            // After a successful close the handle is cleared; on failure it stays
                            // set and the next Catch Boot click tries to close it again.
                            status = LAWICEL.canusb_Close(Program.main_form.handle);
                            if (1 == status)
                            {
                                Program.main_form.handle = 0;
                            }
                        }
                        else
                        {
                            Program.main_form.Show_and_Save_Log("Failed to Open CANUSB " + "\r\n" , true);
                        }
        }

        /// <summary>
        /// Low five bits of the frame ID, shown as C1 in the log; this field includes bit 4, which
        /// Filter_Response reports on its own.
        /// </summary>
        UInt32 Filter_Command1 (UInt32 message_id)
        {
            return (message_id & 0x1F);
        }

        /// <summary>
        /// Bit 4 of the frame ID, shown as R in the log; the capture loop acts only on frames where
        /// it is 1.
        /// </summary>
        UInt32 Filter_Response(UInt32 message_id)
        {
            return ((message_id >> 4) & 0x01);
        }

         /// <summary>
         /// Bits 14 to 21 of the frame ID; the value 45 together with R = 1 marks the update-state
         /// frame the capture loop acts on.
         /// </summary>
         UInt32 Filter_Command2 (UInt32 message_id)
        {
             return ((message_id >> 14) & 0xFF);
        }
                      
        /// <summary>
        /// Sends command 0x26 to one node as a one-way message: the reply arguments are zero and
        /// null, so nothing is awaited and the result of Send_Command is ignored.
        /// </summary>
        private void send_message_to_catch(Int32 node_ID_out)
       {
           Int32 command = 0x26;
           Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, node_ID_out, command, 1, 0,
                null, 0, 0, 0, 0, null);
        }

         /// <summary>
         /// Rebuilds array_boards_final from the first counter captured boards, keeping only those
         /// for which Send_Command reports a reply. Kept entries are packed at the front in capture
         /// order: if boards 0 and 2 of three answer, they land in slots 0 and 1,
         /// number_boards_cached becomes 2 and slot 2 stays zeroed.
         /// </summary>
         private void check_boards_catched (Int32 counter, board_detected[] array_boards)
         {
       
             number_boards_cached = 0;
             array_boards_final = new board_detected[counter];

             if (counter > 0)
             {
                 Program.main_form.Show_and_Save_Log("\r\nThe following boards are waiting for firmware update :\r\n================================================\r\n", true);
             }
             else
             {
                 Program.main_form.Show_and_Save_Log("\r\n No messages captured.  \r\n================================================\r\n", true);
             }

             Int32 command = MainForm.CMD_REQUEST_FIRMWARE_FIXED_VERSION;

             for (Int32 i = 0; i < counter; i++)
             {
                 if (Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, array_boards[i].can_id_catched, command, 1, 0,
                null, MainForm.RPDO1, array_boards[i].can_id_catched, command, 1, Program.main_form.data_in))
                 {

                     // The version sits in the upper 32 bits of the first data_in word after a
                     // successful exchange.
                     UInt32 fixed_version = (UInt32)((Program.main_form.data_in[0] >> 32) & 0xFFFFFFFF);
                    
                     Program.main_form.Show_and_Save_Log("CAN_ID :" + string.Format("0x{0:X3}", array_boards[i].can_id_catched) + " Fixed firmware version read!, version: " + Convert.ToString(fixed_version) + " \r\n",true);

                     array_boards_final[number_boards_cached].can_id_catched = array_boards[i].can_id_catched;
                     array_boards_final[number_boards_cached].serial_number_catched = array_boards[i].serial_number_catched;

                     number_boards_cached++;
                 }

                // A 10 ms pause between requests, also taken after a board that did not answer.
                System.Threading.Thread.Sleep(10);

             }

             if (number_boards_cached > 0)
                 process_capture_button.Enabled = true;
             else
                 process_capture_button.Enabled = false;
             
         }

        /// <summary>
        /// Only clears the flag; the capture loop sees it once its current DoEvents call returns,
        /// then logs, filters boards and closes the adapter.
        /// </summary>
        private void stop_catch_button_Click(object sender, EventArgs e)
        {
            flag_catch = false;
            catch_boot_button.Enabled = true;
            stop_catch_button.Enabled = false;
        }

        /// <summary>
        /// Updates each kept board in capture order. A file is loaded on the first board of a type
        /// and again whenever the type changes, because loading one type sets the other type's
        /// first-flag back to true: for master, master, module, master the file is loaded three
        /// times.
        /// </summary>
        private void process_capture_button_Click(object sender, EventArgs e)
        {
            process_capture_button.Enabled = false;            
            catch_boot_button.Enabled = false;  
            
            Program.main_form.protocol = 0;

            // When connecting fails, the buttons are restored and nothing is processed.
            if (!Program.main_form.Procedure_Connect_Disconnect(true))
            {
                process_capture_button.Enabled = true;
                catch_boot_button.Enabled = true;
                return;
            }
            
            // Set once loading a file of that type leaves flag_file_ready false; from then on
            // every remaining board of that type is skipped for this run.
            Boolean flag_cancel_master = false;
            Boolean flag_cancel_module = false;

            Boolean send_master_first = true;
            Boolean send_module_first = true;

            Program.main_form.Show_and_Save_Log("\r\n==================== start process catch-update =======================\r\n", true);

             Boolean skip_board ;

            for (Int32 i = 0; i < number_boards_cached; i++)
            {
               
                // Bit 0x100 of the CAN ID decides the type: 0x101 goes down the master path, 0x0A3
                // down the module path.
                if ((array_boards_final[i].can_id_catched & 0x100) != 0) // MASTER
                {
                    if (flag_cancel_master == false)
                    {
                        skip_board = false;

                        if (ask_each_checkBox.Checked)
                        {
                            if (MessageBox.Show("Do you want update CAN_ID:" + string.Format("0x{0:X3}", array_boards_final[i].can_id_catched) + " Serial :" + Convert.ToString(array_boards_final[i].serial_number_catched) + " ?", "Catch Boot State", MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {

                            }
                            else
                            {
                                // skip_board set to true means the operator chose Cancel, so only this
                                // board is skipped.
                                skip_board = true;
                            }
                        }

                        if (skip_board == false)
                        {
                            step_label.Text = "processing CAN_ID:" + string.Format("0x{0:X3}", array_boards_final[i].can_id_catched) + "  S/N:" + Convert.ToString(array_boards_final[i].serial_number_catched);
                            // Repaints the step label before the upload call runs on this same
                            // thread.
                            Application.DoEvents();

                            // starting_upload_board_catched reads Master_radioButton to choose
                            // between master and module update, so it must be set before the call.
                            if (Program.main_form.Master_radioButton.Checked == false)
                                Program.main_form.Master_radioButton.Checked = true;

                            // Reuses the loaded file only when it is ready, is named as the master
                            // main file with extension .a00, and a master file was already loaded
                            // since the last type change.
                            if (Program.main_form.flag_file_ready && Program.main_form.fileName.Text == MainForm.master_main_file_name + ".a00" && !send_master_first)
                            {
                                starting_upload_board_catched(array_boards_final[i].can_id_catched, array_boards_final[i].serial_number_catched);
                            }
                            else
                            {

                                Program.main_form.Load_File_button_Click(sender, e);

                                if (Program.main_form.flag_file_ready)
                                {
                                    send_master_first = false;
                                    send_module_first = true;
                                    starting_upload_board_catched(array_boards_final[i].can_id_catched, array_boards_final[i].serial_number_catched);
                                }
                                else
                                {
                                    flag_cancel_master = true;
                                    Program.main_form.Show_and_Save_Log("\r\nthe master firmware update was cancelled, no masters will be updated by this process.\r\n", true);
                                }
                            }
                        }
                    }
                }
                else // MODULE
                {
                    if (flag_cancel_module == false)
                    {
                        skip_board = false;
                        if (ask_each_checkBox.Checked)
                        {
                            if (MessageBox.Show("Do you want update CAN_ID:" + string.Format("0x{0:X3}", array_boards_final[i].can_id_catched) + " Serial :" + Convert.ToString(array_boards_final[i].serial_number_catched) + " ?", "Catch Boot State", MessageBoxButtons.OKCancel) == DialogResult.OK)
                            {

                            }
                            else
                            {
                                skip_board = true;
                            }
                        }

                        if (skip_board == false)
                        {

                            step_label.Text = "processing CAN_ID:" + string.Format("0x{0:X3}", array_boards_final[i].can_id_catched) + "  S/N:" + Convert.ToString(array_boards_final[i].serial_number_catched);
                            Application.DoEvents();

                            // starting_upload_board_catched reads Master_radioButton, so the
                            // module choice must be in place before the call.
                            if (Program.main_form.Master_radioButton.Checked)
                                Program.main_form.Module_radioButton.Checked = true;

                            // Same reuse test as for masters, with the module main file name and
                            // send_module_first.
                            if (Program.main_form.flag_file_ready && Program.main_form.fileName.Text == MainForm.module_main_file_name + ".a00" && !send_module_first)
                            {
                                starting_upload_board_catched(array_boards_final[i].can_id_catched, array_boards_final[i].serial_number_catched);
                            }
                            else
                            {
                                Program.main_form.Load_File_button_Click(sender, e);

                                if (Program.main_form.flag_file_ready)
                                {
                                    send_module_first = false;
                                    send_master_first = true;
                                    starting_upload_board_catched(array_boards_final[i].can_id_catched, array_boards_final[i].serial_number_catched);
                                }
                                else
                                {
                                    flag_cancel_module = true;
                                    Program.main_form.Show_and_Save_Log("\r\nthe module firmware update was cancelled, no modules will be updated by this process.\r\n", true);
                                }
                            }
                        }
                    }
                }
            }

            Program.main_form.Show_and_Save_Log("\r\n================== process Catch-Boot complete =================================\r\n", true);
            step_label.Text = "--Idle--";             
            process_capture_button.Enabled = true; 
            catch_boot_button.Enabled = true;
                 
        }
        
       /// <summary>
       /// Silences the other boards around this one, then fills the main form's CAN ID range and
       /// runs its manual update. A master gets only the low eight bits as start ID, so 0x101
       /// becomes 1; a module gets its full ID as both start and end, so the range covers only that
       /// board.
       /// </summary>
       void starting_upload_board_catched (Int32 id , Int32 serial)
       {
           if (Shut_Up_Boards(id,serial))
           {
               if (Program.main_form.Master_radioButton.Checked)
                   Program.main_form.InitCAN_IDtextBox.Text = Convert.ToString(id & 0x000000FF);
               else
               {
                   Program.main_form.InitCAN_IDtextBox.Text = Convert.ToString(id);
                    Program.main_form.EndCAN_IDtextBox.Text = Convert.ToString(id);
               }

               if (Program.main_form.Master_radioButton.Checked)
                   Program.main_form.Update_Manual_Masters();
               else
                   Program.main_form.Update_Manual_Modules();

           }
           else
           {
               Program.main_form.Show_and_Save_Log("\r\nThe board at CAN_ID: " + string.Format("0x{0:X3}", id) + "Serial: " + string.Format("0x{0:X3}", serial) + "did not answer to the firmware update request \r\n \r\n", true);
           }
       }

        /// <summary>
        /// Sends command 0x25 to the board with zero data, silences all masters and then all
        /// modules through general node ID 0, then sends 0x25 again with the serial as data and
        /// waits for the answer. The 5 ms pauses space out these sends. Returns true only when a
        /// reply comes back and its first data word is 0; any other reply, or none, gives false.
        /// </summary>
        Boolean Shut_Up_Boards(Int32 id , Int32 serial)
       {
           Boolean ack;

           UInt64 data_out = 0;
           Int32 command = 0x25;
           //Transmit message to specific node ID 

           Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, id, command, 1, data_out,
                null, 0, 0, 0, 0, null);

           System.Threading.Thread.Sleep(5);

           Program.main_form.Silence_CAN_Devices_MainFirm (0,"master"); // general node ID (0) shut down boot, no matter the state.

           System.Threading.Thread.Sleep(5);

           Program.main_form.Silence_CAN_Devices_MainFirm (0,"module"); // general node ID (0) shut down boot, no matter the state.

           System.Threading.Thread.Sleep(5);

            ack = false;

            // Casting through UInt32 keeps a negative Int32 serial from sign-extending, so -1
            // becomes 0x00000000FFFFFFFF.
            data_out = (UInt64)(UInt32)serial;

           if (Program.main_form.Send_Command(MainForm.COB_SERIAL_DEVICE_CMD, MainForm.TPDO1, id, command, 1, data_out,
                null, MainForm.RPDO1, id, command, 1, Program.main_form.data_in))
           {
               if (Program.main_form.data_in[0] == 0)
               {
                   ack = true;
               }
           }
               return ack;
       }

        private void Form_Catch_Boot_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Ends a running capture loop at its next pass, so it does not keep reading after the
            // form closes.
            flag_catch = false;

            if (Program.main_form.handle != 0)
            {
                    int status = LAWICEL.canusb_Close(Program.main_form.handle);
                    // As the main form's own close does, a closed handle is cleared and the
                    // interface counted as disconnected, so the next use opens it again.
                    if (1 == status)
                    {
                        Program.main_form.handle = 0;
                        Program.main_form.interface_connected = false;
                    }
            }
        }
    }
}
