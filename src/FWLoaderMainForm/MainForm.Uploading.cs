/*
 * Loads firmware data for upload and drives device updates over CAN or the other configured
 * protocols. ProcessDataArchive parses the text data file next to the selected program file into
 * up to four 16-bit word buffers with start addresses, and reads a version word from them. The
 * manual range updates and the automatic start take each device through serial read, reset,
 * silencing of the others, Send_Program and a restart. In that restart
 * Starting_Device_After_Update restores protocol and address, may rewrite serial and device ID,
 * finds the device again and logs a tracking entry. The shared devices_to_update array ends at an
 * entry with can_id 0 and carries per-device step flags that the status checks summarize.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;


namespace FWLoaderMainForm
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Parses the data archive in two passes over the same text file: the first sizes up to
		/// four sector buffers, the second fills them with 16-bit words, and a version word is then
		/// taken from them.
		/// </summary>
		private void ProcessDataArchive()
		{
			// generate the sectored archive for the flash data
			string fileNameData_hex = openFileDialog1.FileName.Substring(0,openFileDialog1.FileName.Length - 3) + "a10";
			// The data file name is the selected file name with its last three characters replaced
			// by "a10", so "fw.a00" becomes "fw.a10"; both passes read that file.
			FileInfo data_file = new FileInfo(fileNameData_hex);
            TextReader reader = data_file.OpenText();
			try
			{

			// length_words and length_line are fields, not locals; both passes reset them at every
			// sector header.
			length_words =0; // iterator of words in data processor
			length_line =0; 

			int iterator = 0;
			int index_words = 0;
			int sector=0;
			UInt32 address_temp = 0;
			// high_byte_next is not reset per line or per header, so in the second pass a byte
			// left over at the end of one data line pairs with the first byte of the next data
			// line.
			bool high_byte_next = true;
			string value, value_high, value_low;

			// sector length
			LengthData_Sectors = new UInt16[4];
			for(iterator=0;iterator<4;iterator++)
				LengthData_Sectors[iterator]=0;

			// First pass: only counts 16-bit words per sector so the buffers can be sized before
			// any value is stored.
			string line = reader.ReadLine();
			while (line != null)
			{
				if(line[0] == '$') //check for new sector
				{
					if(sector == 0) //find new sector
					{
						// A sector header is a line starting with '$' whose characters 2 to 7 are
						// a hex address; the first sector opens only on a header whose address
						// begins with the digit 3, and data before that is not stored.
						if(line[2] == '3') //temporal test
						{
							sector++;
							AddressData_Sector1 = Convert.ToUInt32(line.Substring(2,6),16);
							address_temp = Convert.ToUInt32(line.Substring(2,6),16);
						}
					}
					else if(sector >= 1 && address_temp < 0x3F2000) //new sector
					{
						// The address tested is that of the sector just finished, so a sector
						// starting at or above 0x3F2000 stops later headers from opening sectors,
						// and its own length is never stored and stays zero. Example: headers at
						// 0x3E8000 then 0x3EC000 close sector 1 with its word count and open
						// sector 2 at 0x3EC000.
						LengthData_Sectors[sector-1] = length_words;
						sector++;
						if(!about_form_flag && !init_version_flag)
							Show_and_Save_Log("Flash Data Section " + Convert.ToString(address_temp,16) + 
								"  Words: 0x" + Convert.ToString(length_words,16) + "\r\n",true);
						address_temp = Convert.ToUInt32(line.Substring(2,6),16);
						// Start addresses of sectors 2 to 4 are stored only below 0x3F6000; sector
						// 1 keeps the address it opened with.
						if(sector==2 && address_temp < 0x3F6000)
							AddressData_Sector2 = address_temp;
						if(sector==3 && address_temp < 0x3F6000)
							AddressData_Sector3 = address_temp;
						if(sector==4 && address_temp < 0x3F6000)
							AddressData_Sector4 = address_temp;
					}
					
					
					// Counters reset on every header, including headers that open no sector, so
					// data under them starts a fresh count.
					length_words =0;
					length_line =0;
					index_words =0;
					
				}
				// Data lines are all other lines longer than one character; lines of length one
				// are skipped.
				if(line[0] != '$' && line.Length != 1)
				{
					for(iterator = 0; iterator < line.Length; iterator++)
					{
						if(line[iterator] != ' ')
							length_line ++;
					}
					// Each word is four hex digits, so words are non-space characters divided by
					// four: "3A 01 FF 10" has 8 such characters and adds 2 words; a remainder
					// below four is dropped.
					if(length_line >=4)
						length_words = (UInt16) (length_words + Convert.ToUInt16(length_line / 4));
					length_line=0;
					
				}//END if(line[0] != '$')


				line = reader.ReadLine();
			}//END while (line != null)
			
			// The last open sector gets its length here because no later header closes it; the
			// same 0x3F2000 limit applies.
			if(sector >= 1 && address_temp < 0x3F2000)
			{
				LengthData_Sectors[sector-1] = length_words;
				if(!about_form_flag && !init_version_flag) 
					Show_and_Save_Log("Flash Data Section " + Convert.ToString(address_temp,16) + 
						"  Words: 0x" + Convert.ToString(length_words,16) + "\r\n",true);
			}
			reader.Close();
			//END First Calculations

			//Assign the sector length
			BufferData16_Sector1 = new UInt16[LengthData_Sectors[0]];
			// A sector that never opened keeps length zero and gets an empty buffer, which the
			// second pass checks before writing.
			BufferData16_Sector2 = new UInt16[LengthData_Sectors[1]];
			BufferData16_Sector3 = new UInt16[LengthData_Sectors[2]];
			BufferData16_Sector4 = new UInt16[LengthData_Sectors[3]];
	
			//now assign the sector files to be written to the Flexasd. 
			length_words =0;
			length_line =0; 
			sector = 0;
			index_words = 0;
			high_byte_next = true;
			// Second pass: reopens the file and repeats the sector detection, keeping the current
			// header in line_ant instead of a parsed address, then stores the words.
			reader = data_file.OpenText();
			line = reader.ReadLine();
			while (line != null)
			{
				if(line[0] == '$') //check for new sector
				{
					if(sector == 0) //find new sector
					{
						if(line[2] == '3') //temporal test
						{
							sector++;
							line_ant = line;
						}
					}
					else if(sector >= 1 && Convert.ToUInt32(line_ant.Substring(2,6),16) < 0x3F2000) //new sector
					{
						sector++;
						line_ant = line;
					}
					
					length_words =0;
					length_line =0;
					index_words =0;
					
				}
				if(line[0] != '$' && line.Length != 1)
				{
					for(iterator = 0; iterator < line.Length; iterator++)
					{
						if(line[iterator] != ' ')
							length_line ++;
					}
					if(length_line >=4)
						length_words = (UInt16) (length_words + Convert.ToUInt16(length_line / 4));
					
					value_low = "";
					value_high = "";
					// Bytes are two hex digits separated by one space, so byte i starts at
					// character 3*i; "3A 01 FF 10" is read at 0, 3, 6 and 9 and stored as 0x3A01
					// and 0xFF10, high byte first.
					for(iterator = 0; iterator < length_line / 2; iterator++)
					{
						value = line.Substring(iterator*2+iterator,2);
						if(high_byte_next)
						{
							value_high = value;
							high_byte_next =false;
						}
						else
						{
							value_low = value;
							value = value_high + value_low;
							// index_words restarts at zero on each header and indexes the current
							// sector's buffer; words arriving while sector is 0 or for a
							// zero-length sector are dropped.
							if(sector==1 && BufferData16_Sector1.Length > 0)
								BufferData16_Sector1[index_words++] = Convert.ToUInt16(value,16);
							else if(sector==2 && BufferData16_Sector2.Length > 0)
								BufferData16_Sector2[index_words++] = Convert.ToUInt16(value,16);
							else if(sector==3 && BufferData16_Sector3.Length > 0)
								BufferData16_Sector3[index_words++] = Convert.ToUInt16(value,16);
							else if(sector==4 && BufferData16_Sector4.Length > 0)
								BufferData16_Sector4[index_words++] = Convert.ToUInt16(value,16);
							high_byte_next = true;
						}
					}

					length_line=0;
				}//END if(line[0] != '$')

				line = reader.ReadLine();
			}//END while (line != null)

			// read version number to be loaded ---------------[revision software]

			version_temp=0;
			// The version is the first word of a non-empty sector starting at 0x3EC000; if several
			// sectors match, the last one checked wins.
			if(LengthData_Sectors[0]>0 && AddressData_Sector1 == 0x3EC000)
				version_temp = BufferData16_Sector1[0];
			if(LengthData_Sectors[1]>0 && AddressData_Sector2 == 0x3EC000)
				version_temp = BufferData16_Sector2[0];
			if(LengthData_Sectors[2]>0 && AddressData_Sector3 == 0x3EC000)
				version_temp = BufferData16_Sector3[0];
			if(LengthData_Sectors[3]>0 && AddressData_Sector4 == 0x3EC000)
				version_temp = BufferData16_Sector4[0];
			// The version is divided by 1000 and shown with three decimals, so a word of 2105
			// displays as "2.105"; nothing is shown for zero or when about_form_flag is set.
			if(version_temp > 0 && !about_form_flag)
			{
				if(Master_radioButton.Checked)
					Version_Master_textBox.Text = string.Format("{0:0.000}",(double)version_temp/1000);
				else if(Module_radioButton.Checked)
					Version_Module_textBox.Text = string.Format("{0:0.000}",(double)version_temp/1000);
			}
			}
			finally
			{
				// Closes whichever reader is current, also when parsing throws, for example on a
				// bad hex digit.
				reader.Close();
			}
		}//END void ProcessDataArchive()



		//Open CANUSB interface	------------------------------------------------------------------
		private void Open_CAN()
		{
			// Open CANUSB interface
			Directory.SetCurrentDirectory(Application.StartupPath);
			// Opens the CANUSB adapter with no adapter ID, bitrate string "250", acceptance code 0
			// and mask 0xFFFFFFFF; a zero handle means the open failed.
			handle = LAWICEL.canusb_Open(IntPtr.Zero,"250",0,0xFFFFFFFF,3);

			if (handle !=0 )
			{
				Show_and_Save_Log("Open CAN OK \r\n", show_debug_messages);
				// Timeouts are set only on a valid handle; a failure to set them is not logged.
				if(LAWICEL.canusb_SetTimeouts(handle, 100, 0) > 0)
				{
					Show_and_Save_Log("Set timeouts OK \r\n", show_debug_messages);
				}
			}
			else
			{
				Show_and_Save_Log("Failed to Open CANUSB \r\n", true);
			}
		}//END void Open_CAN()


		//Close CANUSB interface	-------------------------------------------------------------------------
		private void Close_CAN()
		{
			Directory.SetCurrentDirectory(Application.StartupPath);
			int result; 

			// Close CANUSB interface
			result = LAWICEL.canusb_Close(handle);
			// Only a result of 1 clears handle and interface_connected; on failure both keep their
			// values.
			if(1 == result)
			{
				Show_and_Save_Log("Closed CAN OK \r\n", true);
				handle = 0;
				interface_connected = false;
			}
			else
			{
				Show_and_Save_Log("Failed to Close CANUSB \r\n", true);
			}
		}//END void Close_CAN()


		//Flush CAN 
		public void Flush_CAN()
		{
			// Both flush helpers use the shared handle and differ only in the flag passed, 2 here
			// and 1 in Flush_CAN_DontWait.
			LAWICEL.canusb_Flush(handle,2);
		}//END void Flush_CAN()

		//Flush CAN Don't wait
		public void Flush_CAN_DontWait()
		{
			LAWICEL.canusb_Flush(handle,1);
		}//END void Flush_CAN_DontWait()

		//Update a Range of Masters ---------------------------------------------------------------------
		public void Update_Manual_Masters()
		{
			int CAN_ID_temp,can_id;
			// Both text boxes must hold integers, otherwise Convert.ToInt32 throws before any
			// device is touched.
			int InitCAN_ID = (Convert.ToInt32(InitCAN_IDtextBox.Text));
			int EndCAN_ID = (Convert.ToInt32(EndCAN_IDtextBox.Text));

			// The range is checked as device numbers 1 to MAX_NUMBER_OF_DEVICES before the master
			// offset is added.
			if(InitCAN_ID<=0 || EndCAN_ID > MAX_NUMBER_OF_DEVICES || InitCAN_ID>EndCAN_ID)
				return;

			// Masters sit above the module range: device numbers 1 to 3 become IDs 257 to 259 over
			// CAN, or 255 to 257 over the ethernet interface.
			if(Master_radioButton.Checked && ethernet_interface)
			{
				InitCAN_ID += 254;
				EndCAN_ID += 254;
			}
			else if(Master_radioButton.Checked)
			{
				InitCAN_ID += 256;
				EndCAN_ID += 256;
			}

			//Progress bar init process
			Estimate_Total_Time_Init();

			master_active_exist = false;

			// Broadcast is turned off with ID 255 once before the loop, followed by a 20 ms pause.
			Turn_Off_Broadcast(255);
			Thread.Sleep(20);

			Show_and_Save_Log("\r\n================ Manual master update starting ================\r\n", true);
			for (can_id=InitCAN_ID;can_id<=EndCAN_ID;can_id++)
			{

				// An incompatible device is only logged, and the loop moves to the next ID.
				if (!Check_FWVersion_HW_Compatibility (can_id, true))
				{
					Show_and_Save_Log("\r\nCAN ID: " + String.Format("0x{0:X3}",can_id)
						+ " skipping incompatible device and firmware update", true);
					//No compatibility, skip the update
				}
				else
				{

					//Clear Progress bar and timer
					Clear_ProgressBar_InitVars();
					toolStripStatus_DeviceOfTotal_Label.Text="Master " +  Convert.ToString(can_id - InitCAN_ID + 1) 
						+ " of " + Convert.ToString(EndCAN_ID - InitCAN_ID + 1);

					Show_and_Save_Log("\r\nStarting master Address_ID: " + String.Format("0x{0:X3}",can_id) + " uploading...\r\n", true);
					toolStripStatus_ID_Label.Text="ID: " +  String.Format("0x{0:X3}",can_id);
					Application.DoEvents();

					//Store the actual CAN_ID
					CAN_ID_temp = can_id;

					// Read_Serial_Device reports through the serial_read field; zero means no
					// answer and the ID is skipped.
					Read_Serial_Device(CAN_ID_temp, false);
					if (serial_read == 0)
					{	 
						Show_and_Save_Log("Address_ID = " + Convert.ToString(can_id) + " did not response\r\n", true);
						continue;
					}
					
					// change format and show connection status
					Apply_Format_SN_And_Show_Status(serial_read);

					Read_Firmware_Version(CAN_ID_temp);
					Thread.Sleep(10);
					// A reset is sent only to a device that reported a non-zero firmware version.
					if(FirmwareVersionRead != 0)
					{
						Send_Reset(CAN_ID_temp, TIME_AFTER_RESET);
						// Clean Buffers
						Clear_Buffer_Communications();
					}

					// ID 255 skips silencing the other devices.
					if(CAN_ID_temp!=255)
					{
						Silence_CAN_Devices_MainFirm(0,"master");
						Thread.Sleep(20);
					}

					//Send Main Firmware Upload Command  
					//Store the actual protocol
					previus_protocol=protocol;
					// Protocol and slave address are saved before
					// Change_ID_and_Protocol_After_Reset may change them, so
					// Starting_Device_After_Update can put them back.
					Byte previus_slave_address = SlaveModBusAddress;
					// if the device as in protocol search, change back to original 
					CAN_ID_temp = Change_ID_and_Protocol_After_Reset(CAN_ID_temp);
					// A zero ID ends the whole range, not just this device.
					if(CAN_ID_temp == 0)
						return;
					// Read Fixed firmware Version after Id confirmed
					Read_FirmwareFixed_Version(CAN_ID_temp);

					if(Send_Program(CAN_ID_temp))
					{
						//Beginning of the Main Firmware program execution

						int ret_val = Starting_Device_After_Update(previus_protocol, previus_slave_address, ref CAN_ID_temp, -1);
						if(ret_val<0)
						{
							// A negative result shows the error, re-enables listening and ends the
							// whole range; later devices are not updated.
							if(ret_val != 2 || !public_folder_exists)	// only return if there is no upgrade alternative
							{
								Show_Error_After_Starting_Device(ret_val);
								Thread.Sleep(10);
								Enable_Listen_CAN_Devices_MainFirm(0,"master");
								Thread.Sleep(10);
								return;
							}
						}

						Write_Flags_Fw_Update_Status(CAN_ID_temp, FLAG_FW_STATUS_1);
					}
					else
					{
						// A failed upload also ends the whole range once listening is re-enabled
						// and the status bar is cleared.
						Upload_Error();
						Thread.Sleep(10);
						Enable_Listen_CAN_Devices_MainFirm(0,"master");
						Thread.Sleep(10);
						//Clean Progress bar and timer
						Clear_ProgressBar_InitVars();
						toolStripStatus_DeviceOfTotal_Label.Text="";

						return;
					}

					Thread.Sleep(10);
					Enable_Listen_CAN_Devices_MainFirm(0,"master");
					Thread.Sleep(10);

					// The finish message and progress reset run once per updated device, inside
					// the loop.
					Show_and_Save_Log("\r\n================ Manual master firmware update finished ================\r\n", true);

					//Clean Progress bar and timer
					Clear_ProgressBar_InitVars();
					toolStripStatus_DeviceOfTotal_Label.Text="";
				}
				
			}//end for (can_id=InitCAN_ID;can_id<=EndCAN_ID;can_id++)
		}//END public void Update_Manual_Masters()


		//Update a Range of Modules ------------------------------------------------------------------
		public void Update_Manual_Modules()
		{
			// CAN_ID is set to 257 before any check, so it changes even when the range is
			// rejected.
			CAN_ID = 257; // default CAN_ID

			int can_id;
			int CAN_ID_temp;
			
			int InitCAN_ID = (Convert.ToInt32(InitCAN_IDtextBox.Text));
			int EndCAN_ID = (Convert.ToInt32(EndCAN_IDtextBox.Text));

			if(InitCAN_ID<=0 || EndCAN_ID > MAX_NUMBER_OF_DEVICES || InitCAN_ID>EndCAN_ID)
				return;

			//Progress bar init process
			Estimate_Total_Time_Init();

			master_active_exist = false;

			// Unlike the master update, broadcast is turned off using the first ID of the range.
			Turn_Off_Broadcast(InitCAN_ID);

			Show_and_Save_Log("\r\n================ Manual modules update starting ================\r\n", true);
			for (can_id=InitCAN_ID;can_id<=EndCAN_ID;can_id++)
			{
				//Compatibility Check
				if (!Check_FWVersion_HW_Compatibility (can_id, true))
				{
					Show_and_Save_Log("\r\nCAN ID: " + String.Format("0x{0:X3}",can_id)
						+ " skipping incompatible device and firmware update", true);
					//No compatibility, skip the update
				}
				else
				{

					//Clear Progress bar and timer
					Clear_ProgressBar_InitVars();

					Show_and_Save_Log("\r\nStarting module Address_ID: " + String.Format("0x{0:X3}",can_id) + " uploading...\r\n", true);
					toolStripStatus_DeviceOfTotal_Label.Text="Module " +  Convert.ToString(can_id - InitCAN_ID + 1) 
						+ " of " + Convert.ToString(EndCAN_ID - InitCAN_ID + 1);
					toolStripStatus_ID_Label.Text="ID: " +  String.Format("0x{0:X3}",can_id);
					Application.DoEvents();

					Read_Serial_Device(can_id, false);
					if (serial_read == 0)
					{	 
						Show_and_Save_Log("Address_ID = " + Convert.ToString(can_id) + " did not respond\r\n", true);
						continue;
					}

					// change format and show connection status
					Apply_Format_SN_And_Show_Status(serial_read);

					// Every responding module is reset whatever its firmware version, unlike the
					// master path.
					Read_Firmware_Version(can_id);

					// Send restart, going into boot again and leaving the protocol used for boot
					Send_Reset(can_id,TIME_AFTER_RESET);

					Silence_CAN_Devices_MainFirm(0,"module");
					Thread.Sleep(20);

					// If the master ISR cannot be disabled the method returns at once, skipping
					// EnableMaster_ISRCAN_0_Reset_Faults and the final log.
					if(!Enable_Disable_Master_ISR_CAN_0(false))
						return;

					// After the reset the module is found again by its serial among IDs 1 to 3;
					// zero means not found, and this module is skipped.
					CAN_ID_temp = Look_For_Serial_Between_Range(serial_read,1,3);
					if(CAN_ID_temp==0)
					{	 
						Show_and_Save_Log("Module was not found after reset \r\n", true);
					}
					else
					{
						// Read Fixed firmware Version
						Read_FirmwareFixed_Version(CAN_ID_temp);

						//Send Firmware Upload Command    
						if(Send_Program(CAN_ID_temp))
						{
							//Starting_Module_After_Update

							int ret_val = Starting_Module_After_Update(ref CAN_ID_temp,-1);
							// Any negative result is shown as an error; update status flags are
							// written only for non-negative results.
							if(ret_val<0 && (ret_val != 2 || !public_folder_exists))
							{
								Show_Error_After_Starting_Device(ret_val);
							}
							else
							{
								Write_Flags_Fw_Update_Status(CAN_ID_temp, FLAG_FW_STATUS_1);
							}
						}
						else
						{
							// A failed upload is reported and the loop goes on with the next
							// module, unlike the master range.
							Upload_Error();
						}
					}
					//Enable master ISR for module and disabled for the master
					Thread.Sleep(10);
					// Listening is re-enabled after each module, whether or not it was found or
					// updated.
					Enable_Listen_CAN_Devices_MainFirm(0,"module");//Always Module in this function
					Thread.Sleep(10);
				}
			}//END  for (can_id=InitCAN_ID;can_id<=EndCAN_ID;can_id++)

			// Enable master ISR risk of module faults
			EnableMaster_ISRCAN_0_Reset_Faults();


			Show_and_Save_Log("\r\n================ Manual modules firmware update finished ================\r\n", true);

			//Clean Progress bar and timer
			Clear_ProgressBar_InitVars();
			toolStripStatus_DeviceOfTotal_Label.Text="";
		}//END public void Update_Manual_Modules()

		//Start Auto uploading procedure ----------------------------------------------------------

		private void Start_Automatic_Uploading()
		{
			// The selected file must be named exactly after the main firmware with the .a00
			// extension, otherwise nothing starts.
			if(Master_radioButton.Checked)
			{
				if(fileName.Text != master_main_file_name + ".a00")
				{
					MessageBox.Show("The selected file is not a master firmware file: " 
						+ master_main_file_name + ".out", "ASD Firmware Loader Message");
					return;
				}
				// flag_upd_active_master is cleared before the master update;
				// Starting_Device_After_Update reads it when deciding whether to restore
				// SlaveModBusAddress_Orig.
				flag_upd_active_master=false;
				// Update the firmware
				Start_Update_Devices();
				// After a master update, any module below last_version_module or with one of the
				// low three status flags set leads to a prompt; with a public folder present there
				// is no prompt and no module update.
				if(!Check_VerAndStatus_Modules_Connected())
				{
					if (!public_folder_exists && MessageBox.Show("There are modules with old versions or incomplete calibration, proceed with modules update?",
						"ASD Firmware Loader Message", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
					{
						// Loads the module firmware files and runs a second update pass for the
						// modules.
						Read_Module_Code_And_Start();
					}
				}
			}
			else
			{
				if(fileName.Text != module_main_file_name + ".a00")
				{
					MessageBox.Show("The selected file is not a module firmware file (SSG_module.out)", "ASD Firmware Loader Message");
					return;
				}
				Start_Update_Devices();

			}
			//restore original interface mode
			if(protocol > 0 && master_active_version == 1343
				&& master_active_original_protocol != protocol)
			{
				if(!ChangeInterfaceMode("ModBus-RTU over TCP"))
				{
					Show_and_Save_Log("restoring original interface mode ModBus-RTU over TCP OK \r\n", show_debug_messages);
				}
				else
					Show_and_Save_Log("problem restoring original interface mode \r\n", show_debug_messages);
			}
			//clear status when update finished
			toolStripStatus_ID_Label.Text="";
			toolStripStatus_SN_Label.Text="";
			toolStripStatus_Op_Label.Text="";
			Application.DoEvents();
			Application.DoEvents();
			show_total_devices_status();
		}//Start_Automatic_Uploading()

		/// <summary>
		/// Summarizes the per-device step flags after an update, logging the failed steps, a
		/// success message, or hints when nothing was installed.
		/// </summary>
		private void show_total_devices_status()
		{
			bool new_firmware_installed = false;
			if(devices_to_update != null) // empty if Open_in_AutoMode not called
			{
				int num_devices = 0;
				string status = "";
				// The array is read up to the first entry with can_id 0, which marks its end.
				while(devices_to_update[num_devices].can_id != 0)
					num_devices++;
				for(int temp = 0;temp < num_devices;temp++) // check if any step failed
				{
					// A device counts as newly installed when exactly one of update skipped and
					// update done is set, for example done and not skipped.
					if(devices_to_update[temp].flag_update_skipped != devices_to_update[temp].flag_update_done)
						new_firmware_installed = true;
					if(!devices_to_update[temp].flag_update_done || !devices_to_update[temp].flag_calibration_done
						|| !devices_to_update[temp].flag_defaultMB_eraseFDR_done)
					{
						status += "device Address_ID: " + Convert.ToString(devices_to_update[temp].can_id) 
							+ "  Serial: " + Convert.ToString(devices_to_update[temp].serial_number)
							+ "  device_ID: " + Convert.ToString(devices_to_update[temp].device_id);
						// When step 1 failed only that step is named; otherwise steps 2 and 3 are
						// each reported if they failed.
						if(!devices_to_update[temp].flag_update_done)
							status += " Step 1 (FW update) failed";
						else
						{
							if(!devices_to_update[temp].flag_calibration_done)
								status += " Step 2 (Cal) failed";
							if(!devices_to_update[temp].flag_defaultMB_eraseFDR_done)
								status += " Step 3 (Erase FDR) failed";
						}
						status += "\r\n";
					}
				}
				if(status != "")
				{
					Show_and_Save_Log("\r\nThere are devices that not finished all update steps, please check: \r\n" + status, true);
					// In loop unit test mode a failure puts the loop button's text back to "Loop
					// Unit Test".
					if(loop_unit_test_flag)
						LoopUnit_Test_button.Text = "Loop Unit Test";
				}
				else
				{
					// Success needs at least one device and at least one new installation;
					// otherwise the no-update messages follow.
					if(num_devices > 0 && new_firmware_installed)
					{    Show_and_Save_Log("\r\nFirmware update OK\r\n", true);
						MessageBox.Show("Firmware update OK", "Firmware Update Status", 
							MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						// Without a public folder the hints are only logged; with one they are
						// also shown in a message box, and the device ID hint is worded
						// differently.
						if(!public_folder_exists)
						{
							string update_msg = "";
							Show_and_Save_Log("\r\nFirmware update wasn't necessary due to the same version number of the firmware between the source and target\r\n", true);
							if(checkBox_new_hwdID.Checked)
								update_msg += "No new or additional device(s) ID found or assigned\r\n";
							if(update_HW_constants_checkBox.Checked)
								update_msg += "No constant or default values updated\r\n";
							if(Erase_FDR_checkBox.Checked)
								update_msg += "No FDR erased\r\n";
							// The closing hint is added only when at least one checkbox produced a
							// line.
							if(update_msg != "")
								update_msg += "If necessary, use the individual steps or set [Update Any Version] option\r\n";
							if(update_msg != "")
							{
								Show_and_Save_Log(update_msg, true);
							}
						}
						else
						{
							string update_msg = "";
							Show_and_Save_Log("\r\nFirmware update wasn't necessary due to the same version number of the firmware between the source and target\r\n", true);
							if(checkBox_new_hwdID.Checked)
								update_msg += "No new device ID assigned\r\n";
							if(update_HW_constants_checkBox.Checked)
								update_msg += "No constant or default values updated\r\n";
							if(Erase_FDR_checkBox.Checked)
								update_msg += "No FDR erased\r\n";
							if(update_msg != "")
								update_msg += "If necessary, use the individual steps or set [Update Any Version] option\r\n";
							if(update_msg != "")
							{
								Show_and_Save_Log(update_msg, true);
								MessageBox.Show(update_msg, "Firmware Update Status", 
									MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// True only when every entry before the can_id 0 end marker has its update, calibration
		/// and erase flags set; an empty list returns true.
		/// </summary>
		private bool Check_All_Done()
		{
			int num_devices = 0;
			while(devices_to_update[num_devices].can_id != 0)
				num_devices++;
			for(int temp = 0;temp < num_devices;temp++) // check if any step failed
			{
				if(!devices_to_update[temp].flag_update_done || !devices_to_update[temp].flag_calibration_done
					|| !devices_to_update[temp].flag_defaultMB_eraseFDR_done)
					return false;
			}
			return true;
		}

		// check the firmware version in the connected modules
		private bool Check_VerAndStatus_Modules_Connected()
		{
			cmd=CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
			Show_and_Save_Log("\r\nChecking version and flags of the modules connected...\r\n", true);
			// Every ID from 1 to MAX_NUMBER_OF_DEVICES is queried; IDs that do not answer are
			// skipped, and the first outdated or flagged module returns false at once.
			for(int CAN_ID_temp=1;CAN_ID_temp<=MAX_NUMBER_OF_DEVICES;CAN_ID_temp++)
			{
				Thread.Sleep(10);
				if(Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, cmd, 1, 0, null,RPDO1, CAN_ID_temp, cmd, 1, data_in))
				{	// OK
					// The version sits in bits 32 to 47 of the first reply word: a reply of
					// 0x0000012C00000000 gives version 0x12C.
					UInt32 module_version = (UInt32)(data_in[0]>>32 & 0x0000FFFF);
					if(module_version < last_version_module)
					{
						return false;
					}
					// versions OK, check the flag status
					UInt32 flag_full = Read_Flags_Status(CAN_ID_temp);
					// Any of the three low flag bits set counts as an incomplete step: flags 0x4
					// return false, while 0x8 does not.
					if((flag_full & 7) != 0)
						return false;
				}
			}
			Show_and_Save_Log("Checking version and flags of the modules complete\r\n", true);
			return true;
		}

		// check the firmware version in the connected masters
		private bool Check_Version_Masters_Connected()
		{
			cmd=CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
			// Queries master IDs 257 to 272, 16 in all, and compares only the version, not the
			// status flags.
			for(int CAN_ID_temp=257;CAN_ID_temp<273;CAN_ID_temp++)
			{
				Thread.Sleep(10);
				if(Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, cmd, 1, 0, null,RPDO1, CAN_ID_temp, cmd, 1, data_in))
				{	// OK
					UInt32 master_version = (UInt32)(data_in[0]>>32 & 0x0000FFFF);
					if(master_version < last_version_master)
					{
						return false;
					}
				}
			}

			return true;
		}

		//auxiliary method to read module file and start
		private void Read_Module_Code_And_Start()
		{
			//open Module file to update
			Module_radioButton.Checked=true;
			// Points the file dialog at the module firmware folder under the application folder,
			// so ProcessDataArchive derives its .a10 name from this module file.
			openFileDialog1.InitialDirectory=Application.StartupPath + "\\Module Firmware\\";
			openFileDialog1.FileName=openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
			// flag_file_ready stays false while both archives are parsed and is set only after
			// both return; an exception leaves it false.
			flag_file_ready=false;
			// The working directory becomes the module file's folder, taken by cutting the file
			// name off the full path.
			Directory.SetCurrentDirectory
				(openFileDialog1.FileName.Substring
				(0,openFileDialog1.FileName.Length - openFileDialog1.SafeFileName.Length));
			ProcessProgramArchive();
			ProcessDataArchive();
			flag_file_ready=true;
			//update
			Start_Update_Devices();
		}//END Read_Module_Code_And_Start()

		private int Change_ID_and_Protocol_After_Reset(int CAN_ID_temp)
		{
			// With protocol 0 only the module case changes the ID, to 257; other IDs pass through
			// unchanged.
			if(protocol == 0) // only works in master and not in TCP mode
			{
				if(Module_radioButton.Checked)
					CAN_ID_temp = 257;
			}
			else if(CAN_ID_temp == 255)// if the device was in protocol search
			{
				SlaveModBusAddress = 1;//Prepare SlaveModBusAddress for silence all command
				// For ID 255 under RS232 the serial state is asked, and for protocols above 1 the
				// protocol is asked; a failed question returns 0, which makes
				// Update_Manual_Masters stop. Other protocols keep ID 255 and address 1.
				if(protocol == PROTOCOLO_MOD_RS232)
				{ 
					if(!ask_for_serial_state())
					{
						CAN_ID_temp = 0;
					}
				}
				//Else stay with the SlaveModBusAddress =1
				else if(protocol > 1)
				{
					if(!ask_for_protocol())
					{
						CAN_ID_temp = 0;
					}
				}
			}
			return CAN_ID_temp;
		}

		/// <summary>
		/// Finds a devices_to_update entry again after a reset by its stored serial: masters, whose
		/// can_id has bit 0x100 set as in 0x101, are looked for at 257 only, and modules at 1 to 3.
		/// </summary>
		private int Look_For_CAN_ID_After_Reset(int index_temp)
		{
			int CAN_ID_temp = 0;
			bool gave_up = false;
			int num_attempts = 0;
			int attempt_limit = 5; // locking for another 5 attempts
			while(CAN_ID_temp == 0 && !gave_up)
			{
				if((devices_to_update[index_temp].can_id & 0x100) != 0) // master
					CAN_ID_temp = Look_For_Serial_Between_Range(devices_to_update[index_temp].serial_number, 257, 257);
				else
					CAN_ID_temp = Look_For_Serial_Between_Range(devices_to_update[index_temp].serial_number, 1, 3);
				// if is not in the range search can_id stored in the device_to_update structure attempting communication
				if(CAN_ID_temp == 0) 
				{
					// When the serial search fails, the stored ID is tried directly: listening is
					// enabled for that serial and the version command is sent; a reply leads to a
					// reset and a second serial search.
					CAN_ID_temp = devices_to_update[index_temp].can_id;
					// this is required to get response
					Thread.Sleep(10);

					if((devices_to_update[index_temp].can_id & 0x100) != 0) // master
						Enable_Listen_CAN_Devices_MainFirm(devices_to_update[index_temp].serial_number, "master");
					else
						Enable_Listen_CAN_Devices_MainFirm(devices_to_update[index_temp].serial_number, "module");

					Thread.Sleep(10);

					//attempt communication for checking
					cmd=CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
					if(Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, CAN_ID_temp, cmd, 1, 0, null, RPDO1, CAN_ID_temp, cmd, 1, data_in))
					{
						// there was response, do a reset and wait
						Thread.Sleep(10);
						Send_Reset(CAN_ID_temp, TIME_AFTER_RESET);
						if((devices_to_update[index_temp].can_id & 0x100) != 0) // master
							CAN_ID_temp = Look_For_Serial_Between_Range(devices_to_update[index_temp].serial_number, 257, 257);
						else
							CAN_ID_temp = Look_For_Serial_Between_Range(devices_to_update[index_temp].serial_number, 1, 3);
					}
					else // no response
						CAN_ID_temp = 0;
					// no response yet
					if(CAN_ID_temp == 0)
					{
						// Failed rounds are counted and the fifth one gives up, so there are at
						// most four 500 ms waits, and the retry message is logged once.
						num_attempts++;
						if(num_attempts < attempt_limit) 
						{
							if(num_attempts <= 1)
								Show_and_Save_Log("Retrying searching after reset...\r\n", show_debug_messages);
							Thread.Sleep(500);
						}
						else // give up
							gave_up = true;
					}
				}
			}
			// Returns 0 after giving up, otherwise the ID where the serial answered.
			if(gave_up)
			{
				Show_and_Save_Log("It was not possible to find a Address_ID with the serial: " 
					+ Convert.ToString(devices_to_update[index_temp].serial_number)
					+ " after reset, attempts: " + Convert.ToString(attempt_limit) + "\r\n", true);
				return 0;
			}
			else
				return CAN_ID_temp;
		}
		//
		//
		private int Starting_Device_After_Update(int previus_protocol_temp,byte previus_slave_address, 
			ref int CAN_ID_temp, int index_device)
		{
			// Result codes: 1 found and version read; -1 not found after restart or an exception;
			// -2 no device without serial or device ID found; -3 identity not restored; -4
			// protocol question failed; -5 version read as zero; -6 unit not turned off; -7 master
			// ISR not enabled.
			try
			{
				if(devices_to_update != null && index_device >= 0) // filled
				{
					// For a master entry at 255 or 257 without flag_main_fixed,
					// master_active_version is set to last_version_master.
					if((devices_to_update[index_device].can_id == 255 || devices_to_update[index_device].can_id == 257)
						&& !devices_to_update[index_device].flag_main_fixed)
						master_active_version = (UInt32)last_version_master; // double check in case the file is older than than the devices
				}

				// For a module update with an active master, the master ISR is enabled again
				// before the restart.
				if(Module_radioButton.Checked && master_active_exist) // a module
				{
					//return to normal (the silence for all work during uploading)
					if(!Enable_Disable_Master_ISR_CAN_0(true))
					{
						return -7;
					}
				}

				Show_and_Save_Log(string.Format("\r\nAddress ID: 0x{0:X3}",CAN_ID_temp) + " restarting signal sent...\r\n", true);
				// The restart goes out before protocol and slave address are put back, so it uses
				// the settings of the upload.
				Send_Restart(CAN_ID_temp, TIME_FOR_BOOTING);
				if(protocol == 0 && CAN_ID_temp == 257)
					Enable_Listen_CAN_Devices_MainFirm(0,"master");
				//Return original protocol after the update
				if(previus_protocol_temp!=protocol)
				{
					protocol = previus_protocol_temp;
				}
				//Return original SlaveModBusAddress after the update
				if(previus_slave_address!=SlaveModBusAddress)
				{
					SlaveModBusAddress = previus_slave_address;
				}
				if(index_device >= 0) // only works if the update was started with the start_update button
				{
					// When the update was started for the active master and its main part is
					// fixed, the original slave address is restored, and for protocols above 1 the
					// protocol is asked again.
					if(flag_upd_active_master && devices_to_update[index_device].flag_main_fixed)
					{
						// set back to the original address to begin searching the device
						SlaveModBusAddress = SlaveModBusAddress_Orig;
						if(protocol > 1)
						{
							if(!ask_for_protocol())
								return -4;
						}
					}
				}
				bool search_device;
				// The serial or device ID counts as missing when it is all ones, or zero when the
				// public folder exists or the main part is fixed; then the device is searched for
				// and its identity rewritten. A manual run has no device entry, so only its serial counts.
				if(!public_folder_exists && (index_device < 0 || !devices_to_update[index_device].flag_main_fixed))
					search_device = serial_read == 0xFFFFFFFF || (index_device >= 0 && devices_to_update[index_device].device_id == 0xFFFFFFFF && !checkBox_new_hwdID.Checked);
				else
					search_device = serial_read == 0 || (index_device >= 0 && devices_to_update[index_device].device_id == 0 && !checkBox_new_hwdID.Checked);
				if(search_device)
				{
					// ID 255 is kept as it is; other IDs are replaced by a search for a device
					// without serial or device ID, among 257 to 272 for masters or 1 to
					// MAX_NUMBER_OF_DEVICES for modules.
					if(CAN_ID_temp != 255)
					{
						if(Master_radioButton.Checked)
							CAN_ID_temp = Searching_Device_Without_Serial_or_DeviceID(257,272);
						else
							CAN_ID_temp = Searching_Device_Without_Serial_or_DeviceID(1,MAX_NUMBER_OF_DEVICES);
						if(CAN_ID_temp == 0)
							return -2;
					}

					if(index_device >= 0)
					{
						// The identity comes from the device entry when its serial and device ID
						// are not all ones, otherwise from EEPROM, and last from the manual entry
						// form; the EEPROM and form paths fail only when both serial_read and
						// ID_read are zero.
						if(devices_to_update[index_device].serial_number != 0xFFFFFFFF && devices_to_update[index_device].device_id != 0xFFFFFFFF)
						{
							Show_and_Save_Log("Reading serial number and device_id from device array...\r\n", true);
							// recover serial number and write prior to reset so the reset is made after everything is done
							if(protocol_1_in_tcp)
								Clear_Buffer_Communications();
							Write_Serial_Device(devices_to_update[index_device].device_id,
								devices_to_update[index_device].serial_number, CAN_ID_temp);
							if(serial_read == 0 || ID_read == 0)
								return -3;
						}
						else if(!recover_serial_deviceID_EEPROM(CAN_ID_temp))
						{
							Show_and_Save_Log("It was not possible to read the device serial number from EPPROM\r\n", show_debug_messages);
							if(Show_Form_Enter_ID_Manually(CAN_ID_temp, index_device) < 0)
								return -3;
							if(serial_read == 0 && ID_read == 0)
							{
								return -3;
							}
						}
					}
					else // do not have serial read yet, try reading before reset
					{
						if(!recover_serial_deviceID_EEPROM(CAN_ID_temp))
						{
							Show_and_Save_Log("It was not possible to read the serial number from EPPROM\r\n", show_debug_messages);
							if(Show_Form_Enter_ID_Manually(CAN_ID_temp, -1) < 0)
								return -3;
							if(serial_read == 0 && ID_read == 0)
							{
								return -3;
							}
						}
					}
					if(Master_radioButton.Checked)
						Show_and_Save_Log("Restarting master...\r\n", true);
					else
						Show_and_Save_Log("Restarting module...\r\n", true);
					//Reset to refresh all data
					Reset_DSP(CAN_ID_temp);
					// A 1 s pause follows Reset_DSP, then the communication buffers are cleared
					// before the device is looked for again.
					Thread.Sleep(1000);
					Clear_Buffer_Communications();
					if(Master_radioButton.Checked)
						Show_and_Save_Log("Master restart complete...\r\n", true);
					else
						Show_and_Save_Log("Module restart complete...\r\n", true);
					Application.DoEvents();
				}
				else
				{
					// Without a search, a device at ID 255 whose device ID reads all ones switches
					// protocol to PROTOCOLO_STANDARD_CANU2.
					if(ID_read == 0xFFFFFFFF && CAN_ID_temp == 255)
						protocol=PROTOCOLO_STANDARD_CANU2;
				}

				if(protocol_1_in_tcp)
					protocol_1_in_tcp = false;

				// Pause
				if(show_debug_messages && CAN_ID_temp <= MAX_NUMBER_OF_DEVICES)
					Show_and_Save_Log("Waiting for module discovery...\r\n", true);
				// A fixed 3 s pause before the serial search; then IDs up to MAX_NUMBER_OF_DEVICES
				// are searched among modules, other IDs except 255 among 257 to 272, and ID 255 is
				// kept without a search.
				Thread.Sleep(3000);
				if(show_debug_messages && CAN_ID_temp <= MAX_NUMBER_OF_DEVICES)
					Show_and_Save_Log("Module discovery complete\r\n", true);
				//Check if it is alive as expected
				if(CAN_ID_temp <= MAX_NUMBER_OF_DEVICES)
					CAN_ID_temp = Look_For_Serial_Between_Range(serial_read,1,MAX_NUMBER_OF_DEVICES);
				else if(CAN_ID_temp != 255)
					CAN_ID_temp = Look_For_Serial_Between_Range(serial_read,257,272);

				// Only a device found again reaches the version read and tracking entry; otherwise
				// -1 is returned.
				if(CAN_ID_temp != 0)//Found the device after starting signal has been sent.
				{
					if(master_active_exist && Master_radioButton.Checked)
					{
						if(!Turn_Off_Unit())
							return -6;
					}

					// A version of zero after the restart returns -5 before any tracking entry is
					// written.
					Read_Firmware_Version(CAN_ID_temp);
					if(FirmwareVersionRead == 0)
						return -5;

					//Write Components Software Tracking Entry without any clean
					if(Master_radioButton.Checked)
					{
						// The tracking entry stores the device ID in lowercase hex, so an ID_read
						// of 0x1A2F gives "0x1a2f"; a failed entry only shows a message and the
						// result stays 1.
						if(!firmware_tracking.Add_Master_Entry(
							Convert.ToString(serial_read), 
							Convert.ToString(FirmwareVersionRead),
							"0x" + Convert.ToString((long)ID_read,16), 
							"FirmwareUpdate Successful"))
							MessageBox.Show("Error adding master tracking entry", "Error", MessageBoxButtons.OK,MessageBoxIcon.Hand);
					}
					else
					{
						if(!firmware_tracking.Add_Module_Entry(
							Convert.ToString(serial_read), 
							Convert.ToString(FirmwareVersionRead),
							"0x" + Convert.ToString((long)ID_read,16), 
							"FirmwareUpdate Successful"))
							MessageBox.Show("Error adding module tracking entry", "Error", MessageBoxButtons.OK,MessageBoxIcon.Hand);
					}

					return 1; // OK
				}
				return -1;
			}
			catch(Exception err)
			{
				// Any exception is logged and returned as -1, the same code as a device not found.
				Show_and_Save_Log("\r\nError restarting the device: " + err.Message + "\r\n", true);
				return -1;
			}
		}

		
		
		
		
		//
		private int Show_Form_Enter_ID_Manually(int CAN_ID_temp, int index_device)
		{
			// Opens the serial and device ID dialog for a master or module, prefilled from ID_read
			// and from the entry's serial, or from serial_read for index -1.
			uint serial_number_temp;
			if(index_device >= 0)
				serial_number_temp = devices_to_update[index_device].serial_number;
			else
				serial_number_temp = serial_read;
			Show_and_Save_Log("\r\nPlease enter the serial number and device ID\r\n", true);
			if(Master_radioButton.Checked)
			{
				// While a dialog of the same kind is still visible the call returns -1 without
				// opening another; only an OK result returns 1, and the caller then checks
				// serial_read and ID_read.
				if(form_master_id == null || !form_master_id.Visible)
				{
					form_master_id= new form_write_serial_master(CAN_ID_temp,
						serial_number_temp, ID_read);
					if(form_master_id.ShowDialog() == DialogResult.OK)
					{
						return 1;
					}
					else
					{
						Show_and_Save_Log("Writing of new serial number and device ID cancelled\r\n", true);
						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
			else
			{
				if(form_module_id == null || !form_module_id.Visible)
				{
					form_module_id= new form_write_serial_module(CAN_ID_temp,
						serial_number_temp, ID_read);
					if(form_module_id.ShowDialog() == DialogResult.OK)
					{
						return 1;
					}
					else
					{
						Show_and_Save_Log("Writing of new serial number and device ID cancelled \r\n", true);
						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
		}
	}//END public class MainForm : System.Windows.Forms.Form
}//END namespace FWLoaderMainForm
