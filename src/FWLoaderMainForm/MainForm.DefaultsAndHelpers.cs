/*
 * Groups the form's device-service helpers: finding a device on the bus, probing which protocol
 * answers, writing default and calibration constants, triggering Modbus default loads and FDR
 * erases, logging, decoding device types, loading a recovery image, computing a CRC, switching
 * interface mode and prompting for a password. The helpers share form fields rather than passing
 * values: cmd, data_out and data_in carry each Send_Command exchange, serial_read and ID_read hold
 * what Read_Serial_Device reported, protocol and protocol_1_in_tcp select the link, and
 * currentWritePage steers GetDeviceType. Most exchanges follow one pattern: send a write, then
 * poll a read-back with a bounded retry count and sleeps between tries, logging only the first
 * retry. Show_and_Save_Log is the common sink, appending to the on-screen text box and a daily log
 * file.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.IO;
using System.Net.Sockets;
using System.Resources;

namespace FWLoaderMainForm
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Names the two calibration banks written for the newer master hardware.
        /// Update_Defaults_Constants sets currentWritePage to one of these values before each bank,
        /// and GetDeviceType reads that field, so the value in force changes how a master ID is
        /// classified.
        /// </summary>
        public enum EEPROMPages
        {
            First = 0,     //First : FlexASD Vout = 40V or 80V
            Second = 1     //Second : FlexASD Vout = 60V or 160V
        }

        /// <summary>
        /// Scans CAN IDs first_ID..last_ID inclusive, up to 8 passes, and returns the first ID
        /// whose reply carries a zero device ID or a zero serial. Returns 0 when nothing matches,
        /// so a device sitting at ID 0 cannot be told apart from "not found".
        /// </summary>
        private Int32 Searching_Device_Without_Serial_or_DeviceID(Int32 first_ID, Int32 last_ID)
        {
            UInt32 serial, id;

            // cmd is a form-wide field, so this value stays in it after the method returns, and
            // later code that reads cmd sees 45.
            cmd = 45;
            // cc counts full passes over the ID range. With 8 passes, an empty range (first_ID
            // greater than last_ID) sends nothing, yet still spends seven 250 ms pauses before
            // returning 0.
            Int32 cc = 0;
            Int32 attemps = 8;

            Show_and_Save_Log("Searching device without serial or device_id...\r\n", show_debug_messages);
            while (cc < attemps)
            {
                // Both bounds are inclusive. For example, 1..3 queries IDs 1, 2 and 3 on each
                // pass, so a range of three IDs costs up to 24 queries in all.
                for (Int32 j = first_ID; j <= last_ID; j++)
                {
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, j, cmd, 1, 0x0, null, RPDO1, j, cmd, 1, data_in))
                    {
                        // The 64-bit reply is split in two: the low 32 bits are taken as the
                        // device ID and the high 32 bits as the serial. A reply of
                        // 0x00000000_00001234 gives serial 0, which counts as a match.
                        id = (UInt32)(data_in[0] & 0xFFFFFFFF);
                        serial = (UInt32)((data_in[0] >> 32) & 0xFFFFFFFF);
                        if ((id == 0) || (serial == 0))
                        {
                            Show_and_Save_Log("device without serial or device_id founded OK at CAN_ID:" + Convert.ToString(j) + "\r\n", show_debug_messages);
                            return j;
                        }
                    }
                    // A short gap between IDs runs whether or not the query got an answer. A
                    // device that does not reply only costs this delay and the pass moves on.
                    System.Threading.Thread.Sleep(5);
                }
                cc += 1;
                // The 250 ms pause comes only between passes, never after the last one, and the
                // retry message is logged once, after the first failed pass.
                if (cc < attemps)
                {
                    if (cc <= 1) Show_and_Save_Log("Searching device without serial or device_id,  retrying...\r\n", show_debug_messages);
                    System.Threading.Thread.Sleep(250);
                }                
            }
            return 0;
        }
                
        /// <summary>
        /// Probes which protocol the master answers on by reading the serial at ID 0xFF under two
        /// protocol settings in turn. It relies on Read_Serial_Device leaving a nonzero serial_read
        /// when a reply came. On success protocol keeps the setting that answered. After 5 failed
        /// rounds it falls back to PROTOCOLO_RS232_NOASD_DIRECT and returns false.
        /// </summary>
        private Boolean ask_for_protocol() 
        {
            Int32 attempts = 0;
            Int32 max_attempts = 5;

            while (attempts < max_attempts)
            {
                // The first candidate is tried on every round, so a round that fails the second
                // candidate starts again from this one. The buffer is cleared only before this
                // first read, not before the second.
                protocol = PROTOCOLO_CAN_NATIVE;
                Clear_Buffer_Communications();
                Read_Serial_Device(0xFF, false); //255) Master always respond
                if (serial_read == 0)
                {
                    System.Threading.Thread.Sleep(200);
                    // The second candidate gets a 200 ms settle time before it is tried. Its
                    // success log text differs from the first candidate's, and that text is all
                    // that tells the two outcomes apart in the log.
                    protocol = PROTOCOLO_STANDARD_CANU2;
                    Read_Serial_Device(0xFF, false); //255) Master always respond
                    if (serial_read == 0)
                    {
                        attempts++;
                        if (attempts < max_attempts)
                        {
                            if (attempts <= 1) Show_and_Save_Log("Protocol: Fail to detect protocol, retrying...\r\n", true);
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    else
                    {                        
                        Show_and_Save_Log("\r\nProtocol: Modbus-TCP auto detected \r\n", true);
                        return true;
                    }
                }
                else
                {
                      Show_and_Save_Log("\r\nProtocol: ModBus-RTU over TCP auto detected \r\n", true);
                      return true;
                }
            }

            // This fallback value is left in protocol on failure, and the caller must treat false
            // as "protocol unknown" rather than trusting this setting.
            Show_and_Save_Log("\r\nProtocol: Fail to detect protocol, please try again\r\n", true);
            protocol = PROTOCOLO_RS232_NOASD_DIRECT;
            return false;
        }

        /// <summary>
        /// Works like ask_for_protocol but toggles protocol_1_in_tcp instead of protocol, trying
        /// false and then true, up to 5 rounds. The flag that produced a nonzero serial_read is
        /// left set. Success is logged only with debug messages on, while failure always logs and
        /// resets the flag to false.
        /// </summary>
        private Boolean ask_for_serial_state()
        {
            Int32 attempts = 0;
            Int32 max_attempts = 5;

            while (attempts < max_attempts)
            {                
                // The flag is reset to false at the start of every round, so the false setting is
                // always tried first, even after a round that ended on true.
                protocol_1_in_tcp = false;
                Read_Serial_Device(0xFF, false); //255) Master always respond
                if (serial_read == 0)
                {
                    System.Threading.Thread.Sleep(200);
                    protocol_1_in_tcp = true;
                    
                    Read_Serial_Device(0xFF, false); //255) Master always respond
                    if (serial_read != 0)
                    {
                        if (show_debug_messages)
                        {
                            Show_and_Save_Log("\r\nProtocol: Serial auto detected \r\n", true);
                        }
                        
                        return true;
                    }                               
                    
                    attempts++;
                    if (attempts < max_attempts)
                    {
                        if (attempts <= 1) Show_and_Save_Log("Protocol: Fail to detect protocol, retrying...\r\n", true);
                        System.Threading.Thread.Sleep(500);
                    }                    
                }
                else
                {
                    if (show_debug_messages)
                    {
                        Show_and_Save_Log("\r\nProtocol: Serial auto detected \r\n", true);
                    }
                    return true;
                }
            }
            Show_and_Save_Log("Protocol: Fail to detect protocol \r\n", true);
            protocol_1_in_tcp = false;
            return false;
        }

        /// <summary>
        /// Writes default and calibration constants for the device at CAN_ID_temp from the
        /// calibration data in the chosen directory. Masters of the newer hardware get two passes,
        /// one per EEPROM bank, each under its own calibration ID. Every other device gets one pass
        /// keyed by ID_read. Any failed pass logs a cancel, clears the progress state and returns
        /// false, and later passes are skipped.
        /// </summary>
        private Boolean Update_Defaults_Constants(Int32 CAN_ID_temp, string device_kind)
        {
            string directory;

            Show_and_Save_Log("\r\n***** Updating default and calibration constants *****\r\n", true);
            // Calibration data comes from the shared public folder when it exists; otherwise it
            // comes from a folder under the program's startup path.
            if (public_folder_exists)
            {                
                directory = PUBLIC_CALIBRATION_DIRECTORY;
            }
            else
            {
                directory = System.Windows.Forms.Application.StartupPath + LOCAL_CALIBRATION_DIRECTORY; 
            }              
                                    
            // A new calibration object is built on every call, so nothing from a previous device's
            // update carries over.
            calibration_upd_constant = new calibration(device_kind, directory);
            // The code below relies on this read to refresh serial_read. With Update_ASD_Device_ID
            // set, that value is replaced by New_ASD_Serial_Num, so the constants are written
            // against the new serial.
            Read_Serial_Device(CAN_ID_temp, true);
            if (Update_ASD_Device_ID)
            {
                serial_read = New_ASD_Serial_Num;
            }

            // A zero serial is accepted only when the New Hardware ID option is checked. Otherwise
            // the method aborts before anything is written.
            if ((checkBox_new_hwdID.Checked == false) && (serial_read == 0))
            {
                Show_and_Save_Log("The serial number: " + serial_read.ToString() + " is not valid with [New Hardware ID] option unchecked to upadte default and calibration data\r\nAll operations cancelled \r\n", true);
                Clear_ProgressBar_InitVars();
                return false;
            }

            // The >= test depends on the declared order of DeviceType, where the newer types come
            // at or after FlexASD40. Note that GetDeviceType also reads currentWritePage, so the
            // page value left by an earlier call can affect this test.
            if (device_kind == "master" && (GetDeviceType(ID_read) >= DeviceType.FlexASD40 || last_version_master >= FLEXASD_VERSION_LOW))
            {
                //calibrations for "first" calibration banks of FlexASD40/80
                UInt32 mask = 0xFFFFFFFF;
                // The calibration ID is built from deviceIdToUseWhenAllFF with its low nibble
                // cleared, plus a voltage code in that nibble. When ID_read is all ones, only bits
                // 4..12 are kept: for example, 0x2A37 & 0x1FF0 gives 0x0A30, and the voltage
                // constant is added to that.
                if ((ID_read & mask) == mask)
                {
                    if(Program.main_form.GetDeviceType(ID_read) != DeviceType.FlexASD80)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_40V;
                    else
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_80V;
                }
                else
                {
                    if (Program.main_form.GetDeviceType(ID_read) != DeviceType.FlexASD80)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0xFFFFFFF0) + VOUT_40V;
                    else
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0xFFFFFFF0) + VOUT_80V;
                }

                // The page is set before Update_Defaults, which runs with this page in force. It
                // also makes GetDeviceType below classify ID_read by hardware bits rather than
                // forcing a second-bank type.
                currentWritePage = EEPROMPages.First;
                if (!calibration_upd_constant.Update_Defaults(CAN_ID_temp, serial_read, flex_asd_db_cal_ID))
                {
                    Show_and_Save_Log("All operations cancelled \r\n", true);
                    Clear_ProgressBar_InitVars();
                    return false;
                }
                if (Program.main_form.GetDeviceType(ID_read) != DeviceType.FlexASD80)
                    Show_and_Save_Log("Updated FlexASD 40V default and calibration data\r\n\r\n", true);
                else
                    Show_and_Save_Log("Updated FlexASD 80V default and calibration data\r\n\r\n", true);
                // Lets the UI repaint the log between the two banks, which can each take a while.
                Application.DoEvents();

                //calibrations for "second" calibration banks of FlexASD60x/55x/160x
                currentWritePage = EEPROMPages.Second;                
                // At this point currentWritePage is Second, so in master mode GetDeviceType
                // returns one of the second-bank types picked only by the low nibble of ID_read:
                // VOUT_160V or VOUT_55V select those, and anything else maps to the 60V type. Both
                // branches below compute the ID from the 0x1FF0 mask.
                if ((ID_read & mask) == mask)
                {
                    if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD60)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_60V;
                    else if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD55)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_55V;
                    else
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_160V;
                }
                else
                {
                    if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD60)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_60V;
                    else if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD55)
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_55V;
                    else
                        flex_asd_db_cal_ID = (deviceIdToUseWhenAllFF & 0x1FF0) + VOUT_160V;
                }

                // The second bank is written only if the first succeeded. currentWritePage stays
                // Second after this method returns, and GetDeviceType keeps reading it until other
                // code sets it back.
                if (!calibration_upd_constant.Update_Defaults(CAN_ID_temp, serial_read, flex_asd_db_cal_ID))
                {
                    Show_and_Save_Log("All operations cancelled \r\n", true);
                    Clear_ProgressBar_InitVars();
                    return false;
                }

                if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD60)
                    Show_and_Save_Log("Updated FlexASD 60V default and calibration data\r\n\r\n", true);
                else if (Program.main_form.GetDeviceType(ID_read) == DeviceType.FlexASD55)
                    Show_and_Save_Log("Updated FlexASD 55V default and calibration data\r\n\r\n", true);
                else
                    Show_and_Save_Log("Updated FlexASD 160V default and calibration data\r\n\r\n", true);
                Application.DoEvents();
            }
            else
            {
                // Devices outside the two-bank case use ID_read directly as the calibration ID,
                // with no voltage adjustment.
                if (!calibration_upd_constant.Update_Defaults(CAN_ID_temp, serial_read, ID_read))
                {
                    Show_and_Save_Log("All operations cancelled \r\n", true);
                    Clear_ProgressBar_InitVars();
                    return false;
                }
            }
            Show_and_Save_Log("***** Updating default and calibration constants complete *****\r\n", true);

            return true;
        }

        /// <summary>
        /// Asks the device to reload factory defaults by writing a request word through command 28,
        /// then polls command 27 until its low 16 bits read 0x1111. It then writes zero to clear
        /// the request, again checked through command 27. Only the load result decides the return
        /// value; a failed clear is only logged.
        /// </summary>
        private Boolean Send_Load_Factory_Default_ModBus(Int32 CAN_ID_temp)
        {
            Int32 data;
            Int32 c1;
            Int32 c2;
            Int32 i;
            Boolean err;
            Int32 att_read = 10;
 
            c1 = 0x1;
            c2 = 0x1B;
            data = 0x9ABC;
            // The packed word puts c1 in bits 0..15, c2 in bits 16..31 and data in bits 32..63.
            // Here that gives 0x00009ABC_001B0001.
            data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
            // The write is sent without waiting for a reply and its return is ignored. The 100 ms
            // sleep gives the device time before the first read-back.
            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
            System.Threading.Thread.Sleep(100);

            Show_and_Save_Log("\r\nLoad Modbus factory default values (rewrite EEPROM), command sent to Address_ID: " + string.Format("0x{0:X3}", CAN_ID_temp) + "\r\n", show_debug_messages);

            i = 0;
            err = true;
            Int32 ok = 0x1111;

            // Up to 10 reads. A reply that is not yet 0x1111 counts as a failed try and re-sends
            // the request, while no reply counts as a try without re-sending.
            while (i < att_read && err)
            {
                c1 = 0x1;
                c2 = 0x1B;
                data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16);
                if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 27, 1, data_out[0], null, RPDO1, CAN_ID_temp, 27, 1, data_in))
                {
                    // Only the low 16 bits of the reply are compared. Any other value, including
                    // 0, means the load has not been confirmed.
                    if ((Int64)(data_in[0] & 0xFFFF) != ok)
                    {
                        i++;
                        if (i < att_read)
                        {
                            if (i <= 1) Show_and_Save_Log("The master did not load Modbus factory defaults, retrying...\r\n", show_debug_messages);
                            System.Threading.Thread.Sleep(250);
                            
                            // The request is re-sent inside the retry, so a device that missed the
                            // first write gets it again before the next read-back.
                            data = 0x9ABC;
                            data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
                            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        err = false;
                        Show_and_Save_Log("Modbus factory defaults OK.\r\n", show_debug_messages);

                        // i is reused as the counter for the clearing stage. A failed clear is
                        // only logged; the overall result below rests on err, so it is still
                        // true whenever loading itself succeeded.
                        i = 0;
                        Boolean err_for_clean = true;

                        while (i < att_read && err_for_clean)
                        {
                            // The value written for the clear is zero, so the read-back passes
                            // once its low 16 bits return to 0.
                            data = 0x0000;
                            data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
                            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
                            System.Threading.Thread.Sleep(20);
                            if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 27, 1, data_out[0], null, RPDO1, CAN_ID_temp, 27, 1, data_in))
                            {
                                if ((data_in[0] & 0xFFFF) != 0)
                                {
                                    i++;
                                    if (i < att_read) System.Threading.Thread.Sleep(250);
                                }
                                else
                                {
                                    err_for_clean = false;
                                }
                            }
                            else
                            {
                                i++;
                                if (i < att_read) System.Threading.Thread.Sleep(250);
                            }
                        }
                        // i reaches 10 only when every clear attempt failed, so this message marks
                        // that the clear never took effect.
                        if (i >= att_read) 
                        {
                            Show_and_Save_Log("It was not possible to clear the MB save_defaults register\r\n", show_debug_messages);
                        }
                    }
                }
                else
                {
                    i++;
                    if (i < att_read)
                    {
                        if (i <= 1) Show_and_Save_Log("No answer to read MB save_defaults register, retrying...\r\n", show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }
            // err is still true only when no read-back matched within the 10 tries.
            if (err)
            {
                Show_and_Save_Log("The load Modbus factory defaults failed (attempts: " + System.Convert.ToString(att_read) + ") \r\n", true);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Same write, poll and clear sequence as Send_Load_Factory_Default_ModBus, but with
        /// request 0x5678 and a 20 ms first settle. The expected read-back depends on
        /// master_active_version.
        /// </summary>
        private Boolean Send_Load_Default_ModBus(Int32 CAN_ID_temp)
        {
            Int32 data;
            Int32 c1;
            Int32 c2;
            Int32 i;
            Boolean err;
            Int32 att_read = 10;

            c1 = 0x1;
            c2 = 0x1B;
            data = 0x5678;
            data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
            System.Threading.Thread.Sleep(20);

            Show_and_Save_Log("\r\nLoad Modbus default values from EEPROM, command sent to Address_ID: " + string.Format("0x{0:X3}", CAN_ID_temp) + "\r\n", show_debug_messages);
            
            i = 0;
            err = true;
            // Below version 1340 a successful load is confirmed by the register reading 0. From
            // 1340 up it must read 4369, which is 0x1111, the same value the factory-default load
            // expects.
            Int32 ok = 0;
            if (master_active_version >= 1340)
                ok = 4369;
            while (i < att_read && err)
            {
                c1 = 0x1;
                c2 = 0x1B;
                data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16);
                if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 27, 1, data_out[0], null, RPDO1, CAN_ID_temp, 27, 1, data_in))
                {
                    if ((Int64)(data_in[0] & 0xFFFF) != ok)
                    {
                        i++;
                        if (i < att_read)
                        {
                            if (i <= 1)
                            {
                                Show_and_Save_Log("The master did not load Modbus defaults, retrying...\r\n", show_debug_messages);
                            }
                            System.Threading.Thread.Sleep(250);
                            data = 0x5678;
                            data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
                            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        err = false;
                        Show_and_Save_Log("Modbus defaults loaded OK.\r\n", show_debug_messages);

                        // The clear step runs only for version 1340 and up. On older masters the
                        // register already reads 0 on success, so there is nothing to clear.
                        if (master_active_version >= 1340)
                        {
                            i = 0;
                            Boolean err_for_clean = true;
                            while (i < att_read && err_for_clean)
                            {
                                data = 0x0000;
                                data_out[0] = (UInt64)c1 + (UInt64)((c2) << 16) + ((UInt64)(data) << 32);
                                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 28, 1, data_out[0], null, RPDO1, CAN_ID_temp, 28, 0, null);
                                System.Threading.Thread.Sleep(20);
                                if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 27, 1, data_out[0], null, RPDO1, CAN_ID_temp, 27, 1, data_in))
                                {
                                    if ((data_in[0] & 0xFFFF) != 0)
                                    {
                                        i++;
                                        if (i < att_read) System.Threading.Thread.Sleep(250);
                                    }
                                    else
                                    {
                                        err_for_clean = false;
                                    }
                                }
                                else
                                {
                                    i++;
                                    if (i < att_read) System.Threading.Thread.Sleep(250);
                                }
                            }
                            if (i >= att_read)
                            {
                                Show_and_Save_Log("It was not possible to clear the MB save_defaults register\r\n", show_debug_messages);
                            }
                        }
                    }   
                }
                else
                {
                    i++;
                    if (i < att_read)
                    {
                        if (i <= 1) Show_and_Save_Log("No answer to read MB save_defaults register, retrying...\r\n", show_debug_messages);
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }
            if (err)
            {
                Show_and_Save_Log("The load Modbus defaults failed (attempts: " + System.Convert.ToString(att_read) + ") \r\n", true);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Sends the FDR erase (command 47 with value 12), waits 2.5 s, then checks status through
        /// command 47 with value 2. Up to 8 erase rounds are tried, each with up to 4 status reads.
        /// It returns true as soon as a status read has low 16 bits equal to 0.
        /// </summary>
        private Boolean Erase_FDR(Int32 CAN_ID_temp)
        {
            System.Threading.Thread.Sleep(20);

            Int32 cc = 0;
            Int32 attempts = 8;
            Boolean retry_erase = true;

            while (cc < attempts && retry_erase)
            {
                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 47, 1, 12, null, RPDO1, CAN_ID_temp, 47, 0, null);
                Show_and_Save_Log("\r\nErase FDR sent to CAN ID: " + CAN_ID_temp.ToString()+". Please wait for a few seconds...\r\n", show_debug_messages);
                Application.DoEvents();
                // The long fixed wait comes before any status read. With 8 rounds, the sleeps
                // alone can exceed 20 s before the method reports failure.
                System.Threading.Thread.Sleep(2500);

                Int32 att_read = 4;
                Int32 i = 0;
                Boolean err_read_sector_d = true;
                while (i < att_read && err_read_sector_d)
                {   
                    // A status reply ends the inner loop whether it is zero or not. Only a missing
                    // reply is retried here, after 250 ms.
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 47, 1, 2, null, RPDO1, CAN_ID_temp, 47, 1, data_in))
                    {
                        if ((data_in[0] & 0xFFFF) == 0)
                        {
                            Show_and_Save_Log("Erase FDR OK\r\n", show_debug_messages);
                            err_read_sector_d = false;
                            retry_erase = false;
                        }
                        else
                        {
                            // A nonzero status is taken as "not erased yet". The inner loop stops
                            // and the outer loop sends the erase again.
                            err_read_sector_d = false;
                        }
                    }

                    if (err_read_sector_d)
                    {
                        i++;
                        if (i < att_read)
                        {
                            if (i <= 1) Show_and_Save_Log("Retrying to read header FDR...\r\n", show_debug_messages);
                            System.Threading.Thread.Sleep(250);
                        }
                    } 
                }
                if (retry_erase)
                {
                    cc++;
                    if (cc <= 1) Show_and_Save_Log("Retrying to erase FDR...\r\n", show_debug_messages);
                }                
            }
            // cc reaches attempts only when every round ended without a zero status, so this is
            // the only failure path.
            if (cc >= attempts)
            {
                Show_and_Save_Log("Erase FDR fail (attemts:" + System.Convert.ToString(attempts) + ").\r\n", true);
                return false;
            }
            else 
                return true;
        }

        /// <summary>
        /// Older erase sequence: it sends the same erase request, then waits for a command 0x30
        /// reply below 10, followed by two command 49 replies that both equal 0, all within one
        /// try. Up to 15 erase rounds are made with 2 checking tries each, and there is only a 100
        /// ms wait after each erase.
        /// </summary>
        private Boolean Old_Erase_FDR(Int32 CAN_ID_temp)
        {
            System.Threading.Thread.Sleep(20);

            Int32 cc = 0;                               // Number of tryings.
            Int32 attempts = 15;                        // max number of tryings.
            Boolean retry_erase = true;

            while (cc < attempts && retry_erase)
            {
                Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 47, 1, 12, null, RPDO1, CAN_ID_temp, 47, 0, null);
                Show_and_Save_Log("\r\nErase FDR sent\r\n", show_debug_messages);
                System.Threading.Thread.Sleep(100);

                Int32 att_read = 2;
                Int32 i = 0;
                Boolean err_read_sector_d = true;
                while (i < att_read && err_read_sector_d)
                {
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 0x30, 1, 0x0, null, RPDO1, CAN_ID_temp, 0x30, 1, data_in))
                    {
                        // The whole 64-bit reply is compared, not a masked part. Any reply of 10
                        // or more fails this try.
                        if (data_in[0] < 10)
                        {
                            // The two command 49 reads must both return 0 in a row; a single zero
                            // is not enough.
                            if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 49, 1, 0x0, null, RPDO1, CAN_ID_temp, 49, 1, data_in))
                            {
                                if (data_in[0] == 0)
                                {
                                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, 49, 1, 0x0, null, RPDO1, CAN_ID_temp, 49, 1, data_in))
                                    {
                                        if (data_in[0] == 0)
                                        {
                                            Show_and_Save_Log("Erase FDR OK\r\n", show_debug_messages);
                                            err_read_sector_d = false;
                                            retry_erase = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (err_read_sector_d)
                    {
                        i++;
                        if (i < att_read)
                        {
                            if (i <= 1) Show_and_Save_Log("Retrying to read header FDR...\r\n", show_debug_messages);
                            System.Threading.Thread.Sleep(250);
                        }
                    }
                }
                if (retry_erase)
                {
                    cc++;
                    if (cc <= 1) Show_and_Save_Log("Retrying to erase FDR...\r\n", show_debug_messages);
                }
            }
            if (cc >= attempts)
            {
                Show_and_Save_Log("Erase FDR fail (attemts:" + System.Convert.ToString(attempts) + ").\r\n", true);
                return false;
            }
            else  return true;
        }

        /// <summary>
        /// Precondition: text should end in "\r\n". The file copy drops the last two characters, so
        /// text shorter than two characters makes Substring throw. The text box always gets the
        /// full text, but only when show_in_texbox is set; the file gets every message.
        /// </summary>
        public void Show_and_Save_Log(String text, Boolean show_in_texbox)
        {
            if (show_in_texbox)
            {
                // This appends by rebuilding the whole Text string on each call, so cost grows
                // with the length of the log shown.
                source.Text = source.Text + text;
            }
            
            // A path starting with a backslash resolves against the root of the current drive.
            // Load_Recovery_File changes the current directory, so if that folder is on a
            // different drive, logging follows it there.
            String Path_log = @"\temp\ASD LoadFirmware Tool\";

            // Determine whether the directory exists.
            if (!Directory.Exists(Path_log))
            {
                Directory.CreateDirectory(Path_log);
            }
            // The tracking folders are created only when the public folder is absent, and only if
            // the top tracking folder is missing. An existing top folder with missing subfolders
            // is left as it is.
            if (!public_folder_exists)
            {
                if (!Directory.Exists(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\"))
                {
                    Directory.CreateDirectory(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\");                    
                    Directory.CreateDirectory(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\masters\");
                    Directory.CreateDirectory(@"\temp\ASD LoadFirmware Tool\Firmware Tracking\modules\");
                }
            }

            DateTime date = DateTime.Now;

            // One file per day, named with the M-d-yyyy format, which uses no leading zeros. Every
            // call on the same day appends to the same file.
            string filename = Path_log + "LoadFirmware_" + date.ToString("M-d-yyyy") + ".txt";

            // A new daily file starts with a creation-time line before the first message is
            // appended.
            if (!File.Exists(filename))
            {
                using (StreamWriter sw = File.CreateText(filename))
                {
                    sw.WriteLine("File Created at: " + DateTime.Now.ToLongTimeString());
                }
            }
            using (StreamWriter sw = File.AppendText(filename))
            {
                sw.WriteLine(text.Substring(0, text.Length - 2));
                sw.Close();
            }

            // DoEvents lets the UI repaint during the long blocking loops that call this method.
            Application.DoEvents();
        }

        /// <summary>
        /// Shows the serial in the status bar with one display rule: if the fifth decimal digit is
        /// '0', it is shown as 'A'. For example, 123405678 is shown as 1234A5678. Serials of 4
        /// digits or fewer are shown unchanged.
        /// </summary>
        private void Apply_Format_SN_And_Show_Status(uint sn)
        {
            Char[] charArray = Convert.ToString(sn).ToCharArray();
            if (charArray.Length > 4)
            {
                if (charArray[4] == '0')
                    charArray[4] = 'A';
            }            
            string modified_sn = new string(charArray);
            toolStripStatus_SN_Label.Text = "S/N: " + modified_sn; //Show serial
        }

        /// <summary>
        /// Classifies a device ID by its hardware-type bits and its low nibble (the voltage code).
        /// Master IDs take their hardware field at bit 9 and module IDs at bit 6. Tests run in
        /// order and the first match wins. Unmatched IDs fall back to DeviceType.ASD.
        /// </summary>
        public DeviceType GetDeviceType(uint current_device_ID)
        {
            if(Master_radioButton.Checked)
            {
                // Besides the ID-based matches, currentWritePage == Second alone forces this
                // branch in master mode. While that page is set, every master ID becomes one of
                // these three types, whatever its hardware bits.
                if(((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 9) && (current_device_ID & 0xF) == VOUT_60V) 
                    || ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 9) && (current_device_ID & 0xF) == VOUT_160V) 
                        || ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 9) && (current_device_ID & 0xF) == VOUT_55V)
                        || currentWritePage == EEPROMPages.Second)
                {
                    // Inside this branch only the low nibble decides: VOUT_160V and VOUT_55V pick
                    // those types, and any other value, including VOUT_40V, gives the 60V type.
                    if((current_device_ID & 0xF) == VOUT_160V)
                        return DeviceType.FlexASD160;
                    else if ((current_device_ID & 0xF) == VOUT_55V)
                        return DeviceType.FlexASD55;
                    else
                        return DeviceType.FlexASD60;
                }

                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 9) && (current_device_ID & 0xF) == VOUT_40V)
                    return DeviceType.FlexASD40;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 9) && (current_device_ID & 0xF) == VOUT_40V)
                    return DeviceType.FlexASD40;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 9) && (current_device_ID & 0xF) == VOUT_80V)
                    return DeviceType.FlexASD80;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 9) || (current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 9)
                    || (current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 9))
                    return DeviceType.FlexASD;

                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 9) && (current_device_ID & 0xF) == VOUT_40V)
                    return DeviceType.ASD40;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 9) && (current_device_ID & 0xF) == VOUT_60V)
                    return DeviceType.ASD60;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 9) && (current_device_ID & 0xF) == VOUT_80V)
                    return DeviceType.ASD80;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 9) && (current_device_ID & 0xF) == VOUT_160V)
                    return DeviceType.ASD160;
                
                else
                    return DeviceType.ASD;
            }
            else
            {
                // Module IDs use MODULE_ID_HW_TYPE_MASK with a 6-bit shift, and currentWritePage
                // is not consulted. A newer-hardware ID whose voltage nibble matches none of the
                // listed pairs falls through to the generic type.
                if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 6) && (current_device_ID & 0xF) == VOUT_60V)
                {                    
                    return DeviceType.FlexASD60;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 6) && (current_device_ID & 0xF) == VOUT_40V)
                {
                    return DeviceType.FlexASD40;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 6) && (current_device_ID & 0xF) == VOUT_80V)
                {
                    return DeviceType.FlexASD80;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 6) && (current_device_ID & 0xF) == VOUT_160V)
                {
                    return DeviceType.FlexASD160;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 6) && (current_device_ID & 0xF) == VOUT_55V)
                {
                    return DeviceType.FlexASD55;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 6) && (current_device_ID & 0xF) == VOUT_40V)
                {
                    return DeviceType.FlexASD40;
                }
                else if ((current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_60 << 6) 
                    || (current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD80_160 << 6) 
                    || (current_device_ID & MODULE_ID_HW_TYPE_MASK) == (HW_ID_FLEX_ASD40_55 << 6))
                {
                    return DeviceType.FlexASD;
                }

                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 6) && (current_device_ID & 0xF) == VOUT_40V)
                    return DeviceType.ASD40;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 6) && (current_device_ID & 0xF) == VOUT_60V)
                    return DeviceType.ASD60;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 6) && (current_device_ID & 0xF) == VOUT_80V)
                    return DeviceType.ASD80;
                else if ((current_device_ID & MASTER_ID_HW_TYPE_MASK) == (HW_ID_ASD << 6) && (current_device_ID & 0xF) == VOUT_160V)
                    return DeviceType.ASD160;

                else
                    return DeviceType.ASD;  //Device Type Not detected
            }
        }

        /// <summary>
        /// Flashes a special image from the Special folder to recover the device, restarts and
        /// resets it, and then reloads the normal firmware image so the caller can retry the real
        /// update. True means the device is ready for that retry, not that the update is done.
        /// CAN_ID_temp is restored to its entry value before returning true.
        /// </summary>
        private Boolean Load_Recovery_File(ref Int32 CAN_ID_temp, Int32 previus_protocol_temp, byte previus_slave_address_temp, Int32 index_device_temp )
        {
            Show_and_Save_Log("\r\nLoading special firmware to erase sector D and F \r\n \r\n", true);
            Clear_ProgressBar_InitVars();

            if (Master_radioButton.Checked)
            {   
                // The file name is built from the Special folder plus the main file name with the
                // ".a00" extension. flag_file_ready stays false while the archives are processed.
                openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Master Special\\";
                openFileDialog1.FileName = System.String.Concat(System.String.Concat(openFileDialog1.InitialDirectory, "\\", master_main_file_name), ".a00");
                flag_file_ready = false;

                // The current directory is set to the folder part of FileName, found by stripping
                // SafeFileName, before the archive processing calls run.
                Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                ProcessProgramArchive();
                ProcessDataArchive();
                flag_file_ready = true;
            }
            else
            {
                openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Module Special\\"; 
                openFileDialog1.FileName = System.String.Concat(System.String.Concat(openFileDialog1.InitialDirectory,"\\",module_main_file_name),".a00");
                flag_file_ready = false;

                Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                ProcessProgramArchive();
                ProcessDataArchive();
                flag_file_ready = true;
            }

            // Progress and time estimates are reset for the special image before sending it, and
            // again later for the normal image.
            Estimate_Total_Time_Init();

            // Starting_Device_After_Update may change CAN_ID_temp through ref. The entry value is
            // kept so the caller gets the original ID back.
            Int32 entry_CAN_ID = CAN_ID_temp;
            if (Send_Program(CAN_ID_temp))
            {
                Int32 start_result = Starting_Device_After_Update(previus_protocol_temp, previus_slave_address_temp, ref CAN_ID_temp, index_device_temp);
                // Negative start results abort. Since 2 is not negative, the start_result!=2 part is
                // always true here.
                if (start_result < 0 && (start_result!=2 || public_folder_exists==false))
                {
                    Show_Error_After_Starting_Device(start_result);
                    return false;
                }
                else
                {
                    //Send Reset Command.
                    System.Threading.Thread.Sleep(20);
                    // The reset uses the ID as it was after the restart, which may differ from the
                    // entry ID.
                    Send_Reset(CAN_ID_temp,TIME_AFTER_RESET);
                    Clear_Buffer_Communications();
                    Show_and_Save_Log("\r\nRetrying update new firmware\r\n \r\n", true);

                    if (Master_radioButton.Checked)
                    {
                        // A master at ID 0xFF is addressed as Modbus slave 1 for the retry.
                        if (CAN_ID_temp == 0xFF) 
                        {
                            SlaveModBusAddress = 1;
                        }
                        
                        openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Master Firmware\\"; 
                        openFileDialog1.FileName = System.String.Concat(System.String.Concat(openFileDialog1.InitialDirectory,"\\",master_main_file_name),".a00");
                        flag_file_ready=false;

                        Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                        ProcessProgramArchive();
                        ProcessDataArchive();
                        flag_file_ready=true;
                    }
                    else
                    {
                        
                        openFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Module Firmware\\";
                        openFileDialog1.FileName = System.String.Concat(System.String.Concat(openFileDialog1.InitialDirectory, "\\",module_main_file_name),".a00");
                        flag_file_ready=false;

                        Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
                        ProcessProgramArchive();
                        ProcessDataArchive();
                        flag_file_ready=true;
                    }
                    Estimate_Total_Time_Init();
                    // The caller's ID is restored only on this success path. On the failure paths
                    // CAN_ID_temp keeps whatever the restart left in it.
                    CAN_ID_temp = entry_CAN_ID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Computes a CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001, the CRC
        /// used by Modbus RTU. It runs over length16 16-bit words, feeding each word high byte
        /// first, then low byte. length16 of 0 returns 0xFFFF.
        /// </summary>
        private unsafe UInt16 CalculateCRC_data16(UInt16* ptrdata, int length16)
        {
            UInt16 crc = 0xFFFF;
            int i;
            int j;

            // Two bytes are fed per word, so the loop runs length16 * 2 times and the pointer
            // advances only after the low byte.
            Int32 length8 = length16 * 2;
            for (j = 0; j < length8; j++)
            {

                byte N8bits;
                if (j % 2 == 0) //even number
                {
                    // Even steps take the high byte of the current word without moving the
                    // pointer.
                    N8bits = (byte)((*ptrdata >> 8) & 0x00FF);
                    
                }
                else // odd number
                {
                    // Odd steps take the low byte and then advance to the next word.
                    N8bits = (byte)(*ptrdata++ & 0x00FF);                    
                }
                
                crc = (UInt16)(crc ^ N8bits);
                for (i = 0; i < 8; i++)
                {
                    // The inner while shifts out runs of zero low bits and advances the same
                    // counter i as the for loop, so each of the 8 bits is still handled exactly
                    // once.
                    while (((crc & 1) == 0) && (i < 8))
                    {
                        crc = (UInt16)(crc >> 1);
                        i++;
                    }
                    if (i < 8)
                    {
                        crc = (UInt16)(crc >> 1);
                        // Reached only when the low bit was 1: shift and then XOR with the
                        // polynomial, the standard reflected step.
                        crc = (UInt16)(crc ^ 0xA001);
                    }
                }
            }

            return crc;
        }

        /// <summary>
        /// Writes the requested interface mode to address 0x102 of the device at 0xFF, switches
        /// protocol to match, then reads the address back. It returns true only when the read-back
        /// equals the requested value. On a mismatch, protocol is set to the raw mode number; on no
        /// reply it keeps the switched value.
        /// </summary>
        private Boolean ChangeInterfaceMode(string mode)
        {
            Int32 mode_address = 0x102;

            Int32 requested_mode;
            
            // Any string other than "Modbus-TCP", including null, requests mode 1.
            if (mode == "Modbus-TCP")
                requested_mode = 2;
            else
                requested_mode = 1;

            cmd = 20;
            
            // The address goes in the low 32 bits and the mode in the high 32 bits: for mode 2
            // this is 0x00000002_00000102.
            data_out[0] = (UInt64)mode_address + ((UInt64)((requested_mode) & 0xffffffff) << 32);
            Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, 0xff, cmd, 1, data_out[0], null, RPDO1, 0xff, cmd, 0, null);
            System.Threading.Thread.Sleep(20);
            if (requested_mode == 2)
            {
                // The protocol is switched before the read-back, so the read goes out on the new
                // link. Each mode maps one pair of protocol constants to its counterpart.
                if (protocol == PROTOCOLO_MOD_RS232) protocol = PROTOCOLO_RS232_NOASD_DIRECT; else protocol = PROTOCOLO_STANDARD_CANU2;
            }
            else
            {
                if (protocol == PROTOCOLO_RS232_NOASD_DIRECT) protocol = PROTOCOLO_MOD_RS232; else protocol = PROTOCOLO_CAN_NATIVE;
            }

            cmd = 22;
            data_out[0] = (UInt64)mode_address;
           
            // The read-back passes 4 as the first argument instead of COB_SERIAL_DEVICE_CMD, and
            // cmd is left at 22 after this call.
            if (Send_Command(4, TPDO1, 0xff, cmd, 1, data_out[0], null, RPDO1, 0xff, cmd, 1, data_in))
            {            
                if ((Int32)data_in[0] == requested_mode)
                {
                    return true;
                }
                else 
                {
                    // On a mismatched read-back, protocol gets the plain mode value 1 or 2 rather
                    // than one of the named protocol constants, and the method still returns
                    // false.
                    protocol = requested_mode;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the password dialog modally. A new form replaces form_password on every call.
        /// </summary>
        private Boolean Ask_For_PassWord()
        {
            form_password = new form_Password();

            // True only when the dialog closes with DialogResult.OK. Any other close result shows
            // a cancel message, logs it and returns false.
            if(form_password.ShowDialog() == DialogResult.OK)
            {
                return true;
            }
            else
            {
                MessageBox.Show("Operations Cancelled", "ASD Firmware Loader Message");
                Show_and_Save_Log("Operations cancelled, no right password for master SG-Compatible\r\n", show_debug_messages);
                return false;
            }

            
        }
    }
}
