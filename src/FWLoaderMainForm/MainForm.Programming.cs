/*
 * Downloads firmware to a device over a command channel: it finds the ID that answers with a given
 * serial, asks the device to leave its main firmware, writes each nonempty program and data sector
 * in 64-word blocks, has the result verified and asks for a restart. The methods pass values
 * through form fields: cmd, data_out and data_in carry each command and its reply, FlagProgramOK
 * holds the pass or fail status, and IndexBlock, BlockCheckSum and counter_block_fails describe
 * the block in flight. Programming sends a section header, then blocks, each checked through
 * Control_Write_Blocks and WaitCheckSumBlock, which use a plain sum or CRCs depending on
 * FirmwareFixedVersion.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace FWLoaderMainForm
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Scans each ID in the range, up to 8 passes with 250 ms between passes. It returns the ID
        /// whose serial matches serial_to_find. It returns 0 when the serial is not found or when more
        /// than one device answers on an ID, so 0 cannot be a valid result ID.
        /// </summary>
        int Look_For_Serial_Between_Range(uint serial_to_find, int first_ID, int last_ID)
        {
            Show_and_Save_Log("---Searching device serial numbers...\r\n", show_debug_messages);

            // Set on the first ID where several devices answer and never cleared, so the 2 s wait
            // and the single re-query happen once per search, and a clash on any later ID ends the
            // search with 0.
            bool fault_addres=false;

            // Each pass queries every ID from first_ID to last_ID inclusive; with first_ID above
            // last_ID the passes only spend their 8 × 250 ms waits.
            for (int iter = 0; iter < 8; iter++)
            {
                for (int local_ID = first_ID; local_ID <= last_ID; local_ID++)
                {
                    // Cleared before each query so an ID that gives no reply leaves 0 rather than
                    // the previous ID's serial.
                    serial_read = 0;
                    cmd = 45;
                    // Command 45 takes up to 6 reply words into data_in, which the count below
                    // treats as one word per answering device.
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, 0, null, RPDO1, local_ID, cmd, 6, data_in))
                    {
                        // Counts leading nonzero reply words, up to 6: one reply gives 1, no reply
                        // word gives 0, and more than 1 means several devices share this ID.
                        int sum=0;
                        while ((sum < 6) && (data_in[sum] != 0)) sum++;
                       
                        // On the first clash the code waits 2 s and steps local_ID back, so the
                        // for-increment queries the same ID again.
                        if ((sum > 1) && (!fault_addres))
                        {
                            fault_addres = true;
                            Thread.Sleep(2000);
                            local_ID--;
                        }
                        else
                        {
                            
                            // A clash after the first one is reported and ends the search with 0.
                            if (sum > 1)
                            {
                                Show_and_Save_Log("There are: " + Convert.ToString(sum) + " devices with Address_ID:" + Convert.ToString(local_ID), true);
                                return 0;
                            }

                            // Only the low 32 bits of the first reply word are taken as the
                            // serial.
                            serial_read = (uint)(data_in[0] & 0xffffffff);

                            if (serial_to_find == serial_read)
                            {
                                Show_and_Save_Log("---Device serial number search complete, found at Address_ID: " + string.Format("0x{0:X3}", local_ID) + " OK\r\n", show_debug_messages);
                                return local_ID;
                            }
                        }
                    } 
                    // 10 ms between IDs and 250 ms between passes; e.g. a miss over IDs 1 to 10
                    // waits at least 8 × (10 × 10 + 250) = 2800 ms on top of the command time.
                    Thread.Sleep(10);
                }

                Thread.Sleep(250);
            }
            Show_and_Save_Log("---Device serial number search complete, serial number " + Convert.ToString(serial_to_find) + " not found\r\n", true);
            return 0;
        }

        /// <summary>
        /// Sends command 99 to local_ID with zero and null reply arguments, the form used in this
        /// file for every send that expects no answer.
        /// </summary>
        void Reset_DSP(int local_ID)
        {
            cmd = 99;
            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, 0, null, 0, 0, 0, 0, null);
        }

        
        /// <summary>
        /// Asks local_ID to leave its main firmware: sends command 77 carrying the first program
        /// sector address, waits time_ms, then queries the firmware version. An answer means the
        /// device is still in main firmware and the request is repeated, up to 5 answered attempts;
        /// the first unanswered query ends the loop, which is the wanted outcome.
        /// </summary>
        void Send_Reset(int local_ID, int time_ms)
        {
            int counter = 0, counter_fail = 5;
            bool flag_comunication = true;
            // Takes the first program sector at or above 0x3F4000: Sector1, else Sector2, else
            // Sector3, which is used without that check. Send_Restart makes the same choice.
            uint firstsector = AddressProg_Sector1;
            if (AddressProg_Sector1 < 0x3F4000)
            {
                firstsector = AddressProg_Sector2;
                if (AddressProg_Sector2 < 0x3F4000)
                {
                    firstsector = AddressProg_Sector3;
                }
            }

            while ((counter < counter_fail) && (flag_comunication == true))
            {

                cmd = 77;
                // Payload layout: address in the upper 32 bits, zero in the lower 32; e.g.
                // 0x3F4000 gives 0x003F400000000000.
                data_out[0] = Convert.ToUInt64(firstsector);
                data_out[0] = data_out[0] << 32;
                data_out[0] += Convert.ToUInt64(0);
                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);

                Show_and_Save_Log("Sending firmware update request command...\r\n", true);
                Thread.Sleep(time_ms);
                cmd = CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
                // counter counts answered attempts only; an unanswered query clears
                // flag_comunication and leaves the loop.
                if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, 0, null, RPDO1, local_ID, cmd, 1, data_in))
                {
                    counter++;
                    if (counter < counter_fail)
                        Show_and_Save_Log("Is in main_firmware yet, retrying to send update request command...\r\n", true);
                }
                else flag_comunication = false;

            }
            // Reached only when all 5 attempts were answered; nothing is returned, so callers see
            // this failure only in the log.
            if (counter >= counter_fail)
            {
                Show_and_Save_Log("Failed to send update request command, attempts:" + Convert.ToString(counter_fail), true);
            }

        }

        /// <summary>
        /// Reads the device serial, writes every nonempty program sector then every nonempty data
        /// sector, has the device verify the download, then handles the serial number and device
        /// ID. Returns false on any failure up to verification; the serial step itself returns true
        /// even when its dialog is cancelled.
        /// </summary>
        bool Send_Program(int local_ID)
        {
            int counter = 0, counter_fail = 8;
            //**********************************  Program Firmware
            serial_read = 0;
            // The loop relies on Read_Serial_Device changing serial_read; a read that leaves it 0
            // is retried, at most 8 reads in total, 250 ms apart, logging only on the first retry.
            while ((serial_read == 0) && (counter < counter_fail))
            {
                Read_Serial_Device(local_ID, false);
                if (serial_read == 0)
                {
                    counter++;

                    if (counter < counter_fail)
                    {
                        if (counter <= 1) Show_and_Save_Log("Retrying read serial (Send_Program())...\r\n", show_debug_messages);
                        Thread.Sleep(250);
                    }

                }
            }
            // counter reaches 8 only when every read left serial_read at 0.
            if (counter >= counter_fail)
            {
                Show_and_Save_Log("No answer to read serial (Send_Program())\r\n", true);
                return false;
            }

            // Sections go in a fixed order, program sectors 1 to 4 then data sectors 1 to 4; a
            // zero length skips a section, and the first section that clears FlagProgramOK returns
            // false without sending the rest.
            if (LengthProgData_Sectors[0] > 0)
            {
                CurrentAddressSector = AddressProg_Sector1;
                Programming(AddressProg_Sector1, LengthProgData_Sectors[0], BufferProgData16_Sector1, local_ID);
                if (!FlagProgramOK) return false;
            }
            if (LengthProgData_Sectors[1] > 0)
            {
                CurrentAddressSector = AddressProg_Sector2;
                Programming(AddressProg_Sector2, LengthProgData_Sectors[1], BufferProgData16_Sector2, local_ID);
                if (!FlagProgramOK) return false;
            }
            if (LengthProgData_Sectors[2] > 0)
            {
                CurrentAddressSector = AddressProg_Sector3;
                Programming(AddressProg_Sector3, LengthProgData_Sectors[2], BufferProgData16_Sector3, local_ID);
                if (!FlagProgramOK) return false;
            }
            if (LengthProgData_Sectors[3] > 0)
            {
                CurrentAddressSector = AddressProg_Sector4;
                Programming(AddressProg_Sector4, LengthProgData_Sectors[3], BufferProgData16_Sector4, local_ID);
                if (!FlagProgramOK) return false;
            }
            if (LengthData_Sectors[0] > 0)
            {

                Show_and_Save_Log("\r\nUploading data flash  ", true);
                CurrentAddressSector = AddressData_Sector1;
                Programming(AddressData_Sector1, LengthData_Sectors[0], BufferData16_Sector1, local_ID);
                if (!FlagProgramOK) return false;
            }

            if (LengthData_Sectors[1] > 0)
            {
                CurrentAddressSector = AddressData_Sector2;
                Programming(AddressData_Sector2, LengthData_Sectors[1], BufferData16_Sector2, local_ID);
                if (!FlagProgramOK) return false;
            }
            if (LengthData_Sectors[2] > 0)
            {
                CurrentAddressSector = AddressData_Sector3;
                Programming(AddressData_Sector3, LengthData_Sectors[2], BufferData16_Sector3, local_ID);
                if (!FlagProgramOK) return false;
            }

            if (LengthData_Sectors[3] > 0)
            {
                CurrentAddressSector = AddressData_Sector4;
                Programming(AddressData_Sector4, LengthData_Sectors[3], BufferData16_Sector4, local_ID);
                if (!FlagProgramOK) return false;
            }

            // Command 0x2B asks the device for its verification result, up to 10 unanswered tries
            // 250 ms apart; 0x50 in the low 32 bits of the reply means success.
            if (FlagProgramOK)
            {
                cmd = 0x2B;
                counter = 0;
                counter_fail = 10;
                bool flag_comunication = true;
                while ((counter < counter_fail) && (flag_comunication == true))
                {
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, 0, null, RPDO1, local_ID, cmd, 1, data_in))
                    {
                        flag_comunication = false;
                        if ((data_in[0] & 0xffffffff) == 0x50)
                        {
                            Show_and_Save_Log("\r\nFirmware verification complete:  " + DateTime.Now + "\r\n", true);
                        }
                        else
                        {
                            // Above version 1300 the upper 32 bits of the reply hold the number of
                            // words the device received, compared with the total of all eight
                            // section lengths; e.g. sections of 1000 and 200 words give 1200, so a
                            // count of 1200 means every word arrived and only the last word is
                            // wrong, while a lower count is logged with both numbers.
                            if (FirmwareFixedVersion > 1300)
                            {
                                uint words_sent_total = 0;
                                uint words_received = 0;
                                for (int n = 0; n < 4; n++) words_sent_total = words_sent_total + LengthProgData_Sectors[n] + LengthData_Sectors[n];
                                words_received = (uint)(data_in[0] >> 32 & 0xffffffff);

                                if (words_received == words_sent_total)
                                {
                                    Show_and_Save_Log("Program verification failed, last word incorrect \r\n", true);
                                }
                                else
                                {
                                    Show_and_Save_Log("Program verification failed, the DSP receive " + Convert.ToString(words_received) + "words from a total of " + Convert.ToString(words_sent_total) + "\r\n", true);
                                }
                            }
                            else Show_and_Save_Log("Program verification failed, last word incorrect \r\n", true);
                            return false;
                        }
                    }
                    else
                    {
                        counter++;

                        if (counter < counter_fail)
                        {
                            if (counter <= 1) Show_and_Save_Log("No response to the last word command, retrying...\r\n", true);
                            Thread.Sleep(250);
                        }
                    }
                }
                // Reached only when none of the 10 requests was answered.
                if (counter >= counter_fail)
                {
                    Show_and_Save_Log("\r\nProgram verification failed, last word incorrect\r\n", true);
                    return false;
                }

            }

            // ID Master Form 
            if ((checkBox_new_hwdID.Checked == true) || ((serial_read == 0xFFFFFFFF) && (public_folder_exists == true)))
            {
                // ID 255, or any ID with bit 256 set, opens the master dialog; other IDs open the
                // module dialog. A new dialog is built only when none exists or the last one is
                // hidden.
                if ((local_ID == 255) || ((local_ID & 256) != 0))
                {

                    if ((form_master_id == null) || (form_master_id.Visible == false))
                    {
                        form_master_id = new form_write_serial_master(local_ID, serial_read, ID_read);
                        if (form_master_id.ShowDialog() == DialogResult.OK)
                        {
                            // After an accepted master dialog on either CAN protocol, bit
                            // INTERFACE_N1 << 6 of ID_read decides which protocol is stored in
                            // previus_protocol.
                            if ((protocol == PROTOCOLO_STANDARD_CANU2) || (protocol == PROTOCOLO_CAN_NATIVE))
                            {
                                if ((ID_read & (INTERFACE_N1 << 6)) != 0) previus_protocol = PROTOCOLO_CAN_NATIVE;
                                else previus_protocol = PROTOCOLO_STANDARD_CANU2;
                            }

                        }
                        else
                        {
                            Show_and_Save_Log("Writing new serial number and device ID cancelled \r\n", true);
                        }
                    }
                }
                else
                {
                    if ((form_module_id == null) || (form_module_id.Visible == false))
                    {
                        form_module_id = new form_write_serial_module(local_ID, serial_read,ID_read);
                        if (form_module_id.ShowDialog() == DialogResult.OK)
                        {
                        }
                        else
                        {
                            Show_and_Save_Log("Writing new serial number and device ID cancelled \r\n", true);
                        }
                    }
                }
            }
            else
            {
                // Without a new-ID request, a serial other than 0xFFFFFFFF leads to
                // Write_Serial_Device with the ID and serial read earlier; an all-ones serial is
                // only logged here.
                if (serial_read != 0xFFFFFFFF)
                {
                    Write_Serial_Device(ID_read, serial_read, local_ID);
                }
                else
                {
                    Show_and_Save_Log("\r\nThis device does not have a valid serial number, attempting serial number recovery...  \r\n", true);
                }
            }
            return true;
        }

        /// <summary>
        /// Asks local_ID to restart: sends command 0x2C with the first program sector address,
        /// waits time_ms, then sends a 0x28 header that expects a reply. An answer means the device
        /// did not take the restart, and the pair is resent, up to 5 answered attempts; an
        /// unanswered header ends the loop.
        /// </summary>
        void Send_Restart(int local_ID, int time_ms)
        {
            {

                uint firstsector;
                int counter = 0, counter_fail = 5;
                bool flag_comunication = true;

                firstsector = AddressProg_Sector1;
                if (AddressProg_Sector1 < 0x3F4000)
                {
                    firstsector = AddressProg_Sector2;
                    if (AddressProg_Sector2 < 0x3F4000)
                    {
                        firstsector = AddressProg_Sector3;
                    }
                }

                while ((counter < counter_fail) && (flag_comunication == true))
                {
                    data_out[0] = Convert.ToUInt64(firstsector);
                    data_out[0] = data_out[0] << 32;
                    data_out[0] += Convert.ToUInt64(0);
                    cmd = 0x2C;
                    Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);
                    Thread.Sleep(time_ms);
                    cmd = 0x28;
                    // Same header layout as Programming: address 0x3F4000 in the upper 32 bits and
                    // length 0 below.
                    data_out[0] = 0x003F400000000000;
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, RPDO1, local_ID, cmd, 1, data_in))
                    {
                        counter++;

                        if (counter < counter_fail)
                        {
                            if (counter <= 1) Show_and_Save_Log("The device no caught the restart signal, retrying...\r\n", show_debug_messages);
                            Thread.Sleep(250);
                        }


                    }
                    else
                    {
                        flag_comunication = false;
                    }
                }
                // Reached only after 5 answered attempts; the failure is logged, not returned.
                if (counter >= counter_fail)
                {
                    Show_and_Save_Log("Fail to restart the device, attempts: " + Convert.ToString(counter_fail) + " \r\n ", show_debug_messages);

                }
            }

        }


        /// <summary>
        /// Writes one flash section of LengthSector 16-bit words starting at AddressFlashSection:
        /// sends a header, waits for the device to be ready, then sends full 64-word blocks and any
        /// remainder. FlagProgramOK is set true on entry and is false on every early return, which
        /// is how Send_Program learns the result; counter_block_fails starts again at 0 for each
        /// section.
        /// </summary>
        unsafe void Programming(uint AddressFlashSection, ushort LengthSector, ushort[] BufferData16Sector, int local_ID)
        {
            FlagProgramOK = true;
            counter_block_fails = 0;

            // Header: section address in the upper 32 bits, word count in the lower 32; e.g.
            // address 0x3F4006 with 200 words gives 0x003F4006000000C8, sent as command 0x28.
            data_out[0] = Convert.ToUInt64(AddressFlashSection);
            data_out[0] = data_out[0] << 32;
            data_out[0] += Convert.ToUInt64(LengthSector);
            cmd = 0x28;

            // A nonzero FirmwareFixedVersion sends the header without waiting for a reply; zero
            // takes the branch below, which needs an answer to the header itself.
            if (FirmwareFixedVersion != 0)
            {
                Thread.Sleep(10);

                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);

                Thread.Sleep(10);

                // Only these section start addresses are followed by an erase wait; any other
                // section goes straight to the block writes.
                if ((AddressFlashSection == 0x3F4006) || (AddressFlashSection == 0x3F0000) || (AddressFlashSection == 0x3EE000) || (AddressFlashSection == 0x3EC000) || (AddressFlashSection == 0x3EA000) || (AddressFlashSection == 0x3E8000))
                {
                    data_in[0] = 0;
                    int count_error = 0;

                    // Polls every 3 s, at most 4 times, with a 0x28 header for 0x3F4000 and length
                    // 0, until the low word of the reply equals the marker value in the trailing
                    // comment.
                    while ((data_in[0] != 2882400000) && (count_error < 4))//0xabcdef00
                    {
                        if (count_error > 0) Show_and_Save_Log("Device busy erasing flash, waiting...\r\n", false);
                        Thread.Sleep(3000);


                        data_out[0] = Convert.ToUInt64(0x3F4000);
                        data_out[0] = data_out[0] << 32;
                        Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, RPDO1, local_ID, cmd, 1, data_in);

                        if ((data_in[0] & 0xFFFFFFFF) == 2882400000)//0xabcdef00
                        {
                            // A marker with a nonzero upper word reports a failed erase: the
                            // section header is resent to start the erase again, and data_in is
                            // cleared so polling goes on within the same 4 polls.
                            if (((data_in[0] >> 32) & 0xFFFFFFFF) != 0)
                            {
                                Show_and_Save_Log("Problem erasing flash section" + Convert.ToString(AddressFlashSection) + ", retrying flash section erase.\r\n", true);
                                data_out[0] = Convert.ToUInt64(AddressFlashSection);
                                data_out[0] = data_out[0] << 32;
                                data_out[0] += Convert.ToUInt64(LengthSector);
                                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);

                                data_in[0] = 0;

                            }
                            else
                            {
                                Show_and_Save_Log("\r\nErase flash section: 0x" + Convert.ToString(AddressFlashSection,16) + " OK\r\n", true);

                            }
                        }

                        // Drops the upper word so the loop test and the check after the loop
                        // compare only the status word.
                        data_in[0] = data_in[0] & 0xFFFFFFFF;
                        count_error++;
                    }
                    // Only a loop that ended without the marker is a failure; the marker may
                    // arrive on the fourth poll itself.
                    if (data_in[0] != 2882400000)
                    {
                        Show_and_Save_Log("\r\nDSP did not respond to the erase attempt (new main_fixed)\r\n", true);
                        FlagProgramOK = false;
                        return;
                    }
                }

            }
            else
            {

                // Zero FirmwareFixedVersion: the header is sent expecting a reply, up to 5 tries
                // 250 ms apart. Only unanswered tries count; an answer that is not the marker
                // fails the section at once.
                Thread.Sleep(10);
                int count_error = 0;
                data_in[0] = 0;

                while ((data_in[0] != 2882400000) && (count_error < 5))
                {
                    if (!(Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, RPDO1, local_ID, cmd, 1, data_in)))
                    {
                        count_error++;
                        if (count_error < 5)
                        {
                            Thread.Sleep(250);
                            if (count_error <= 1) Show_and_Save_Log("\r\nDSP not respond to the header message (old main_fixed), retrying...\r\n", show_debug_messages);
                        }
                    }
                    else
                    {
                        data_in[0] = data_in[0] & 0xFFFFFFFF;

                        if (data_in[0] != 2882400000)
                        {
                            Show_and_Save_Log("\r\nDSP respond a wrong value to the header message (old main_fixed)\r\n", true);
                            FlagProgramOK = false;

                            return;

                        }
                    }

                }
                if (count_error >= 5)
                {
                    Show_and_Save_Log("\r\nDSP did not respond to the header message (old main_fixed)\r\n", true);
                    FlagProgramOK = false;

                    return;
                }

                // Fixed 4 s pause once the header is accepted, before any block is sent.
                Thread.Sleep(4000);
            }

            Show_and_Save_Log("Programming Blocks\r\n", false);
            // IndexBlock and BlockCheckSum are fields because Control_Write_Blocks and
            // WaitCheckSumBlock read them for the block just sent.
            IndexBlock = 0;
            BlockCheckSum = 0;

            // Sections over 64 words go out as LengthSector / 64 full blocks plus a remainder;
            // e.g. 200 words give blocks 0 to 2 (192 words) and an 8-word remainder from word 192.
            // A section of 64 words or fewer goes whole to RemainWords_Function.
            if (LengthSector > 64)
            {
                // LengthSector / 64 is at most 1023, so the Int16 conversion cannot overflow.
                for (IndexBlock = 0; IndexBlock < Convert.ToInt16((LengthSector / 64)); IndexBlock++)
                {
                    BlockCheckSum = 0;
                    ulong CRC64_To_Send;
                    uint CRC32_To_Receive;
                    int j = 0;

                    //Bucle to load a 64 words block
                    for (int i = 0; i < 16; i++)
                    {
                        // These four protocols carry 4 packets per frame: j is i mod 4 and the
                        // frame is sent once slot 3 is filled, so a block takes 4 frames.
                        if ((protocol == PROTOCOLO_MOD_RS232) || (protocol == PROTOCOLO_STANDARD_CANU2) || (protocol == PROTOCOLO_CAN_NATIVE) || (protocol == PROTOCOLO_RS232_NOASD_DIRECT))
                        {
                            if (i < 4) j = i;
                            else if ((i > 3) && (i < 8)) j = i - 4;
                            else if ((i > 7) && (i < 12)) j = i - 8;
                            else j = i - 12;

                            // Each packet holds 4 words with the pairs swapped, w1:w0:w3:w2 from
                            // high to low; e.g. 0x1111, 0x2222, 0x3333, 0x4444 give
                            // 0x2222111144443333.
                            data_out[j] = Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 1]);
                            data_out[j] = data_out[j] << 16;
                            data_out[j] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4]);
                            data_out[j] = data_out[j] << 16;
                            data_out[j] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 3]);
                            data_out[j] = data_out[j] << 16;
                            data_out[j] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 2]);

                            // BlockCheckSum is the plain sum of all 64 words of the block, which
                            // WaitCheckSumBlock compares with the device's reply on firmware 1300
                            // or lower.
                            for (int h = 0; h < 4; h++)
                                BlockCheckSum = BlockCheckSum + BufferData16Sector[IndexBlock * 64 + i * 4 + h];

                            if (j == 3)
                            {

                                cmd = 0x29;
                                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 4, 0, data_out, 0, 0, 0, 0, null);

                                int count_error = 0;
                                // FlagProgramOK is read after each send as its status and set back
                                // to true before every resend, so the loop ends on the first
                                // resend that leaves it true, or after 10 resends.
                                while ((!FlagProgramOK) && (count_error < 10))
                                {
                                    Show_and_Save_Log("Retry to send 4 long packet...\r\n", show_debug_messages);
                                    Thread.Sleep(250);
                                    FlagProgramOK = true;
                                    count_error++;
                                    Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 4, 0, data_out, 0, 0, 0, 0, null);
                                }
                                if (!FlagProgramOK) return;
                            }
                        }
                        else
                        {
                            // One packet per frame, sent without any resend on failure.
                            data_out[0] = Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 1]);
                            data_out[0] = data_out[0] << 16;
                            data_out[0] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4]);
                            data_out[0] = data_out[0] << 16;
                            data_out[0] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 3]);
                            data_out[0] = data_out[0] << 16;
                            data_out[0] += Convert.ToUInt64(BufferData16Sector[IndexBlock * 64 + i * 4 + 2]);

                            for (int h = 0; h < 4; h++)
                                BlockCheckSum = BlockCheckSum + BufferData16Sector[IndexBlock * 64 + i * 4 + h];

                            cmd = 0x29;
                            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, 0, 0, 0, 0, null);
                        }
                    }


                    // The buffer is pinned so the CRC routines can walk the block's 64 words by
                    // pointer; CRC64_To_Send goes with the check request and CRC32_To_Receive is
                    // the answer expected back.
                    fixed (ushort* ptrData16 = &BufferData16Sector[IndexBlock * 64])
                    {
                        CRC64_To_Send = CRC_Block_Calculus_To_Send(ptrData16, 64);
                        CRC32_To_Receive = CRC_Block_Calculus_To_Receive(ptrData16, 64);
                    }

                    // 0 ends the section with FlagProgramOK already false, 1 moves on, and 2 steps
                    // IndexBlock back so the for-increment resends the same block.
                    int control = Control_Write_Blocks(CRC64_To_Send, CRC32_To_Receive, local_ID);
                    if (control == 0) return;
                    if (control != 1) IndexBlock--;

                }

                // IndexBlock now equals the number of full blocks, so the text shows that count.
                source.Text = source.Text + "Block No " + Convert.ToString(IndexBlock) + " Write OK\r\n";
                if ((LengthSector % 64) > 0)
                {


                    ushort RemainWords;
                    // RemainAddress is the first word after the full blocks; both values stay
                    // within LengthSector, so they fit in ushort.
                    ushort RemainAddress = Convert.ToUInt16(IndexBlock * 64);

                    // RemainWords_Function returns 2 when the remainder must be resent, so the
                    // following loop repeats it until it returns 0 or 1.
                    RemainWords = Convert.ToUInt16(LengthSector - RemainAddress);

                    while (RemainWords_Function(RemainWords, RemainAddress, BufferData16Sector, local_ID) == 2) ;

                }
            }
            else
            {

                while (RemainWords_Function(LengthSector, 0, BufferData16Sector, local_ID) == 2) ;
            }
        }

        /// <summary>
        /// Sends the words after the full 64-word blocks, or a whole section of up to 64 words,
        /// packed as in a full block (4 packets per frame, 1 per frame on CAN; the last packet is
        /// padded with 0xFFFF), then checks them as a block. Returns what Control_Write_Blocks
        /// returns, or 0 when a frame still cannot be sent after 10 retries.
        /// </summary>
        unsafe int RemainWords_Function(ushort words, ushort start, ushort[] buf, int local_ID)
        {
            ulong CRC64_To_Send;
            uint CRC32_To_Receive;
            // packets rounds up: e.g. 10 words give 3 packets, the last holding 2 words and two
            // 0xFFFF pads.
            int packets = (words + 3) / 4;
            // Protocol 0 sends one packet per frame; any other protocol fills up to 4 slots of
            // data_out before sending.
            int per_frame = (protocol == 0) ? 1 : 4;

            // Only real words enter BlockCheckSum; the pads are left out, as they are from the
            // CRCs below, which cover exactly words values.
            BlockCheckSum = 0;
            cmd = 0x29;
            for (int p = 0; p < packets; p++)
            {
                ushort[] w = { 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
                for (int h = 0; (h < 4) && (p * 4 + h < words); h++)
                {
                    w[h] = buf[start + p * 4 + h];
                    BlockCheckSum = BlockCheckSum + w[h];
                }
                // Same swapped-pair packing as the full blocks.
                data_out[p % per_frame] = (ulong)w[1] << 48 | (ulong)w[0] << 32 | (ulong)w[3] << 16 | w[2];

                // A frame goes out when its slots are full or at the last packet; e.g. 10 words at
                // 4 per frame send one frame of 3 packets at p = 2.
                if ((p % per_frame == per_frame - 1) || (p == packets - 1))
                {
                    // p % per_frame + 1 is the number of filled slots, so a short final frame
                    // carries only its own packets.
                    Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, p % per_frame + 1, 0, data_out, 0, 0, 0, 0, null);
                    int count_error = 0;
                    while ((!FlagProgramOK) && (count_error < 10))
                    {
                        Show_and_Save_Log("Retry to send remaining words...\r\n", show_debug_messages);
                        Thread.Sleep(250);
                        FlagProgramOK = true;
                        count_error++;
                        Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, p % per_frame + 1, 0, data_out, 0, 0, 0, 0, null);
                    }
                    if (!FlagProgramOK) return 0;
                }
            }

            // Callers pass at most 64 words here, the limit both CRC routines accept.
            fixed (ushort* ptrData16 = &buf[start])
            {
                CRC64_To_Send = CRC_Block_Calculus_To_Send(ptrData16, words);
                CRC32_To_Receive = CRC_Block_Calculus_To_Receive(ptrData16, words);
            }
            return Control_Write_Blocks(CRC64_To_Send, CRC32_To_Receive, local_ID);
        }

        /// <summary>
        /// Turns WaitCheckSumBlock's answer for the current IndexBlock into 0 (stop, FlagProgramOK
        /// cleared), 1 (block accepted) or 2 (resend the block). Firmware 1300 or lower has no
        /// resend: any answer other than WRITE_BLOCK_OK stops.
        /// </summary>
        private int Control_Write_Blocks(ulong CRC64_To_Send, uint CRC32_To_Receive, int local_ID)
        {
            int check_sum_response = WaitCheckSumBlock(IndexBlock, BlockCheckSum, CRC64_To_Send, CRC32_To_Receive, local_ID);
            if (check_sum_response != WRITE_BLOCK_OK)
            {
                if (FirmwareFixedVersion <= 1300)
                {
                    FlagProgramOK = false;
                    Show_and_Save_Log("\r\nError in Checksum Block\r\n", true);
                    return 0;
                }
                else
                {

                    // On newer firmware, 0 and FAIL_WRITE_BLOCK are final and other answers lead
                    // to a resend.
                    if ((check_sum_response == 0) || (check_sum_response == FAIL_WRITE_BLOCK))
                    {
                        FlagProgramOK = false;
                        Show_and_Save_Log("\r\nError in Checksum Block\r\n", true);
                        return 0;
                    }
                    else
                    {
                        // counter_block_fails counts resends since the last accepted block and is
                        // cleared below and at the start of Programming, so 10 resends in a row,
                        // over one block or several, stop the section.
                        counter_block_fails++;
                        if (counter_block_fails >= 10)
                        {
                            FlagProgramOK = false;
                            Show_and_Save_Log("\r\nError in Checksum Block, maximum number of block attempts reached: " + Convert.ToString(counter_block_fails) + " \r\n", true);
                            return 0;
                        }

                        if (counter_block_fails <= 1) Show_and_Save_Log("Retrying send block...\r\n", true);
                        Thread.Sleep(250);
                        return 2;
                    }
                }
            }
            
            counter_block_fails = 0;
            return 1;

        }

        /// <summary>
        /// Asks the device to confirm the block just sent. Firmware 1300 or lower: command 42
        /// returns a 32-bit sum checked against CheckWord32, giving 1 or 0. Newer firmware: command
        /// 142 carries CRC64_To_Send, is retried up to 10 times, and returns 1 (written, CRC
        /// matches), 2 (CRC mismatch in flash or RAM), 3 (flash write failure) or 0 (no reply or
        /// unknown result).
        /// </summary>
        int WaitCheckSumBlock(ushort BlockN, uint CheckWord32, ulong CRC64_To_Send, uint CRC32_To_Receive, int local_ID)
        {

            if (FirmwareFixedVersion <= 1300)
            {
                Thread.Sleep(100);
                cmd = 42;
                if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, 0, null, RPDO1, local_ID, cmd, 1, data_in))
                {
                    data_in[0] = data_in[0] & 0xFFFFFFFF;
                    if (((data_in[0] & 0xFFFFFFFF) == CheckWord32))
                    {
                        toolStripStatus_Op_Label.Text = "Block No " + Convert.ToString(BlockN) + " Write OK";
                        Update_Percentage_Operation();
                        return 1;
                    }
                    else
                    {
                        Show_and_Save_Log("Block No " + Convert.ToString(BlockN) + " Write CheckSum Failed \r\n", true);
                        return 0;
                    }
                }
                else
                {
                    Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " DSP no answer to checksum request (cmd:42) \r\n", true);
                    return 0;
                }
            }
            else
            {
                Thread.Sleep(100);
                cmd = 142;
                data_out[0] = CRC64_To_Send;
                int counter_fail = 10;
                int counter = 0;
                bool flag_comunication = true;
                // Only unanswered requests count; the first answer leaves the loop.
                while ((counter < counter_fail) & flag_comunication)
                {
                    if (!(Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, RPDO1, local_ID, cmd, 1, data_in)))
                    {
                        counter++;

                        if (counter < counter_fail){
                            if (counter <= 1) Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " DSP no answer to checksum request (cmd:142), retrying...\r\n", show_debug_messages);
                            Thread.Sleep(250);
                        }
                           
                        
                    }
                    else
                    {
                        // Clear_Buffer_Communications runs before the reply is used when any
                        // earlier try went unanswered, and also when all tries fail.
                        if (counter > 0) Clear_Buffer_Communications();
                        flag_comunication = false;
                    }
                }
                if (counter >= counter_fail)
                {
                    Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " DSP no answer to checksum request (cmd: 142), attempts: " + Convert.ToString(counter_fail) + "\r\n", true);
                    Clear_Buffer_Communications();
                    return 0;
                }
                else
                {


                    // Reply layout: bits 32 to 47 hold the result code, bits 0 to 31 the device's
                    // CRC word, and bits 48 to 63 a word count or, on FAIL_WRITE_BLOCK, a flash
                    // status code.
                    uint result = (uint)(data_in[0] >> 32) & 0xFFFF;
                    uint word32 = (uint)(data_in[0] & 0xFFFFFFFF);

                    if (result == WRITE_BLOCK_OK)
                    {
                        // A written block still needs the device's CRC word to equal the one
                        // computed here; a mismatch asks for a resend.
                        if (word32 == CRC32_To_Receive)
                        {
                            toolStripStatus_Op_Label.Text = "Block No " + Convert.ToString(BlockN) + " Write OK ";
                            Update_Percentage_Operation();
                            return 1;
                        }
                        else
                        {
                            Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " DSP flash checksum (" + Convert.ToString(word32) + ") does not match with PC checksum (" + Convert.ToString(CRC32_To_Receive) + ") \r\n",show_debug_messages);
                            Show_and_Save_Log(Convert.ToString((data_in[0] >> 48) & 0xFFFF) + " words loaded in the block \r\n", show_debug_messages);
                            return 2;
                        }

                    }
                    else if (result == CHECKSUM_NO_MATCH)
                    {
                        Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " DSP ram checksum (" + Convert.ToString(word32) + ") does not match with PC checksum (" + Convert.ToString(CRC32_To_Receive) + ") \r\n", show_debug_messages);
                        Show_and_Save_Log(Convert.ToString((data_in[0] >> 48) & 0xFFFF) + " words loaded in DSP ram buffer\r\n", show_debug_messages);
                        return 2;
                    }
                    else if (result == FAIL_WRITE_BLOCK)
                    {

                        // The status code is logged by name; a code outside the listed ones is
                        // logged as a number.
                        uint error = (uint)((data_in[0] >> 48) & 0xFFFF);
                        switch (error)
                        {
                            case STATUS_FAIL_CSM_LOCKED: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_CSM_LOCKED \r\n", true); break;
                            case STATUS_FAIL_REVID_INVALID: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_REVID_INVALID \r\n", true); break;
                            case STATUS_FAIL_ADDR_INVALID: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_ADDR_INVALID \r\n", true); break;
                            case STATUS_FAIL_INCORRECT_PARTID: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_INCORRECT_PARTID \r\n", true); break;
                            case STATUS_FAIL_API_SILICON_MISMATCH: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_API_SILICON_MISMATCH \r\n", true); break;
                            case STATUS_FAIL_NO_SECTOR_SPECIFIED: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_NO_SECTOR_SPECIFIED\r\n", true); break;
                            case STATUS_FAIL_PRECONDITION: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_PRECONDITION \r\n", true); break;
                            case STATUS_FAIL_ERASE: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_ERASE \r\n", true); break;
                            case STATUS_FAIL_COMPACT: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_COMPACT \r\n", true); break;
                            case STATUS_FAIL_PRECOMPACT: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_PRECOMPACT \r\n", true); break;
                            case STATUS_FAIL_PROGRAM: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_PROGRAM \r\n", true); break;
                            case STATUS_FAIL_ZERO_BIT_ERROR: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_ZERO_BIT_ERROR \r\n", true); break;
                            case STATUS_FAIL_VERIFY: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_FAIL_VERIFY\r\n", true); break;
                            case STATUS_BUSY: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash STATUS_BUSY\r\n", true); break;
                            default: Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Problem FLash status code out of range: " + Convert.ToString(error) + "\r\n", true); break;
                        }
                        return 3;
                    }
                    else
                    {

                        // Logs the whole upper 32 bits, not only the 16-bit result code.
                        Show_and_Save_Log("\r\nBlock No " + Convert.ToString(BlockN) + " Unknown operation result:" + Convert.ToString(data_in[0] >> 32) + "\r\n", true);
                        return 0;
                    }

                }
            }

        }

        /// <summary>
        /// Builds the 64-bit CRC sent with a block: the words are split into 16-word chunks, each
        /// gets a 16-bit CRC from CalculateCRC_data16, and chunk k lands in bits 16k to 16k+15.
        /// E.g. 40 words give CRCs of words 0–15, 16–31 and of the last 8 words, with the top 16
        /// bits 0. More than 64 words shows a message box and returns 0.
        /// </summary>
        unsafe ulong CRC_Block_Calculus_To_Send(ushort* ptrData16, int lengh16)
        {
            ulong result = 0;
            int remaining_count;
            ushort[] CRC_Word16 = new ushort[4];


            if (lengh16 <= 64)
            {
                int i;
                for (i = 0; i < lengh16 / 16; i++)
                {
                    CRC_Word16[i] = CalculateCRC_data16(ptrData16, 16);
                    ptrData16 = ptrData16 + 16;
                }
                // A partial last chunk gets its own CRC; with exactly 64 words i is 4 and nothing
                // remains.
                remaining_count = lengh16 - (i * 16);
                if ((i <= 3) & (remaining_count > 0))
                {
                    CRC_Word16[i] = CalculateCRC_data16(ptrData16, remaining_count);
                }
                for (int k = i + 1; k < 4; k++)
                {
                    CRC_Word16[k] = 0;
                }
            }
            else
            {
                MessageBox.Show("A value greater than 64 was received to calculate checksum, please verify");
            }
            result = (ulong)CRC_Word16[3] << 48 | (ulong)CRC_Word16[2] << 32 | (ulong)CRC_Word16[1] << 16 | (ulong)CRC_Word16[0];
            return result;
        }

        /// <summary>
        /// Builds the 32-bit CRC the device should answer with: 32-word chunks, the first chunk's
        /// CRC in the low 16 bits and the second's in the high. E.g. 40 words give the CRC of words
        /// 0–31 below and of words 32–39 above, and 20 words leave the high half 0. More than 64
        /// words shows a message box and returns 0.
        /// </summary>
        unsafe uint CRC_Block_Calculus_To_Receive(ushort* ptrData16, int lengh16)
        {
            uint result = 0;
            int remaining_count;
            ushort[] CRC_Word16_ = new ushort[2];

            if (lengh16 <= 64)
            {
                int i;
                for (i = 0; i < lengh16 / 32; i++)
                {
                    CRC_Word16_[i] = CalculateCRC_data16(ptrData16, 32);
                    ptrData16 = ptrData16 + 32;
                }
                remaining_count = lengh16 - (i * 32);
                if ((i <= 1) & (remaining_count > 0))
                {
                    CRC_Word16_[i] = CalculateCRC_data16(ptrData16, remaining_count);
                }
                for (int k = i + 1; k < 2; k++)
                {
                    CRC_Word16_[k] = 0;
                }

            }
            else
            {
                MessageBox.Show("A value greater than 64 was received to calculate checksum, please verify");
            }
            result = (uint)CRC_Word16_[1] << 16 | (uint)CRC_Word16_[0];
            return result;
        }

    }
}
