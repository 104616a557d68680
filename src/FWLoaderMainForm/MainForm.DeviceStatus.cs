/*
 * Finds the devices reachable on the bus and records each in the shared devices_to_update table:
 * its address (can_id), serial number, device ID, firmware version, whether it answered from fixed
 * code (flag_main_fixed) and how many devices share its address (how_many).
 * Look_For_All_Device_Status first decides whether the active master at address 255 must be
 * updated on its own, then scans a range of addresses and has Look_In_Array_Device_Without_Serial
 * check the result. Read_All_Device_Status_Only runs the same scan but makes no update decision.
 * Check_Devices_Detected reads versions one device at a time within a filled table, and
 * Starting_Module_After_Update restarts a module and finds it again by serial. The methods pass
 * results through the fields serial_read, ID_read, data_in, data_out and cmd, so calls must not
 * interleave.
 */
using System;
using System.Windows.Forms;
using System.Threading;


namespace FWLoaderMainForm
{
    using Tracking;

    public partial class MainForm : Form
    {
        /*Serch all devices connected*/
        int Look_For_All_Device_Status(int master_module_offset)
        {
            //set the text below the lower mark in the firmware loader window and refresh the window
            toolStripStatus_Op_Label.Text = "Searching";
            // DoEvents lets the status label repaint before the blocking bus traffic below starts.
            Application.DoEvents();

            uint[] HW_Version = new uint[2];

            // Counts the entries written so far. It is also the index of the next free slot, and
            // it is cast to int for every return.
            long number_of_device = 0;
            // The result table is rebuilt on every call and holds one entry for each device the
            // program supports; number_of_device indexes into it.
            devices_to_update = new device_data[MAX_NUMBER_OF_DEVICES];
            //Search for master

            // Search and rescue if is the active master
            if ((protocol > 0) && (master_module_offset > 0) && (flag_upd_active_master == false))
            {
                flag_upd_active_master = false;
                serial_read = 0;
                ID_read = 0;
                // serial_read and ID_read are cleared just above, so a nonzero serial_read after
                // this call is the only sign that the master at address 255 replied.
                Read_Serial_Device(255, false);// Search and rescue
                if (serial_read != 0)
                {
                    cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
                    // On success the single reply word holds the serial in its low 32 bits and the
                    // version in bits 32 to 47. For example, 0x0000054000012345 gives serial
                    // 0x12345 and version 0x540 (1344).
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_1_WORD, data_in) == true)// look   for master firmware version
                    {
                        HW_Version[1] = (uint)(data_in[0] & 0xFFFFFFFF); //The serial number is obtained in the lower part of the word
                        devices_to_update[0].firmware_version = (uint)((data_in[0] >> 32) & 0xFFFF);

                        /*Get the active master version to know which is the correctSpeed and CAN mode*/
                        master_active_version = devices_to_update[0].firmware_version;

                    }
                    else
                    {
                        // Command 17 failed, so the master may be sitting in its fixed code;
                        // command 40 is tried, which is answered only by the main
                        // firmware, and its answer marks the master as main-fixed.
                        cmd = 40;// Try with a function that run only in the main firmware, to see if the rescue mode is open for master
                        // Command 40 carries this fixed payload word. The same word is sent each
                        // time command 40 is used in this file.
                        data_out[0] = 0x003F200000000000;
                        devices_to_update[0].flag_main_fixed = false;
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_1_WORD, data_in) == true)// look   for master firmware version
                        {
                            devices_to_update[0].flag_main_fixed = true;
                        }
                        else
                        {
                            // Neither command 17 nor command 40 was answered, so the search ends
                            // with an empty result.
                            Show_and_Save_Log("\r\n The master no response to cmd 17 neither 40 (Look_For_All_Device_Status()), all operations canceled\r\n", true);
                            return 0;
                        }
                    }
                    // A fresh table leaves the version at 0. After the command-40 path the
                    // comparison therefore sees 0, which is below last_version_master whenever
                    // that is positive, so a master found only in fixed code is queued for update.
                    // The checkbox forces the update at any version.
                    if ((devices_to_update[0].firmware_version < last_version_master) || (allow_all_vesions_checkBox.Checked == true))
                    {
                        // Slot 0 becomes the only entry and the method returns 1 at once, so no
                        // other address is scanned. flag_upd_active_master makes the next call
                        // skip this block and go on to the other masters.
                        devices_to_update[0].can_id = 255; // the master active must ve update first
                        devices_to_update[0].serial_number = serial_read;
                        devices_to_update[0].device_id = ID_read;
                        devices_to_update[0].how_many = 1;
                        number_of_device = 1;
                        flag_upd_active_master = true;
                        Show_and_Save_Log("=============== Updating master active ============\r\n", true);
                        return ((int)number_of_device);
                    }
                    // If any of the lowest three status bits is set, the master is queued for
                    // update the same way as an old version. For example, flags 0x05 give 0x05 &
                    // 0x07 = 5, which is nonzero.
                    uint master_flag_status = Read_Flags_Status(255);
                    if ((master_flag_status & 0x07) != 0)
                    {
                        devices_to_update[0].can_id = 255; // the master with a error flag must be update first
                        devices_to_update[0].serial_number = serial_read;
                        devices_to_update[0].device_id = ID_read;
                        devices_to_update[0].how_many = 1;
                        number_of_device = 1;
                        flag_upd_active_master = true;
                        Show_and_Save_Log("=============== Updating master active ============\r\n", true);
                        return ((int)number_of_device);
                    }
                    Show_and_Save_Log("\r\nThe active master has been updated, searching for other connected masters...\r\n", true);
                    // number_of_device is still 0 here, so slot 0 will be overwritten by the first
                    // device the scan finds. The version is cleared so that the master's value
                    // does not remain in it.
                    devices_to_update[0].firmware_version = 0;//erase
                }
                else
                {
                    // serial_read stayed 0, so the active master gave no serial reply. The call
                    // returns 0 before any scan.
                    Show_and_Save_Log("The active master did not respond, all operations canceled\r\n", true);
                    return 0;
                }
            }
            /*Only for other masters if was the active master*/
            if ((master_module_offset > 0) && (flag_upd_active_master == true))
            {
                // This is the call after the active master was queued alone. The flag is cleared
                // so that a later call checks the active master again, and this call goes on to
                // scan the other masters.
                flag_upd_active_master = false;
                Show_and_Save_Log("\r\nThe active master has been updated, searching for other connected masters...\r\n", true);
            }

            /*Depends of the firmware version of the master active to know wich is the max and speed of receptions in Serial_Port_Receive*/
            if ((protocol > 0) && (master_active_version < 1343))//USB
            {
                // USB links with master firmware below 1343 get 10 reception tries. All other
                // cases get 100. RX_DELAY is 10 in both branches.
                RECEPTION_MAX_TRIES = 10;
                RX_DELAY = 10; /*Because in ethernet there is a difference between the serial_port_handle.Read time and the normal delay*/
            }
            else
            {
                RECEPTION_MAX_TRIES = 100;
                RX_DELAY = 10;
            }
            /*For eth socket if the firmware request it, change the interface mode*/
            // Only for eth socket
            if (((protocol == PROTOCOLO_MOD_RS232) || (protocol == PROTOCOLO_CAN_NATIVE)) && (master_active_version == 1343))
            {
                // If the mode switch fails, the scan is abandoned and the call returns 0 without
                // logging at the main level.
                if (!ChangeInterfaceMode("Modbus-TCP"))
                {
                    Show_and_Save_Log("fail changing interface mode to Modbus-TCP\r\n", show_debug_messages);
                    return 0;
                }
                Show_and_Save_Log("changing interface mode to Modbus-TCP OK\r\n", show_debug_messages);
            }

            /*End get master active version*/
            int number_of_modules_to_search = MAX_NUMBER_OF_DEVICES;
            // A positive offset means masters are being scanned, so the range shrinks to
            // MAX_NUMBER_OF_MASTERS addresses.
            if (master_module_offset > 0)
                number_of_modules_to_search = MAX_NUMBER_OF_MASTERS;
            int cont;
            int max_attempts = 2;
            bool awaiting_reply = false;
            // Addresses run from offset+1 to offset+count. For example, with offset 256 the scan
            // covers 257 up to 256+MAX_NUMBER_OF_MASTERS.
            for (int module_can_id = master_module_offset + 1; module_can_id <= master_module_offset + number_of_modules_to_search; module_can_id++)
            {
                // X3 pads the address to three hex digits. For example, 257 is shown as "0x101".
                toolStripStatus_Op_Label.Text = "Searching CAN ID: " + string.Format("0x{0:X3}", module_can_id);
                Application.DoEvents();

                // The fixed-code probe runs only for the first three addresses after the offset.
                // With offset 256 these are 257, 258 and 259, and every other address gets only
                // the main-firmware query below.
                if (module_can_id < master_module_offset + 4)// Only the first modules(masters)
                {
                    cont = 0;
                    serial_read = 0;
                    // cont grows before each send, so command 45 is sent at most twice, and the
                    // loop stops early once a nonzero serial arrives.
                    while ((serial_read == 0) && (cont < max_attempts))
                    {
                        cont++;
                        cmd = 45;//Search and rescue
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                        {
                            // Only the low 32 bits of the first reply word are kept. The value is
                            // overwritten at every address this probe reaches.
                            serial_read = (uint)(data_in[0] & 0xFFFFFFFF);//serial_read is only a buffer
                        }
                    }
                    System.Threading.Thread.Sleep(15);//15

                    cont = 0;
                    awaiting_reply = true;
                    // cont grows only on a failed send. A success ends the loop whether or not the
                    // reply matches the value tested below, so two failures in a row give up on
                    // this address.
                    while ((cont < max_attempts) && (awaiting_reply == true))
                    {
                        cmd = 40;// Try with a function that run only in the main firmware, to see if the rescue mode is open 
                        data_out[0] = 0x003F200000000000;
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look   for master firmware version
                        {
                            awaiting_reply = false;
                            // The first word is cut down to its low 32 bits before the comparison.
                            // The count below then uses this masked value.
                            data_in[0] = 0xFFFFFFFF & data_in[0];
                            // Only a reply equal to this value leads to the fixed-code
                            // enumeration. Any other successful reply ends the probe with no
                            // entries added.
                            if (data_in[0] == 0xABCDEF00)
                            {
                                int i;
                                // Counts the nonzero words before the first zero. For example,
                                // replies [A, B, 0, ...] give i = 2, and six nonzero words give i
                                // = 6.
                                for (i = 0; i < 6; i++)
                                {
                                    if (data_in[i] == 0)
                                        break;
                                }
                                // The command-45 query below is bracketed by
                                // Silence_CAN_Devices_MainFirm and
                                // Enable_Listen_CAN_Devices_MainFirm. The argument is "master" or
                                // "module", depending on whether an offset is set.
                                if ((master_module_offset) > 0)
                                    Silence_CAN_Devices_MainFirm(0, "master");
                                else
                                    Silence_CAN_Devices_MainFirm(0, "module");
                                System.Threading.Thread.Sleep(15);
                                cmd = 45;// Search and rescue
                                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                                {
                                    int j;
                                    // j counts the command-45 reply words in the same way as i
                                    // counts those from command 40.
                                    for (j = 0; j < 6; j++)
                                    {
                                        if (data_in[j] == 0)
                                            break;
                                    }
                                    // If the two replies list a different number of devices, the
                                    // call returns 0 and discards the whole table. The listen
                                    // enable is still sent first, so the silence/enable bracket is
                                    // closed on this path too.
                                    if (i != j)
                                    {
                                        Enable_Listen_CAN_Devices_MainFirm(0, master_module_offset > 0 ? "master" : "module");
                                        return 0;
                                    }
                                    // One entry is added for each serial in the reply. Every entry
                                    // gets this address, is marked as answering from fixed code,
                                    // and records the same count j as how_many.
                                    for (int control = 0; control < j; control++)
                                    {
                                        devices_to_update[number_of_device].can_id = module_can_id;
                                        devices_to_update[number_of_device].flag_main_fixed = true;
                                        devices_to_update[number_of_device].serial_number = (uint)(data_in[control] & 0xFFFFFFFF);
                                        // In command-45 replies the high 32 bits carry the device
                                        // ID. In command-17 replies the same bits carry the
                                        // version.
                                        devices_to_update[number_of_device].device_id = (uint)(data_in[control] >> 32 & 0xFFFFFFFF);
                                        devices_to_update[number_of_device].how_many = j;
                                        number_of_device++;
                                    }
                                }
                                if (master_module_offset > 0)
                                    Enable_Listen_CAN_Devices_MainFirm(0, "master");
                                else
                                    Enable_Listen_CAN_Devices_MainFirm(0, "module");
                                // The 20 ms pause follows the re-enable and comes before the
                                // main-firmware query at this address.
                                System.Threading.Thread.Sleep(20);
                            }

                        }
                        else
                        {
                            cont++;
                        }
                    }
                }
                cont = 0;
                awaiting_reply = true;
                // Every address in the range gets this query. It reads the version with command 17
                // and then the serial list with command 45.
                while ((cont < max_attempts) && (awaiting_reply == true))
                {
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, CMD_FIRMWARE_VERSION_AND_DEVICE_ID, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, CMD_FIRMWARE_VERSION_AND_DEVICE_ID, (int)PACKET.READ_6_WORDS, data_in) == true)// look   for master firmware version
                    {
                        awaiting_reply = false;
                        int i;
                        // i is the number of devices that gave a version reply.
                        for (i = 0; i < 6; i++)
                        {
                            if (data_in[i] == 0)
                                break;
                        }
                        for (int j = 0; j < i; j++)
                        {
                            // The version from the first reply word is copied into every entry
                            // about to be added for this ID, and those entries are filled in
                            // below. These slots are written before number_of_device advances, so
                            // they must stay within the table.
                            devices_to_update[number_of_device + j].firmware_version = (uint)((data_in[0] >> 32) & 0xFFFF);
                        }

                        cmd = 45;// Search and rescue
                        // The serial list is read again here, because entries from the fixed-code
                        // probe at this address must not be added a second time.
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                        {
                            int j;
                            for (j = 0; j < 6; j++)
                            {
                                if (data_in[j] == 0)
                                    break;
                            }
                            // Every earlier entry at this address has its serial removed from the
                            // reply. The later words shift down one place and a zero fills word 5.
                            // For example, [A, B, 0, ...] with an existing entry for A becomes [B,
                            // 0, ...].
                            for (int control = 0; control < number_of_device; control++)
                            {
                                if (devices_to_update[control].can_id == module_can_id)
                                {
                                    for (int l = 0; l < j; l++)
                                    {
                                        if (devices_to_update[control].serial_number == (uint)(data_in[l] & 0xFFFFFFFF))
                                        {
                                            for (int k = l; k < 5; k++)
                                                data_in[k] = data_in[k + 1];
                                            data_in[5] = 0;
                                        }
                                    }
                                }
                            }



                            // The list is recounted after the removals, so j is the number of
                            // serials still to be added.
                            for (j = 0; j < 6; j++)
                            {
                                if (data_in[j] == 0)
                                    break;
                            }
                            // The remaining serials become main-firmware entries (flag_main_fixed
                            // false), and each of them records the reduced count as how_many.
                            for (int control = 0; control < j; control++)
                            {
                                devices_to_update[number_of_device].can_id = module_can_id;
                                devices_to_update[number_of_device].flag_main_fixed = false;
                                devices_to_update[number_of_device].serial_number = (uint)(data_in[control] & 0xFFFFFFFF);
                                devices_to_update[number_of_device].device_id = (uint)(data_in[control] >> 32 & 0xFFFFFFFF);
                                devices_to_update[number_of_device].how_many = j;
                                number_of_device++;
                            }
                        }
                    }
                    else
                    {
                        // Only failed sends count, so this address gets at most two tries before
                        // the scan moves on.
                        cont++;
                    }
                }
            }
            // Removes the last line of the source text box and ends it with a fresh line break; a
            // text with no '\n' (a cleared log) is removed whole.
            source.Text = source.Text.Substring(0, Math.Max(0, source.Text.LastIndexOf('\n')));
            // The DoEvents call lets the trimmed log box repaint before the checks begin.
            source.Text += "\r\n";
            Application.DoEvents();
            // An empty scan returns 0 without running the check. Otherwise the result is the entry
            // count only if every entry passes Look_In_Array_Device_Without_Serial.
            if (number_of_device > 0)
            {
                toolStripStatus_Op_Label.Text = "Checking devices";
                Application.DoEvents();
                /*Cheking every device*/
                if (Look_In_Array_Device_Without_Serial((int)number_of_device, !public_folder_exists))
                {
                    // Both branches return the same count, so a caller gets it whether or not
                    // masters were scanned.
                    if (master_module_offset == 0)
                    {
                        return (int)number_of_device;
                    }
                    else
                    {
                        return (int)number_of_device;
                    }
                }
                else
                {
                    // A failed check returns 0 even though entries were found. Callers therefore
                    // see the same value as for an empty bus.
                    return 0;
                }

            }
            else
            {
                return 0;
            }

        }

        /*Serch all devices connected*/
        int Read_All_Device_Status_Only(int master_module_offset)
        {
            //set the text below the lower mark in the firmware loader window and refresh the window
            toolStripStatus_Op_Label.Text = "Searching";
            // Shares the active-master read and the address scan with Look_For_All_Device_Status.
            // It does not compare versions or flags, and it does not check the entries, so it
            // reports status without queuing any update.
            Application.DoEvents();

            uint[] HW_Version = new uint[2];

            long number_of_device = 0;
            // A fresh table is made on each call. As in the search above, number_of_device indexes
            // the next free slot.
            devices_to_update = new device_data[MAX_NUMBER_OF_DEVICES];
            //Search for master

            // Search and rescue if is the active master
            if ((protocol > 0) && (master_module_offset > 0) && (flag_upd_active_master == false))
            {
                flag_upd_active_master = false;
                serial_read = 0;
                ID_read = 0;
                // Clearing serial_read first means a nonzero value after this call can only come
                // from the master's reply.
                Read_Serial_Device(255, false);// Search and rescue
                if (serial_read != 0)
                {
                    cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_1_WORD, data_in) == true)// look   for master firmware version
                    {
                        HW_Version[1] = (uint)(data_in[0] & 0xFFFFFFFF); //The serial number is obtained in the lower part of the word
                        // The version sits in bits 32 to 47 of the reply word, as in the search
                        // above.
                        devices_to_update[0].firmware_version = (uint)((data_in[0] >> 32) & 0xFFFF);

                        /*Get the active master version to know which is the correct Speed and CAN mode*/
                        master_active_version = devices_to_update[0].firmware_version;

                    }
                    else
                    {
                        cmd = 40;// Try with a function that run only in the main firmware, to see if the rescue mode is open for master
                        data_out[0] = 0x003F200000000000;
                        devices_to_update[0].flag_main_fixed = false;
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_1_WORD, data_in) == true)// look   for master firmware version
                        {
                            // Here the reply to command 40 is the only result kept. The table
                            // records that the master answered from fixed code, and the version
                            // stays 0.
                            devices_to_update[0].flag_main_fixed = true;
                        }
                        else
                        {
                            // The log text still names Look_For_All_Device_Status even though this
                            // method sends it.
                            Show_and_Save_Log("\r\n The master no response to cmd 17 neither 40 (Look_For_All_Device_Status()), all operations canceled\r\n", true);
                            return 0;
                        }
                    }

                    // Whenever the master replies, this path returns exactly one entry for address
                    // 255 and skips the scan of other masters.
                    devices_to_update[0].can_id = 255; // the master active must ve update first
                    devices_to_update[0].serial_number = serial_read;
                    devices_to_update[0].device_id = ID_read;
                    devices_to_update[0].how_many = 1;
                    number_of_device = 1;
                    return ((int)number_of_device);
                }
                else
                {
                    // No serial came back from address 255, so the call returns 0 and nothing is
                    // scanned.
                    Show_and_Save_Log("The active master did not respond, all operations canceled\r\n", true);
                    return 0;
                }
            }
            else
            {
                /*Only for other masters if was the active master*/
                if ((master_module_offset > 0) && (flag_upd_active_master == true))
                {
                    // Clearing the flag means the next call with an offset will read the active
                    // master again instead of scanning.
                    flag_upd_active_master = false;
                }

                /*Depends of the firmware version of the master active to know wich is the max and speed of receptions in Serial_Port_Receive*/
                if ((protocol > 0) && (master_active_version < 1343))//USB
                {
                    // The reception settings follow the same rule as in the search above: 10 tries
                    // for USB with master firmware below 1343, and 100 otherwise.
                    RECEPTION_MAX_TRIES = 10;
                    RX_DELAY = 10; /*Because in ethernet there is a difference between the serial_port_handle.Read time and the normal delay*/
                }
                else
                {
                    RECEPTION_MAX_TRIES = 100;
                    RX_DELAY = 10;
                }
                /*For eth socket if the firmware request it, change the interface mode*/
                // Only for eth socket
                if (((protocol == PROTOCOLO_MOD_RS232) || (protocol == PROTOCOLO_CAN_NATIVE)) && (master_active_version == 1343))
                {
                    // A failed switch ends the status read with 0 entries. The switch is tried
                    // only for version 1343 on these two protocols.
                    if (!ChangeInterfaceMode("Modbus-TCP"))
                    {
                        Show_and_Save_Log("fail changing interface mode to Modbus-TCP\r\n", show_debug_messages);
                        return 0;
                    }
                    Show_and_Save_Log("changing interface mode to Modbus-TCP OK\r\n", show_debug_messages);
                }

                /*End get master active version*/
                int number_of_modules_to_search = MAX_NUMBER_OF_DEVICES;
                // A positive offset limits the scan to the masters' range of addresses.
                if (master_module_offset > 0)
                    number_of_modules_to_search = MAX_NUMBER_OF_MASTERS;
                int cont;
                int max_attempts = 2;
                bool awaiting_reply = false;
                for (int module_can_id = master_module_offset + 1; module_can_id <= master_module_offset + number_of_modules_to_search; module_can_id++)
                {
                    toolStripStatus_Op_Label.Text = "Searching CAN ID: " + string.Format("0x{0:X3}", module_can_id);
                    Application.DoEvents();

                    // Only the first three addresses after the offset get the fixed-code probe.
                    if (module_can_id < master_module_offset + 4)// Only the first modules(masters)
                    {
                        cont = 0;
                        serial_read = 0;
                        // At most two command-45 sends are made, and the loop stops at the first
                        // nonzero serial.
                        while ((serial_read == 0) && (cont < max_attempts))
                        {
                            cont++;
                            cmd = 45;//Search and rescue
                            if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                            {
                                serial_read = (uint)(data_in[0] & 0xFFFFFFFF);//serial_read is only a buffer
                            }
                        }
                        System.Threading.Thread.Sleep(15);//15

                        cont = 0;
                        awaiting_reply = true;
                        // The loop ends on the first answered command 40. Only failures use up the
                        // two attempts.
                        while ((cont < max_attempts) && (awaiting_reply == true))
                        {
                            cmd = 40;// Try with a function that run only in the main firmware, to see if the rescue mode is open 
                            data_out[0] = 0x003F200000000000;
                            if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look   for master firmware version
                            {
                                awaiting_reply = false;
                                data_in[0] = 0xFFFFFFFF & data_in[0];
                                // The fixed-code entries are added only when the masked first word
                                // matches this value.
                                if (data_in[0] == 0xABCDEF00)
                                {
                                    int i;
                                    for (i = 0; i < 6; i++)
                                    {
                                        if (data_in[i] == 0)
                                            break;
                                    }
                                    if ((master_module_offset) > 0)
                                        Silence_CAN_Devices_MainFirm(0, "master");
                                    else
                                        Silence_CAN_Devices_MainFirm(0, "module");
                                    System.Threading.Thread.Sleep(15);
                                    cmd = 45;// Search and rescue
                                    if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                                    {
                                        int j;
                                        for (j = 0; j < 6; j++)
                                        {
                                            if (data_in[j] == 0)
                                                break;
                                        }
                                        // A different device count between the two replies makes
                                        // the call return 0 after the listen enable is sent.
                                        if (i != j)
                                        {
                                            Enable_Listen_CAN_Devices_MainFirm(0, master_module_offset > 0 ? "master" : "module");
                                            return 0;
                                        }
                                        // Each serial from command 45 becomes an entry marked as
                                        // answering from fixed code, with how_many set to the
                                        // reply count.
                                        for (int control = 0; control < j; control++)
                                        {
                                            devices_to_update[number_of_device].can_id = module_can_id;
                                            devices_to_update[number_of_device].flag_main_fixed = true;
                                            devices_to_update[number_of_device].serial_number = (uint)(data_in[control] & 0xFFFFFFFF);
                                            devices_to_update[number_of_device].device_id = (uint)(data_in[control] >> 32 & 0xFFFFFFFF);
                                            devices_to_update[number_of_device].how_many = j;
                                            number_of_device++;
                                        }
                                    }
                                    if (master_module_offset > 0)
                                        Enable_Listen_CAN_Devices_MainFirm(0, "master");
                                    else
                                        Enable_Listen_CAN_Devices_MainFirm(0, "module");
                                    System.Threading.Thread.Sleep(20);
                                }

                            }
                            else
                            {
                                cont++;
                            }
                        }
                    }
                    cont = 0;
                    awaiting_reply = true;
                    // Each address gets the version query and, if that succeeds, the command-45
                    // serial list.
                    while ((cont < max_attempts) && (awaiting_reply == true))
                    {
                        if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, CMD_FIRMWARE_VERSION_AND_DEVICE_ID, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, CMD_FIRMWARE_VERSION_AND_DEVICE_ID, (int)PACKET.READ_6_WORDS, data_in) == true)// look   for master firmware version
                        {
                            awaiting_reply = false;
                            int i;
                            for (i = 0; i < 6; i++)
                            {
                                if (data_in[i] == 0)
                                    break;
                            }
                            for (int j = 0; j < i; j++)
                            {
                                // The version from the first reply word is copied into the next i
                                // slots before the entries are filled in.
                                devices_to_update[number_of_device + j].firmware_version = (uint)((data_in[0] >> 32) & 0xFFFF);
                            }

                            cmd = 45;// Search and rescue
                            if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, module_can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, module_can_id, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)// look for device with no such serial number programed in eeprom
                            {
                                int j;
                                for (j = 0; j < 6; j++)
                                {
                                    if (data_in[j] == 0)
                                        break;
                                }
                                // Serials already recorded at this address by the fixed-code probe
                                // are removed from the reply before the count is taken again.
                                for (int control = 0; control < number_of_device; control++)
                                {
                                    if (devices_to_update[control].can_id == module_can_id)
                                    {
                                        for (int l = 0; l < j; l++)
                                        {
                                            if (devices_to_update[control].serial_number == (uint)(data_in[l] & 0xFFFFFFFF))
                                            {
                                                for (int k = l; k < 5; k++)
                                                    data_in[k] = data_in[k + 1];
                                                data_in[5] = 0;
                                            }
                                        }
                                    }
                                }



                                for (j = 0; j < 6; j++)
                                {
                                    if (data_in[j] == 0)
                                        break;
                                }
                                // Entries added here are marked as answering from main firmware
                                // (flag_main_fixed false).
                                for (int control = 0; control < j; control++)
                                {
                                    devices_to_update[number_of_device].can_id = module_can_id;
                                    devices_to_update[number_of_device].flag_main_fixed = false;
                                    devices_to_update[number_of_device].serial_number = (uint)(data_in[control] & 0xFFFFFFFF);
                                    devices_to_update[number_of_device].device_id = (uint)(data_in[control] >> 32 & 0xFFFFFFFF);
                                    devices_to_update[number_of_device].how_many = j;
                                    number_of_device++;
                                }
                            }
                        }
                        else
                        {
                            cont++;
                        }
                    }
                }
                // Unlike the search above, this method clears the status label and returns the raw
                // count without checking the entries.
                toolStripStatus_Op_Label.Text = "";
                return ((int)number_of_device);
            }

        }

        /// <summary>
        /// Walks the first number_of_devices entries and returns false as soon as one cannot be
        /// resolved. A main-firmware entry with a blank serial or ID is recovered from EEPROM or by
        /// dialog, then the device is restarted and found again by serial, and its can_id is
        /// updated. A fixed-code entry with an all-ones serial fails only if a later fixed-code
        /// entry at the same address is also all-ones. True means every entry passed.
        /// </summary>
        bool Look_In_Array_Device_Without_Serial(int number_of_devices, bool search_and_rescue)
        {
            for (int i = 0; i < number_of_devices; i++)
            {
                bool serial_or_id_blank;
                // search_and_rescue chooses what counts as blank. When true it is an all-ones
                // serial or device ID, and when false it is a zero serial or device ID.
                if (search_and_rescue)
                    serial_or_id_blank = ((devices_to_update[i].serial_number == 0xFFFFFFFF) || (devices_to_update[i].device_id == 0xFFFFFFFF));
                else
                    serial_or_id_blank = ((devices_to_update[i].serial_number == 0) || (devices_to_update[i].device_id == 0));
                if (serial_or_id_blank)/// Serial number and/or device_id not programmed in eeprom
                {
                    if (devices_to_update[i].flag_main_fixed == false)/// Serial number and/or device_id not programmed in main firmware
                    {
                        // Bit 0x100 of the address separates the two kinds: clear means a module,
                        // set means a master. For example, 0x003 is a module and 0x103 is a
                        // master.
                        if ((devices_to_update[i].can_id & 256) == 0)// is a module
                            Show_and_Save_Log("\r\n==============Module serial number reassigned in main firmware===========\r\n", true);
                        else// is a master
                            Show_and_Save_Log("\r\n==============Master serial number reassigned in main firmware===========\r\n", true);
                        Application.DoEvents();

                        // A blank main-firmware entry shared by more than one device cannot be
                        // told apart from the others by serial, so the whole check is cancelled.
                        if (devices_to_update[i].how_many > 1)
                        {
                            Show_and_Save_Log("there are :" + Convert.ToString(devices_to_update[i].how_many) + " devices with the same Address_ID \r\noperation canceled\r\n", true);
                            return false;
                        }
                        /*Read serial number and device id stored in the EEPROM*/
                        if (recover_serial_deviceID_EEPROM(devices_to_update[i].can_id) == false)
                        {
                            if ((devices_to_update[i].can_id & 256) == 0)// is a module
                                Show_and_Save_Log("It was not possible to read the module serial number from EPPROM \r\n", true);
                            else// is a master
                                Show_and_Save_Log("It was not possible to read the master serial number from EPPROM\r\n", true);


                            if ((devices_to_update[i].can_id & 256) == 0)// is a module
                            {
                                // Only one write dialog of each kind is opened. If one is already
                                // visible, the check returns false instead of opening a second.
                                if ((form_module_id == null) || (!form_module_id.Visible))
                                {
                                    form_module_id = new form_write_serial_module(devices_to_update[i].can_id, devices_to_update[i].serial_number, devices_to_update[i].device_id);
                                    if (form_module_id.ShowDialog() == DialogResult.OK)
                                    {
                                    }
                                    else
                                    {
                                        Show_and_Save_Log("Serial number and device ID write cancelled \r\n", true);
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else// is a master
                            {
                                if ((form_master_id == null) || (!form_master_id.Visible))
                                {
                                    form_master_id = new form_write_serial_master(devices_to_update[i].can_id, devices_to_update[i].serial_number, devices_to_update[i].device_id);
                                    if (form_master_id.ShowDialog() == DialogResult.OK)
                                    {
                                    }
                                    else
                                    {
                                        Show_and_Save_Log("Serial number and device ID write cancelled\r\n", true);
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }

                            // The values given through the dialog are read back from serial_read
                            // and ID_read. Only both being zero stops the check, so an entry with
                            // one of them zero still goes on.
                            if (serial_read == 0 && ID_read == 0)
                            {
                                return false;
                            }
                        }
                        /*Serial number and device id discovered*/
                        /*Write serial number and ID in the structure*/
                        devices_to_update[i].serial_number = serial_read;
                        devices_to_update[i].device_id = ID_read;


                        /*turn off rescue mode*/
                        if ((devices_to_update[i].can_id & 256) == 0)
                            Show_and_Save_Log("Restarting module...\r\n", true);
                        else
                            Show_and_Save_Log("Restarting master...\r\n", true);
                        // After the reset the device may come back at a different address, so it
                        // is found again by serial below.
                        Reset_DSP(devices_to_update[i].can_id);
                        System.Threading.Thread.Sleep(5000);/*To boot and start in main firmware and load their parameters*/
                        if ((devices_to_update[i].can_id & 256) == 0)
                            Show_and_Save_Log("Module restart complete...\r\n", true);
                        else
                            Show_and_Save_Log("Master restart complete...\r\n", true);
                        // Searches the kind's own range. For a master at 0x103, the bit 0x100
                        // gives 256, so the range is 257 to 256+MAX_NUMBER_OF_DEVICES. For a
                        // module it is 1 to MAX_NUMBER_OF_DEVICES.
                        int can_id_temp = Look_For_Serial_Between_Range(serial_read, 1 + (devices_to_update[i].can_id & 256), (devices_to_update[i].can_id & 256) + MAX_NUMBER_OF_DEVICES);
                        // A found address replaces the entry's can_id. A result of 0 means the
                        // serial was not found after the restart, and the check fails.
                        if (can_id_temp != 0)
                        {
                            devices_to_update[i].can_id = can_id_temp;
                        }
                        else
                        {
                            return false;
                        }

                        if ((devices_to_update[i].can_id & 256) == 0)
                            Show_and_Save_Log("==============Update of module serial number and Module ID complete.===========\r\n", true);
                        else
                            Show_and_Save_Log("==============Update of master serial number and Master ID complete.===========\r\n", true);
                    }
                    else if (devices_to_update[i].serial_number == 0xFFFFFFFF)
                    {
                        // This branch is reached only for fixed-code entries. It fails when two
                        // fixed-code entries at the same address both report an all-ones serial,
                        // because those devices cannot be selected one by one.
                        if (devices_to_update[i].how_many > 1)
                        {
                            // Only later entries are searched. Entries for one address sit next to
                            // each other in the table, so the pair is found from its first member.
                            for (int k = i + 1; k < number_of_devices; k++)
                            {
                                if ((devices_to_update[k].can_id == devices_to_update[i].can_id) && (devices_to_update[k].flag_main_fixed == true))
                                {
                                    if (devices_to_update[k].serial_number == 0xFFFFFFFF)
                                    {
                                        Show_and_Save_Log("Devices with repeated Address_IDs found in fixed code\r\noperation cancelled\r\n", true);
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns {version, serial} for the master at address 255, and {0, 0} when it does not
        /// reply, when more than one master answers, or when its version is too old. Callers test
        /// element 0 for nonzero.
        /// </summary>
        uint[] Check_Master_Ver_DeviceID_Connected()
        {
            uint[] returnarray = new uint[2];

            returnarray[0] = 0;
            returnarray[1] = 0;

            uint ver;

            /*Secure function for uip - packetizer*/
            if ((protocol == PROTOCOLO_STANDARD_CANU2) || (protocol == PROTOCOLO_CAN_NATIVE))/*Protocol == 2 is Eth_packet and user = 0xFF*/
            {
                cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_1_WORD, data_in) == true)// look   for master firmware version
                {
                    // The serial number comes from the low 32 bits of the first reply word.
                    returnarray[1] = (uint)(data_in[0] & 0xFFFFFFFF);


                    // The version comes from bits 32 to 47. The extra mask below leaves it
                    // unchanged.
                    ver = ((ushort)((data_in[0] >> 32) & 0xFFFF));
                    returnarray[0] = ver & 0xFFFF;
                }
                else
                {
                    Show_and_Save_Log("\r\nThe master did not respond, operation cancelled\r\n", true);
                    return returnarray;
                }

                // An old master blocks the operation unless the checkbox allowing all versions is
                // ticked. In that case the version is returned as read.
                if ((returnarray[0] < last_version_master) && (allow_all_vesions_checkBox.Checked == false))
                {
                    MessageBox.Show("Master update must be completed first, operations cancelled", "ASD Firmware Loader Message");
                    Show_and_Save_Log("Operations cancelled.\r\n", true);
                    returnarray[0] = 0;
                    returnarray[1] = 0;
                    return returnarray;/// Use the same test than Check_Channel, check if "(returnarray[0]=!0)"
                }

                else
                    return returnarray;
            }
            else
            {
                cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, 255, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, 255, cmd, (int)PACKET.READ_6_WORDS, data_in) == true)
                {
                    // A nonzero second word means another device answered at the same address, so
                    // the zero pair is returned before any value is stored.
                    if (data_in[1] != 0)
                    {
                        Show_and_Save_Log("\r\nThere are two or more active masters (Address_ID = 0x101)\r\nAll operation cancelled.", true);
                        return returnarray;
                    }
                    returnarray[1] = (uint)(data_in[0] & 0xFFFFFFFF);


                    ver = ((ushort)((data_in[0] >> 32) & 0xFFFF));
                    returnarray[0] = ver & 0xFFFF;
                    return returnarray;
                }
                else
                {
                    Show_and_Save_Log("\r\nThe master did not respond, operation cancelled\r\n", true);
                    return returnarray;
                }
            }
        }

        /*Function to check version fixed and main firmware in each device connected*/
        bool Check_Devices_Detected(int number_devices)
        {
            // With one device or none there are no pairs to compare, and the check passes at once.
            if (number_devices > 1)
            {
                // Looks for runs of neighbouring entries that share an address. Inside a run, each
                // device is selected by its serial and its version is read separately.
                for (int j = 0; j < number_devices - 1; j++)
                {
                    int error = 0;
                    int number_same_ID = 0;
                    // Only the first entry of a run starts a check. A lone address is skipped.
                    if (devices_to_update[j].can_id == devices_to_update[j + 1].can_id)
                    {
                        /*Check the version main fixed */
                        error = 0;
                        number_same_ID = j;
                        while ((number_same_ID < number_devices - 1) && (devices_to_update[j].flag_main_fixed == true) && (devices_to_update[number_same_ID + 1].flag_main_fixed == true) && (devices_to_update[number_same_ID + 1].can_id == devices_to_update[j].can_id)) number_same_ID++;
                        // Turns the last index of the run into its length. For example, entries 2,
                        // 3 and 4 sharing an address and all marked fixed code take the index to
                        // 4, and 4 - 2 + 1 = 3.
                        number_same_ID = number_same_ID - j + 1;
                        // A length of 1 means entry j is not a fixed-code run, so this block is
                        // skipped and the main-firmware check below runs instead.
                        if (number_same_ID > 1)
                        {
                            for (int i = 0; i < number_same_ID; i++)
                            {
                                Thread.Sleep(50);
                                // Command 37 is sent twice for each device: once with 0 and no
                                // reply expected, then with the device's serial to select it
                                // before its fixed-code version is read.
                                cmd = 37;
                                /*Desilence the devices*/
                                data_out[0] = 0;
                                // This send has no reply, so its result is not checked.
                                Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, devices_to_update[j + i].can_id, cmd, (int)PACKET.N_WORD, data_out[0], null, 0, 0, 0, (int)PACKET.READ_0_WORDS, null);// No RX
                                Thread.Sleep(50);
                                /*Search and rescue function, select the target device, wait to compare if it exist with same ID and silence all the modules*/
                                data_out[0] = devices_to_update[j + i].serial_number;
                                // The select is sent to the run's shared address, the address of
                                // entry j.
                                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, devices_to_update[j].can_id, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, devices_to_update[j].can_id, cmd, (int)PACKET.READ_1_WORD, data_in) == true)
                                {
                                    cmd = CMD_REQUEST_FIRMWARE_FIXED_VERSION;
                                    // FirmwareFixedVersion is set to 1 before each read.
                                    FirmwareFixedVersion = 1;/*Reset the Range of firmware version to search*/
                                    if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, devices_to_update[j].can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, devices_to_update[j].can_id, cmd, (int)PACKET.READ_1_WORD, data_in) == true)
                                    {
                                        // Here the version is taken from all 32 high bits, not
                                        // only from bits 32 to 47 as in the other reads.
                                        devices_to_update[j + i].firmware_version = (uint)((data_in[0] >> 32) & 0xFFFFFFFF);
                                    }
                                }
                                else
                                {
                                    error++;
                                }
                            }
                            // After the reads, command 37 is sent again with each device's serial.
                            // Its reply is not used.
                            for (int i = 0; i < number_same_ID; i++)
                            {
                                cmd = 37;
                                data_out[0] = devices_to_update[j + i].serial_number;
                                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, devices_to_update[j].can_id, cmd, (int)PACKET.N_WORD, data_out[0], null, (int)PACKET.N_WORD_RECV, devices_to_update[j].can_id, cmd, (int)PACKET.READ_1_WORD, data_in) == true)
                                {
                                    data_out[0] = 0;
                                }
                                Thread.Sleep(15);
                            }
                            // A single failed selection is tolerated. Two or more cancel the whole
                            // check.
                            if (error > 1)
                            {
                                Show_and_Save_Log("\r\nThere are a least 2 devices with Address_ID:" + string.Format("0x{0:X3}", devices_to_update[j].can_id) + " and old firmware versions in main_fixed \r\nIt is not possible update the devices, operation cancelled.\r\n", true);
                                return false;
                            }
                            // Moves to the run's last entry; the loop's own j++ then goes to the next one.
                            j += number_same_ID - 1;
                            number_same_ID = 0;
                        }

                        /*Check the version main if fixed is obsolete*/
                        number_same_ID = j;
                        while ((number_same_ID < number_devices - 1) && (devices_to_update[j].flag_main_fixed == false) && (devices_to_update[number_same_ID + 1].flag_main_fixed == false) && (devices_to_update[number_same_ID + 1].can_id == devices_to_update[j].can_id)) number_same_ID++;
                        // Computes the run length the same way, but for neighbouring entries that
                        // answered from main firmware.
                        number_same_ID = number_same_ID - j + 1;
                        if (number_same_ID > 1)
                        {
                            error = 0;
                            for (int i = 0; i < number_same_ID; i++)
                            {
                                Thread.Sleep(10);
                                // Silencing takes the device's serial here, not 0. Bit 0x100 of
                                // the address chooses "master" or "module".
                                if ((devices_to_update[j].can_id & 256) != 0)
                                    Silence_CAN_Devices_MainFirm(devices_to_update[j + i].serial_number, "master");
                                else
                                    Silence_CAN_Devices_MainFirm(devices_to_update[j + i].serial_number, "module");
                                cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID; //Read  version of main program
                                // The version is cleared before each read, so an unanswered read
                                // leaves 0 in FirmwareVersionRead, though not in the table.
                                FirmwareVersionRead = 0;
                                if (Send_Command(COB_SERIAL_DEVICE_CMD, (int)DESTINY.ADDRESS, devices_to_update[j].can_id, cmd, (int)PACKET.N_WORD, 0, null, (int)PACKET.N_WORD_RECV, devices_to_update[j].can_id, cmd, (int)PACKET.READ_1_WORD, data_in) == true)
                                {
                                    uint vers;
                                    vers = (uint)((data_in[0] >> 32) & 0xFFFFFFFF);
                                    FirmwareVersionRead = vers & 0xFFFF; /*The version is obtained in the lower part of the word*/

                                    devices_to_update[j + i].firmware_version = FirmwareVersionRead;
                                }
                                else
                                    error++;

                                Thread.Sleep(10);
                                // Listening is re-enabled after every device, including after a
                                // failed read.
                                if ((devices_to_update[j].can_id & 256) != 0)
                                    Enable_Listen_CAN_Devices_MainFirm(0, "master");
                                else
                                    Enable_Listen_CAN_Devices_MainFirm(0, "module");
                            }
                            // As in the fixed-code check, one failure is allowed and a second
                            // cancels.
                            if (error > 1)
                            {
                                Show_and_Save_Log("\r\nThere are a least 2 devices with Address_ID:" + string.Format("0x{0:X3}", devices_to_update[j].can_id) + " and old firmware versions in main firmware \r\nIt is not possible update the devices, operation cancelled.\r\n", true);
                                return false;
                            }
                            // This skips the rest of the run, which the fixed-code check above
                            // does too.
                            j += number_same_ID - 1;
                            number_same_ID = 0;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Restarts a module after an update and finds it again by serial, with CAN_ID_temp updated
        /// to the address it answers on. If its serial or ID is missing, they are first recovered
        /// from EEPROM, from the table entry at index_module, or by dialog. Returns 1 on success,
        /// -1 if the module is not found after the restart, -2 if no device lacking a serial or ID
        /// is found, -3 if the serial/ID write fails or is cancelled, and -7 if enabling the master
        /// CAN interrupt fails.
        /// </summary>
        int Starting_Module_After_Update(ref int CAN_ID_temp, int index_module)
        {

            // Nothing is sent when the interrupt enable fails, so CAN_ID_temp is left as given.
            if (Enable_Disable_Master_ISR_CAN_0(true) == false)
            {
                return -7;
            }
            /*send signal to turn off DSP_APP*/
            Show_and_Save_Log("\r\nModule Address_ID:" + Convert.ToString(CAN_ID_temp) + " restart signal sent...\r\n", true);
            Send_Restart(CAN_ID_temp, TIME_FOR_BOOTING);

            /*Serial number AND DEVICE_ID read*/
            if ((serial_read == 0) || ((ID_read == 0) && (checkBox_new_hwdID.Checked == false)))
            {
                // Looks for a module missing its serial or ID in the range 1 to
                // MAX_NUMBER_OF_DEVICES. The address found replaces CAN_ID_temp.
                CAN_ID_temp = Searching_Device_Without_Serial_or_DeviceID(1, MAX_NUMBER_OF_DEVICES);
                if (CAN_ID_temp != 0)
                {
                    /*read serial number and new id stored in the EEPROM*/
                    if (recover_serial_deviceID_EEPROM(CAN_ID_temp) == true)
                    {
                        /*turn off search_and_rescue_mode.*/
                        Show_and_Save_Log("Restarting module...\r\n", true);
                        // Each recovery branch follows the same steps: reset, wait 5 s, clear
                        // buffers, find the module by serial, read its version and add a tracking
                        // entry.
                        Reset_DSP(CAN_ID_temp);


                        /*Restart_dsp;*/
                        Thread.Sleep(5000);/*To boot and start in main firmware and load their parameters*/
                        /*Wait until the module is detected in the Flex_ASd array*/
                        Clear_Buffer_Communications();
                        Show_and_Save_Log("Module restart complete...\r\n", true);

                        // The module is found again by the serial just recovered, because its
                        // address may change after the reset.
                        CAN_ID_temp = Look_For_Serial_Between_Range(serial_read, 1, MAX_NUMBER_OF_DEVICES);
                        if (CAN_ID_temp != 0)
                        {
                            int return_code;
                            // The version written to the tracking entry is FirmwareVersionRead as
                            // Read_Firmware_Version leaves it.
                            Read_Firmware_Version(CAN_ID_temp);

                            return_code = 1;
                            // A failed tracking entry only shows a message box. The return code
                            // stays 1.
                            if (!firmware_tracking.Add_Module_Entry(Convert.ToString(serial_read),
                                            Convert.ToString(FirmwareVersionRead),
                                            "0x" + Convert.ToString((long)ID_read, 16),
                                            "Firmware Update Successful"
                                            ))
                                MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            return return_code;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        /*read serial number and new id stored in Array*/
                        if (index_module >= 0)
                        {
                            // The table entry is used only when neither its serial nor its device
                            // ID is all ones. Otherwise, and when index_module is negative, the
                            // dialog below is used.
                            if ((devices_to_update[index_module].serial_number != 0xFFFFFFFF) && (devices_to_update[index_module].device_id != 0xFFFFFFFF))
                            {
                                int return_code;
                                Show_and_Save_Log("Reading serial number and device ID from module array..\r\n", true);
                                /*Write serial number and ID in the structure*/
                                Write_Serial_Device(devices_to_update[index_module].device_id, devices_to_update[index_module].serial_number, CAN_ID_temp);
                                // The write's result is read back through serial_read and ID_read.
                                // Either one being zero returns -3 before any reset.
                                if (serial_read == 0 || ID_read == 0)
                                {
                                    return -3;
                                }
                                /*Turn off search_and_rescue_mode.*/
                                Show_and_Save_Log("Restarting module...\r\n", true);
                                Reset_DSP(CAN_ID_temp);
                                /*Restart_dsp;*/
                                Thread.Sleep(5000);/*To boot and start in main firmware and load their parameters*/
                                /*Wait until the module is detected in the Flex_ASd array*/
                                Clear_Buffer_Communications();
                                Show_and_Save_Log("Module restart complete...\r\n", true);

                                CAN_ID_temp = Look_For_Serial_Between_Range(serial_read, 1, MAX_NUMBER_OF_DEVICES);
                                if (CAN_ID_temp != 0)
                                {
                                    Read_Firmware_Version(CAN_ID_temp);

                                    return_code = 1;
                                    if (!firmware_tracking.Add_Module_Entry(Convert.ToString(serial_read),
                                                    Convert.ToString(FirmwareVersionRead),
                                                    "0x" + Convert.ToString((long)ID_read, 16),
                                                    "Firmware Update Successful"
                                                    ))
                                        MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                    return return_code;
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                        }

                        // Reached when the EEPROM read failed and the table gave no usable values.
                        Show_and_Save_Log("Please enter a valid serial number and device ID for this module \r\n", true);
                        // If a module dialog is already visible, no second one is opened and -3 is
                        // returned.
                        if ((form_module_id == null) || (!form_module_id.Visible))
                        {
                            form_module_id = new form_write_serial_module(CAN_ID_temp, serial_read, ID_read);
                            if (form_module_id.ShowDialog() == DialogResult.OK)
                            {
                            }
                            else
                            {
                                Show_and_Save_Log("Writing of new serial number and device ID cancelled \r\n", true);
                                return -3;
                            }
                        }
                        else
                        {
                            return -3;
                        }

                        // A dialog closed with OK still returns -3 if serial_read or ID_read is
                        // zero.
                        if (serial_read == 0 || ID_read == 0)
                        {
                            return -3;
                        }
                        else
                        {
                            /*turn off search_and_rescue_mode.*/
                            Show_and_Save_Log("Restarting module...\r\n", true);
                            Reset_DSP(CAN_ID_temp);
                            /*Restart_dsp;*/
                            Thread.Sleep(5000);/*To boot and start in main firmware and load their parameters*/
                            /*Wait until the module is detected in the Flex_ASd array*/
                            Clear_Buffer_Communications();
                            Show_and_Save_Log("Module restart complete\r\n", true);

                            CAN_ID_temp = Look_For_Serial_Between_Range(serial_read, 1, MAX_NUMBER_OF_DEVICES);
                            if (CAN_ID_temp != 0)
                            {
                                int return_code;

                                Read_Firmware_Version(CAN_ID_temp);
                                return_code = 1;
                                if (!firmware_tracking.Add_Module_Entry(Convert.ToString(serial_read),
                                                    Convert.ToString(FirmwareVersionRead),
                                                    "0x" + Convert.ToString((long)ID_read, 16),
                                                    "Firmware Update Successful"
                                                    ))
                                    MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                return return_code;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                    }
                }
                else
                {
                    return -2;
                }
            }
            else
            {
                /*Wait until the module is detected in the Flex_ASd array*/
                Show_and_Save_Log("waiting for module discovery...\r\n", show_debug_messages);
                // A module whose serial and ID are known only gets a 3 s wait before it is looked
                // up by serial.
                Thread.Sleep(3000);
                Show_and_Save_Log("Module discovery delay complete\r\n", show_debug_messages);
                Application.DoEvents();
                // A result of 0 means the module did not reappear in the range 1 to
                // MAX_NUMBER_OF_DEVICES, and the call returns -1.
                CAN_ID_temp = Look_For_Serial_Between_Range(serial_read, 1, MAX_NUMBER_OF_DEVICES);
                if (CAN_ID_temp != 0)
                {
                    int return_code;

                    Read_Firmware_Version(CAN_ID_temp);

                    return_code = 1;

                    // As in the other branches, a tracking failure shows a message box and does
                    // not change the return code of 1.
                    if (!firmware_tracking.Add_Module_Entry(Convert.ToString(serial_read),
                                            Convert.ToString(FirmwareVersionRead),
                                            "0x" + Convert.ToString((long)ID_read, 16),
                                            "Firmware Update Successful"
                                            ))
                        MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return return_code;
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
