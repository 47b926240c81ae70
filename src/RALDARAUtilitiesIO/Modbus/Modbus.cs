using System;
using RALDARA.Utilities.Diagnostic;

namespace RALDARA.Utilities.IO
{

	/// <summary>
	/// Core class for Modbus functionality.
	/// </summary>
	public abstract class Modbus
	{
		#region Datamembers
		/// <summary>
		/// The constructor sets these defaults: address 1, both wait times 1000, retries off with
		/// two tries per command.
		/// </summary>
		public byte deviceAddress;
		public int headerWaitTime;
		public int bodyWaitTime;

		/// <summary>
		/// The constructor never sets these, so they start at zero.
		/// </summary>
		public uint LDA_FrameLength;
		public uint LDA_UserFlags;
		public uint LDA_UserCommandCode;
		public uint LDA_UserSubCmdCode;
		public uint LDA_StatusCode;
		public uint LDA_UserDataLength;

		public bool EnableRetries;
		public int retryCountReadHoldingRegisters;
		public int retryCountPresetSingleRegister;
		public int retryCountPresetMultipleRegisters;
		public int waitBeforeRetryMs;
		#endregion

		#region Public Functions
		/// <summary>
		/// Returns the protocol type.
		/// </summary>
		public abstract Modbus.PROTOCOLTYPE protocol {get;}

		/// <summary>
		/// Performs the Read Holding Register command.
		/// </summary>
		/// <param name="StartingRegister">The starting register.</param>
		/// <param name="NumRegisters">Number of registers to read.</param>
		/// <param name="rxdata">The data.</param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS ReadHoldingRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata);
		
		/// <summary>
		/// Performs the Read Input Register command.
		/// </summary>
		/// <param name="StartingRegister">The starting register.</param>
		/// <param name="NumRegisters">Number of registers to read.</param>
		/// <param name="rxdata">The data.</param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS ReadInputRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata);

		/// <summary>
		/// Performs the Preset Single Register command.
		/// </summary>
		/// <param name="Register">The register to write.</param>
		/// <param name="Data">The raw Data to be written.</param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS PresetSingleRegister(int Register, byte[] Data);
		
		/// <summary>
		/// Performs the Preset Multiple Register command.
		/// </summary>
		/// <param name="StartingAddress"></param>
		/// <param name="NumRegisters"></param>
		/// <param name="Data"></param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS PresetMultipleRegisters(int StartingAddress, int NumRegisters, byte[] Data);

		/// <summary>
		/// Performs the LDA Read command.
		/// </summary>
		/// <param name="CommandCode">The LDACommand code.</param>
		/// <param name="SubCmdCode">The LDACommand subcode.</param>
		/// <param name="Continuation">Continuation flag.</param>
		/// <param name="LastBlock">Last block flag.</param>
		/// <param name="rxdata">The data.</param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS LDARead(int CommandCode, int SubCmdCode, bool Continuation, bool LastBlock, out byte[] rxdata);
		
		/// <summary>
		/// Performs the LDA Write command.
		/// </summary>
		/// <param name="CommandCode">The LDACommand code.</param>
		/// <param name="SubCmdCode">The LDACommand subcode.</param>
		/// <param name="TotalLength">Total length of transaction.</param>
		/// <param name="Flags">The flags.</param>
		/// <param name="Data">The raw Data to be written.</param>
		/// <param name="rxdata">The data.</param>
		/// <returns>A status code.</returns>
		public abstract COMMERRORS LDAWrite(int CommandCode, int SubCmdCode, int TotalLength, LDA_Flags Flags, byte[] Data, out byte[] rxdata);
		#endregion

		#region Constructor(s)
		public Modbus()
		{
			deviceAddress = 1;
			headerWaitTime = 1000;
			bodyWaitTime = 1000;
			EnableRetries = false;
			retryCountReadHoldingRegisters = 2;
			retryCountPresetSingleRegister = 2;
			retryCountPresetMultipleRegisters = 2;
			waitBeforeRetryMs = 1000;
		}
		#endregion

		#region Helper functions
		/// <summary>
		/// Converts Modbus error codes to program-wide error codes.
		/// </summary>
		/// <param name="mEC">The error code.</param>
		/// <returns>The equivalent program-wide error code.</returns>
		public static ERROR_CODES COMMERRORS_to_ERROR_CODES(COMMERRORS mEC) {
			// Any value without a case below falls through to UNDEFINED, including an int cast to
			// COMMERRORS that is not a member.
			ERROR_CODES rt = ERROR_CODES.UNDEFINED;

			switch (mEC) {
				// The ACKNOWLEDGE exception counts as success, the same as OK.
				case COMMERRORS.ACKNOWLEDGE:
				case COMMERRORS.OK:
					rt = ERROR_CODES.SUCCESS;
					break;

				// Frame length and CRC faults map to COMMAND_FAILED rather than the general
				// FAILED, so callers can tell a damaged frame apart.
				case COMMERRORS.BADLEN:
				case COMMERRORS.BADCRC:
					rt = ERROR_CODES.COMMAND_FAILED;
					break;

				case COMMERRORS.ERROR:
					rt = ERROR_CODES.FAILED;
					break;

				// Device exceptions, token faults, noise and no-response all collapse to FAILED.
				// Callers that need the exact cause must keep the COMMERRORS value.
				case COMMERRORS.ILLEGAL_DATA_VALUE:
				case COMMERRORS.ILLEGAL_DATA_ADDRESS:
				case COMMERRORS.ILLEGAL_FUNCTION:
				case COMMERRORS.NOISE:
				case COMMERRORS.CNORESP:
				case COMMERRORS.NOTOKEN:
				case COMMERRORS.WRONGTOKEN:
					rt = ERROR_CODES.FAILED;
					break;

				case COMMERRORS.PORTCLOSED:
				case COMMERRORS.PERMISSION_DENIED:
					rt = ERROR_CODES.FAILED;
					break;

				case COMMERRORS.SLAVE_DEVICE_BUSY:
				case COMMERRORS.SLAVE_DEVICE_FAILURE:
					rt = ERROR_CODES.FAILED;
					break;

				// Both timeout kinds map to TIMEOUT. This is the only path to that code.
				case COMMERRORS.TIMEOUTDATA:
				case COMMERRORS.TIMEOUT:
					rt = ERROR_CODES.TIMEOUT;
					break;

				case COMMERRORS.UNSUPPORTED_COMMAND:
					rt = ERROR_CODES.COMMAND_UNKNOWN;
					break;

				default:
					rt = ERROR_CODES.UNDEFINED;
					break;
			}

			return rt;
		}

		/// <summary>
		/// Converts Modbus error codes to program-wide error codes.
		/// </summary>
		/// <param name="mb_error">The error code.</param>
		/// <returns>The equivalent program-wide error code.</returns>
		public static COMMERRORS MODBUSERR_to_COMMERRORS(int mb_error) {
			// Takes the raw exception byte from a response as an int.
			switch (mb_error) {
				case (int) MODBUSERR.ILLEGAL_FUNCTION:
					return COMMERRORS.ILLEGAL_FUNCTION;
				case (int) MODBUSERR.ILLEGAL_DATA_ADDRESS:
					return COMMERRORS.ILLEGAL_DATA_ADDRESS;
								
				case (int) MODBUSERR.ACKNOWLEDGE:
					return COMMERRORS.ACKNOWLEDGE;
				case (int) MODBUSERR.ILLEGAL_DATA_VALUE:
					return COMMERRORS.ILLEGAL_DATA_VALUE;
				case (int) MODBUSERR.SLAVE_DEVICE_BUSY:
					return COMMERRORS.SLAVE_DEVICE_BUSY;
				case (int) MODBUSERR.SLAVE_DEVICE_FAILURE:
					return COMMERRORS.SLAVE_DEVICE_FAILURE;
				// Any code outside 1 to 6, including 0, becomes the generic ERROR.
				default:
					return COMMERRORS.ERROR;
			}
		}
		#endregion


		#region Enums
		#region LDA_Flags Class
		/// <summary>
		/// Nested with the enums. A new instance has all three flags false.
		/// </summary>
		public class LDA_Flags {
			public bool Continuation;
			public bool LastBlock;
			public bool Directory;
			public LDA_Flags() {
				Continuation = false;
				LastBlock = false;
				Directory = false;
			}
		}
		#endregion

		#region COMMERRORS Enum
		//Error Codes
		//Meter errors are in the ranges of
		//0x0B - 0x10
		//negative numbers are for slave initiated errors
		public enum COMMERRORS 
		{
			/// <summary>
			/// OK is the only zero value, so default(COMMERRORS) reads as success.
			/// </summary>
			OK = 0,  //no error
			TIMEOUT = (-1), //timeout
			TIMEOUTDATA = (-2), //timeout
			PORTCLOSED = (-3), //port has been closed
			WRONGTOKEN = (-4), //wrong token for the acknowledge
			NOTOKEN = (-5), //could not find the token
			BADCRC = (-6), //bad crc on received frame
			BADLEN = (-7), //bad length of received frame
			CNORESP = (-8), //connection not responding
			NOISE = (-9), //unsolicited data
			/// <summary>
			/// Each device exception is the negated Modbus exception code minus 10. For example,
			/// ILLEGAL_FUNCTION 1 becomes -11 and SLAVE_DEVICE_BUSY 6 becomes -16. The conversion
			/// uses an explicit switch, so both enums must be kept in step by hand.
			/// </summary>
			ILLEGAL_FUNCTION = (-11), //see c equivalent enum
			ILLEGAL_DATA_ADDRESS = (-12), //see c equivalent enum
			ILLEGAL_DATA_VALUE = (-13), //see c equivalent enum
			SLAVE_DEVICE_FAILURE = (-14), //see c equivalent enum
			ACKNOWLEDGE = (-15), //see c equivalent enum
			SLAVE_DEVICE_BUSY = (-16), //see c equivalent enum
			ERROR  = (-99), //general error
			UNSUPPORTED_COMMAND = (-100), //command not supported
			/// <summary>
			/// The only positive error value. A check for "negative means error" misses it.
			/// </summary>
			PERMISSION_DENIED = 101, // should not send command since permission denied in the LDA protocol
		}
		#endregion

		#region Function_Code Enum
		// In the order of the spec
		public enum Function_Code 
		{
			READCOILSTATUS = 0x01,
			READINPUTSTATUS = 0x02,
			READHOLDINGREGISTERS = 0x03,
			READINPUTREGISTERS = 0x04,
			FORCESINGLECOIL = 0x05,
			PRESETSINGLEREGISTER = 0x06,
			READEXCEPTIONSTATUS = 0x07,
			FETCHCOMMEVENTCOUNTER = 0x0B,
			FETCHCOMMEVENTLOG = 0x0C,
			FORCEMULTIPLECOILS = 0x0F,
			PRESETMULTIPLEREGISTERS = 0x10,
			REPORTSLAVEID = 0x11,
			READGENERALREFERENCE = 0x14,
			WRITEGENERALREFERENCE = 0x15,
			MASKWRITE4XREGISTER = 0x16,
			READWRITE4XREGISTER = 0x17,
			READFIFOQUEUE = 0x18,
			/// <summary>
			/// Listed out of numeric order and the values have gaps, so the members cannot be
			/// treated as a contiguous range.
			/// </summary>
			DIAGNOSTICS = 0x08, //includes all 11 echo subfunctions
			LARGEDATAACCESS = 0x45
		}
		#endregion

		#region LDACOMMANDS Enum
		//LDA related commands, from the LDA spec
		// NI: not implemented
		public enum LDACOMMANDS 
		{
			DEVICE_ID = 0x01,

			DEVICE_RESET = 0x02, //NI
			DEVICE_RESTART = 0x03, //NI
			FIRMWARE_UPDATE = 0x04, //NI
			ABORT_TRANSMISSION = 0x05, 
			GET_CUR_DAT_OUT_SIZE = 0x06,
			SET_CUR_DAT_OUT_SIZE = 0x07, // NI

			USER_SEC_STATUS = 0x0a, 
			SEND_USERNAME = 0x0b,
			SEND_PASSWORD = 0x0c,
			LOG_OFF = 0x0d,

			FIRMWARE_UPDATE_STATUS = 0x14, //NI
			FIRMWARE_INFO = 0x15, //NI

			CHANGE_DIRECTORY = 0x1e,
			GET_CURRENT_DIR = 0x1f,
			GET_CURRENT_DIR_CON = 0x20, // NI
			CREATE_DIRECTORY = 0x21,
			DELETE_FILE_OR_DIR = 0x22, //NI
			RENAME_FILE_OR_DIR_FROM = 0x23, //NI
			RENAME_FILE_OR_DIR_TO = 0x24, //NI
			READ_FILE = 0x25,
			WRITE_FILE = 0x26,
			GET_FILE_DETAILS = 0x27,
			CLOSE_FILE = 0x28,
			GET_FILE_CHECKSUM = 0x29, //NI
			/// <summary>
			/// These two are 1000 and 1001, so they do not fit in a single byte like the other
			/// command codes.
			/// </summary>
			DELETE_FILE = 0x3e8,
			REMOVE_DIR = 0x3e9
		}
		#endregion

		#region LDASTATUS Enum
		// LDA related codes also from the spec
		public enum LDASTATUS
		{
			/// <summary>
			/// Values from Data_Not_Found up exceed 0xff and need at least two bytes. No_Response
			/// is zero, so an unset status reads as No_Response.
			/// </summary>
			No_Response = 0x00,
			OK = 0xaa,
			In_Process = 0xbb,
			Failed = 0xfa,
			Not_Authorized = 0xff,
			Data_Not_Found = 0x0100,
			Command_Not_Supported = 0x0101,
			Invalid_Frame_Length =  0x0102,
			Invalid_User_Length = 0x0103,
			User_Data_Length_larger = 0x0104,
			User_Data_Rec_Buf_Not_Rdy = 0x0105,
			User_data_Rec_Error = 0x0106,
			Firmware_Update_Tran_Done = 0x0107,
			Firmware_Update_Tran_Fail = 0x0108,
			User_Logged_On = 0x0109,
			User_Logged_Off = 0x010a,
			Firmware_Updt_In_Process = 0x010b,
			Firmware_Update_Failed = 0x010C,
			Firmware_Update_Done = 0x010d,
			Firmware_Update_Idle = 0x010e,
			User_Sec_Priv_Restricted = 0x010f,
			User_Sec_Setting_Changed = 0x0110,
			File_Or_Dir_Does_Not_Exi = 0x0111,
			Already_In_The_Root = 0x0112,
			Directory_Already_Exists = 0x0113,
			Permission_Denied = 0x0114,
			Name_Is_Invalid = 0x0115,
			File_In_Use = 0x0116,
			Directory_Is_Not_Empty = 0x0117,
			Handle_Does_Not_Exist = 0x0118,
			Invalid_Handle = 0x0119,
			File_Seek_Invalid = 0x011a,
			Byte_Count_Invalid = 0x011b,
			Handle_In_Use = 0x011c,
			Disk_Full = 0x011d,
			File_Open_Error = 0x011e,
			File_Size_Is_Zero = 0x011f,
			Missed_Write_Frame = 0x0120,
			Invalid_Write_Sequence = 0x0121
		}
		#endregion


		#region MESSAGEERROR Enum
		public enum MESSAGEERROR 
		{
			/// <summary>
			/// Values are single bits, so several can be ORed together. For example,
			/// BAD_SLAVEADDRESS | BAD_REGSITERCOUNT is 0x0005. Without a Flags attribute, ToString
			/// on a combination gives the number.
			/// </summary>
			BAD_SLAVEADDRESS =				0x0001,
			BAD_STARTINGREGSITER =			0x0002,
			BAD_REGSITERCOUNT =				0x0004,
			NS_BROADCAST =					0x0008
		}
		#endregion

		#region MODBUSERR Enum
		/// <summary>
		/// Values are the Modbus exception codes as they come back in a response.
		/// MODBUSERR_to_COMMERRORS matches on these numbers.
		/// </summary>
		public enum MODBUSERR {
			ILLEGAL_FUNCTION = 0x01,
			ILLEGAL_DATA_ADDRESS = 0x02,
			ILLEGAL_DATA_VALUE = 0x03,
			SLAVE_DEVICE_FAILURE = 0x04,
			ACKNOWLEDGE = 0x05,
			SLAVE_DEVICE_BUSY = 0x06
		}
		#endregion

		#region PROTOCOLTYPE Enum
		/// <summary>
		/// Implicit values 0, 1 and 2.
		/// </summary>
		public enum PROTOCOLTYPE {
			ASCII,
			RTU,
			TCP
		}
		#endregion
		#endregion
		}
}
