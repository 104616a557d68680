/*
 * Runs a firmware update on each detected master or module on the CAN bus, one device per pass,
 * and holds the helpers that pass uses. Start_Update_Devices reads the target versions from the
 * form and finds the devices into devices_to_update. On each pass Search_Next_Index_To_Update
 * picks the next unfinished entry; the device may be programmed with retries, then go through
 * calibration (Step2) and defaults/FDR (Step3), each recorded in the device's status flags. The
 * methods share form fields such as data_out, data_in, cmd and the progress counters, so each
 * command call overwrites those buffers. Status-strip progress comes from total_blocks_operation,
 * set by Estimate_Total_Time_Init and advanced one block at a time by Update_Percentage_Operation.
 */
using System;
using System.Reflection;
using System.Windows.Forms;


namespace FWLoaderMainForm
{
  public partial class MainForm : Form
  {


    #region Procedure to send multiple messages update firmware

    /// <summary>
    /// Runs the whole update for the device type chosen by Master_radioButton. Devices are handled
    /// in the order Search_Next_Index_To_Update returns, not in array order, and each pass sets
    /// flags on the chosen devices_to_update entry so later passes pass over it. Any early return
    /// leaves the remaining devices untouched and skips the closing log and the active master
    /// restore at the end.
    /// </summary>
    private void Start_Update_Devices()
    {
      last_version_module = Convert.ToInt32(Convert.ToDouble(Version_Module_textBox.Text) * 1000);
      last_version_master = Convert.ToInt32(Convert.ToDouble(Version_Master_textBox.Text) * 1000);

      int last_version;

      // Only the version for the chosen device type is compared with FirmwareVersionRead further
      // down.
      if (Master_radioButton.Checked) last_version = last_version_master;
      else last_version = last_version_module;

      int num_modules;

      CAN_ID = 0x101;

      // Searching for Modules or Masters Connected
      if (Master_radioButton.Checked)
      {
        Show_and_Save_Log("\r\nSearching for connected masters...\r\n", true);
        // The search base picks the family: masters from 0x100, modules from 0x000, the same 0x100
        // bit that Procedure_Multiples_In_Main_Firmware tests.
        num_modules = Look_For_All_Device_Status(0x100); // search for first master in boot loader
        number_of_Masters_found = num_modules;
        Show_and_Save_Log("Search for connected masters complete, masters found: " + Convert.ToString(num_modules) + "\r\n", true);
      }
      else
      {
        Show_and_Save_Log("\r\nSearching for connected modules...\r\n", true);
        num_modules = Look_For_All_Device_Status(0x000); // search for first module in boot loader
        number_of_Modules_found = num_modules;
        Show_and_Save_Log("Search for connected modules complete, modules found: " + Convert.ToString(num_modules) + "\r\n", true);
      }


      // With no devices found nothing is programmed and the progress display keeps its previous
      // state.
      if (num_modules == 0)
      {
        return;
      }


      // The block total must be set before any Send_Program so the progress percentage has a
      // denominator.
      Estimate_Total_Time_Init();

      Show_Info_Devices_Detected(num_modules);



      // Assure that all devices before start programming are in Factory
      // for avoiding problems with other active CAN devices
      // Only is checked if all have version from operation Reset Factory
      if (Check_Devices_Detected(num_modules))
      {

        // Cleared here and read after the loop to decide whether the active master gets CAN_0
        // re-enabled, its faults reset and ModBus defaults loaded.
        master_active_exist = false;


        if (Master_radioButton.Checked)
        {
          // Broadcasts are turned off (0xFF for masters, 0x00 for modules) before programming; a
          // failure ends the run before any device is touched.
          if (!Turn_Off_Broadcast(0xFF)) return;
        }
        else
        {
          if (!Turn_Off_Broadcast(0x00)) return;
        }


        // These variables sit outside the loop, so counter_tries carries over from one device to
        // the next unless a successful send or recovery sets it back to 0.
        int can_id = 0;
        int index_res = 0;
        int counter_tries = 0;
        bool no_need_to_update;

        // One pass per detected device; setting i to num_modules inside the body ends the loop
        // after the current pass.
        for (int i = 0; i < num_modules; i++)
        {
          Clear_ProgressBar_InitVars();

          toolStripStatus_Op_Label.Text = "Updating FW";

          no_need_to_update = false;

          // find next module to update
          index_res = Search_Next_Index_To_Update(num_modules);

          // if not found exit with error, 
          // not must happen but in case to avoid an infinite loop
          if (index_res < 0)
          {
            // kill loop to exit with error
            i = num_modules;
          }
          else
          {
            can_id = devices_to_update[index_res].can_id;

            // other multiple protection for older units
            // if public folder exists procedure is substituted
            // SAVE CURRENT CALIB AND CONSTANTS EVEN IF NOT UPDATING MAIN
            if (!public_folder_exists)
              if (devices_to_update[index_res].flag_main_fixed == false)
                DoCALandConstantBackUp(can_id, can_id);


            // An incompatible firmware/hardware pair leaves the loop with break, so no later
            // device is updated, while the closing messages and the active master restore after
            // the loop still run.
            if (Check_FWVersion_HW_Compatibility(can_id, true) == false)
            {
              Show_and_Save_Log("\r\nCAN ID: " + string.Format("0x{0:X3}", can_id) + " skipping incompatible device and firmware update", true);
              break;
            }


            // Procedure for multiples in Fixed
            if (devices_to_update[index_res].flag_main_fixed)
            {
              // With how_many above 1 the entry needs the serial-number selection step first; the
              // boot-loader variant can end the run, the main-firmware variant returns nothing to
              // check.
              if (devices_to_update[index_res].how_many > 1)
              {
                if (!Procedure_Multiples_In_Fixed(index_res)) return;
              }
            }
            else
            {
              // procedure for multiples in main firmware
              if (devices_to_update[index_res].how_many > 1)
              {
                Procedure_Multiples_In_Main_Firmware(index_res);
              }
            }




            // The "of" counts use i + 1, the pass number, not the entry's index in
            // devices_to_update.
            if (Master_radioButton.Checked)
            {
              Show_and_Save_Log("\r\nStarting master Address_ID: " + string.Format("0x{0:X3}", can_id) + " serial: " + Convert.ToString(devices_to_update[index_res].serial_number) + "  ", true);
              toolStripStatus_DeviceOfTotal_Label.Text = "Master " + Convert.ToString(i + 1) + " of " + Convert.ToString(num_modules);
            }
            else
            {
              Show_and_Save_Log("\r\nStarting module Address_ID: " + string.Format("0x{0:X3}", can_id) + " serial: " + Convert.ToString(devices_to_update[index_res].serial_number), true);
              toolStripStatus_DeviceOfTotal_Label.Text = "Module " + Convert.ToString(i + 1) + " of " + Convert.ToString(num_modules);
            }


           
            if (devices_to_update[index_res].flag_main_fixed) Show_and_Save_Log(" in ***Boot Loader***\r\n", true);
            else Show_and_Save_Log(" in Main Firmware\r\n", true);

            if (Master_radioButton.Checked) Show_and_Save_Log("\r\n================| Master update operation started |====================\r\n", true);
            else Show_and_Save_Log("\r\n================| Module update operation started |====================\r\n", true);



            toolStripStatus_ID_Label.Text = "ID: " + string.Format("0x{0:X3}", can_id);

            Apply_Format_SN_And_Show_Status(devices_to_update[index_res].serial_number);

            // DoEvents lets the status strip repaint before the blocking bus calls that follow.
            Application.DoEvents();


            // The version check applies only to devices running main firmware; boot-loader devices
            // always go to programming.
            if (devices_to_update[index_res].flag_main_fixed == false)
            {
              // read firmware version main to know if it is neccessary program
              Read_Firmware_Version(can_id);

              // A zero FirmwareVersionRead is treated as a failed read and stops all remaining
              // devices.
              if (FirmwareVersionRead == 0)
              {
                // Has return cancel, some error occurred
                Show_and_Save_Log("All operations cancelled\r\n", true);
                Clear_ProgressBar_InitVars();
                return;
              }

              // Skipping needs the device at or above the target and the checkbox clear; then bit
              // 0 clear in the status flags means programming is skipped. Example: flags 0x2 skip
              // programming but rerun Step2 and Step3; 0x4 mark calibration done and rerun only
              // Step3; 0x0 mark both done. A failed flag read returns 0xFFFFFFFF, whose bit 0 is
              // set, so the device is reset and reprogrammed.
              if (FirmwareVersionRead >= last_version && !allow_all_vesions_checkBox.Checked)
              {
                // check if bit0 of status flags is set
                UInt32 flags = Read_Flags_Status(can_id);

                if ((flags & 0x00000001) == 0)
                {
                  Show_and_Save_Log("\r\nUpdate firmware is not required for this device.\r\n", true);
                  no_need_to_update = true;
                  devices_to_update[index_res].flag_update_done = true;
                  devices_to_update[index_res].flag_update_skipped = true;

                  if ((flags & 0x00000002) != 0)
                  {
                    // serial_read is the shared field Upload_Error logs; on this path it is set
                    // from the stored entry.
                    serial_read = devices_to_update[index_res].serial_number;
                    if (Step2(can_id)) devices_to_update[index_res].flag_calibration_done = true;
                    if (Step3(can_id)) devices_to_update[index_res].flag_defaultMB_eraseFDR_done = true;
                  }


                  else
                  {
                    // in case that the firmware version is upper or equal than last version, 
                    // the calibration must have been skipped therefore bit1 should have been 0
                    // (which will be set once the calibration is performed)
                    devices_to_update[index_res].flag_calibration_done = true;

                    if ((flags & 0x00000004) != 0)
                    {
                      if (Step3(can_id)) devices_to_update[index_res].flag_defaultMB_eraseFDR_done = true;
                    }
                    else devices_to_update[index_res].flag_defaultMB_eraseFDR_done = true;
                  }


                }
                else
                {
                  // after reading fw version, must do reset to assure that 
                  // no modbus set product are performed
                  System.Threading.Thread.Sleep(10);
                  // The buffer is emptied after the reset so bytes sent by the restarting device
                  // are not taken as the answer to the next command.
                  Send_Reset(can_id, TIME_AFTER_RESET);
                  Clear_Buffer_Communications();
                }



              }
              else
              {
                // after reading fw version, must do reset to assure that 
                // no modbus set product are performed
                System.Threading.Thread.Sleep(10);
                Send_Reset(can_id, TIME_AFTER_RESET);
                Clear_Buffer_Communications();
              }

            } // end check firmware version


            // Programming path: runs unless the check above marked the device as skipped, so every
            // boot-loader device reaches it.
            if (no_need_to_update == false)
            {
              // PROCEDURE TO PERFORM UPDATE FIRMWARE
              // save protocol for future comparison after restart the product
              // this has to be done here, because is after reset
              previus_protocol = protocol;
              // The protocol and ModBus address from before programming are passed to
              // Starting_Device_After_Update and Load_Recovery_File, which run after the device
              // restarts.
              byte ModBus_address_before = SlaveModBusAddress;

              if (Master_radioButton.Checked)
              {
                // All devices of the family are silenced before programming; the re-enable after
                // the retry loop undoes this, and any early return in between skips it.
                Silence_CAN_Devices_MainFirm(0, "master");
                System.Threading.Thread.Sleep(20);

                // here always is mbserial protocol for master
                if (!devices_to_update[index_res].flag_main_fixed)
                {
                  // For a master in main firmware the ID is taken from
                  // Change_ID_and_Protocol_After_Reset; a returned 0 ends the run without the
                  // cancel log.
                  can_id = Change_ID_and_Protocol_After_Reset(can_id);
                  if (can_id == 0) return;
                }
              }
              else
              {
                Silence_CAN_Devices_MainFirm(0, "module");
                System.Threading.Thread.Sleep(20);

                // For modules the active master's CAN_0 handling is switched off first; if that
                // fails every remaining operation is cancelled.
                if (!Enable_Disable_Master_ISR_CAN_0(false))
                {
                  Show_and_Save_Log("All operations cancelled\r\n", true);
                  Clear_ProgressBar_InitVars();
                  return;
                }
              }

              // After the reset the device's ID is looked up again, except when can_id is 0xFF; 0
              // means no ID was found and cancels the run.
              if (!devices_to_update[index_res].flag_main_fixed && can_id != 0xFF)
              {
                can_id = Look_For_CAN_ID_After_Reset(index_res);
                if (can_id == 0)
                {
                  Show_and_Save_Log("All operations cancelled\r\n", true);
                  Clear_ProgressBar_InitVars();
                  return;
                }
              }

              // FirmwareFixedVersion read here is checked again in the retry branch; 0 on a
              // boot-loader device makes Load_Recovery_File run before programming.
              Read_FirmwareFixed_Version(can_id);

              if (devices_to_update[index_res].flag_main_fixed && FirmwareFixedVersion == 0)
              {
                if (!Load_Recovery_File(ref can_id, previus_protocol, ModBus_address_before, index_res))
                {
                  // here not must be a return cause it is necessary to restore defaults clear fdr etc
                  Show_and_Save_Log("\r\nThe device fail updating special firmware\r\nAll device operations cancelled\r\n", true);
                  // Setting i ends the outer loop after this device; the listening re-enable after
                  // the retry loop still runs.
                  i = num_modules;
                  MessageBox.Show("Found problem(s) during update, review the command screen for details about the error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                  counter_tries = 5;  // here there is no try again so kill tries
                }
              }

              // Retries end when the device is marked done or counter_tries reaches
              // MAX_UPDATE_ATTEMPTS; a raised counter_tries from a failed recovery keeps the loop
              // from starting.
              while (devices_to_update[index_res].flag_update_done == false && counter_tries < MAX_UPDATE_ATTEMPTS)
              {
                if (Send_Program(can_id))
                {

                  // Send reset and assure that restarted in main (must start in Factory)
                  int err = Starting_Device_After_Update(previus_protocol, ModBus_address_before, ref can_id, index_res);

                  // Most be restarted in Main Fw
                  if (err < 0)
                  {
                    // Negative codes from Starting_Device_After_Update map to the messages in
                    // Show_Error_After_Starting_Device; returning here stops all devices and skips
                    // re-enabling listening.
                    Show_Error_After_Starting_Device(err);
                    return;
                  }

                  // set flag write fw update called bit 0
                  Write_Flags_Fw_Update_Status(can_id, FLAG_FW_STATUS_1);

                  // The update is marked done before calibration, so a calibration failure below
                  // still leaves this entry counted as done by Search_Next_Index_To_Update.
                  devices_to_update[index_res].flag_update_done = true;


                  // Boot-loader devices without the public folder get their calibration from
                  // RestoreBackUp instead of Step2; either one failing returns at once and ends
                  // the run.
                  if (devices_to_update[index_res].flag_main_fixed && !public_folder_exists)
                  {
                    if (!RestoreBackUp(restore_constants_button, true))
                    {
                      devices_to_update[index_res].flag_calibration_done = false;
                      return;
                    }
                    devices_to_update[index_res].flag_calibration_done = true;
                  }
                  else
                  {
                    if (!Step2(can_id))
                    {
                      devices_to_update[index_res].flag_calibration_done = false;
                      return;
                    }

                    devices_to_update[index_res].flag_calibration_done = true;
                  }


                  // make defaults and erase FDR if checked
                  if (Step3(can_id) == false)
                  {
                    // A Step3 failure is only recorded in the flag; the loop goes on to the next
                    // device.
                    devices_to_update[index_res].flag_defaultMB_eraseFDR_done = false;

                  }
                  else devices_to_update[index_res].flag_defaultMB_eraseFDR_done = true;

                  // A success resets the attempt count so the next device starts with the full
                  // number of attempts.
                  counter_tries = 0;
                }

                else
                {
                  // Each failed Send_Program logs a tracking entry through Upload_Error and waits
                  // 2 s before the next attempt; the retry message appears only on the first
                  // retry.
                  counter_tries++;

                  // very rare but not had show up
                  Upload_Error();

                  if (counter_tries < MAX_UPDATE_ATTEMPTS)
                  {
                    if (counter_tries <= 1)  Show_and_Save_Log("\r\nRetrying device update...\r\n \r\n", true);
                    System.Threading.Thread.Sleep(2000);



                    // If programming stopped below this sector address and no fixed program is
                    // present, the recovery file is loaded again before the retry; success there
                    // resets the attempt count.
                    if (CurrentAddressSector < 0x3F2000) // 4136 KB
                    {
                      if (FirmwareFixedVersion == 0)
                      {
                        if (!Load_Recovery_File(ref can_id, previus_protocol, ModBus_address_before, index_res))
                        {
                          // here not must be a return cause it is necessary to restore defaults clear fdr etc
                          Show_and_Save_Log("\r\nThe device fail updating special firmware\r\nAll device operations cancelled\r\n", true);
                          i = num_modules;
                          MessageBox.Show("Found problem(s) during update, review the command screen for details about the error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                          counter_tries = 5;  // here there is no try again so kill tries
                        }
                        else counter_tries = 0;
                      }
                    }

                    Clear_ProgressBar_InitVars();
                  }
                  else
                  {
                    // With attempts used up the outer loop ends after this device, and the entry
                    // keeps flag_update_done false.
                    Show_and_Save_Log("\r\nThe device has reached the maximum number of attempts = " + Convert.ToString(MAX_UPDATE_ATTEMPTS) + " \r\n All device operations cancelled\r\n", true);
                    i = num_modules;
                    MessageBox.Show("Found problem(s) during update, review the command screen for details about the error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
                }
              }


              // Listening is re-enabled for the whole family (serial 0) after each programmed
              // device, whether it succeeded or not.
              System.Threading.Thread.Sleep(10);
              if (Master_radioButton.Checked) Enable_Listen_CAN_Devices_MainFirm(0, "master");
              else Enable_Listen_CAN_Devices_MainFirm(0, "module");
              System.Threading.Thread.Sleep(10);

            } // end No need to update


          }

          
        }


        if (Master_radioButton.Checked)
        {
          // flag_upd_active_master only chooses the wording of the closing master message.
          if (flag_upd_active_master) Show_and_Save_Log("\r\n================| Master active update operation finished |==================== \r\n", true);
          else Show_and_Save_Log("\r\n================| Master update operation finished |==================== \r\n", true);
        }
        else
        {
          Show_and_Save_Log("\r\n================| Modules update operation finished |==================== \r\n", true);
        }



        // Runs only when an active master was recorded during this run.
        if (master_active_exist)
        {
          // For active master version 1343 whose protocol differs from the one it started with,
          // the interface mode is switched back.
          if (master_active_version == 1343 && master_active_original_protocol != protocol)
          {
            if (!ChangeInterfaceMode("ModBus-RTU over TCP"))
            {
              Show_and_Save_Log("restoring interface mode ModBus-RTU over TCP OK \r\n", show_debug_messages);
            }
            else Show_and_Save_Log("problem restoring original interface mode \r\n", show_debug_messages);
          }

          // The active master gets CAN_0 back and its faults reset, then default ModBus is loaded
          // at address 255.
          EnableMaster_ISRCAN_0_Reset_Faults();
          // send load default modbus
          Send_Load_Default_ModBus(255);
        }


        // Progress and device labels are reset so the next run starts from 0.
        Clear_ProgressBar_InitVars();
        toolStripStatus_DeviceOfTotal_Label.Text = "";

      }

    }
    #endregion


    #region Reset Faults Active Master

    /// <summary>
    /// Turns the active master's CAN_0 back on, then clears its fault bits: it reads the fault
    /// word, writes it back with bit 1 added and reads until it is zero. The first read and the
    /// clear-and-check cycle each try up to 10 times with 250 ms pauses; failures only reach the
    /// log, nothing is returned.
    /// </summary>
    private void EnableMaster_ISRCAN_0_Reset_Faults()
    {
      Show_and_Save_Log("\r\nSending master enable CAN_0 and reset faults \r\n", show_debug_messages);

      // The result is not checked; the fault reset goes ahead even if enabling failed.
      Enable_Disable_Master_ISR_CAN_0(true);

      int chn = 0;
      int function = 0;
      int tries_1 = 0;
      int tries_max = 10;
      bool retry_1 = true;

      int faults;

      while (tries_1 < tries_max && retry_1)
      {
        // read faults
        chn = 1;
        function = 0;

        // The request word holds the channel in the low 16 bits and the function from bit 16;
        // channel 1, function 0 gives 1.
        data_out[0] = (ulong)chn + ((ulong)function << 16);

        if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 255, CMD_READ_MASTER_ACTIVE_STATUS_CONTROL, 1, data_out[0], null, RPDO1, 255, CMD_READ_MASTER_ACTIVE_STATUS_CONTROL, 1, data_in))
        {
          retry_1 = false;

          // Only the low 32 bits of the reply form the fault word; OR-ing 2 adds bit 1, so 0x5
          // becomes 0x7.
          faults = unchecked((int)(data_in[0] & 0xFFFFFFFF));
          faults |= 2;

          UInt32 faults_after_reset = 0xFFFFFFFF;

          int tries_2 = 0;

          while (faults_after_reset != 0 && tries_2 < tries_max)
          {
            // reset bits
            // load fault in address 28
            chn = 1;
            function = 0;
            // The fault word goes into bits 32 and up: faults 0x7 on channel 1 give
            // 0x0000000700000001.
            data_out[0] = (ulong)chn + ((ulong)function << 16) + ((ulong)faults << 32);

            // The write expects no reply (count 0), so its result is not checked; the read that
            // follows decides success.
            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 255, CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL, 1, data_out[0], null, RPDO1, 255, CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL, 0, null);

            System.Threading.Thread.Sleep(20);

            // verify that are zero now
            chn = 2;
            // The check reads channel 2, function 2 (0x00020002), a different request from the
            // first read.
            function = 2;

            data_out[0] = (ulong)chn + ((ulong)function << 16);

            if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 255, CMD_READ_MASTER_ACTIVE_STATUS_CONTROL, 1, data_out[0], null, RPDO1, 255, CMD_READ_MASTER_ACTIVE_STATUS_CONTROL, 1, data_in))
            {
              // The inner loop ends once this reads 0 or tries_2 reaches 10.
              faults_after_reset = (UInt32)data_in[0];

              if (faults_after_reset != 0)
              {
                tries_2++;

                if (tries_2 < tries_max)
                {
                  if (tries_2 <= 1) Show_and_Save_Log("There are still faults bits different from zero after reset the faults, retrying reset faults...\r\n", show_debug_messages);
                  System.Threading.Thread.Sleep(250);
                }
              }


            }
            else
            {
              tries_2++;
              if (tries_2 < tries_max)
              {
                if (tries_2 <= 1) Show_and_Save_Log("No answer to read master faults bits, retrying...\r\n", show_debug_messages);
                System.Threading.Thread.Sleep(250);
              }
            }


          }

          // A successful first read ends the outer loop even when clearing fails, so the outer
          // tries are not spent on clearing.
          if (tries_2 >= tries_max)
          {
            Show_and_Save_Log("It was not possible to reset the master faults (attempts: " + Convert.ToString(tries_max) + ").\r\n", show_debug_messages);
          }

        }
        else
        {

          tries_1++;

          if (tries_1 < tries_max)
          {
            if (tries_1 <= 1) Show_and_Save_Log("No master active answer to CMD 27, retrying...\r\n", show_debug_messages);
            System.Threading.Thread.Sleep(250);
          }
        }

      }

      if (tries_1 >= tries_max)
      {
        Show_and_Save_Log("No master active answer to CMD 27, it was no possible reset the faults\r\n", show_debug_messages);
      }

    }
    #endregion


    #region Function to Enable or Disable master comms CAN_0 active

    /// <summary>
    /// Writes the CAN_0 disable bit (1 disables, 0 enables) to the active master with command 1 at
    /// 0xFF, reads it back with command 0x83 and compares bit 0, writing again on a mismatch, up to
    /// 10 tries. Returns false only when the master answered at least once and never matched; no
    /// answer at all, or master_active_version below 1340, which skips the read-back, returns true.
    /// </summary>
    private bool Enable_Disable_Master_ISR_CAN_0(bool enable)
    {
      int tries = 0;
      int tries_max = 10;
      bool retry = true;
      bool some_ans = false;
      UInt64 enable_disable = 0;
      if (enable == false) enable_disable = 1;

      data_out[0] = enable_disable;

      // This first write expects no reply; only the read-back loop judges it.
      Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 0xFF, 1, 1, data_out[0], null, RPDO1, 0xFF, 1, 0, null);
      System.Threading.Thread.Sleep(20);


      while (tries < tries_max && retry != false && master_active_version >= 1340)
      {
        if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 0xFF, 0x83, 1, data_out[0], null, RPDO1, 0xFF, 0x83, 1, data_in))
        {
          some_ans = true;
          // Bit 0 of the read-back must equal the written value; disabling writes 1, so a reply
          // with bit 0 clear is a mismatch and the value is sent again.
          if ((data_in[0] & 0x0000000000000001) != enable_disable)
          {
            tries++;
            if (tries < tries_max)
            {
              if (enable) Show_and_Save_Log("fail to enable master active CAN_0 communications, retrying...\r\n", show_debug_messages);
              else Show_and_Save_Log("fail to disable master active CAN_0 communications, retrying...\r\n", show_debug_messages);
              System.Threading.Thread.Sleep(250);

              data_out[0] = enable_disable;
              Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 0xFF, 1, 1, data_out[0], null, RPDO1, 0xFF, 1, 0, null);
              System.Threading.Thread.Sleep(20);
            }
          }
          else retry = false;
        }
        else
        {
          tries++;

          if (tries < tries_max)
          {
            if (tries <= 1) Show_and_Save_Log("No answer to read status CAN_0 comm (Fnc 131) from master active, retrying...\r\n", show_debug_messages);
            System.Threading.Thread.Sleep(250);
          }
        }

      }

      if (tries >= tries_max && some_ans == true)
      {
        if (enable) Show_and_Save_Log("Enable master active CAN_0 communications fails \r\n", true);
        else Show_and_Save_Log("Disable master active CAN_0 communications fails \r\n", true);

        return false;
      }

      return true;
    }
    #endregion


    #region Procedure if update fails

    /// <summary>
    /// Records a failed update in the firmware tracking file from the shared serial_read,
    /// FirmwareVersionRead and ID_read; the ID is written in hex, so 257 becomes "0x101". A
    /// tracking write failure only shows a message box, and input buffers are emptied before the
    /// next attempt.
    /// </summary>
    private void Upload_Error()
    {
      // save in tracking file upload error
      if (Master_radioButton.Checked)
      {
        if (!firmware_tracking.Add_Master_Entry(Convert.ToString(serial_read), Convert.ToString(FirmwareVersionRead), "0x" + Convert.ToString(ID_read, 16), "FirmwareUpdate Failed"))
          MessageBox.Show("Error adding master tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        if (!firmware_tracking.Add_Module_Entry(Convert.ToString(serial_read), Convert.ToString(FirmwareVersionRead), "0x" + Convert.ToString(ID_read, 16), "FirmwareUpdate Failed"))
          MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      Clear_Buffer_Communications();
    }

    #endregion 


    #region Function to Step2 update constants and save flag

    /// <summary>
    /// Calibration step: Update_Defaults_Constants runs for the chosen family, and on success
    /// FLAG_FW_STATUS_2 is written to the device. On failure the status label keeps "Updating Cal"
    /// and no flag is written.
    /// </summary>
    private bool Step2(int CAN_ID_temp)
    {
      toolStripStatus_Op_Label.Text = "Updating Cal";

      if (Master_radioButton.Checked)
      {
        // UPDATE CALIBRATION		
        if (Update_Defaults_Constants(CAN_ID_temp, "master"))
        {
          // set flag write fw update called + calibration called bit 1		
          Write_Flags_Fw_Update_Status(CAN_ID_temp, FLAG_FW_STATUS_2);
        }
        else
        {
          return false;
        }
      }
      else
      {
        // UPDATE CALIBRATION		
        if (Update_Defaults_Constants(CAN_ID_temp, "module"))
        {
          // set flag write fw update called + calibration called bit 1		
          Write_Flags_Fw_Update_Status(CAN_ID_temp, FLAG_FW_STATUS_2);
        }
        else
        {
          return false;
        }
      }

      toolStripStatus_Op_Label.Text = "";
      return true;
    }
    #endregion


    #region Function to Step3 (default Mb + eraseFDR) and save flag 

    /// <summary>
    /// Defaults and FDR step: masters get factory default ModBus loaded, modules skip it and
    /// defaults_ok stays true. With Erase_FDR_checkBox checked, FDR is erased, the device reset and
    /// given TIME_FOR_BOOTING, and an active master's unit turned off. FLAG_FW_STATUS_3 is written
    /// only when both parts succeed; an unchecked box counts as success.
    /// </summary>
    private bool Step3(int CAN_ID_temp)
    {
      bool defaults_ok = true;
      bool erase_ok = true;

      if (Master_radioButton.Checked)
      {
        // SEND LOAD DEFAULT MB
        toolStripStatus_Op_Label.Text = "Defaults MB";
        defaults_ok = Send_Load_Factory_Default_ModBus(CAN_ID_temp);
      }

      Application.DoEvents();

      // ERASE FDR

      if (Erase_FDR_checkBox.Checked)
      {
        toolStripStatus_Op_Label.Text = "Clearing FDR";
        erase_ok = Erase_FDR(CAN_ID_temp);

        if (erase_ok)
        {
          // send reset here in order to assure that FDR erased effects 
          Show_and_Save_Log("Restarting device\r\n", true);
          // The reset and the boot wait happen only after a successful erase.
          Reset_DSP(CAN_ID_temp);
          Show_and_Save_Log("Device reset\r\n", true);
          // wait for a while to give time to restart
          System.Threading.Thread.Sleep(TIME_FOR_BOOTING);

          // turn_off and save but it must not save constants to EEPROM
          if (master_active_exist && Master_radioButton.Checked)
          {
            Turn_Off_Unit();
          }

          toolStripStatus_Op_Label.Text = "";
        }

      }


      Application.DoEvents();



      if (defaults_ok && erase_ok)
      {
        // set flag write step3 completed flag bit 2
        Write_Flags_Fw_Update_Status(CAN_ID_temp, FLAG_FW_STATUS_3);

        return true;
      }

      return false;

    }

    #endregion


    #region Save Flag Status

    /// <summary>
    /// Writes the flag with command 54, then reads the flags back through Read_Flags_Status
    /// (command 53). A zero read-back, or one meeting the test below, counts as failure and repeats
    /// the write, up to 8 times with 250 ms pauses; the outcome only goes to the log.
    /// </summary>
    private void Write_Flags_Fw_Update_Status(int CAN_ID_temp, UInt32 flag)
    {
      int i = 0;

      int num_tries = 8;
      bool resend = true;

      while (i < num_tries && resend == true)
      {
        data_out[0] = flag;

        // set id_comm to 8
        // cmd 54
        // fnc 0
        // mantissa flag 
        // addr_module CAN_ID

        System.Threading.Thread.Sleep(10);
        Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 54, 1, data_out[0], null, RPDO1, CAN_ID_temp, 54, 0, null);
        System.Threading.Thread.Sleep(10);


        // read status flags after writing

        UInt32 status_1 = Read_Flags_Status(CAN_ID_temp);

        if (status_1 == 0 || (((~status_1) & (~flag)) == 0))
        {
          i++;

          if (i < num_tries)
          {
            if (i <= 1)  Show_and_Save_Log("Retrying save Flags...\r\n", show_debug_messages);
            System.Threading.Thread.Sleep(250);
          }

        }
        else resend = false;
      }

      if (i >= num_tries)
      {
        Show_and_Save_Log("Error writing flags, reading flags mismatch (attemps: " + Convert.ToString(num_tries) + " ) \r\n", true);
      }

    }

    #endregion


    #region Read status flag


    /// <summary>
    /// Reads the status flags with command 53, up to 10 tries 250 ms apart; the shared cmd field is
    /// left at 53 afterwards.
    /// </summary>
    private UInt32 Read_Flags_Status(int CAN_ID_temp)
    {
      cmd = 53;

      int tries_read_flag = 10;   
      int counter_tries_read = 0;
      bool retry_read = true;

      while (counter_tries_read < tries_read_flag && retry_read == true)
      {
        if (!Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, cmd, 1, 0, null, RPDO1, CAN_ID_temp, cmd, 1, data_in))
        {
          counter_tries_read++;
          if (counter_tries_read <= 1) Show_and_Save_Log("No answer to read flag status, retrying...\r\n", show_debug_messages);
          System.Threading.Thread.Sleep(250);
        }
        else retry_read = false;

      }

      if (counter_tries_read >= tries_read_flag) Show_and_Save_Log("Read flag status failed, (attempts: " + Convert.ToString(tries_read_flag) + ")\r\n", show_debug_messages);


      // save status flags and display; with no answer every flag reads as set, so the callers
      // redo the steps instead of trusting the buffer
      return counter_tries_read >= tries_read_flag ? 0xFFFFFFFF : (UInt32)data_in[0];
    }

    #endregion


    #region Function to estimate total of blocks to be sent

    /// <summary>
    /// Counts the 64-unit blocks the update sends over four program and four data sectors, rounding
    /// each sector up. Example: a sector length of 130 gives 2 full blocks plus 1 for the remaining
    /// 2, so 3; a length of 0 adds nothing.
    /// </summary>
    void Estimate_Total_Time_Init()
    {
      total_blocks_operation = 0;

      for (int i = 0; i < 4; i++)
      {
        total_blocks_operation += Convert.ToInt16(LengthProgData_Sectors[i] / 64);
        if (LengthProgData_Sectors[i] % 64 > 0) total_blocks_operation++;

        total_blocks_operation += Convert.ToInt16(LengthData_Sectors[i] / 64);
        if (LengthData_Sectors[i] % 64 > 0) total_blocks_operation++;
      }


      Clear_ProgressBar_InitVars();
      toolStripStatus_DeviceOfTotal_Label.Text = "";
    }


    /// <summary>
    /// Advances progress by one block: block 3 of 8 shows "37.5%" and sets the bar to 37. The
    /// counter stops at total_blocks_operation, so extra calls never pass 100%, and with a total of
    /// 0 nothing changes.
    /// </summary>
    void Update_Percentage_Operation()
    {
      if (currrent_blocks_counter < total_blocks_operation)
      {
        currrent_blocks_counter++;

        float percent = (float)currrent_blocks_counter * (float)100 / (float)total_blocks_operation;

        toolStripStatus_Percent_Label.Text = String.Format("{0:0.0}%", percent);
        toolStripProgressBar.Value = (int)percent;
        Application.DoEvents();
      }

    }

    /// <summary>
    /// Only the counter and the display are reset; total_blocks_operation stays, so each device
    /// reuses the same total.
    /// </summary>
    void Clear_ProgressBar_InitVars()
    {
      currrent_blocks_counter = 0;

      toolStripStatus_Percent_Label.Text = "0.0%";
      toolStripProgressBar.Value = 0;
      toolStripStatus_DeviceOfTotal_Label.Text = "";
    }

    #endregion



    #region Functions for cleaning buffers

    /// <summary>
    /// Drops pending input on the active link: serial port for protocol 1, socket for 2 or 3, CAN
    /// flush for 0 without ethernet; any other combination does nothing.
    /// </summary>
    public void Clear_Buffer_Communications()
    {
      if (this.protocol == 1) // Modbus
      {
        comPort.DiscardInBuffer();
      }
      else if (this.protocol == 2 || this.protocol == 3) // ASCII
      {

        // A single Receive takes at most 128 bytes, so more queued data stays in the socket.
        if (_Socket.Available > 0)
        {
          byte[] dataReceived = new byte[128];
          _Socket.Receive(dataReceived);
        }
      }
      else if (this.protocol == 0 && ethernet_interface == false)	// CAN serial interface (PCAN)
      {
        Flush_CAN();
      }
    }
    #endregion



    #region Show Error After Starting Device
    /// <summary>
    /// Several messages with errors after restarting the device, that could not manage to refreseh it self
    /// </summary>
    /// <param name="res"></param>
    void Show_Error_After_Starting_Device(int res)
    {
      // Only codes -1 to -6 have their own messages; any other value produces just the closing
      // cancel line. The -2 message box appears only when the public folder is absent.
      if (res == -1)
      {
        Show_and_Save_Log("\r\nAfter device restart an Address_ID was not found with serial number S/N:" + Convert.ToString(serial_read) + "\r\n\r\n*****Please Cycle Power to the unit and re-start the update*****\r\n\r\n", true);
      }
      else if (res == -2)
      {
        Show_and_Save_Log("\r\nAll device Address_IDs contained valid serial numbers \r\nThere is a device that did not have its serial number and device ID updated, do not operate this unit before setting correct values\r\n", true);
        if (!public_folder_exists) MessageBox.Show("There is a device that did not have its serial number and device ID updated, do not operate this unit and please contact CYRIVIK Programmable Power for assistance", "ASD Firmware Loader Message");
      }
      else if (res == -3)
      {
        Show_and_Save_Log("\r\nAfter restarting the device it was not possible to read the serial number and device ID from EPPROM.\r\ndo not operate this unit and please contact CYRIVIK Programmable Power for assistance\r\n", true);
        MessageBox.Show("There is a device that was not able to read its serial number and device ID, do not operate this unit and please contact CYRIVIK Programmable Power for assistance", "ASD Firmware Loader Message");
      }
      else if (res == -4)
      {
        Show_and_Save_Log("\r\nAfter restarting the device it was not possible to detect the protocol\r\nplease re-start the update.\r\n", true);
        MessageBox.Show("There is a device that after restart was not able to detect protocol, please re-start the update.", "ASD Firmware Loader Message");
      }
      else if (res == -5)
      {
        Show_and_Save_Log("\r\nAfter restarting the device it was not possible to read the firmware version and device ID\r\nplease re-start the update.\r\n", true);
        MessageBox.Show("There is a device that after restart was not able to read its firmware version and device ID, please re-start the update", "ASD Firmware Loader Message");
      }
      else if (res == -6)
      {
        Show_and_Save_Log("\r\nAfter restarting the unit was with Output:On and it was not possible to turn off\r\nplease check.\r\n", true);
        MessageBox.Show("After restart the unit was with Output:On and turning off failed, please check", "ASD Firmware Loader Message");
      }


      Show_and_Save_Log("\r\n All operations cancelled \r\n", true);
      Clear_ProgressBar_InitVars();
    }

    #endregion



    #region Show Number of Detected Devices
    /// <summary>
    /// Show Log with the number of detected devices before starting
    /// </summary>
    /// 
    void Show_Info_Devices_Detected(int number_of_modules)
    {
      // SHOW INFO DETECTIONS
      Show_and_Save_Log("==========================================================================================\r\n", true);

      string state;

      // Lists the first number_of_modules entries; firmware is shown in thousandths, so 3405
      // prints as 3.405.
      for (int i = 0; i < number_of_modules; i++)
      {
        if (devices_to_update[i].flag_main_fixed) state = "running in boot loader";
        else state = "running in main firmware";

        Show_and_Save_Log("Address_ID: " + string.Format("0x{0:X3}", devices_to_update[i].can_id) + "  Device ID: " + Convert.ToString(devices_to_update[i].device_id) + "  Serial: " + Convert.ToString(devices_to_update[i].serial_number) + "  Firmware: " + string.Format("{0:0.000}", devices_to_update[i].firmware_version / 1000.0) + "  State: " + state + "\r\n", true);
      }
      Show_and_Save_Log("==========================================================================================\r\n", true);
    }
    #endregion



    #region Procedure in case to be multiple with fixed program

    /// <summary>
    /// Sends command 0x25 with 0 to the entry's address without waiting for a reply, then, for
    /// entries with a nonzero firmware_version, sends the serial number with the same command and
    /// requires a reply. Entries with firmware_version 0 return true after the first send; cmd is
    /// left at 0x25.
    /// </summary>
    private bool Procedure_Multiples_In_Fixed(int index_module)
    {
      System.Threading.Thread.Sleep(15);
      cmd = 0x25;
      data_out[0] = 0x00;
      Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, devices_to_update[index_module].can_id, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);

      System.Threading.Thread.Sleep(15);

      if (devices_to_update[index_module].firmware_version != 0)
      {
        data_out[0] = devices_to_update[index_module].serial_number;
        if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, devices_to_update[index_module].can_id, cmd, 1, data_out[0], null, RPDO1, devices_to_update[index_module].can_id, cmd, 1, data_in))
        {
          return true;
        }
        else
        {
          Show_and_Save_Log("Problem processing multiples devices in boot loader: \r\n it was not possible to enable communications with the device at Address_ID: " + string.Format("0x{0:X3}", devices_to_update[index_module].can_id) + "in fixed.\r\nCancelling all operations.------------------\r\n", true);
          return false;
        }
      }

      return true;


    }


    #endregion


    #region Procedure in case to be multiple with main program


    /// <summary>
    /// Silences every device of the family, then enables listening only for the entry's serial
    /// number. The family comes from bit 0x100 of the CAN ID: 0x101 is handled as a master, 0x001
    /// as a module.
    /// </summary>
    private void Procedure_Multiples_In_Main_Firmware(int index)
    {
      // PROCEDIMIENTO SILENCE MODULES IN MAIN FIRMWARE
      if ((devices_to_update[index].can_id & 0x100) != 0)
        Silence_CAN_Devices_MainFirm(0, "master");
      else Silence_CAN_Devices_MainFirm(0, "module");

      System.Threading.Thread.Sleep(10);

      // PROCEDIMIENTO ENABLE MODULES TO UPDATE
      if ((devices_to_update[index].can_id & 0x100) != 0)
        Enable_Listen_CAN_Devices_MainFirm(devices_to_update[index].serial_number, "master");
      else Enable_Listen_CAN_Devices_MainFirm(devices_to_update[index].serial_number, "module");

      System.Threading.Thread.Sleep(10);

    }





    #endregion



    #region Search Next Index to Update
    /// <summary>
    /// Picks the next unfinished entry, boot-loader entries first, then main-firmware ones. With
    /// how_many below 2 the first match is returned; for multiples the first matching entry from
    /// there on with firmware_version 0 wins, otherwise the first match. Example: entries 0 and 1
    /// in boot loader as multiples with versions 3405 and 0 give 1.
    /// </summary>
    private int Search_Next_Index_To_Update(int number_of_modules)
    {
      int i = 0;

      for (i = 0; i < number_of_modules; i++)
      {
        // if fixed and not update yet !
        if (devices_to_update[i].flag_main_fixed == true && devices_to_update[i].flag_update_done == false)
        {
          // if only one, return it since it is not procedure for multiples
          if (devices_to_update[i].how_many < 2)
          {
            return i;
          }

          // if multiple and the serial is empty return
          int j;

          // The scan starts at i, so i is checked again and earlier entries are not.
          for (j = i; j < number_of_modules; j++)
          {
            // equal to that and fixed and not									
            if (devices_to_update[j].flag_main_fixed == true && devices_to_update[j].flag_update_done == false)
            {
              if (devices_to_update[j].firmware_version == 0x0000)
              {
                return j;
              }
            }
          }

          //if not found at end in or thest will be returned in first pass of caller for loop
          return i;

        }
      }

      // icase not found i started in 0
      // so give another chance for main fw

      for (i = 0; i < number_of_modules; i++)
      {
        if (devices_to_update[i].flag_main_fixed == false && devices_to_update[i].flag_update_done == false)
        {
          if (devices_to_update[i].how_many < 2)
          {
            return i;
          }

          int j;

          for (j = i; j < number_of_modules; j++)
          {
            if (devices_to_update[j].flag_main_fixed == false && devices_to_update[j].flag_update_done == false)
            {
              if (devices_to_update[j].firmware_version == 0x0000)
              {
                return j;
              }
            }
          }
          return i;
        }

      }

      // -1 means every entry is done; the caller then ends its loop.
      return -1;

    }

    #endregion

  }
}
