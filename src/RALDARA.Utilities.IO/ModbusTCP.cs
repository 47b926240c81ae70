/*
 * Builds Modbus TCP request frames, sends them through a CommInterface, and checks and unpacks the
 * replies, for the standard register functions and for function 0x45, which carries LDA command
 * blocks. Each public request increments headerCounter, writes it as the transaction ID, and sends
 * with retries. ReceiveMessage or LDAReceiveMessage then reads a 6-byte header followed by the
 * body length that header announces. The reply is accepted only if its transaction ID matches the
 * current headerCounter, so a second request must not begin before the first reply has been read.
 * LDA replies also fill the inherited LDA_ status fields.
 */
namespace RALDARA.Utilities.IO
{
	using System;


	/// <summary>
	/// Summary description for ModbusTCP.
	/// </summary>
	public class ModbusTCP : Modbus
	{
		public const string classversion="4";

		/// <summary>
		/// Transaction ID shared by every request and checked against each reply; as a ushort it
		/// wraps from 65535 back to 0.
		/// </summary>
		private ushort headerCounter;
		private int lastError;
		private CommInterface comm_interface;
		public override PROTOCOLTYPE protocol{get {return PROTOCOLTYPE.TCP;}}

		/// <summary>
		/// Byte offsets of the fields in the 6-byte header that opens every frame; the high byte of
		/// each 16-bit field comes first.
		/// </summary>
		public class MB_TCP_HDR
		{
			public const int TRANSACTIONIDHIGH=0;
			public const int TRANSACTIONIDLOW=1;
			public const int PROTOCOLIDHIGH=2;
			public const int PROTOCOLIDLOW=3;
			public const int LENGTHHIGH=4;
			public const int LENGTHLOW=5;
		}

		public ModbusTCP(CommInterface rcomm_interface)
		{
			headerCounter=0;
			comm_interface=rcomm_interface;
			lastError=0;

			// Timeouts handed to comm_interface.Read, the first for the 6-byte header and the
			// second for the body that follows it.
			headerWaitTime=5000;
			bodyWaitTime=5000;
		}

		public override COMMERRORS ReadHoldingRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata)
		{
			// Fixed 12-byte frame: 6 header bytes, then unit, function 3, start register and
			// count, each as high and low bytes.
			byte[] txdata=new byte[12];
			rxdata=null;

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;
			txdata[4]=0;
			// The length field counts the bytes after the header: unit, function and four data
			// bytes, which is 6.
			txdata[5]=6;
			// Compose the core Modbus message
			txdata[6]=deviceAddress;
			txdata[7]=3;
			// 16-bit values are split with /256 and %256, so register 300 is sent as 1 then 44.
			txdata[8]=(byte)(StartingRegister/256);
			txdata[9]=(byte)(StartingRegister%256);
			txdata[10]=(byte)(NumRegisters/256);
			txdata[11]=(byte)(NumRegisters%256); 

			int counter=0;
			// With retries disabled the do-while still makes exactly one attempt.
			int retrymax=1;

			if(EnableRetries)
				retrymax=retryCountReadHoldingRegisters;

			COMMERRORS comStatus;
			do
			{
				// Send message
				comStatus=SendMessage(txdata);
				if(comStatus==COMMERRORS.OK)
				{
					//Receive the response
					comStatus=ReceiveMessage(Function_Code.READHOLDINGREGISTERS,out rxdata,StartingRegister,NumRegisters);
					if(comStatus==COMMERRORS.OK)
						return comStatus;
				}

				// The delay runs after every failed attempt, including the last one, before the
				// status is returned.
				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				counter++;
			} while(counter<retrymax);
			return comStatus;
		}

		public override COMMERRORS ReadInputRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata)
		{
			byte[] txdata=new byte[12];
			rxdata=null;

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;
			txdata[4]=0;
			txdata[5]=6;
			// Compose the core Modbus message
			txdata[6]=deviceAddress;
			// Same frame as ReadHoldingRegisters except for function code 4.
			txdata[7]=4;
			txdata[8]=(byte)(StartingRegister/256);
			txdata[9]=(byte)(StartingRegister%256);
			txdata[10]=(byte)(NumRegisters/256);
			txdata[11]=(byte)(NumRegisters%256); 

			int counter=0;
			int retrymax=1;

			if(EnableRetries)
				retrymax=retryCountReadHoldingRegisters;

			COMMERRORS comStatus;
			do
			{
				// Send message
				comStatus=SendMessage(txdata);
				if(comStatus==COMMERRORS.OK)
				{
					//Receive the response
					comStatus=ReceiveMessage(Function_Code.READINPUTREGISTERS,out rxdata,StartingRegister,NumRegisters);
					if(comStatus==COMMERRORS.OK)
						return comStatus;
				}

				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				counter++;
			} while(counter<retrymax);
			return comStatus;
		}

		public COMMERRORS ReadInputStatus(int StartingAddress,int NumPoints,byte[] Response)
		{
			return COMMERRORS.OK;
		}
		
		/// <summary>
		/// Data[0] and Data[1] are sent as the high and low bytes of the register value, so Data
		/// must hold at least two bytes.
		/// </summary>
		public override COMMERRORS PresetSingleRegister(int Register, byte[] Data)
		{
			byte[] rxdata=null;

			// Send the message
			byte[] txdata=new byte[12];

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;
			txdata[4]=0;
			txdata[5]=6;
			// Compose the core Modbus message
			txdata[6]=deviceAddress;
			txdata[7]=6;
			txdata[8]=(byte)(Register/256);
			txdata[9]=(byte)(Register%256);
			txdata[10]=Data[0];
			txdata[11]=Data[1];
	
			int counter=0;
			int retrymax=1;

			if(EnableRetries)
				retrymax=retryCountPresetSingleRegister;

			COMMERRORS comStatus;
			do
			{
				// Send message
				comStatus=SendMessage(txdata);
				if(comStatus==COMMERRORS.OK)
				{
					//Receive the response
					comStatus=ReceiveMessage(Function_Code.PRESETSINGLEREGISTER,out rxdata,Register,1);
					if(comStatus==COMMERRORS.OK)
						return comStatus;
				}

				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				counter++;
			} while(counter<retrymax);
			return comStatus;
		}

		public override COMMERRORS PresetMultipleRegisters(int StartingAddress,int NumRegisters,byte[] Data)
		{
			byte[] rxdata=null;

			int DataLength=Data.Length;

			// The byte count travels in a single byte (txdata[12]), so anything above 127
			// registers is refused before a frame is built.
			if((NumRegisters*2)>255)
			{
				return COMMERRORS.ERROR;
			}
			// Data must hold exactly two bytes per register; for example, 3 registers need 6
			// bytes.
			if((NumRegisters*2)!=DataLength)
			{
				return COMMERRORS.ERROR;
			}

			// Send the message
			byte[] txdata=new byte[13+DataLength];

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;
			txdata[4]=0;
			txdata[5]=(byte)(7+DataLength);
			// Compose the core Modbus message
			txdata[6]=deviceAddress;
			txdata[7]=16;
			txdata[8]=(byte)(StartingAddress/256);
			txdata[9]=(byte)(StartingAddress%256);
			txdata[10]=(byte)(NumRegisters/256);
			txdata[11]=(byte)(NumRegisters%256); 
			txdata[12]=(byte)(NumRegisters*2);
			Array.Copy(Data,0,txdata,13,DataLength);

			int counter=0;
			int retrymax=1;

			if(EnableRetries)
				retrymax=retryCountPresetMultipleRegisters;

			COMMERRORS comStatus;
			do
			{
				// Send message
				comStatus=SendMessage(txdata);
				if(comStatus==COMMERRORS.OK)
				{
					//Receive the response
					comStatus=ReceiveMessage(Function_Code.PRESETMULTIPLEREGISTERS,out rxdata,StartingAddress,NumRegisters);
					if(comStatus==COMMERRORS.OK)
						return comStatus;
				}

				System.Threading.Thread.Sleep(waitBeforeRetryMs);
				counter++;
			} while(counter<retrymax);

			return comStatus;
		}

		/// <summary>
		/// Discards any unread input first, so leftover bytes from an earlier exchange are not
		/// taken as this reply; a Write result of exactly 1 counts as success.
		/// </summary>
		private COMMERRORS SendMessage(byte[] outdata)
		{
			//Clear out any residual characters
			comm_interface.ClearInput();

			int written=comm_interface.Write(outdata);
			if(written==1)
				return COMMERRORS.OK;
			return COMMERRORS.ERROR;
		}

		// Receive the response
		private COMMERRORS ReceiveMessage(Function_Code fc,out byte[] data,int startingRegister, int numRegisters)
		{
			byte[] rxdata=null;
			int bytestoread=0;
			COMMERRORS comStatus;
			int read=0;

			data=null;

			// Read TCP header (6 bytes)
			bytestoread=6;

			int timeout=headerWaitTime;
			read=comm_interface.Read(out rxdata,bytestoread,timeout);

			if(read==6)
			{
				// Check transaction ID
				if(!((rxdata[MB_TCP_HDR.TRANSACTIONIDHIGH]==(headerCounter/256))&&
					(rxdata[MB_TCP_HDR.TRANSACTIONIDLOW]==(headerCounter%256))))
				{
					return COMMERRORS.WRONGTOKEN;
				}
				//Check protocol identifier
				if(!((rxdata[MB_TCP_HDR.PROTOCOLIDHIGH]==0)&&(rxdata[MB_TCP_HDR.PROTOCOLIDLOW]==0)))
				{
					return COMMERRORS.WRONGTOKEN;
				}

				//Get length
				int length=rxdata[MB_TCP_HDR.LENGTHHIGH]*256+rxdata[MB_TCP_HDR.LENGTHLOW];

				//Read rest of the frame
				bytestoread=length;
				timeout=bodyWaitTime;
				read=comm_interface.Read(out rxdata,bytestoread,timeout);
				if(read==length)
				{
					if(rxdata[0]==deviceAddress)
					{
						// Check for supported function code
						if(rxdata[1]==(byte)fc)
						{
							if((fc==Function_Code.READHOLDINGREGISTERS)||(fc==Function_Code.READINPUTREGISTERS))
							{
								// Check for correct byte count
								int numBytes=(int)rxdata[2];
								// rxdata[2] is the byte count of a read reply; for 10 registers it
								// must be 20.
								if(numBytes!=(numRegisters*2))
								{
									return COMMERRORS.BADLEN;
								}

								data=new byte[read];
								rxdata.CopyTo(data,0);

								return COMMERRORS.OK;
							}
							else if((fc==Function_Code.PRESETSINGLEREGISTER)||(fc==Function_Code.PRESETMULTIPLEREGISTERS))
							{
								data=new byte[read];
								rxdata.CopyTo(data,0);

								return COMMERRORS.OK;
							}
							else
							{
								return COMMERRORS.WRONGTOKEN;
							}
						}
						else if(rxdata[1]==((byte)fc|0x80))
						{
							comStatus=MODBUSERR_to_COMMERRORS(rxdata[2]);
							return comStatus;
						}
						else
						{
							return COMMERRORS.WRONGTOKEN;
						}
					}
					else
					{
						return COMMERRORS.WRONGTOKEN;
					}
				}
				else
				{
					return COMMERRORS.BADLEN;
				}
			}

			// At least TCP response header failed
			return COMMERRORS.CNORESP;
		}

		public int GetLastError()
		{
			return lastError;
		}

		public string GetLastErrorStr()
		{
			if(lastError==0)
				return "";
			return lastError.ToString();
		}

		/// <summary>
		/// Sends a fixed 30-byte function 0x45 frame whose 24 bytes after the header hold the unit,
		/// the function, a 16-bit inner length, four flag bytes and five DWORDs. Only the command
		/// code, and for commands 32 and 37 the sub-command and flags, are nonzero.
		/// </summary>
		public override COMMERRORS LDARead(int CommandCode,int SubCmdCode, bool Continuation,bool LastBlock,out byte[] rxdata)
		{
			// Send the message
			byte[] txdata=new byte[30];
			rxdata=null;
			// Cleared before sending so a caller reading LDA_StatusCode never sees the result of
			// an earlier exchange if this one fails.
			LDA_StatusCode=0;	// InProgress

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;	// protocol
			txdata[4]=0;
			// Both this header length and the inner length in bytes 8 and 9 are 24, the frame size
			// minus the 6 header bytes.
			txdata[5]=24;
			// Compose the Modbus core header
			txdata[6]=deviceAddress;
			txdata[7]=0x45;
			txdata[8]=0;
			txdata[9]=24;
			// User flags
			txdata[10]=0;
			txdata[11]=0;
			txdata[12]=0;
			txdata[13]=0;

			// CommandCode (DWORD in big endian)
			byte[] dword=util.toArr(CommandCode,true);
			txdata[14]=dword[0];
			txdata[15]=dword[1];
			txdata[16]=dword[2];
			txdata[17]=dword[3];
			// SubCmdCode
			txdata[18]=0;
			txdata[19]=0;
			txdata[20]=0;
			txdata[21]=0;
			// PHY mode/FaultCode/BitRate/Interleave
			txdata[22]=0;
			txdata[23]=0;
			txdata[24]=0;
			txdata[25]=0;
			// UserDataLength
			txdata[26]=0;
			txdata[27]=0;
			txdata[28]=0;
			txdata[29]=0;

			switch(CommandCode)
			{
				case 32:
				case 37:
					// The continuation bit (0x80) and the last-block bit (0x40) share the first
					// flag byte.
					if(Continuation)
					{
						txdata[10]|=0x80;
					}
					if(LastBlock)
					{
						txdata[10]|=0x40;
					}
					dword=util.toArr(SubCmdCode,true);
					txdata[18]=dword[0];
					txdata[19]=dword[1];
					txdata[20]=dword[2];
					txdata[21]=dword[3];
					break;
			}
			// Send message
			COMMERRORS status;
			// Up to three attempts; a failed send returns at once, while a failed receive waits
			// one second before the next attempt.
			int nRetry=0;
			do
			{
				status=SendMessage(txdata);

				if(status==COMMERRORS.OK)
				{
					//Receive the response
					status=LDAReceiveMessage(out rxdata,CommandCode,SubCmdCode);

					// Wait
					if(status!=COMMERRORS.OK)
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				else
					return status;

				nRetry++;
			}while(status!=COMMERRORS.OK&&nRetry<3);
				
			return status;		
		}
		/// <summary>
		/// Builds a function 0x45 frame for the commands listed in the first switch and returns
		/// UNSUPPORTED_COMMAND for any other command. Data is read only by the commands that carry
		/// a payload, and those commands need it to be non-null.
		/// </summary>
		public override COMMERRORS LDAWrite(int CommandCode,int SubCmdCode,int TotalLength, LDA_Flags Flags, byte[] Data, out byte[] rxdata)
		{
			rxdata=null;
			LDA_StatusCode=0;	// InProgress

			// Check for unsupported commands
			int DataLength;
			switch(CommandCode)
			{
				case 2:
				case 3:
				case 5:
				case 7:
				case 13:
				case 40:
					// Commands with no payload use the bare 30-byte frame: 12 bytes covering the
					// header, unit, function and inner length, then 18 more bytes.
					DataLength=12+18;

					break;

				case 4:
				case 11:
				case 12:
				case 30:
				case 33:
				case 34:
				case 35:
				case 36:
				case 37:
				case 38:
				case 39:
				case 41:
					// Payload commands append Data after byte 30; for example, 10 bytes give a
					// 40-byte frame.
					DataLength=12+18+Data.Length;

					break;

				default:
					return COMMERRORS.UNSUPPORTED_COMMAND;
			}
			// Length of everything after the header, written both to the header length field and
			// to the inner length; for a 40-byte frame this is 34.
			int UWGLength=DataLength-6;

			// Send the message
			byte[] txdata=new byte[DataLength];

			// Update the header counter
			headerCounter++;
			// Compose the Modbus header
			txdata[0]=(byte)(headerCounter/256);
			txdata[1]=(byte)(headerCounter%256);
			txdata[2]=0;
			txdata[3]=0;	// protocol
			txdata[4]=(byte)(UWGLength/256);
			txdata[5]=(byte)(UWGLength%256);
			// Compose the Modbus core header
			txdata[6]=deviceAddress;
			txdata[7]=0x45;
			txdata[8]=(byte)(UWGLength/256);
			txdata[9]=(byte)(UWGLength%256);
			// User flags
			txdata[10]=0;
			txdata[11]=0;
			txdata[12]=0;
			txdata[13]=0;
			// The last-block bit is set for every command, before the per-command flags are added
			// below.
			if(Flags.LastBlock)
			{
				txdata[10]|=0x40;
			}

			// CommandCode (DWORD big endian)
			byte[] dword=util.toArr(CommandCode,true);
			txdata[14]=dword[0];
			txdata[15]=dword[1];
			txdata[16]=dword[2];
			txdata[17]=dword[3];
			// SubCmdCode
			txdata[18]=0;
			txdata[19]=0;
			txdata[20]=0;
			txdata[21]=0;
			// PHY mode/FaultCode/BitRate/Interleave
			txdata[22]=0;
			txdata[23]=0;
			txdata[24]=0;
			txdata[25]=0;
			// UserDataLength
			txdata[26]=0;
			txdata[27]=0;
			txdata[28]=0;
			txdata[29]=0;

			switch(CommandCode)
			{
				// These do not have user data
				case 2:
				case 3:
				case 5:
				case 13:
				case 40:
					break;

				// These just have a SubCmdCode
				case 7:
					// Set the subcommand
					dword=util.toArr(SubCmdCode,true);
					txdata[18]=dword[0];
					txdata[19]=dword[1];
					txdata[20]=dword[2];
					txdata[21]=dword[3];
					break;

				// These have SubCmdCode, TotalLength,and additional data
				case 4:
				case 38:
					// Start a continuation frame
					if(Flags.Continuation)
					{
						txdata[10]|=(byte)(0x80);
					}

					// Set the subcommand
					dword=util.toArr(SubCmdCode,true);
					txdata[18]=dword[0];
					txdata[19]=dword[1];
					txdata[20]=dword[2];
					txdata[21]=dword[3];

					// Total length 
					dword=util.toArr(TotalLength,true);
					txdata[26]=dword[0];
					txdata[27]=dword[1];
					txdata[28]=dword[2];
					txdata[29]=dword[3];

					// Set the data
					Array.Copy(Data,0,txdata,30,Data.Length);
					break;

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
					// Direction specifier (master->slave=0)
					if(Flags.Directory)
					{
						txdata[10]|=(byte)(0x20);
					}
					// Set the subcommand
					if(CommandCode==41)
					{
						int newSubCommand=4096;
				
						dword=util.toArr(newSubCommand,true);
						txdata[18]=dword[0];
						txdata[19]=dword[1];
						txdata[20]=dword[2];
						txdata[21]=dword[3];
					}

					// Total length 
					int totlen=Data.Length;
					dword=util.toArr(totlen,true);
					txdata[26]=dword[0];
					txdata[27]=dword[1];
					txdata[28]=dword[2];
					txdata[29]=dword[3];

					// Set the data
					Array.Copy(Data,0,txdata,30,Data.Length);
					break;

				default:
					return COMMERRORS.UNSUPPORTED_COMMAND;
			}

			// Send message
			COMMERRORS status;
			// Up to three attempts with no delay between them; a failed send returns at once.
			int nRetry=0;
			do
			{
				status=SendMessage(txdata);
				if(status==COMMERRORS.OK)
				{
					//Receive the response
					status=LDAReceiveMessage(out rxdata,CommandCode,SubCmdCode);
				}
				else
					return status;

				nRetry++;
			}while(status!=COMMERRORS.OK&&nRetry<3);
			return status;
		}
		/// <summary>
		/// Checks the 6-byte header the same way ReceiveMessage does, then decodes a 0x45 body into
		/// the inherited LDA_ fields and returns the payload in Data. Which bytes form the payload
		/// depends on CommandCode.
		/// </summary>
		private COMMERRORS LDAReceiveMessage(out byte [] Data, int CommandCode, int SubCmdCode)
		{
			byte [] rxdata=null;
			int bytestoread=0;
			COMMERRORS comStatus;
			int read=0;
			int framelength;

			Data=null;

			// Data Link layer
			LDA_FrameLength=0;
			LDA_StatusCode=0;
			LDA_UserCommandCode=0;
			LDA_UserFlags=0;
			LDA_UserSubCmdCode=0;

			// Read TCP header (6 bytes)
			bytestoread=6;

			int timeout=headerWaitTime;
			read=comm_interface.Read(out rxdata,bytestoread,timeout);

			if(read==6)
			{
				// Check transaction ID
				if(!((rxdata[MB_TCP_HDR.TRANSACTIONIDHIGH]==(headerCounter/256))&&
					(rxdata[MB_TCP_HDR.TRANSACTIONIDLOW]==(headerCounter%256))))
				{
					return COMMERRORS.WRONGTOKEN;
				}
				//Check protocol identifier
				if(!((rxdata[MB_TCP_HDR.PROTOCOLIDHIGH]==0)&&(rxdata[MB_TCP_HDR.PROTOCOLIDLOW]==0)))
				{
					return COMMERRORS.WRONGTOKEN;
				}

				//Get length
				int length=rxdata[MB_TCP_HDR.LENGTHHIGH]*256+rxdata[MB_TCP_HDR.LENGTHLOW];

				//Read rest of the frame
				bytestoread=length;

				timeout=bodyWaitTime;
				read=comm_interface.Read(out rxdata,bytestoread,timeout);
				if(read==length)
				{
					if(rxdata[0]==deviceAddress)
					{
						// Check for supported function code
						if(rxdata[1]==0x45)
						{
							// The body holds the unit and function, a 16-bit frame length, then
							// five DWORDs at offsets 4, 8, 12, 16 and 20 (flags, command,
							// sub-command, status and user-data length), with the payload starting
							// at offset 24.
							LDA_FrameLength=rxdata[2]*256u+rxdata[3];

							// User data layer
							LDA_UserFlags=util.ToUInt32(rxdata,4,true);
							LDA_UserCommandCode=util.ToUInt32(rxdata,8,true);
							LDA_UserSubCmdCode=util.ToUInt32(rxdata,12,true);
							// Result data layer
							LDA_StatusCode=util.ToUInt32(rxdata,16,true);
							LDA_UserDataLength=util.ToUInt32(rxdata,20,true);

							switch(CommandCode)
							{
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
									// For these commands the payload size is the user-data length
									// field; for example, a value of 8 copies rxdata[24..31].
									if(LDA_UserDataLength>0)
									{
										Data=new byte[LDA_UserDataLength];
										Array.Copy(rxdata,24,Data,0,(int)LDA_UserDataLength);
									}
									else
									{
										Data=null;
									}
									return COMMERRORS.OK;

								case 32:
								case 37:
									// Block commands 32 and 37 take their payload size from the
									// frame length minus the 24 bytes before it, so a frame length
									// of 124 gives 100 bytes.
									framelength=(int)LDA_FrameLength-24;
									if(framelength>0)
									{
										Data=new byte[framelength];
										Array.Copy(rxdata,24,Data,0,framelength);
									}
									else
									{
										// An empty block still yields a one-byte array holding 0
										// instead of null.
										Data=new byte[1];
										Data[0]=0;
									}
									return COMMERRORS.OK;
								default:
									// Other commands get the whole body, starting at the unit
									// byte.
									if(rxdata.Length>0)
									{
										Data=new byte[rxdata.Length];
										rxdata.CopyTo(Data,0);
									}
									else
									{
										Data=null;
									}
									return COMMERRORS.OK;
							}
						}
						else if(rxdata[1]==0xc5)
						{
							comStatus=MODBUSERR_to_COMMERRORS(rxdata[2]);
							return comStatus;
						}
						else
						{
							return COMMERRORS.WRONGTOKEN;
						}
					}
					else
					{
						return COMMERRORS.WRONGTOKEN;
					}
				}
				else
				{
					return COMMERRORS.BADLEN;
				}
			}

			// At least TCP response header failed
			return COMMERRORS.CNORESP;
		}
	}
}
