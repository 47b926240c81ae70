using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.Utilities.IO {
	/// <summary>
	/// Modbus over Serial Line (RTU) communications interface
	/// </summary>
	public class ModbusRTU : Modbus {
		//communications interface
		private CommInterface comm_interface;

		public override Modbus.PROTOCOLTYPE protocol { get { return PROTOCOLTYPE.RTU; } }

		/// <summary>
		/// Instantiate a new Modbus over Serial Line Object using a specified comm interface
		/// </summary>
		/// <param name="rcomm_interface">Comm interface to use.</param>
		public ModbusRTU(CommInterface rcomm_interface) {
			comm_interface = rcomm_interface;
		}

		/// <summary>
		/// Sends one read request and retries the whole send/receive exchange. With retries
		/// disabled retriesMax stays 1, so there is exactly one attempt. The wait also runs after
		/// the final failed attempt. On failure rxdata is null or holds the last partial frame.
		/// </summary>
		public override COMMERRORS ReadHoldingRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata) {
			byte[] msg = new byte[8];
			rxdata = null;

			msg[0] = deviceAddress;
			msg[1] = (byte) Function_Code.READHOLDINGREGISTERS;
			// Address and count go out high byte first. Values outside 0..65535 do not fit the two
			// bytes and are sent truncated.
			msg[2] = (byte)(StartingRegister / 256);
			msg[3] = (byte)(StartingRegister % 256);
			msg[4] = (byte)(NumRegisters / 256);
			msg[5] = (byte)(NumRegisters % 256);

			ushort crc16 = CommUtilities.calcCRC16(msg, 6);
			// The CRC is appended low byte first, the reverse of the register fields.
			// ReceiveMessage reads it back in the same order.
			msg[6] = (byte)((crc16)       & 0xFF);
			msg[7] = (byte)((crc16 >> 8) & 0xFF);

			// send request
			COMMERRORS error;
			int retries = 0;
			int retriesMax = 1;
			if(EnableRetries) retriesMax = retryCountReadHoldingRegisters;
			// A send error skips the receive but still counts as an attempt.
			do {
				error = SendMessage(msg);
				if(error == COMMERRORS.OK) {
					error = ReceiveMessage(Function_Code.READHOLDINGREGISTERS, out rxdata, StartingRegister, NumRegisters);
					if(error == COMMERRORS.OK) return error;				
				}
				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				retries++;
			} while(retries < retriesMax);
			return error;
		}

		public override COMMERRORS ReadInputRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata) {
			byte[] msg = new byte[8];
			rxdata = null;

			msg[0] = deviceAddress;
			msg[1] = (byte) Function_Code.READINPUTREGISTERS;
			msg[2] = (byte)(StartingRegister / 256);
			msg[3] = (byte)(StartingRegister % 256);
			msg[4] = (byte)(NumRegisters / 256);
			msg[5] = (byte)(NumRegisters % 256);
			
			ushort crc16 = CommUtilities.calcCRC16(msg, 6);
			msg[6] = (byte)((crc16) & 0xFF);
			msg[7] = (byte)((crc16 >> 8) & 0xFF);

			// send request
			COMMERRORS error;
			int retries = 0;
			int retriesMax = 1;
			if(EnableRetries) retriesMax = retryCountReadHoldingRegisters;
			do {
				error = SendMessage(msg);
				if(error == COMMERRORS.OK) {
					error = ReceiveMessage(Function_Code.READINPUTREGISTERS, out rxdata, StartingRegister, NumRegisters);
					if(error == COMMERRORS.OK) return error;				
				}
				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				retries++;
			} while(retries < retriesMax);
			return error;
		}

		public COMMERRORS ReadInputStatus(int StartingAddress, int NumPoints, byte[] Response) {
			return COMMERRORS.OK;
		}

		/// <summary>
		/// Data must hold at least two bytes. They are sent unchanged as the register value,
		/// Data[0] first.
		/// </summary>
		public override COMMERRORS PresetSingleRegister(int Register, byte[] Data) {
			// turn slave number and commands into raw message
			byte[] rxdata = null;
			byte[] msg = new byte[8];
			msg[0] = deviceAddress;
			msg[1] = (byte) Function_Code.PRESETSINGLEREGISTER;
			msg[2] = (byte)(Register / 256);
			msg[3] = (byte)(Register % 256);
			msg[4] = Data[0];
			msg[5] = Data[1];
			ushort crc16 = CommUtilities.calcCRC16(msg, 6);
			msg[6] = (byte)((crc16) & 0xFF);
			msg[7] = (byte)((crc16 >> 8) & 0xFF);

			// send request
			COMMERRORS error;
			int retries = 0;
			int retriesMax = 1;
			if(EnableRetries) retriesMax = retryCountPresetSingleRegister;
			do {
				error = SendMessage(msg);
				if(error == COMMERRORS.OK) {
					// The count of 1 is not used here, because ReceiveMessage checks the count
					// only for read functions.
					error = ReceiveMessage(Function_Code.PRESETSINGLEREGISTER, out rxdata, Register, 1);
					if(error == COMMERRORS.OK) return error;				
				}
				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				retries++;
			} while(retries < retriesMax);
			return error;
		}

		public override COMMERRORS PresetMultipleRegisters(int StartingAddress, int NumRegisters, byte[] Data) {
			byte[] rxdata = null;
			int byteCount = Data.Length;

			// The byte-count field is a single byte, so at most 127 registers fit (254 bytes). 128
			// registers would need 256 and are refused.
			if(NumRegisters * 2 > 255) {
				return COMMERRORS.ERROR;
			} else if(NumRegisters * 2 != byteCount) {
				return COMMERRORS.ERROR;
			} else {
				// The frame is 7 header bytes, then the data, then 2 CRC bytes. Example: 2
				// registers, 4 data bytes, a 13-byte frame with the CRC over the first 11.
				byte[] msg = new byte[7 + byteCount + 2];
				msg[0] = deviceAddress;
				msg[1] = (byte)Function_Code.PRESETMULTIPLEREGISTERS;
				msg[2] = (byte)(StartingAddress / 256);
				msg[3] = (byte)(StartingAddress % 256);
				msg[4] = (byte)(NumRegisters / 256);
				msg[5] = (byte)(NumRegisters % 256);
				msg[6] = (byte)(NumRegisters * 2);

				Array.Copy(Data, 0, msg, 7, byteCount);

				ushort crc16 = CommUtilities.calcCRC16(msg, (uint) (7 + byteCount));

				msg[7 + byteCount] = (byte)((crc16) & 0xFF);
				msg[8 + byteCount] = (byte)((crc16 >> 8) & 0xFF);

				// send request
				COMMERRORS error;
				int retries = 0;
				int retriesMax = 1;
				if(EnableRetries) retriesMax = retryCountPresetMultipleRegisters;
				do {
					error = SendMessage(msg);
					if(error == COMMERRORS.OK) {
						error = ReceiveMessage(Function_Code.PRESETMULTIPLEREGISTERS, out rxdata, StartingAddress, NumRegisters);
						if(error == COMMERRORS.OK) return error;				
					}
					System.Threading.Thread.Sleep(waitBeforeRetryMs);
					retries++;
				} while(retries < retriesMax);
				return error;
			}
		}

		private COMMERRORS SendMessage(byte[] outdata) {
			// Send message and get response status
			int writeRC = comm_interface.Write(outdata);
			// Only a Write result equal to SUCCESS counts as sent. Every other code maps to ERROR.
			ERROR_CODES code = (ERROR_CODES) writeRC;
			switch(code) {
				case ERROR_CODES.SUCCESS:
					return COMMERRORS.OK;
				default:
					break;
			}
			return COMMERRORS.ERROR;
		}

		/// <summary>
		/// Reads the reply one field at a time so each field's length can be checked before the
		/// next read. The address, function code and byte count all use headerWaitTime. Only the
		/// body switches to bodyWaitTime.
		/// </summary>
		private COMMERRORS ReceiveMessage(Function_Code fc, out byte[] data, int startingRegister, int numRegisters) {
			byte[] rcvd = null;
			int rc = 0;
			data = null;

			int msg_length = 1;
			int remainingMessageWaitTime = headerWaitTime;

			// Receive header
			rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
			if(rc == 1) {
				if(rcvd[0] == deviceAddress) {
					// Receive success
				} else return COMMERRORS.WRONGTOKEN;
			} else {
				// Timeout reading header
				return COMMERRORS.CNORESP;
			}

			// Receive function code
			rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
			if(rc == 1) {
				if(rcvd[0] == (byte)fc) {
					if(fc == Modbus.Function_Code.READHOLDINGREGISTERS || fc == Modbus.Function_Code.READINPUTREGISTERS) {
						// Get message lengths
						rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
						if(rc == 1) {
							int body_length = rcvd[0];

							//safety check for valid response length
							if(body_length != (numRegisters * 2)) {
								return COMMERRORS.BADLEN;
							}
							// The +2 covers the trailing CRC. Example: 3 registers, count 6, 8
							// more bytes read, an 11-byte data frame.
							msg_length = body_length + 2;
							remainingMessageWaitTime = bodyWaitTime;

							// Receive Body
							rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
							if(rc == msg_length) {
								// The frame is rebuilt with address, function code and count in
								// front, because the slave's CRC covers those bytes too.
								data = new byte[3 + msg_length];
								data[0] = deviceAddress;
								data[1] = (byte)fc;
								data[2] = (byte)body_length;
								rcvd.CopyTo(data, 3);

								ushort calcCRC = CommUtilities.calcCRC16(data, (uint) (data.Length - 2));
								ushort msgCRC = util.ToUInt16(data, data.Length - 2, false);
								if(calcCRC != msgCRC) {
									//CRC Error
									return COMMERRORS.BADCRC;
								} else return COMMERRORS.OK; //must be a success.
							} else {
								return COMMERRORS.BADLEN;
							}
						} else {
							return COMMERRORS.CNORESP;
						}
					} else if(fc == Modbus.Function_Code.PRESETSINGLEREGISTER || fc == Modbus.Function_Code.PRESETMULTIPLEREGISTERS) {
						// A write reply echoes address/value (or count) in 4 bytes plus 2 CRC
						// bytes after the function code.
						msg_length = 6;
						remainingMessageWaitTime = bodyWaitTime;

						// Receive Body
						rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
						if(rc == msg_length) {
							data = new byte[2 + msg_length];
							data[0] = deviceAddress;
							data[1] = (byte)fc;
							rcvd.CopyTo(data, 2);

							ushort calcCRC = CommUtilities.calcCRC16(data, (uint) (data.Length - 2));
							ushort msgCRC = util.ToUInt16(data, data.Length - 2, false);
							if(calcCRC != msgCRC) {
								//CRC Error
								return COMMERRORS.BADCRC;
							} else return COMMERRORS.OK; //must be a success.
						} else {
							return COMMERRORS.BADLEN;
						}
					} else return COMMERRORS.WRONGTOKEN;
				} else if(rcvd[0] == ((byte)fc | 0x80)) {
					// Get error code
					msg_length = 3;
					remainingMessageWaitTime = bodyWaitTime;
					rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
					if(rc == msg_length) {
						data = new byte[2 + msg_length];
						data[0] = deviceAddress;
						data[1] = (byte)((byte)fc | 0x80);
						rcvd.CopyTo(data, 2);

						ushort calcCRC = CommUtilities.calcCRC16(data, (uint) (data.Length - 2));
						ushort msgCRC = util.ToUInt16(data, data.Length - 2, false);
						if(calcCRC != msgCRC) {
							//CRC Error
							return COMMERRORS.BADCRC;
						} else return MODBUSERR_to_COMMERRORS(rcvd[0]);
					} else {
						return COMMERRORS.BADLEN;
					}
				}
				else return COMMERRORS.WRONGTOKEN;
			} else {
				return COMMERRORS.BADLEN;
			}
		}

		/// <summary>
		/// Sends a fixed 26-byte request: a 24-byte header plus the CRC. Only commands 32 and 37
		/// carry flags and a sub-code. Other commands send a zero sub-code whatever SubCmdCode
		/// holds.
		/// </summary>
		public override COMMERRORS LDARead(int CommandCode, int SubCmdCode, bool Continuation, bool LastBlock, out byte[] rxdata) {
			// build message
			byte[] msg = new byte[26];
			rxdata = null;
			LDA_StatusCode = 0;

			// build header
			msg[0] = deviceAddress;
			msg[1] = 0x45;				// LDA function code
			msg[2] = 0x00;				// packet length high byte = 0
			// 24 is the frame length without the 2 CRC bytes (26 - 2), the same rule LDAWrite
			// applies.
			msg[3] = 0x20 - 8;		// packet length low byte = 32 - header size (8)
			msg[4] = 0x00;				// LDA control flags high byte
			msg[5] = 0x00;				// LDA control flags low byte
			msg[6] = 0x00;				// version high byte = 0
			msg[7] = 0x00;				// version low byte = 0

			// build packet
			// first build message-generic values
			byte[] val = util.toArr(CommandCode, true);		// command code array
			msg[8] = val[0];
			msg[9] = val[1];
			msg[10] = val[2];
			msg[11] = val[3];
			msg[12] = 0x00;				// command specific sub-code, only valid for specific commands (32, 37)
			msg[13] = 0x00;
			msg[14] = 0x00;
			msg[15] = 0x00;
			msg[16] = 0x00;				// User data length, only valid for write commands
			msg[17] = 0x00;
			msg[18] = 0x00;
			msg[19] = 0x00;
			msg[20] = 0x00;				// Total Data length, only valid for write commands
			msg[21] = 0x00;
			msg[22] = 0x00;
			msg[23] = 0x00;

			switch(CommandCode) {
				//commands with special-handling
				case 32:			// extract file block
				case 37:			// read data-range
					// build Continuation bit mask
					if(Continuation) {
						msg[4] = (byte) (msg[4] | 0x80);	// set continuation bit
					}
					if(LastBlock) {
						msg[4] = (byte) (msg[4] | 0x40);	// set last block bit
					}
					val = util.toArr(SubCmdCode, true);
					msg[12] = val[0];
					msg[13] = val[1];
					msg[14] = val[2];
					msg[15] = val[3];
					break;
				
			}
			// build checksum
			ushort crc16 = CommUtilities.calcCRC16(msg, 24);
			msg[24] = (byte)((crc16) & 0xFF);
			msg[25] = (byte)((crc16 >> 8) & 0xFF);

			// send request
			COMMERRORS error;
			int retries = 0;
			// LDA requests always get up to 3 attempts, regardless of EnableRetries. A send
			// failure returns at once without retrying.
			int retriesMax = 3;
			do {
				error = SendMessage(msg);
				if(error == COMMERRORS.OK) {
					error = LDAReceiveMessage(out rxdata, CommandCode, SubCmdCode);
					if((error != COMMERRORS.OK)) {
						AppUtil.Wait(1500);
					}
				} else return error;
				retries++;
			} while(((int) error != 0) && (retries < retriesMax));
			return error;
		}

		public override COMMERRORS LDAWrite(int CommandCode, int SubCmdCode, int TotalLength, LDA_Flags Flags, byte[] Data, out byte[] rxdata) {

			rxdata = null;
			LDA_StatusCode = 0;
			int BufferSize;
			byte[] val;

			//Buffer size calculation per user data amount.
			switch(CommandCode) {
				case 2:		//Delete file
				case 3:		//Rename file
				case 5:		//open file

				case 7:		//File status
				case 13:	//Format Disk
				case 40:		//Upgrade firmware

					// 24 header bytes plus 2 CRC bytes, with no user data.
					BufferSize = 26;
					break;

				case 4:		//write file block
				case 11:	//Create directory
				case 12:	//Set file attributes

				case 30:	//extract directory entry
				case 33:	//write datarange
				case 34:	//extract datetime
				case 35:	//set datetime
				case 36:	//execute command
				case 37:	//read datarange
				case 38:	//Older Write File Block command to maintain software backward compatibility

				case 39:	//CPU Specific Execute
				case 41:	//Execute External Command - for protocol 7

					// Data must be non-null for these commands. Example: 100 data bytes give a
					// 126-byte frame with length field 124.
					BufferSize = 26 + Data.Length;
					break;
				default:
					return COMMERRORS.UNSUPPORTED_COMMAND;
			}

			//Declare responsive Header length
			int LDA_ResHeaderLength = BufferSize - 2;

			//declare request frame
			byte[] msg = new byte[BufferSize];

			//Protocol Identifier
			msg[0] = deviceAddress;
			//Message Type
			msg[1] = 0x45;
			//Frame Length
			msg[2] = (byte)(LDA_ResHeaderLength / 256);
			msg[3] = (byte)(LDA_ResHeaderLength % 256);
			//User Flags
			msg[4] = 0;
			msg[5] = 0;
			msg[6] = 0;
			msg[7] = 0;

			//LastBlock Calculation.
			if(Flags.LastBlock) {
				// The last-block bit is set before the command switch, so it applies to every
				// supported command.
				msg[4] = (byte)(msg[4] | 0x40);	// set last block bit
			}

			//Command Code
			val = util.toArr(CommandCode, true);
			msg[8] = val[0];
			msg[9] = val[1];
			msg[10] = val[2];
			msg[11] = val[3];

			//Sub Command Code
			msg[12] = 0;
			msg[13] = 0;
			msg[14] = 0;
			msg[15] = 0;

			//Status Code
			msg[16] = 0;
			msg[17] = 0;
			msg[18] = 0;
			msg[19] = 0;

			//User Data length
			msg[20] = 0;
			msg[21] = 0;
			msg[22] = 0;
			msg[23] = 0;

			int writeDataLength;
			int msgLength;

			switch(CommandCode) {
				//Specific commands

				//Delete file,
				//Rename File,
				//open file,
				//FD,
				//EU

				//User date length = 0 for these commands.
				case 2:
				case 3:
				case 5:
				case 13:
				case 40:
					msgLength = BufferSize;
					break;

				//File status
				//This command requests a sub command as parameter.
				case 7:
					msgLength = BufferSize;
					val = util.toArr(SubCmdCode, true);
					msg[12] = val[0];
					msg[13] = val[1];
					msg[14] = val[2];
					msg[15] = val[3];
					break;

				//Write File block,
				//Older write file block command to maintain software backward compatibility
				case 4:
				case 38:
					//CONTINUATION bit.
					if (Flags.Continuation)
					{
						msg[4] = (byte) (msg[4] | 0x80); // Set Continuation bit
					}

					// For these commands SubCmdCode fills bytes 12-15 and TotalLength, not
					// Data.Length, fills bytes 20-23.
					writeDataLength = TotalLength;
					// User Data Length
					val = util.toArr(SubCmdCode, true);
					msg[12] = val[0];
					msg[13] = val[1];
					msg[14] = val[2];
					msg[15] = val[3];

					// Total Data Length
					val = util.toArr(writeDataLength, true);
					msg[20] = val[0];
					msg[21] = val[1];
					msg[22] = val[2];
					msg[23] = val[3];

					// User Data
					Array.Copy(Data, 0, msg, 24, Data.Length);

					msgLength = BufferSize;
					break;

				/*  create directory,
				 *  set file attributes,
				 *  extract directory entry,
				 *  write datarange,
				 *  extract datetime,
				 *  set datetime,
				 *  execute command,
				 *  read datarange,
				 *  CPU specific execute,
				 *  execute external command */
				case 11:
				case 12:
				case 30:
				case 33:
				case 34:
				case 35:
				case 36:
				case 37:
				case 39:
				case 41:
					/*Directory Bit: If DIRECTORY is requested with
							WriteFileBlock (4) or CreateDirectory (11), then the
							data should be directory name(s).
						If WriteFileBlock (4) is used to write a directory name
							with the directory bit set then the file pointer is not
							modified. When a filename or files are used then the
							file pointer is changed to the current write position.*/

					if(Flags.Directory) {
						msg[4] = (byte)(msg[4] | 0x20);		//Set DIRECTORY Bit
					}

					//Execute External Command - Only to Protocol 7
					if (CommandCode == 41)
					{
						int UDS = 4096;
						// User Data size  set to 4096 as mentioned in the document.
						val = util.toArr(UDS, true);	// get the array of UDS bytes
						msg[18] = val[0];
						msg[19] = val[1];
						msg[20] = val[2];
						msg[21] = val[3];
					}

					// Here bytes 20-23 hold the length of this call's Data.
					writeDataLength = Data.Length;
					val = util.toArr(writeDataLength, true);	// get the array of writeDataLength bytes
					msg[20] = val[0];
					msg[21] = val[1];
					msg[22] = val[2];
					msg[23] = val[3];
					
					// copy in data
					Array.Copy(Data, 0, msg, 24, Data.Length);
					msgLength = BufferSize;
					break;

				default:
					return COMMERRORS.UNSUPPORTED_COMMAND;
			}

			// generate checksum - get CRC of the frame, Two is subtracted as there is no checksum field
			int CrcLength = 0;
			// msgLength always equals BufferSize, so the CRC covers everything except its own two
			// bytes.
			CrcLength = msgLength - 2;
			ushort crc16 = CommUtilities.calcCRC16(msg, (uint) CrcLength);

			// put the CRC Code into a array of Bytes and copy in
			msg[msg.Length - 2] = (byte) ((crc16) & 0xFF);
			msg[msg.Length - 1] = (byte) ((crc16 >> 8) & 0xFF);

			// send request
			COMMERRORS error;
			int retries = 0;
			int retriesMax = 3;
			do {
				error = SendMessage(msg);
				if(error == COMMERRORS.OK) {
					error = LDAReceiveMessage(out rxdata, CommandCode, SubCmdCode);
					if(error != COMMERRORS.OK) {
						AppUtil.Wait(1000);
					}
				} else {
					return error;
				}
				retries++;
			} while(((int) error != 0) && (retries < retriesMax));
			return error;
		}

		/// <summary>
		/// Clears the LDA_ fields first, so a failed receive never leaves values from an earlier
		/// reply. The first two bytes get an extra 3000 on top of headerWaitTime.
		/// </summary>
		private COMMERRORS LDAReceiveMessage(out byte[] Data, int CommandCode, int SubCmdCode) {
			// declare receive variabels
			byte[] rcvd = null;
			byte[] recFrame = null;
			int rc = 0;
			Data = null;

			LDA_FrameLength = 0;
			LDA_StatusCode = 0;
			LDA_UserCommandCode = 0;
			LDA_UserFlags = 0;
			LDA_UserSubCmdCode = 0;

			int msg_length = 1;
			int remainingMessageWaitTime = headerWaitTime + 3000;

			// Receive header
			rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
			if(rc == 1) {
				if(rcvd[0] == deviceAddress) {
					// receive success
				} else {
					return COMMERRORS.WRONGTOKEN;
				}
			} else {
				// Timeout reading header
				return COMMERRORS.CNORESP;
			}

			// Receive function code
			rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
			if(rc == 1) {
				if(rcvd[0] == 0x45) {
					// After the address and function code: frame length (2), flags, command,
					// sub-code, status and user data length (4 each) make 22 bytes.
					msg_length = 22;		//length of the data received.
					remainingMessageWaitTime = bodyWaitTime;

					// Receive Body
					rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
					if(rc == msg_length) {
						// The frame length is big-endian and, as on send, excludes the CRC.
						LDA_FrameLength = (uint) (rcvd[0] * 256 + rcvd[1]);
						LDA_UserFlags = util.ToUInt32(rcvd, 2, true);
						LDA_UserCommandCode = util.ToUInt32(rcvd, 6, true);
						LDA_UserSubCmdCode = util.ToUInt32(rcvd, 10, true);
						LDA_StatusCode = util.ToUInt32(rcvd, 14, true);
						LDA_UserDataLength = util.ToUInt32(rcvd, 18, true);
						// The 24 header bytes are already read, so a smaller length is impossible.
						// It would also make the remaining read length negative.
						if(LDA_FrameLength < 24) {
							return COMMERRORS.BADLEN;
						}
						// The +2 makes room for the CRC. Example: length 124, a 126-byte buffer,
						// 102 more bytes read after the header.
						recFrame = new byte[LDA_FrameLength + 2];
						recFrame[0] = deviceAddress;
						recFrame[1] = 0x45;
						Array.Copy(rcvd, 0, recFrame, 2, msg_length);

						//recieve size of User Data and CRC
						msg_length = (int) (LDA_FrameLength + 2 - 24);
						// The body wait grows by one unit per expected byte.
						remainingMessageWaitTime = bodyWaitTime + msg_length;

						// Receive Body
						rc = comm_interface.Read(out rcvd, msg_length, remainingMessageWaitTime);
						if(rc == msg_length) {
							// Append user data to buffer.
							Array.Copy(rcvd, 0, recFrame, 24, msg_length);

							// Make CRC.
							ushort calcCRC = CommUtilities.calcCRC16(recFrame, (uint) (recFrame.Length - 2));

							// Get CRC
							ushort msgCRC = util.ToUInt16(recFrame, recFrame.Length - 2, false);
							if(calcCRC != msgCRC) {
								//CRC Error
								return COMMERRORS.BADCRC;
							}

							//Get the user data.
							switch(CommandCode) {
								case 1:
								case 2:
								case 3:
								case 5:
								case 6:
								case 7:
								case 10:
								case 13:

								case 20:
								case 21:
								case 30:
								case 31:

								case 33:
								case 34:
								case 35:
								case 36:

								case 39:
								case 40:
								case 41:
									//Extract User Data.
									if((long) LDA_UserDataLength > (long) LDA_FrameLength - 24) {
										return COMMERRORS.BADLEN;
									}
									if(LDA_UserDataLength != 0) {
										Data = new byte[LDA_UserDataLength];
										Array.Copy(recFrame, 24, Data, 0, (int) LDA_UserDataLength);
									} else {
										Data = null;
									}
									break;
								case 32:
								case 37:
									//Extract file block or read data range
									msg_length = (int) LDA_FrameLength - 24;
									if(msg_length > 0) {
										Data = new byte[msg_length];
										Array.Copy(recFrame, 24, Data, 0, msg_length);
									} else {
										Data = null;
									}
									break;
								default:
									// Other commands get the entire received frame, from the
									// address through the CRC.
									if(recFrame.Length > 0) {
										Data = new byte[recFrame.Length];
										recFrame.CopyTo(Data, 0);
									} else {
										Data = null;
									}
									break;
							}
							return COMMERRORS.OK; //must be a success.

						} else {
							return COMMERRORS.BADLEN;
						}
					} else {
						return COMMERRORS.BADLEN;
					}
				} else if(rcvd[0] == 0xC5) {
					//Slave Error
					return COMMERRORS.ERROR;
				} else {
					return COMMERRORS.WRONGTOKEN;
				}
			} else {
				return COMMERRORS.BADLEN;
			}
		}

	}
}
