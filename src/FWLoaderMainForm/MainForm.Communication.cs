/*
 * Carries every exchange between the loader and a device over one of three links chosen by
 * protocol: a CANUSB adapter, a serial port or a TCP socket. Send_Command packs a request whose ID
 * is built from command, node and PDO and sends it. When a reply is awaited, it either polls the
 * adapter for matching frames itself or hands off to ReadIncomingData. ReadIncomingData gathers
 * bytes in bufferRx/NBytesRx until the frame's length field is met, then unpacks the 8-byte
 * big-endian packets into data_in. The device routines (serial and ID read/write, EEPROM recovery,
 * version queries, turning the unit off, silencing) are retry loops around Send_Command that set
 * cmd and read data_in right after each call, so data_in is shared scratch space that the next
 * command overwrites. The link must first be opened through Procedure_Connect_Disconnect, which
 * sets interface_connected; Automatic_Sequence loads the code files, connects and then starts
 * uploading.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;


namespace FWLoaderMainForm
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Polls the open link for one reply frame and returns whether a complete one arrived.
		/// packets_in is how many 8-byte packets the caller expects; on PROTOCOLO_MOD_RS232 and
		/// PROTOCOLO_RS232_NOASD_DIRECT, zero means a one-byte acknowledgement. Results go into
		/// data_in, and expected packets that did not arrive are zeroed.
		/// </summary>
		private bool ReadIncomingData(int packets_in)
		{
			// Receive chunk for one read; each chunk is appended to bufferRx, which holds the
			// whole reply.
			byte[]	buffer = new byte[256];	//one CAN frame data
			int		BytesInBuffer=0;  //data_read_from_protocol
			bool	data_ok=false;
			int ii = 0;

			// Each call starts a new reply at bufferRx[0]; Send_Command drains or discards stale
			// input before sending, so leftovers do not shift the frame.
			NBytesRx = 0;
			// The wait is bounded: at most RECEPTION_MAX_TRIES polls with an RX_DELAY millisecond
			// sleep before each. It stops at the first poll where the collected bytes form a
			// complete frame.
			while(ii < RECEPTION_MAX_TRIES && !data_ok)
			{
				BytesInBuffer=0;
				Thread.Sleep(RX_DELAY);
				if (protocol==PROTOCOLO_MOD_RS232 || protocol == PROTOCOLO_RS232_NOASD_DIRECT)
				{
					if(comPort.BytesToRead>0)
					{
						try
						{
							// Reading only BytesToRead keeps Read from blocking; a read exception
							// is swallowed and the poll counts as empty.
							BytesInBuffer=comPort.Read(buffer,0,comPort.BytesToRead);
						}
						catch (Exception){
						}
					}
				}else {
					if(_Socket.Available>0) 
					{ 
						// Data has been received
						try{
							BytesInBuffer=_Socket.Receive(buffer);
						}
						catch (SocketException)
						{
							// A socket error ends the wait at once; data_in is left as is here,
							// and Send_Command zeroes it when this returns false.
							_Socket.Blocking=true;
							Show_and_Save_Log("\r\nTimeout in TCP reception \r\n",show_debug_messages);
							return false;
						}
					}
				}
				if(BytesInBuffer>0)
				{
					// A reply longer than bufferRx is rejected as a whole rather than truncated.
					for(int i=0;i<BytesInBuffer;i++)
						if(NBytesRx+i < bufferRx.Length) bufferRx[NBytesRx + i] = buffer[i];
						else 
						{
							Show_and_Save_Log("Buffer overflow \r\n",show_debug_messages);
							return false;
						}
					NBytesRx+=(byte)BytesInBuffer;
				}

				if(protocol == PROTOCOLO_STANDARD_CANU2 || (protocol == PROTOCOLO_RS232_NOASD_DIRECT && packets_in>0))
				{
					// Header-length framing: bytes 4-5 hold a big-endian count of the bytes after
					// the first six. Example: one packet gives 0x00,0x0E, so 14+6 = 20 bytes
					// complete the frame.
					if(NBytesRx>=6)
					{
						BytesInBuffer=bufferRx[4] << 8 & 0xff00;
						BytesInBuffer |= bufferRx[5] & 0xff;
						if((BytesInBuffer+6)==NBytesRx) data_ok=true;
					}
				} else if(protocol == PROTOCOLO_CAN_NATIVE) {
					if(NBytesRx>=3)
					{
						BytesInBuffer=bufferRx[2];
						// Byte 2 counts data bytes; the frame adds 6 header bytes and 2 CRC bytes,
						// and the 0x3f mask lets the top two bits carry flags. Example: one packet
						// has byte 2 = 8, so 16 bytes complete it; byte 2 = 0x48 also matches 16.
						if( ((BytesInBuffer & 0x3f)==(NBytesRx-8)) || (BytesInBuffer==(NBytesRx-8)) ) data_ok=true;
					}
				} else if (protocol == PROTOCOLO_MOD_RS232 || (protocol == PROTOCOLO_RS232_NOASD_DIRECT && packets_in==0)) 
				{	// Modbus RTU RS232
					if (packets_in>0)
					{
						if (protocol_1_in_tcp) {
							if(NBytesRx>=6)
							{
								// TCP-style layout carried over serial: byte 5 counts the bytes
								// after the first six, so a one-packet reply of 20 bytes has byte
								// 5 = 14.
								BytesInBuffer=bufferRx[5];
								if((BytesInBuffer+6)==NBytesRx) data_ok=true;
							}
						} else {
							if(NBytesRx>=2)
							{
								BytesInBuffer=bufferRx[2];
								// Same RTU count as the CAN-native branch: byte 2 plus 8 header
								// and CRC bytes. Any value there needs at least 8 bytes to match,
								// so starting the check at two bytes cannot complete early.
								if( ((BytesInBuffer & 0x3f)+8==NBytesRx) || (BytesInBuffer+8==NBytesRx) ) data_ok=true;
							}
						}
					} else { // simple protocol for CAN commands and request modus data
						// Commands that await no packets are acknowledged with exactly one byte;
						// any other count keeps polling.
						if(NBytesRx==1) data_ok=true;
					}
				}
				
				ii++;
			}

			if(data_ok)
			{
				if(protocol == PROTOCOLO_STANDARD_CANU2 || protocol == PROTOCOLO_RS232_NOASD_DIRECT)
				{
					if(packets_in > 0)
					{
						// A complete frame is 12 header bytes plus 8 per packet, e.g. 2 packets →
						// 28 bytes.
						if(NBytesRx == (packets_in*8 + 12))
						{
							for(int j=0;j<packets_in;j++)
							{
								data_in[j]=0x00;
								// Packet j starts at byte 12+8j; the byte at the lowest offset
								// lands in the top 8 bits, so packets are read big-endian.
								for(int i=7;i>=0;i--) data_in[j]|= ((UInt64)bufferRx[12+(7-i)+j*8])<<(8*i);
							}
						} else {
							// A shorter frame still yields the whole packets it holds, e.g. 20
							// bytes with 2 expected gives 1 packet and the second is zeroed; only
							// a frame with no packet fails.
							int packets_received = (NBytesRx - 12)/8; 
							for(int j=0;j<packets_received;j++)
							{
								data_in[j]=0x00;
								for(int i=7;i>=0;i--) data_in[j]|= ((UInt64)bufferRx[12+(7-i)+j*8])<<(8*i);
							}
							for(int j=0;j<(packets_in - packets_received);j++)
							{
								data_in[packets_received + j]=0x00;
							}
							if(packets_received==0) return false;
						}
					}
				} else if(protocol == PROTOCOLO_CAN_NATIVE) {
					// When either flag bit in byte 2 is set, the length is recomputed from the
					// 6-bit count alone, e.g. 0x48 → 8+8 = 16 bytes.
					if( (bufferRx[2] & 0xc0)!=0x00) NBytesRx = (byte)((bufferRx[2] & 0x3f) + 8);
					// RTU frame: 6 header bytes, 8 per packet, 2 CRC bytes; packet data starts at
					// byte 6.
					if(NBytesRx == (packets_in*8 + 8))
					{
						for(int j=0;j<packets_in;j++)
						{
							data_in[j]=0x00;
							for(int i=7;i>=0;i--) data_in[j]|= ((UInt64)bufferRx[6+(7-i)+j*8])<<(8*i);
						}
					} else
					{
						int packets_received = (NBytesRx - 8)/8;
						for(int j=0;j<packets_received;j++)
						{
							data_in[j]=0x00;
							for(int i=7;i>=0;i--) data_in[j]|= ((UInt64)bufferRx[6+(7-i)+j*8])<<(8*i);
						}
						for(int j=0;j<(packets_in - packets_received);j++)
						{
							data_in[packets_received + j]=0x00;
						}
						if(packets_received==0) return false;
					}
				} else if (protocol == PROTOCOLO_MOD_RS232) // Modbus RTU RS232
				{
					if( (bufferRx[2] & 0xc0)!=0x00) NBytesRx = (byte)((bufferRx[2] & 0x3f) + 8);
					if(packets_in > 0)
					{
						// The Modbus path checks the CRC and unpacks in ProcessModbusFrame; a
						// zero-packet acknowledgement skips it and succeeds.
						if(!ProcessModbusFrame(packets_in))
						{
							return false;
						}
					}
				}
			} else {
				// No complete frame arrived within the tries, so data_in is cleared and callers do
				// not see a previous reply.
				for(int j=0;j<data_in.Length;j++) data_in[j]=0x00;
				return false;
			}
			return true;
		}
		// Request layouts (ID = txCmd<<14 | txNode<<5 | txPdo, each packet 8 bytes big-endian, n = txWords):
		// protocol 2 (TCP), 4 (serial) and 1 with protocol_1_in_tcp: 0,0,0,0, (6+8n)>>8, 6+8n, SlaveModBusAddress, cob,
		//   ID in 4 bytes, n packets.
		// protocol 3 (TCP) and 1 (serial): SlaveModBusAddress, cob, 8n, ID in 3 bytes, n packets, CRC-16 low byte first.
		// protocol 0 (CANUSB): one extended frame per packet, data bytes 0-3 = low word and 4-7 = high word, each big-endian.
		// Replies have the same layouts; rxWords == 0 means no reply is awaited.
		public bool Send_Command(int cob, int txPdo, int txNode, int txCmd, int txWords, ulong txData, ulong[] txArray, int rxPdo, int rxNode, int rxCmd, int rxWords, ulong[] rxData)
		{
			// A single txData value is wrapped as a one-element array; when txArray is given,
			// txData is ignored and the first txWords entries of txArray are sent.
			ulong[] tx = (txArray != null) ? txArray : new ulong[] { txData };
			// The command sits from bit 14 up, the node in bits 5-13 and the PDO in bits 0-4, so
			// the node must stay below 0x200 and the PDO below 32 to keep the fields apart.
			// Example: txCmd 3, txNode 5, txPdo 1 → 0xC000 | 0xA0 | 1 = 0xC0A1.
			uint id = (uint)(txCmd << 14 | txNode << 5 | txPdo);
			LAWICEL.CANMsg msg = new LAWICEL.CANMsg();
			bool ok = false;
			try
			{
				if (protocol == 0)
				{
					Flush_CAN();
					for (int j = 0; j < txWords; j++)
					{
						// Each packet goes out as its own 8-byte extended frame with the same ID;
						// a write that does not return 1 is raised so the catch below reports it.
						msg.id = id; msg.flags = LAWICEL.CANMSG_EXTENDED; msg.len = 8; msg.data = Swap_CAN_Data(tx[j]);
						if (LAWICEL.canusb_Write(handle, ref msg) != 1) throw new Exception("CANUSB write failed");
					}
				} else {
					bool rtu = protocol == PROTOCOLO_CAN_NATIVE || (protocol == PROTOCOLO_MOD_RS232 && !protocol_1_in_tcp);
					// h is the header length: 6 for RTU framing, 12 otherwise. Example with one
					// packet: the RTU frame is 6+8+2 = 16 bytes and the header-framed one is 12+8
					// = 20 bytes.
					int h = rtu ? 6 : 12;
					byte[] frame = new byte[h + 8 * txWords + (rtu ? 2 : 0)];
					// Address and COB sit at bytes 0-1 in RTU framing and at bytes 6-7 in header
					// framing, just ahead of the ID.
					frame[h - 6] = SlaveModBusAddress;
					frame[h - 5] = (byte)cob;
					if (rtu) frame[2] = (byte)(8 * txWords);
					else { frame[4] = (byte)((6 + 8 * txWords) >> 8); frame[5] = (byte)(6 + 8 * txWords); }
					// The ID goes big-endian into the last bytes of the header: 3 bytes for RTU
					// (bytes 3-5), 4 for header framing (bytes 8-11). In RTU framing, ID bits
					// above 23 are dropped.
					for (int i = 0; i < (rtu ? 3 : 4); i++) frame[h - 1 - i] = (byte)(id >> (8 * i));
					for (int j = 0; j < txWords; j++)
						for (int i = 0; i < 8; i++) frame[h + 8 * j + i] = (byte)(tx[j] >> (56 - 8 * i));
					if (rtu)
					{
						ushort crc;
						// frame.Length includes the two empty CRC slots, and CalculateCRC covers
						// length-2 bytes, so the CRC spans everything before them.
						unsafe { fixed (byte* ptr = frame) crc = CalculateCRC(ptr, (byte)frame.Length); }
						frame[frame.Length - 2] = (byte)crc;
						frame[frame.Length - 1] = (byte)(crc >> 8);
					}
					if (protocol == PROTOCOLO_MOD_RS232 || protocol == PROTOCOLO_RS232_NOASD_DIRECT)
					{
						// Stale input is discarded before sending so that ReadIncomingData, which
						// starts at bufferRx[0], sees only this reply.
						comPort.DiscardInBuffer();
						SendData(frame);
					} else {
						while (_Socket.Available > 0) _Socket.Receive(bufferRx);
						_Socket.Send(frame);
					}
				}
			}
			catch (Exception e)
			{
				// Any send failure marks the run as failed through FlagProgramOK and clears
				// data_in.
				Show_and_Save_Log("Error sending command " + Convert.ToString(txCmd) + ": " + e.Message + "\r\n", show_debug_messages);
				FlagProgramOK = false;
				for (int j = 0; j < data_in.Length; j++) data_in[j] = 0x00;
				return false;
			}
			// Commands that await no reply succeed once sent.
			if (rxWords == 0) return true;
			if (protocol == 0)
			{
				int got = 0;
				uint rx_id = (uint)(rxCmd << 14 | rxNode << 5 | rxPdo);
				// Polls the adapter up to RECEPTION_MAX_TRIES times, RX_DELAY ms apart, reading
				// every queued frame each time until rxWords matching frames are in.
				for (int ii = 0; ii < RECEPTION_MAX_TRIES && got < rxWords; ii++)
				{
					Thread.Sleep(RX_DELAY);
					while (got < rxWords && LAWICEL.canusb_Read(handle, out msg) == 1)
						if (msg.id == rx_id) data_in[got++] = Swap_CAN_Data(msg.data);
				}
				for (int j = got; j < rxWords; j++) data_in[j] = 0x00;
				// A partial reply counts as success, and the missing packets are zero.
				ok = got > 0;
			} else ok = ReadIncomingData(rxWords);
			// After any failure data_in is all zero, so a caller reading data_in[0] gets 0 rather
			// than an old reply.
			if (!ok) for (int j = 0; j < data_in.Length; j++) data_in[j] = 0x00;
			return ok;
		}
		/// <summary>
		/// Turns a packet into CANMsg.data and back: bytes 0-3 carry the low word and bytes 4-7 the
		/// high word, each big-endian, and data byte 0 is the least significant byte of the ulong.
		/// </summary>
		private static ulong Swap_CAN_Data(ulong v)
		{
			ulong r = 0;
			// Byte i moves to (i&4)+3-(i&3), swapping 0↔3, 1↔2, 4↔7 and 5↔6, which reverses each
			// 32-bit half in place. Applying it twice returns the input, so the same routine
			// serves for sending and receiving. Example: 0x0000000100000002 → 0x0100000002000000.
			for (int i = 0; i < 8; i++) r |= ((v >> (8 * i)) & 0xFF) << (8 * ((i & 4) + 3 - (i & 3)));
			return r;
		}
		/// <summary>
		/// Checks and unpacks a Modbus reply already gathered in bufferRx, filling data_in up to
		/// total_CAN_data_expected packets; returns false on a CRC mismatch or a reply with no
		/// packets.
		/// </summary>
		private unsafe bool ProcessModbusFrame(int total_CAN_data_expected)
		{
			ushort crc;
			bool flag_crc=false;
			if (!protocol_1_in_tcp) {
				fixed(byte* ptrdata_temp=&bufferRx[0])
				{
					// CalculateCRC stops two bytes short of NBytesRx, so it covers everything but
					// the received CRC, which is then compared low byte first.
					crc = CalculateCRC(ptrdata_temp,NBytesRx);
				}
				flag_crc = (bufferRx[NBytesRx-2]==(byte)(crc & 0xff)) && (bufferRx[NBytesRx-1]==((crc>>8)&0xff));
			}
			if(flag_crc || protocol_1_in_tcp)
			{
				int header_bytes=0;
				int received_CAN_packets=0;
				// TCP-style framing has no CRC; packets start after 12 header bytes, since
				// header_bytes 6 plus the fixed 6 gives offset 12. Example: 28 bytes → (28-12)/8 =
				// 2 packets.
				if (protocol_1_in_tcp) {
					header_bytes = 6;
					received_CAN_packets=(NBytesRx - 12)/8;
				} else received_CAN_packets=(bufferRx[2] & 0x3f)/8;
				for(int j=0;j<received_CAN_packets;j++)
				{
					data_in[j]=0x00;
					for(int i=0;i<8;i++) 
					{
						data_in[j] <<= 8;
						// Shifting left before each OR puts the first byte in the top 8 bits, so
						// each packet is read big-endian.
						data_in[j] |= bufferRx[header_bytes + 6 + i + j*8];
					}
				}
				// Packets beyond those received are cleared up to the expected count; a reply with
				// none fails.
				for(int j=received_CAN_packets;j<total_CAN_data_expected;j++) data_in[j]=0x00;
				if(received_CAN_packets==0) return false;
			} else {
				Show_and_Save_Log("Error checksum frame RS232 \r\n",true);
				return false;	
			}
			return true;
		}
		/// <summary>
		/// Sets Create_Device_ID_button from the ID typed in DeviceID_texBox; text that fails to
		/// parse counts as 0.
		/// </summary>
		private void EnableCreateDeviceIdButton()
		{
			uint enteredDeviceId;
			UInt32.TryParse(DeviceID_texBox.Text, out enteredDeviceId);

			if (FACTORY_MODE)
			{
				Create_Device_ID_button.Enabled = false;
				// In factory mode the button is enabled only for 0xFFFFFFFF or an ID whose
				// GetDeviceType falls in the listed FlexASD/ASD80/ASD160 group.
				if (enteredDeviceId == 0xFFFFFFFF) //Always enable button if 0xFFFFFFFF
				{
					Create_Device_ID_button.Enabled = true;
				}
				else
				{
					DeviceType deviceType = GetDeviceType(enteredDeviceId);
					if (deviceType == DeviceType.FlexASD40 || deviceType == DeviceType.FlexASD60 || deviceType == DeviceType.FlexASD80 ||
						deviceType == DeviceType.FlexASD160 || deviceType == DeviceType.ASD160 || deviceType == DeviceType.ASD80 ||
						deviceType == DeviceType.FlexASD55)
					{
						Create_Device_ID_button.Enabled = true;
					}
					else
					{
						Create_Device_ID_button.Enabled = false;
					}
				}
				return;
			}
			else //Not factory mode
			{
				//If less than valid range, reset to 1
				if ((enteredDeviceId < 1) || (enteredDeviceId > 0xFFFFFFFF) || ((enteredDeviceId & 0xFFFFFFF0) == 0xFFFFFFF0))
				{
					// For a uint, this test is true only for 0 and for 0xFFFFFFF0 through
					// 0xFFFFFFFF, the range whose top 28 bits are all set.
					if (enteredDeviceId < 1)
					{
						// 0, including unparsable text, is replaced by "1"; the button state is
						// not changed here.
						DeviceID_texBox.Text = "1";
					}
					else if ((enteredDeviceId == 0xFFFFFFFF) ||  ((enteredDeviceId & 0xFFFFFFF0) == 0xFFFFFFF0)) //Always enable button if 0xFFFFFFFF or PDO safety
					{
						// Example: 0xFFFFFFF3 masks to 0xFFFFFFF0 and enables the button.
						Create_Device_ID_button.Enabled = true;
					}
					else
					{
						Create_Device_ID_button.Enabled = false;
					}
				}
				else
				{
					// Any other non-zero ID enables it.
					Create_Device_ID_button.Enabled = true; //Normal device in range
				}
			}
		}
		/// <summary>
		/// Loads the target address from the UI: a CAN ID for protocol 0, otherwise the Modbus
		/// slave address. Convert.ToInt16 and Convert.ToByte throw on text that is not a number,
		/// and ToByte also throws on values above 255.
		/// </summary>
		private void Update_ID()
		{
			if (protocol == 0)
			{
				CAN_ID = 0;
				if(Master_radioButton.Checked) CAN_ID=0x100;
				// Selecting master sets bit 8, and the text contributes only its low byte.
				// Example: master with "5" → 0x105.
				CAN_ID |= 	System.Convert.ToInt16(InitCAN_IDtextBox.Text) & 0xff;
			}
			else
			{
				SlaveModBusAddress = 0;
				SlaveModBusAddress = System.Convert.ToByte(textBox_ModBus_ID.Text);
			}
		}
		/// <summary>
		/// Decides whether the loaded firmware may go to the unit at local_ID. It reads the unit's
		/// serial and device ID, then checks version_temp against the range allowed for that device
		/// type; true means continue.
		/// </summary>
		private bool Check_FWVersion_HW_Compatibility (int local_ID, bool show_message)
		{
			// The version is captured before the read, which rewrites ID_read and serial_read.
			int firmware_version=version_temp;
			Read_Serial_Device(local_ID, show_message);
			// ID 0 means no reply or no ID assigned. Without the public folder the user decides;
			// with it the update goes on.
			if(ID_read==0x00)
			{
				if(public_folder_exists == false)
				{
					Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
					Show_and_Save_Log("This may leave the unit non-functional\r\n",show_debug_messages);
					// Lets the log text appear before the modal box blocks the UI thread.
					System.Windows.Forms.Application.DoEvents();
					if(System.Windows.Forms.MessageBox.Show("It's recommended not to upload this version of the firmware into the device.\r\n\r\nAre you sure to over-write the unit hardware vs. the firmware compatibility safety check?","ASD Firmware Loader Message", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)==DialogResult.Yes)
					{
						Show_and_Save_Log("User over-wrote device and firmware compatibility check\r\n",show_debug_messages);
						return true;
					}else{
						Show_and_Save_Log("User cancelled firmware updating\r\n",show_debug_messages);
						return false;
					}
				}else return true;
			}else {
				switch(GetDeviceType(ID_read))
				{
					case DeviceType.ASD40: case DeviceType.ASD60:
						// ASD40/ASD60 accept either any version below the released standard
						// version or one in the standard range [LOW, HI).
						if(firmware_version<ASD_STANDARD_VERSION_RELEASED || (firmware_version>=ASD_STANDARD_VERSION_LOW  && firmware_version<ASD_STANDARD_VERSION_HI)) return true;
						// Out of range: the update is cancelled only when the public folder is
						// absent and no serial number was read; otherwise a warning is logged and
						// it goes on.
						if(public_folder_exists == false && serial_read == 0x00) 
						{
							Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
							Show_and_Save_Log("Firmware updating cancelled\r\n",show_debug_messages);
							return false; 
						}
						Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
						return true;
					case DeviceType.ASD80: case DeviceType.ASD160:
						if(firmware_version>=ASD_HIGHVOLT_VERSION_LOW  && firmware_version<ASD_HIGHVOLT_VERSION_HI) return true;
						if(public_folder_exists == false && serial_read == 0x00) 
						{
							Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
							Show_and_Save_Log("Firmware updating cancelled\r\n",show_debug_messages);
							return false; 
						}
						Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
						return true;
					case DeviceType.ASD:
						if(firmware_version>=ASD_STANDARD_VERSION_LOW  && firmware_version<ASD_STANDARD_VERSION_HI) return true;
						if(public_folder_exists == false && serial_read == 0x00) 
						{
							Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
							Show_and_Save_Log("Firmware updating cancelled\r\n",show_debug_messages);
							return false; 
						}
						Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
						return true;
					case DeviceType.FlexASD40: case DeviceType.FlexASD60: case DeviceType.FlexASD80: case DeviceType.FlexASD160: case DeviceType.FlexASD55:
						if(firmware_version>=FLEXASD_VERSION_LOW  && firmware_version<FLEXASD_VERSION_HI) return true;
						if(public_folder_exists == false && serial_read == 0x00)
						{
							Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
							Show_and_Save_Log("Firmware updating cancelled\r\n",show_debug_messages);
							return false; 
						}
						Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
						return true;
					case DeviceType.FlexASD:
						if(firmware_version>=FLEXASD_VERSION_LOW  && firmware_version<FLEXASD_VERSION_HI) return true;
						if(public_folder_exists == false && serial_read == 0x00)
						{
							Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
							Show_and_Save_Log("Firmware updating cancelled\r\n",show_debug_messages);
							return false; 
						}
						Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
						return true;
				}
				// Device types not listed fall through to here and also proceed with a warning.
				Show_and_Save_Log("\r\nThe unit hardware type mismatches the version of the firmware\r\nThis may leave the unit non-functional\r\n",show_debug_messages);
					return true;
			}
		}
		/// <summary>
		/// Asks local_ID for its serial number and device ID and stores them in serial_read/ID_read
		/// and the two text boxes; on a failed command both values become 0.
		/// </summary>
		private void Read_Serial_Device(int local_ID, bool show_message)
		{
			uint temp;
			try
			{
				cmd=CMD_READ_SERIAL_AND_DEVICE_ID;
				if(Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,local_ID,cmd,1,0,null,RPDO1,local_ID,cmd,1,data_in))
				{
					// Reply packet: serial in the low 32 bits, device ID in the high 32. Example:
					// 0x0000000A000003E8 → serial 1000, ID 10.
					temp=(uint)	(data_in[0]&0xffffffff);
					Serial_textBox.Text = Convert.ToString(temp);
					serial_read=temp;
					temp=(uint)(data_in[0]>>32 & 0xffffffff);
					DeviceID_texBox.Text=Convert.ToString(temp);
					ID_read=temp;
					
				} else {
					temp = 0;
					Serial_textBox.Text = Convert.ToString(temp);
					serial_read=temp;
					DeviceID_texBox.Text = Convert.ToString(temp);
					ID_read=temp;
					if(show_message)
					{
						Show_and_Save_Log("ID: " + Convert.ToString(local_ID) + " no response to read serial and device ID\r\n",show_debug_messages);
					}
				}

			}
			catch
			{
				// On an exception the stored values are zeroed, but the text boxes keep whatever
				// they showed.
				serial_read=0;
				ID_read=0;
				Show_and_Save_Log("ID: " + Convert.ToString(local_ID) + " no response to read serial and device ID\r\n",show_debug_messages);
			}
		}
		/// <summary>
		/// Writes a device ID and serial number to local_ID and confirms by the echoed packet,
		/// trying up to 8 times 250 ms apart. On success serial_read/ID_read take the new values;
		/// after 8 failures both are zeroed.
		/// </summary>
		public void Write_Serial_Device(uint DeviceIDNumber, uint SerialNumber, int local_ID)
		{
			try
			{
				UInt64 serial_device_packet=0x00;
				// Same layout as the read: ID in the high word, serial in the low word. Example:
				// ID 0x12, serial 0x34 → 0x0000001200000034.
				serial_device_packet=(ulong)DeviceIDNumber<<32;
				serial_device_packet|=SerialNumber&0xffffffff;
				data_out[0]=serial_device_packet;

				cmd=CMD_WRITE_SERIAL_AND_DEVICE_ID;
                int number_iterations = 0;
                int num_retries = 8;
                bool done = false;
                while ((number_iterations < num_retries) && !done)
                {
                    if (Send_Command(COB_SERIAL_DEVICE_CMD, TPDO1, local_ID, cmd, 1, data_out[0], null, RPDO1, local_ID, cmd, 1, data_in))
                    {
                        // A reply counts only if it echoes the exact packet; a different value is
                        // retried like a missing reply.
                        if (data_in[0] == serial_device_packet)
                        {
                            Show_and_Save_Log("Serial number and device ID write OK \r\n", show_debug_messages);
                            serial_read = SerialNumber;
                            ID_read = DeviceIDNumber;
                            Serial_textBox.Text = Convert.ToString(serial_read);
                            Apply_Format_SN_And_Show_Status(serial_read);
                            
                            done = true;
                        }
                        else
                        {
                            number_iterations++;
                            if (number_iterations < num_retries)
                            {
                                if (number_iterations <= 1) Show_and_Save_Log("Retrying write serial number and device ID...\r\n", show_debug_messages);
                                Thread.Sleep(250);
                            }
                        }
                    }
                    else
                    {
                        number_iterations++;
                        if (number_iterations < num_retries)
                        {
                            if (number_iterations <= 1) Show_and_Save_Log("No response to write serial number and device ID, retrying...\r\n", show_debug_messages);
                            Thread.Sleep(250);
                        }
                    }
                }
                if (number_iterations >= num_retries)
                {
                    serial_read = 0;
                    ID_read = 0;
                    Show_and_Save_Log("Serial number and device ID write ERROR (attempts: " + num_retries.ToString("d") + ") \r\n", true);
                }
            }
            catch(Exception ex)
			{
				Show_and_Save_Log("Serial number and device ID write ERROR: " + ex.ToString() + " \r\n",true);
			}
		}
		
	
		/// <summary>
		/// Modbus CRC-16: starts at 0xFFFF with the reflected polynomial 0xA001 and runs over the
		/// first length-2 bytes. Callers pass the full frame length including the two CRC slots.
		/// length is a byte, so frames are limited to 255 bytes. The result is sent and compared
		/// low byte first.
		/// </summary>
		private unsafe ushort CalculateCRC(byte* ptrdata, byte length)	
		{
			UInt16 crc=0xffff;

			int i=0;
			for(int j=0;j<(length-2);j++){
				crc^=*ptrdata++;
				for (i=0;i<8;i++)
				{
					// Runs of zero low bits are shifted out in this inner loop, and i still counts
					// each bit, so every byte gets exactly eight shifts, as in the plain
					// bit-by-bit form.
					while ( ((crc & 0x0001)==0x00) && (i<8) ) {crc>>=1; i++;}
					
					if(i<8)
					{
						crc>>=1;
						crc^=0xA001;
					}
				}
			}
			return crc;
		}
		/// <summary>
		/// Opens (true) or closes (false) the link selected by protocol and records the result in
		/// interface_connected, which also drives disconnect_button.
		/// </summary>
		public void Connect_Disconnect_To_Interface(bool connect_to_interface)
		{
			bool error=false;
			
			if(connect_to_interface)
			{
				if(protocol==0)	// Peak (CAN)
				{
					// An open adapter is closed first so Open_CAN starts from a new handle; a
					// non-zero handle afterwards means success.
					if(handle!=0) Close_CAN();
					Open_CAN();
					
					if(handle!=0) interface_connected=true;	
					else interface_connected=false;
					
				} else if(protocol==PROTOCOLO_MOD_RS232)
				{
					// close port if was open, MSO USB Hub must be unplug when closing ...
					if (comPort!=null) {
						// An open port is closed and released before Open_ComPort; a non-null port
						// that is already closed is kept.
						if(comPort.IsOpen) {
							comPort.Close();
							Show_and_Save_Log("Close COM OK \r\n",true);
							comPort=null;
						}
					}
					if (Open_ComPort()) interface_connected=true;
					else interface_connected=false;
				} else if((protocol == PROTOCOLO_STANDARD_CANU2) || (protocol == PROTOCOLO_CAN_NATIVE))
				{
					// Any previous socket is closed and dropped, so each connect uses a new TCP
					// connection.
					if (_Socket != null)
					{
						try
						{
							_Socket.Close();
							_Socket=null;
						}
						catch(Exception e)
						{
							Show_and_Save_Log(e.Message + "\r\n",true);
						}
							
					}
						
						
						try
						{
							_Socket=new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);                            
						}
						catch(Exception e)
						{
							Show_and_Save_Log(e.Message + "\r\n",true);
							error=true;
						}
						try
						{
							// Connect blocks until the peer accepts or the attempt fails; the
							// timeouts apply to later sends and receives.
							_Socket.Connect(_IPAddress,_Port);
							_Socket.SendTimeout = TIMEOUT_TCP;
							_Socket.ReceiveTimeout = TIMEOUT_TCP; 

						}
						catch(SocketException SocketE )
						{
							MessageBox.Show(SocketE.Message);  
							error=true;
						}
						
						

						// On success the communication buffers are cleared so the first command
						// starts with an empty buffer.
						if(!error)
						{
							_Socket.SendTimeout = TIMEOUT_TCP;
							_Socket.ReceiveTimeout = TIMEOUT_TCP; 
							
							interface_connected=true;
							Show_and_Save_Log("Socket Connected" + " to " + _IPAddress.ToString() + ":" + _Port + "\r\n",true);
							Clear_Buffer_Communications();
						}else 
						{
							// On failure the socket is closed and nulled, so later commands need a
							// new connect first.
							interface_connected=false;
							try
							{
								_Socket.Close();
								_Socket=null;
							}
							catch(Exception e)
							{
								Show_and_Save_Log(e.Message + "\r\n",true);
							}
							
							Show_and_Save_Log("Socket could not connect" + " to " + _IPAddress.ToString() + ":" + _Port + "\r\n",true);
						}
				}
				//  If connected, allow user to disconnect. Changes on the interface like add/remove Peak, port, etc. are not allowed anymore
				if(interface_connected) 
				{
					disconnect_button.Enabled = true;
				}
			}else // disconnection request done by user
			{

				if(protocol==0)
				{
					Close_CAN();
					interface_connected=false;
				}else if(protocol==PROTOCOLO_MOD_RS232) // From light to debug
				{
					// Disconnect updates the state only when the port was open; a closed port
					// leaves interface_connected as it was.
					if(comPort.IsOpen)
					{
						comPort.Close();	// to close USB devices used as Serial Port it is required to disconnect it before ...
						Show_and_Save_Log("Close COM OK \r\n",true);
						comPort=null;
						interface_connected=false;
					}
				} else if (protocol >= 2)
				{
					// protocol >= 2 covers the TCP links here; if Close throws, the link still
					// counts as connected and the button stays enabled.
					try
					{
						_Socket.Close();
						_Socket=null;
					}
					catch(Exception e)
					{
						Show_and_Save_Log(e.Message + "\r\n",true);
						error=true;
					}
					if(!error)
					{
						interface_connected=false;
						Show_and_Save_Log("Socket Disconnected\r\n",true);
					}
				}
				if(!interface_connected) 
				{
					disconnect_button.Enabled = false;
				}
			}
		}
		/// <summary>
		/// Has local_ID reload its serial number and device ID from EEPROM, shows them and writes
		/// them back with Write_Serial_Device, trying up to 8 times 250 ms apart. Returns true once
		/// any reply arrives, whatever the write-back does.
		/// </summary>
		private bool recover_serial_deviceID_EEPROM(int local_ID)
		{
			uint temp;
			cmd=CMD_RECOVER_SERIAL_FROM_EEPROM;
			
			int attempts=0;
			int max_attempts=8;
			while(attempts<max_attempts)
			{
				if(Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,local_ID,cmd,1,0,null,RPDO1,local_ID,cmd,1,data_in))
				{
					temp=(uint)	(data_in[0]&0xffffffff);
					Serial_textBox.Text = Convert.ToString(temp);
					Apply_Format_SN_And_Show_Status(temp);
					serial_read=temp;
					temp=(uint)(data_in[0]>>32 & 0xffffffff);
					DeviceID_texBox.Text = Convert.ToString(temp);
					ID_read=temp;
					// Zeros are still written back; only a log line flags the missing assignment.
					if (serial_read==0x00 || ID_read==0x00)
					{
						Show_and_Save_Log("\r\nThis device does not have a serial number assigned in EEPROM \r\n", show_debug_messages);
					}
					Show_and_Save_Log("\r\nRecovering serial number and device ID from EEPROM OK \r\n",true);
					Write_Serial_Device(ID_read, serial_read,local_ID);
					System.Windows.Forms.Application.DoEvents();
                    return true;
				}else
				{
					attempts++;
					if(attempts<max_attempts)
					{
						if(attempts<=1) Show_and_Save_Log("No answer to recovery serial command, retrying...\r\n",show_debug_messages);
						Thread.Sleep(250);
					}
				}
			}
			
			Show_and_Save_Log("No response to recovery serial command\r\n",show_debug_messages);
			return false;

		}
		/// <summary>
		/// Reads the firmware version and device ID of local_ID into FirmwareVersionRead and
		/// ID_read, trying up to 10 times until the version is non-zero.
		/// </summary>
		private void Read_Firmware_Version(int local_ID)
		{
			uint temp_value;
			cmd=CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
			FirmwareVersionRead=0;
			ID_read=0;	// defensive programming, sometimes a write is needed before a valid lecture
			
			int number_iterations=0;
			int max_retries=10;
			while(FirmwareVersionRead==0 && number_iterations<max_retries)
			{
				if (Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,local_ID,cmd,1,0,null,RPDO1,local_ID,cmd,1,data_in))
				{
					// This reply layout differs from the serial read: device ID in the low 32
					// bits, version in the low 16 bits of the high word. Example: version 1234 is
					// logged as 1.234.
					temp_value=(uint)	(data_in[0]&0xffffffff);
					ID_read=temp_value;
					temp_value=(uint)	(data_in[0]>>32 & 0xffffffff);
					FirmwareVersionRead=temp_value &0xffff;
					// deviceIdToUseWhenAllFF is updated only when both values are non-zero; a
					// non-zero version with ID 0 still ends the loop, without logging.
					if(FirmwareVersionRead!=0 && ID_read != 0) 
					{
						deviceIdToUseWhenAllFF = ID_read;
						Show_and_Save_Log("Device ID: " + "0x" + ID_read.ToString("X8") + "  Firmware Version: " + (FirmwareVersionRead/1000d).ToString("0.000") + " \r\n",true);
                        
                    }
					// A zero version counts as a failed try but, unlike a missing reply, is
					// retried without the 250 ms pause.
					if(FirmwareVersionRead==0) number_iterations++;
				}else
				{
					// A missing reply, like a zero version, counts toward max_retries. The loop
					// ends once a non-zero version is read.
					number_iterations++;
					if(number_iterations < max_retries)
					{
						if(number_iterations <=1) Show_and_Save_Log("No reply to firmware version query, retrying read...\r\n",show_debug_messages);
						Thread.Sleep(250);
					}
				}
			}
			if(number_iterations >= max_retries)
			{
				Show_and_Save_Log("No reply to firmware version query, maximum number of attempts: " + Convert.ToString(number_iterations) + " \r\n",true);
			}
			System.Windows.Forms.Application.DoEvents();
		}
		/// <summary>
		/// Reads the boot loader version, the high 32 bits of the reply, into FirmwareFixedVersion
		/// with up to 8 tries; every reply is logged, even a zero one.
		/// </summary>
		private void Read_FirmwareFixed_Version(int local_ID)
		{
			cmd=CMD_REQUEST_FIRMWARE_FIXED_VERSION;	// reusing old command, now used to obtain boot loader version
			FirmwareFixedVersion=0;
			int number_iterations=0;
			int max_retries=8;
			while(FirmwareFixedVersion==0 && number_iterations<max_retries)
			{
				if (Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,local_ID,cmd,1,0,null,RPDO1,local_ID,cmd,1,data_in))
				{
					FirmwareFixedVersion=(uint)	(data_in[0]>>32 & 0xffffffff);
					Show_and_Save_Log("Boot loader version: " + (FirmwareFixedVersion/1000d).ToString("0.000") + " \r\n",true);
					if(FirmwareFixedVersion==0) number_iterations++;
				}else
				{
					number_iterations++;
					if(number_iterations < max_retries)
					{
						Thread.Sleep(250);
					}
				}
			}
			// After 8 failures FirmwareFixedVersion stays 0, which is logged as a possibly older
			// boot loader.
			if(number_iterations >= max_retries)
			{
				Show_and_Save_Log("No reply to boot loader version query, This may be an older version.\r\n ",show_debug_messages);
			}
			System.Windows.Forms.Application.DoEvents();
		}
		/// <summary>
		/// Turns the unit off through the master active at node 255, then broadcasts a turn-off for
		/// a module target; returns false only if Turn_Off_Unit fails.
		/// </summary>
		public bool Turn_Off_Broadcast(int local_ID)
		{
			if(false==Turn_Off_Unit()) return false; 

			// If HW infineon pull up active and CAN msgs to ID 0xFF don't change master active '1FF' status, or it sends a turn-off command 
			// to the master active exiting the unit/module application code and the master active will stay in normal mode '1FF' status
			// It requires a power-cycle to bring the master active back to normal mode

			if(protocol==0)
			{
				cmd=CMD_FIRMWARE_VERSION_AND_DEVICE_ID;
				// On CANUSB, the master active's firmware version is stored in
				// master_active_version; no reply leaves it unchanged.
				if(Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,255,cmd,1,0,null,RPDO1,255,cmd,1,data_in))
				{
					master_active_version=(uint)(data_in[0]>>32 & 0xffffffff) &0xffff;
				}
			}
			Thread.Sleep(20);
			// Skipped for node 255 and for any ID with bit 0x100 set, which are the master IDs
			// produced by get_address_ID.
			if(local_ID!=255 && (local_ID & 0x100)==0)
			{
				data_out[0]=0x12340000;
				// Command 0, node 0 and PDO 0 give message ID 0; rxWords 0 means no reply is
				// awaited.
				Send_Command(COB_SERIAL_DEVICE_CMD,0,0,0,1,data_out[0],null,0,0,0,0,null);
				// broadcast recovery "turn off unit", if the selected ID is not the radiator, do it, but not to the active master, doesn't support this command and may create unkown situations
			}
			return true;
		}
		/// <summary>
		/// Reads the master active's status at node 255 and, if bit 0 shows the unit on, writes the
		/// off request and reads back until bit 0 clears. Returns false only when the unit is still
		/// not confirmed off after 10 rounds; no answer at all after 10 reads still returns true.
		/// </summary>
		public bool Turn_Off_Unit()
		{
			int ID,temp,register,status;
			int i=0;
			int retries=10;
			bool try_again=true;
			while(i<retries&&try_again)
			{
				ID =0x00;
				register = 0x00;
				// Request packet layout: ID in bits 0-15, register in bits 16-31, status from bit
				// 32 up.
				data_out[0] = (UInt64)ID + ((UInt64)register << 16);
				if(Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,255,CMD_READ_MASTER_ACTIVE_STATUS_CONTROL,1,data_out[0],null,RPDO1,255,CMD_READ_MASTER_ACTIVE_STATUS_CONTROL,1,data_in))
				{
					master_active_exist=true;
					temp=System.Convert.ToInt32(data_in[0] & 0xffffffff);
					if((temp & 0x0001)!=0)	//is turned on
					{
						Show_and_Save_Log("The unit is ON, it will be turned OFF to proceed with the update\r\n",true);
						int ii=0;
						while(ii<retries && try_again)
						{
							status = 0x1000;
							ID = 0x0001;
							// Example: ID 1, register 0, status 0x1000 → 0x0000100000000001.
							data_out[0] = (UInt64)ID + ((UInt64)register << 16) + ((UInt64)status << 32); 
							Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,255,CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL,1,data_out[0],null,RPDO1,255,CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL,0,null);

							// Gives the unit time to act on the write before the status is read
							// back.
							Thread.Sleep(30);

							ID =0x00;
							data_out[0] = (UInt64)ID + ((UInt64)register << 16); 
							if(Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,255,CMD_READ_MASTER_ACTIVE_STATUS_CONTROL,1,data_out[0],null,RPDO1,255,CMD_READ_MASTER_ACTIVE_STATUS_CONTROL,1,data_in))
							{
								if((data_in[0] & 0x1)==0x00) 
								{
									Show_and_Save_Log("Unit turned OFF\r\n",true);
									try_again=false;
								}else
								{
									ii++;
									if(ii<retries)
									{
										if(ii<=1) Show_and_Save_Log("Retrying to turn OFF...\r\n",true);
										Thread.Sleep(250);
										ID = 0x0001; // turn-off unit again
										status = 0x0000;
										data_out[0] = (UInt64)ID + ((UInt64)register << 16) + ((UInt64)status << 32); 
										// A retry round writes status 0 here and then, at the top
										// of the loop, status 0x1000 again before the next read.
										Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,255,CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL,1,data_out[0],null,RPDO1,255,CMD_WRITE_MASTER_ACTIVE_STATUS_CONTROL,0,null);
									}
								}
							}else
							{
								ii++;
								if(ii<retries)
								{
									if(ii<=1) Show_and_Save_Log("Retrying to turn OFF...\r\n",true);
									Thread.Sleep(250);
								}
							}
						}
						// ii counts read-backs that failed or still showed bit 0 set; ten of them
						// abort the update.
						if(ii>=retries)
						{
							Show_and_Save_Log("Failed to turn OFF, attempts :" + Convert.ToString(retries),true);
							return false;
						}
					}else // the unit is off, all Ok
					{
						try_again=false;
					}
				}else
				{
					i++;
					if(i<retries)
					{
						if(i<=1) Show_and_Save_Log("No answer from master active, retrying read status (CMD:27)...\r\n",show_debug_messages);
						Thread.Sleep(250);
					}
				}
			}
			// Ten unanswered reads are taken to mean no master active is present, and the update
			// is allowed to go on.
			if(i>=retries)
			{
				Show_and_Save_Log("The master active doesn't exist, attempts: " + Convert.ToString(retries) + " \r\n",show_debug_messages);
			}
			return true;
		}
		/// <summary>
		/// Builds the target node from Local_CAN_ID_textBox and, as side effects, sets
		/// SlaveModBusAddress and CAN_ID.
		/// </summary>
		int get_address_ID()
		{
			CAN_ID=0;
			SlaveModBusAddress=System.Convert.ToByte(textBox_ModBus_ID.Text);
			
			int tempID;
			if(Master_radioButton.Checked) 
			{
				CAN_ID=0x100;
				tempID = System.Convert.ToInt16(Local_CAN_ID_textBox.Text) & 0xff;
				// Master with 1 maps to 0xFF; other masters get 0x100 plus the low byte, e.g. "3"
				// → 0x103. Slaves get the plain low byte.
				if(tempID == 1) tempID = 0xff; else tempID |= CAN_ID; // active master has fixed address
			} else { 
				tempID = System.Convert.ToInt16(Local_CAN_ID_textBox.Text) & 0xff;
			}     
			// CAN_ID always takes the typed low byte, so for master 1 it becomes 0x101 while the
			// returned node is 0xFF.
			CAN_ID |=(System.Convert.ToInt16(Local_CAN_ID_textBox.Text) & 0xff); 
			return tempID;
		}
		/// <summary>
		/// Runs the whole update: picks the master or module firmware folder, loads the program and
		/// data files, makes sure an interface is chosen, then connects and uploads.
		/// </summary>
		private void Automatic_Sequence(object sender, EventArgs e)
		{	
			if(Master_radioButton.Checked)
			{
				Show_and_Save_Log("\r\n---------------Master Firmware Update -- Current Time: " + DateTime.Now.ToLongTimeString() + "---------------\r\n",true);
				Show_and_Save_Log("Step 1 opening master code file \r\n",true);
				// Files are looked up under the application folder, named by master_main_file_name
				// or module_main_file_name with the .a00 extension.
				openFileDialog1.InitialDirectory=System.Windows.Forms.Application.StartupPath + "\\Master Firmware\\";
				openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + master_main_file_name+ ".a00"; 
			}
			else{
				Show_and_Save_Log("\r\n---------------Module Firmware Update -- Current Time: " + DateTime.Now.ToLongTimeString() + "---------------\r\n",true);
				Show_and_Save_Log("Step 1 opening module code file \r\n",true);
				openFileDialog1.InitialDirectory=System.Windows.Forms.Application.StartupPath + "\\Module Firmware\\";
				openFileDialog1.FileName = openFileDialog1.InitialDirectory + "\\" + module_main_file_name + ".a00";
			}
			flag_file_ready=false;
			// Cuts the file name down to its folder and makes that the working directory, so
			// relative paths resolve against it.
			Directory.SetCurrentDirectory(openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length-openFileDialog1.SafeFileName.Length)); 
			ProcessProgramArchive();
			ProcessDataArchive();
			flag_file_ready=true;
			if (flag_file_ready)
			{
				Show_and_Save_Log("File opened correctly \r\n",true);
				Show_and_Save_Log("\r\nStep 2 select interface and connect\r\n",true);
				// SetInterface is offered only when no link is open; a false return cancels the
				// update.
				if(interface_connected==false)
				{
					if(!SetInterface())
					{
						Show_and_Save_Log("Cancel update\r\n",true);
						return;
					}
				}
				Connect_and_Start_Uploading(sender,e);
			}else Show_and_Save_Log("Cancel update, code file not ready \r\n",true);
		}
		/// <summary>
		/// Brings the link to the requested state and returns interface_connected afterwards; if
		/// the link is already in that state, nothing is done. For a disconnect request, true means
		/// the link is still up.
		/// </summary>
		public bool Procedure_Connect_Disconnect(bool GetConnected)
		{
			
			if(interface_connected && GetConnected) return interface_connected;
			else if(!interface_connected && !GetConnected) return interface_connected;
			else if(!interface_connected && GetConnected)
			{	// button_connect=btnConnect
				Connect_Disconnect_To_Interface(GetConnected);
				if(interface_connected)
				{
					Show_and_Save_Log("Connected successfully\r\n",true);
				}
				else
				{
					Show_and_Save_Log("Unable to connect to the device\r\n",true);
				}
				return interface_connected;
			}else
			{
				Connect_Disconnect_To_Interface(GetConnected);
				if(interface_connected)
				{
					Show_and_Save_Log("Unable to disconnect from the device\r\n\r\n",true);
				}
				return interface_connected;
			}
		}

		private void Connect_and_Start_Uploading(object sender, EventArgs e)
		{
			// starting point: no interface connected, it will be connected here
			// the interface selector can close itself and return false, which means user pressed the close button
			// if close button is not used, it returns true and continue with the firmware updating procedure
			if(!Procedure_Connect_Disconnect(true)) return;
			
			// WE ARE CONNECTED !!!
			// doing only comm to ASD or ASDc unit

			Show_and_Save_Log("\r\nStep 3 set communication\r\n",true);
			if(ethernet_interface)
			{
				// For Ethernet, the Modbus address is asked for in a dialog; cancelling ends the
				// procedure.
				form_mdbus_addr=new form_modbus_address();
				if(form_mdbus_addr.ShowDialog()==DialogResult.OK)
				{
					SlaveModBusAddress_Orig=SlaveModBusAddress;	// stored here to prompt option for ID 255 only if the user select 1; 

					// ask if Protocol is 0 or 1
					if(!ask_for_protocol())
					{
						// When protocol detection fails for an address above 1, it is retried once
						// with address 1; a second failure, or a failure at address 1, ends the
						// procedure.
						if(SlaveModBusAddress>1)
						{
							SlaveModBusAddress=1;
							if(!ask_for_protocol())
								return;
						}else return;
					}
						
				}else
				{
					return;
				}

			}

			// save master adapter to restore it at the end of the update
			// this setting will be include by other setting options
			master_active_original_protocol=protocol;
			// now start automatic process of uploading until the end
			Start_Automatic_Uploading();
		}
		
				
		/// <summary>
		/// Broadcasts the silence command with the given serial as the packet, to node 0, or to
		/// node 0x100 for "master"; no reply is awaited.
		/// </summary>
		public void Silence_CAN_Devices_MainFirm(uint serial, string what)
		{
			cmd=CMD_INT_SILENCE_CAN_ID; // silence CAN devices
			data_out[0]=serial;
			int target=0; // general broadcast
			// Node 0x100 sets bit 13 of the message ID, since 0x100 << 5 = 0x2000.
			if(what=="master") target=0x100; // for the active master, cannot stay silence, you are already silence
			Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,target,cmd,1,data_out[0],null,0,0,0,0,null);
		}
		/// <summary>
		/// Counterpart of Silence_CAN_Devices_MainFirm: same targets and packet, the enable-listen
		/// command, and no reply awaited.
		/// </summary>
		private void Enable_Listen_CAN_Devices_MainFirm(uint serial, string what) // always enable CAN devices to receive comm from CAN bus
		{
			cmd=CMD_INT_ENABLE_LISTEN_CAN_ID;
			data_out[0]=serial;
			int target=0; // general broadcast
			if(what=="master") target=0x100; // for the active master, always ready to receive firmware update
			Send_Command(COB_SERIAL_DEVICE_CMD,TPDO1,target,cmd,1,data_out[0],null,0,0,0,0,null);
		}
	}

}
