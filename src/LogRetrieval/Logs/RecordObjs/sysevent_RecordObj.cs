using System;
using System.Collections;
using System.Collections.Generic;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// A sysevent_RecordObj for the sysevent_log
    /// </summary>
    [Serializable]
    public class sysevent_RecordObj : base_RecordObj
	{
	    #region Enum - EVENT_TYPE
	    /// <summary>
		/// Enum for EVENT_TYPE
		/// </summary>
		public enum EVENT_TYPE
		{
			/// <summary>
			/// RUN_TIME_STATUS
			/// </summary>
			RUN_TIME_STATUS					= 0,

			/// <summary>
			/// PASSWORD
			/// </summary>
			PASSWORD						= 1,

			/// <summary>
			/// CHANGE_PROGRAMMABLE_SETTINGS
			/// </summary>
			CHANGE_PROGRAMMABLE_SETTINGS	= 2,

			/// <summary>
			/// CHANGE_FIRMWARE
			/// </summary>
			CHANGE_FIRMWARE					= 3,

			/// <summary>
			/// CHANGE_TIME
			/// </summary>
			CHANGE_TIME						= 4,

			/// <summary>
			/// TEST_MODE
			/// </summary>
			TEST_MODE						= 5,

			/// <summary>
			/// LOG_DOWNLOAD
			/// </summary>
			LOG_DOWNLOAD					= 6,

			/// <summary>
			/// FEATURE_RESET
			/// </summary>
			FEATURE_RESET					= 7,

			/// <summary>
			/// SYSTEM_INITIALIZATION_PROBLEM
			/// </summary>
			SYSTEM_INITIALIZATION_PROBLEM	= 8,

			/// <summary>
			/// CHANGE_METER_SERIAL_NUMBER
			/// </summary>
			CHANGE_METER_SERIAL_NUMBER		= 9,

			/// <summary>
			/// Board Settings Update
			/// </summary>
			BIO_BYTE						= 10,

			/// <summary>
			/// V-Switch Transition
			/// </summary>
			V_SWITCH						= 11,

			/// <summary>
			/// SECURITY
			/// </summary>
			SECURITY						= 12,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED						= 255
		}
		#endregion Enum - EVENT_TYPE

		#region Enum - EVENT__BIO_BYTE_SEQUENCE
		/// <summary>
		/// Enum for EVENT__BIO_BYTE_SEQUENCE
		/// </summary>
		public enum EVENT__BIO_BYTE_SEQUENCE
		{
			/// <summary>
			/// FIRST_RECORD
			/// </summary>
			FIRST_RECORD			= 0,

			/// <summary>
			/// SECOND_RECORD
			/// </summary>
			SECOND_RECORD			= 1,

			/// <summary>
			/// THIRD_RECORD
			/// </summary>
			THIRD_RECORD			= 2,
		}
		#endregion Enum - EVENT__BIO_BYTE_SEQUENCE

		#region Enum - EVENT__RUN_TIME_STATUS
		/// <summary>
		/// Enum for EVENT__RUN_TIME_STATUS
		/// </summary>
		public enum EVENT__RUN_TIME_STATUS
		{
			/// <summary>
			/// STOPPED
			/// </summary>
			STOPPED		= 0,

			/// <summary>
			/// STARTED
			/// </summary>
			STARTED		= 1,

			/// <summary>
			/// ACTIVE
			/// </summary>
			ACTIVE		= 2,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED	= 255
		}
		#endregion Enum - EVENT__RUN_TIME_STATUS

		#region Enum - EVENT__PASSWORD_B0
		/// <summary>
		/// Enum for EVENT__PASSWORD_B0
		/// </summary>
		public enum EVENT__PASSWORD_B0
		{
			/// <summary>
			/// ENABLED
			/// </summary>
			ENABLED					= 0,

			/// <summary>
			/// DISABLED
			/// </summary>
			DISABLED				= 1,

			/// <summary>
			/// LEVEL_1_CHANGED
			/// </summary>
			LEVEL_1_CHANGED			= 2,

			/// <summary>
			/// LEVEL_2_CHANGED
			/// </summary>
			LEVEL_2_CHANGED			= 3,

			/// <summary>
			/// LEVEL_1_GRANTED
			/// </summary>
			LEVEL_1_GRANTED			= 4,

			/// <summary>
			/// LEVEL_2_GRANTED
			/// </summary>
			LEVEL_2_GRANTED			= 5,

			/// <summary>
			/// INVALID_PASSWORD_GIVEN
			/// </summary>
			INVALID_PASSWORD_GIVEN	= 6,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED				= 255
		}
		#endregion Enum - EVENT__PASSWORD_B0

		#region Enum - EVENT__PORT
		/// <summary>
		/// Enum for EVENT__PORT
		/// </summary>
		public enum EVENT__PORT
		{
			/// <summary>
			/// INTERNAL_USE
			/// </summary>
			INTERNAL_USE			= 0x00,

			/// <summary>
			/// PORT_1__IR_OPTICAL
			/// </summary>
			PORT_1__IR_OPTICAL		= 0x01,

			/// <summary>
			/// LCD_TOUCH_SCREEN
			/// </summary>
			LCD_TOUCH_SCREEN		= 0x02,

			/// <summary>
			/// ETHERNET_1
			/// </summary>
			ETHERNET_1				= 0x03,

			/// <summary>
			/// ETHERNET_2
			/// </summary>
			ETHERNET_2				= 0x04,

	 		/// <summary>
			/// PORT_3__RS485_1
			/// </summary>
			PORT_3__RS485_1			= 0x05,

			/// <summary>
			/// PORT_4__RS485_2
			/// </summary>
			PORT_4__RS485_2			= 0x08,

			/// <summary>
			/// PORT_2__USB_SERIAL
			/// </summary>
			PORT_2__USB_SERIAL		= 0x09,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED				= 255
		}
		#endregion Enum - EVENT__PORT

		#region Enum - EVENT__CHANGE_TIME_B0
		/// <summary>
		/// Enum for EVENT__CHANGE_TIME_B0
		/// </summary>
		public enum EVENT__CHANGE_TIME_B0
		{
			/// <summary>
			/// OLD_TIME
			/// </summary>
			OLD_TIME	= 0,

			/// <summary>
			/// NEW_TIME
			/// </summary>
			NEW_TIME	= 1,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED	= 255
		}
		#endregion Enum - EVENT__CHANGE_TIME_B0

		#region Enum - EVENT__CHANGE_FIRMWARE
		/// <summary>
		/// Enum for EVENT__CHANGE_FIRMWARE
		/// </summary>
		public enum EVENT__CHANGE_FIRMWARE
		{
			/// <summary>
			/// COMM_RUN
			/// </summary>
			COMM_RUN		= 0,

			/// <summary>
			/// DSP1_RUN
			/// </summary>
			DSP1_RUN		= 1,

			/// <summary>
			/// COMM_BOOT
			/// </summary>
			COMM_BOOT		= 2,

			/// <summary>
			/// FPGA
			/// </summary>
			FPGA			= 3,

			/// <summary>
			/// DSP2_RUN
			/// </summary>
			DSP2_RUN		= 4,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED		= 255
		}
		#endregion Enum - EVENT__CHANGE_FIRMWARE

		#region Enum - EVENT__CHANGE_PROGRAMMABLE_SETTINGS
		/// <summary>
		/// Enum for EVENT__CHANGE_PROGRAMMABLE_SETTINGS
		/// </summary>
		public enum EVENT__CHANGE_PROGRAMMABLE_SETTINGS
		{
			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED		= 255
		}
		#endregion Enum - EVENT__CHANGE_PROGRAMMABLE_SETTINGS

		#region Enum - EVENT__TEST_MODE_B0
		/// <summary>
		/// Enum for EVENT__TEST_MODE_B0
		/// </summary>
		public enum EVENT__TEST_MODE_B0
		{
			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED		= 255
		}
		#endregion Enum - EVENT__TEST_MODE_B0

		#region Enum - EVENT__FEATURE_RESET_B0
		/// <summary>
		/// Enum for EVENT__FEATURE_RESET_B0
		/// </summary>
		public enum EVENT__FEATURE_RESET_B0
		{
			/// <summary>
			/// ALL_LOGS
			/// </summary>
			ALL_LOGS							= 0,

			/// <summary>
			/// MAXIMUMS
			/// </summary>
			MAXIMUMS							= 1,

			/// <summary>
			/// MINIMUMS
			/// </summary>
			MINIMUMS							= 2,

			/// <summary>
			/// ENERGY
			/// </summary>
			ENERGY								= 3, 

			/// <summary>
			/// TIME_OF_USE_CURRENT_MONTH
			/// </summary>
			TIME_OF_USE_CURRENT_MONTH			= 4,

			/// <summary>
			/// INTERNAL_INPUT_ACCUMULATIONS
			/// </summary>
			INTERNAL_INPUT_ACCUMULATIONS		= 5,

			/// <summary>
			/// KYZ_OUTPUT_ACCUMULATIONS
			/// </summary>
			KYZ_OUTPUT_ACCUMULATIONS			= 6,

			/// <summary>
			/// CUMULATIVE_DEMAND
			/// </summary>
			CUMULATIVE_DEMAND					= 7,

			/// <summary>
			/// INTERVAL_1
			/// </summary>
			INTERVAL_1							= 8,

			/// <summary>
			/// INTERVAL_2
			/// </summary>
			INTERVAL_2							= 9,

			/// <summary>
			/// LIMIT_LOG
			/// </summary>
			LIMIT_LOG							= 10,

			/// <summary>
			/// DIGITAL_INPUT
			/// </summary>
			DIGITAL_INPUT						= 11,

			/// <summary>
			/// DIGITAL_OUTPUT
			/// </summary>
			DIGITAL_OUTPUT						= 12,

			/// <summary>
			/// FLICKER
			/// </summary>
			FLICKER								= 13,

			/// <summary>
			/// WAVEFORM_TRIGGER
			/// </summary>
			WAVEFORM_TRIGGER					= 14,

			/// <summary>
			/// PQ_LOG
			/// </summary>
			PQ_LOG								= 15,

			/// <summary>
			/// SYSTEM_EVENT
			/// </summary>
			SYSTEM_EVENT						= 16,

			/// <summary>
			/// TOTAL_AVERAGE_POWER_FACTOR
			/// </summary>
			TOTAL_AVERAGE_POWER_FACTOR			= 17,

			/// <summary>
			/// TIME_OF_USE_ACTIVE_REGISTERS
			/// </summary>
			TIME_OF_USE_ACTIVE_REGISTERS		= 18,

			/// <summary>
			/// TEST_MODE
			/// </summary>
			TEST_MODE							= 19,

			/// <summary>
			/// INTERVAL_3
			/// </summary>
			INTERVAL_3							= 20,

			/// <summary>
			/// INTERVAL_4
			/// </summary>
			INTERVAL_4							= 21,

			/// <summary>
			/// INTERVAL_5
			/// </summary>
			INTERVAL_5							= 22,

			/// <summary>
			/// INTERVAL_6
			/// </summary>
			INTERVAL_6							= 23,

			/// <summary>
			/// INTERVAL_7
			/// </summary>
			INTERVAL_7							= 24,

			/// <summary>
			/// INTERVAL_8
			/// </summary>
			INTERVAL_8							= 25,

			/// <summary>
			/// EVENT_TRIGGERED_LOG
			/// </summary>
			EVENT_TRIGGERED_LOG					= 26,

			/// <summary>
			/// TRANSIENT_LOG
			/// </summary>
			TRANSIENT_LOG						= 27,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED							= 255
		}
		#endregion Enum - EVENT__FEATURE_RESET_B0

		#region Enum - EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0
		/// <summary>
		/// Enum for EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0
		/// </summary>
		public enum EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0
		{
			/// <summary>
			/// LOG_INITIALIZATION
			/// </summary>
			LOG_INITIALIZATION	= 0,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED			= 255
		}
		#endregion Enum - EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0

		#region Enum - EVENT__SIP__LOG_INITIALIZATION_B1
		/// <summary>
		/// Enum for EVENT__SIP__LOG_INITIALIZATION_B1
		/// </summary>
		public enum EVENT__SIP__LOG_INITIALIZATION_B1
		{
			/// <summary>
			/// FILES_MISSING
			/// </summary>
			FILES_MISSING					= 1,

			/// <summary>
			/// TOO_MUCH_MEMORY_ALLOCATED
			/// </summary>
			TOO_MUCH_MEMORY_ALLOCATED		= 2,
	        
			/// <summary>
			/// LOG_FOLDER_AND_FILES_INITIALIZED
			/// </summary>
			LOG_FOLDER_AND_FILES_INITIALIZED = 4
		}
		#endregion Enum - EVENT__SIP__LOG_INITIALIZATION_B1

		#region Enum - EVENT__CHANGE_SERIAL__SEQUENCE
		/// <summary>
		/// Enum for EVENT__CHANGE_SERIAL__SEQUENCE
		/// </summary>
		public enum EVENT__CHANGE_SERIAL__SEQUENCE
		{
			/// <summary>
			/// FIRST_RECORD
			/// </summary>
			FIRST_RECORD		= 0,

			/// <summary>
			/// SECOND_RECORD
			/// </summary>
			SECOND_RECORD		= 1,
		}
		#endregion Enum - EVENT__CHANGE_SERIAL__SEQUENCE

	    #region Enum - EVENT__LOG_DOWNLOAD_B0
	    /// <summary>
		/// Enum for EVENT__LOG_DOWNLOAD_B0
		/// </summary>
		public enum EVENT__LOG_DOWNLOAD_B0
		{
			/// <summary>
			/// STARTED_RECORDING
			/// </summary>
			STARTED_RECORDING			= 0,

			/// <summary>
			/// STARTED_PAUSED
			/// </summary>
			STARTED_PAUSED				= 1,

			/// <summary>
			/// ENDED
			/// </summary>
			ENDED						= 2,

			/// <summary>
			/// ENDED__RECORDS_DROPPED
			/// </summary>
			ENDED__RECORDS_DROPPED		= 3,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED					= 255
		}
		#endregion Enum - EVENT__LOG_DOWNLOAD_B0

		#region Enum - EVENT__LOG_DOWNLOAD_B1
		/// <summary>
		/// Enum for EVENT__LOG_DOWNLOAD_B1
		/// </summary>
		public enum EVENT__LOG_DOWNLOAD_B1
		{
			/// <summary>
			/// INTERVAL_1
			/// </summary>
			INTERVAL_1				= 0,

			/// <summary>
			/// INTERVAL_2
			/// </summary>
			INTERVAL_2				= 1,

			/// <summary>
			/// LIMIT_LOG_DET
			/// </summary>
			LIMIT_LOG_DET			= 2,

			/// <summary>
			/// LIMIT_LOG_SS
			/// </summary>
			LIMIT_LOG_SS			= 3,

			/// <summary>
			/// DIGITAL_INPUT_DET
			/// </summary>
			DIGITAL_INPUT_DET		= 4,

			/// <summary>
			/// DIGITAL_INPUT_SS
			/// </summary>
			DIGITAL_INPUT_SS		= 5,

			/// <summary>
			/// DIGITAL_OUTPUT_DET
			/// </summary>
			DIGITAL_OUTPUT_DET		= 6,

			/// <summary>
			/// DIGITAL_OUTPUT_SS
			/// </summary>
			DIGITAL_OUTPUT_SS		= 7,

			/// <summary>
			/// FLICKER
			/// </summary>
			FLICKER					= 8,

			/// <summary>
			/// WAVEFORM_TRIGGER
			/// </summary>
			WAVEFORM_TRIGGER		= 9,
	      
	        /// <summary>
			/// SYSTEM_EVENT
			/// </summary>
			SYSTEM_EVENT			= 10,

			/// <summary>
			/// WAVEFORM_SAMPLES
			/// </summary>
			WAVEFORM_SAMPLES		= 11,

	        /// <summary>
			/// PQ_LOG
			/// </summary>
			PQ_LOG					= 12,

			/// <summary>
			/// RESET_LOG
			/// </summary>
			RESET_LOG				= 13,
	      
	        /// <summary>
			/// INTERVAL_3
			/// </summary>
			INTERVAL_3				= 14,

			/// <summary>
			/// INTERVAL_4
			/// </summary>
			INTERVAL_4				= 15,

			/// <summary>
			/// INTERVAL_5
			/// </summary>
			INTERVAL_5				= 16,

			/// <summary>
			/// INTERVAL_6
			/// </summary>
			INTERVAL_6				= 17,

			/// <summary>
			/// INTERVAL_7
			/// </summary>
			INTERVAL_7				= 18,

			/// <summary>
			/// INTERVAL_8
			/// </summary>
			INTERVAL_8				= 19,

			/// <summary>
			/// EVENT_TRIGGERED
			/// </summary>
			EVENT_TRIGGERED			= 20,

			/// <summary>
			/// TRANSIENT
			/// </summary>
			TRANSIENT				= 21,

			/// <summary>
			/// UNDEFINED
			/// </summary>
			UNDEFINED				= 255
		}
		#endregion Enum - EVENT__LOG_DOWNLOAD_B1

		#region Enum - EVENT__LOG_DOWNLOAD__PROTOCOL
		/// <summary>
		/// Enum for EVENT__LOG_DOWNLOAD__PROTOCOL
		/// </summary>
		public enum EVENT__LOG_DOWNLOAD__PROTOCOL
		{
			/// <summary>
			/// MODBUS_TCP
			/// </summary>
			MODBUS_TCP		= 0,

			/// <summary>
			/// FTP
			/// </summary>
			FTP				= 1
		}
		#endregion Enum - EVENT__LOG_DOWNLOAD__PROTOCOL

		#region Enum - EVENT__BIO_BYTE_ID
		/// <summary>
		/// Enum for EVENT__BIO_BYTE_ID
		/// </summary>
		public enum EVENT__BIO_BYTE_ID
		{
			/// <summary>
			/// NOT_DEFINED
			/// </summary>
			NOT_DEFINED				= 0x00,

			/// <summary>
			/// ANALOG_BOARD
			/// </summary>
			ANALOG_BOARD			= 0x01,

			/// <summary>
			/// ETHERNET_1_BOARD
			/// </summary>
			ETHERNET_1_BOARD		= 0x02,

			/// <summary>
			/// FRONT_PANEL_BOARD
			/// </summary>
			FRONT_PANEL_BOARD		= 0x03,

			/// <summary>
			/// SLOT_1_BOARD
			/// </summary>
			SLOT_1_BOARD			= 0x04,

			/// <summary>
			/// SLOT_2_BOARD
			/// </summary>
			SLOT_2_BOARD			= 0x05,

			/// <summary>
			/// SLOT_3_BOARD
			/// </summary>
			SLOT_3_BOARD			= 0x06,

			/// <summary>
			/// SLOT_4_BOARD
			/// </summary>
			SLOT_4_BOARD			= 0x07,

			/// <summary>
			/// DIGITAL_BOARD
			/// </summary>
			DIGITAL_BOARD			= 0x08
		}
		#endregion Enum - EVENT__BIO_BYTE_ID

		#region Enum - EVENT__BIO_BYTE_UPDATE
		/// <summary>
		/// Enum for EVENT__BIO_BYTE_UPDATE
		/// </summary>
		public enum EVENT__BIO_BYTE_UPDATE
		{
			/// <summary>
			/// BEFORE_WRITE
			/// </summary>
			BEFORE_WRITE		= 0,

			/// <summary>
			/// AFTER_WRITE
			/// </summary>
			AFTER_WRITE			= 1
		}
		#endregion Enum - EVENT__BIO_BYTE_UPDATE

		#region Enum - EVENT__SECURITY_ACTION
		/// <summary>
		/// Enum for EVENT__SECURITY_ACTION
		/// </summary>
		public enum EVENT__SECURITY_ACTION
		{
			/// <summary>
			/// SEALING_SWITCH_ENABLED
			/// </summary>
			SEALING_SWITCH_ENABLED					= 0,

			/// <summary>
			/// SEALING_SWITCH_DISABLED
			/// </summary>
			SEALING_SWITCH_DISABLED					= 1,

			/// <summary>
			/// NETWORK_USERNAME_PASSWORD_CHANGED
			/// </summary>
			NETWORK_USERNAME_PASSWORD_CHANGED		= 2,

			/// <summary>
			/// NETWORK_PRIVILEDGES_CHANGED
			/// </summary>
			NETWORK_PRIVILEDGES_CHANGED				= 3
		}
		#endregion Enum - EVENT__SECURITY_ACTION

		#region Enum - EVENT__SECURITY_USER_ACCOUNT
		/// <summary>
		/// Enum for EVENT__SECURITY_USER_ACCOUNT
		/// </summary>
		public enum EVENT__SECURITY_USER_ACCOUNT
		{
			/// <summary>
			/// USER_ACCOUNT_LEVEL_1
			/// </summary>
			USER_ACCOUNT_LEVEL_1			= 0x1,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_2
			/// </summary>
			USER_ACCOUNT_LEVEL_2			= 0x2,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_3
			/// </summary>
			USER_ACCOUNT_LEVEL_3			= 0x3,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_4
			/// </summary>
			USER_ACCOUNT_LEVEL_4			= 0x4,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_5
			/// </summary>
			USER_ACCOUNT_LEVEL_5			= 0x5,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_6
			/// </summary>
			USER_ACCOUNT_LEVEL_6			= 0x6,

			/// <summary>
			/// USER_ACCOUNT_LEVEL_7
			/// </summary>
			USER_ACCOUNT_LEVEL_7			= 0x7,

			/// <summary>
			/// ADMINISTRATOR
			/// </summary>
			ADMINISTRATOR					= 0x8
		}
		#endregion Enum - EVENT__SECURITY_USER_ACCOUNT

		#region Properties
		/// <summary>
		/// Gets or sets the record's timestamp.
		/// </summary>
		/// <value>The record's timestamp.</value>
		/// <remarks>
		/// The timestamp is read from this log's own offset in the record; setting it has no effect.
		/// This needs to be done because this log's property is at a different offset than the base log's property.
		/// </remarks>
        public override DateTime timestamp
		{
            // Read from byte 8 of this record rather than the base offset. The empty setter means
            // assignments are silently ignored, and the value always reflects record_arr.
            get { return util.toDate(this.record_arr, 8); }
            set { }
		}

		/// <summary>
		/// Gets or sets the record's index value.
		/// </summary>
		/// <value>The record's index value.</value>
		/// <remarks>
		/// The index is read from this log's own offset in the record; setting it has no effect.
		/// This needs to be done because this log's property is at a different offset than the base log's property.
		/// </remarks>
        public override Int64 record_num
		{
            // Read from bytes 0–3 as an unsigned 32-bit value and widened, so the index is never
            // negative. The setter discards its value, so assigning record_num leaves the reported
            // index unchanged.
            get { return util.ToUInt32(this.record_arr, 0, true); }
            set { }
		}
		#endregion Properties

		#region Export Functions
		/// <summary>
		/// Exports this RecordObj in the specified format to the byte[] passed in.
		/// </summary>
		/// <param name="arr">the array to hold the exported data</param>
		/// <param name="format">the format to convert the data to</param>
		/// <returns>the number of bytes written to the array</returns>
		public override int export(FileInterface arr, EXPORT_FORMAT format)
		{
			// Only the two CSV formats are handled here. Any other format goes to the base export.
			switch(format)
			{
				case EXPORT_FORMAT.TEXT_FILE_CSV:
					return _export_CSV(arr);
				case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
					return _export_CSV_HEADER(arr);
				default:
					return base.export(arr, format);
			}
		}

		/// <summary>
		/// Exports this RecordObj as CSV entries
		/// </summary>
		/// <param name="_out">the array to hold the exported data</param>
		/// <returns>the number of bytes written to the array</returns>
		protected int _export_CSV(FileInterface _out)
		{
			int rv;
			// The output is reopened unless it is already open in write-only mode. The mode is set
			// before open() so the reopen uses it.
			if(_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY) 
			{
				_out.mode = FI_OPEN_MODE.WRITE_ONLY;
				rv = _out.open();
				// An open() result of zero or less is treated as failure.
				if(rv <= 0) return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
			}
			// A record needs at least 24 bytes. Export reads the index from bytes 0–3, the
			// timestamp from byte 8, the event type from byte 16 and seven sub-value bytes from 17
			// through 23. This check runs only after the output has been opened, so a null or
			// short record returns the INVALID_SIZE report with the output still open.
			if(record_arr == null || record_arr.Length < 24) return ErrorLog.report(ERROR_CODES.INVALID_SIZE);
			// Any byte from 0 to 255 casts to EVENT_TYPE without error. Values with no case below,
			// including UNDEFINED (255), reach the default case in query_event_strings and print
			// as "Undefined Event [n]".
			sysevent_RecordObj.EVENT_TYPE event_type = (sysevent_RecordObj.EVENT_TYPE)this.record_arr[16];
			// Sub-value index i in every query method is record byte 17 + i. For example,
			// sub_values[3], read as the log download sequence, is record byte 20. The highest
			// index used, 6, is record byte 23.
			byte[] sub_values = util.subarr(this.record_arr, 17, 7);
            string events = query_event_csv(event_type, sub_values);
            // The values column holds record bytes 16 through 23, event type first, as one hex
            // field preceded by an apostrophe.
            string values = "'" + util.toHex(util.subarr(this.record_arr, 16, 8));
            // The return value is the bitwise OR of the four write results, not their sum. If any
            // write returns a negative value, its sign bit makes the whole result negative.
            rv = _out.write( "'" + util.toHex(this.record_num) + ", ");
			rv |= _out.write(util.ToString(this.timestamp) + ", ");
			rv |= _out.write(values + ", ");
            // events ends with ", " from query_event_csv, so every data row has a trailing
            // separator before the line break. The number of columns after the values column
            // depends on how many strings the event type produced.
            rv |= _out.write(events + "\r\n");
			return rv;
		}

		/// <summary>
		/// Exports the header row for this log's type as CSV entries
		/// </summary>
		/// <param name="_out">the array to hold the exported data</param>
		/// <returns>the number of bytes written to the array</returns>
		protected int _export_CSV_HEADER(FileInterface _out)
		{
			int rv;
			if(_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY) 
			{
				_out.mode = FI_OPEN_MODE.WRITE_ONLY;
				rv = _out.open();
				if( rv <= 0 ) return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
			}
            // Column names must stay in the order _export_CSV writes them: index, timestamp,
            // values, then the event strings. Data rows do not always fill one column per name,
            // because each event type contributes a different number of strings.
            rv = _out.write("int_index, timestamp, event values, event, b0, b1, b2, b3, b4, b5, b6, b7\r\n");
			return rv;
		}
		#endregion Export Functions

        #region Query Event Sub-values Functions
		/// <summary>
        /// Converts the byte values passed in into a human-readable string to display
        /// the event type and sub values of the record in an educational way.
		/// </summary>
        /// <param name="event_type">the event id</param>
        /// <param name="sub_values">the sub-value bytes</param>
        protected string query_event_csv(sysevent_RecordObj.EVENT_TYPE event_type, byte[] sub_values)
        {
            string[] events = query_event_strings(event_type, sub_values);
            string csv_events = "";
            if(events == null) return "Unknown";
            for(int i = 0 ; i < events.Length; i++)
            {
                // Each entry is followed by ", ", so the result always ends with a separator. An
                // event with only a label gives "Label, ".
                csv_events += events[i] + ", ";
            }
            return csv_events;
        }

        /// <summary>
        /// Converts the byte values passed in into a human-readable string to display
        /// the event type and sub values of the record in an educational way.
        /// </summary>
        /// <param name="event_type">the event id</param>
        /// <param name="sub_values">the sub-value bytes</param>
        protected string[] query_event_strings(sysevent_RecordObj.EVENT_TYPE event_type, byte[] sub_values)
        {
            ArrayList strings = new ArrayList();
            // Each case adds the event label first and then one string per decoded field, and this
            // order is the column order in the CSV. CHANGE_PROGRAMMABLE_SETTINGS and TEST_MODE add
            // only the label.
            switch(event_type)
            {
                case sysevent_RecordObj.EVENT_TYPE.RUN_TIME_STATUS:
                    strings.Add("Run Time Status Change");
                    strings.Add(query_RUN_TIME_STATUS_B0(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.PASSWORD:
                    strings.Add("Password Event");
                    strings.Add(query_PASSWORD_B0(sub_values));
                    strings.Add(query_PASSWORD_B1(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.CHANGE_PROGRAMMABLE_SETTINGS:
                    strings.Add("Programmable Settings Change");
                    break;
                case sysevent_RecordObj.EVENT_TYPE.CHANGE_FIRMWARE:
                    strings.Add("Firmware Change");
                    strings.Add(query_CHANGE_FIRMWARE_B0(sub_values));
                    strings.Add(query_CHANGE_FIRMWARE_B1_B4(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.CHANGE_TIME:
                    strings.Add("Time Change");
                    strings.Add(query_CHANGE_TIME_B0(sub_values));
                    strings.Add(query_CHANGE_TIME_B1(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.TEST_MODE:
                    strings.Add("Test Mode Event");
                    break;
                case sysevent_RecordObj.EVENT_TYPE.LOG_DOWNLOAD:
                    strings.Add("Log Download Event");
                    strings.Add(query_LOG_DOWNLOAD_B0(sub_values));
                    strings.Add(query_LOG_DOWNLOAD_B1(sub_values));
                    strings.Add(query_LOG_DOWNLOAD_B2(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.FEATURE_RESET:
                    strings.Add("Feature Reset");
                    strings.Add(query_FEATURE_RESET_B0(sub_values));
                    strings.Add(query_FEATURE_RESET_B1(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.SYSTEM_INITIALIZATION_PROBLEM:
                    strings.Add("System Initialization Problem");
                    // AddRange is used because the decoder returns one string for an unknown
                    // problem code and two for LOG_INITIALIZATION.
                    strings.AddRange(query_SYSTEM_INITIALIZATION_PROBLEM(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.CHANGE_METER_SERIAL_NUMBER:
                    strings.Add("Serial Number Change");
                    strings.Add(query_SERIAL_NUMBER_CHANGE(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.BIO_BYTE:
                    strings.Add("Board Settings Updated");
                    strings.Add(query_BIO_BYTE_CHANGE(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.V_SWITCH:
                    strings.Add("V-Switch Updated");
                    strings.Add(query_V_SWITCH_CHANGE(sub_values));
                    break;
                case sysevent_RecordObj.EVENT_TYPE.SECURITY:
                    strings.Add("Network Security Updated");
                    strings.Add(query_SECURITY_CHANGE(sub_values));
                    break;
                default:
                    // The raw byte is printed so an unknown event type stays identifiable in the
                    // export.
                    strings.Add("Undefined Event [" + (int)event_type + "]");
                    break;
            }
            // ToArray with typeof(String) builds a string-typed array, which the cast to string[]
            // needs. Every item added above is a string.
            return (string[])strings.ToArray(typeof(String));
        }

		#region Query - RUN_TIME_STATUS
		/// <summary>
		/// Query sub-values into human-readable format for the RUN_TIME_STATUS event type
		/// </summary>
		protected string query_RUN_TIME_STATUS_B0(byte[] sub_values)
		{
			// A byte with no case below still casts to the enum and prints as "Undefined [n]" with
			// its number.
			sysevent_RecordObj.EVENT__RUN_TIME_STATUS val = (EVENT__RUN_TIME_STATUS)sub_values[0];
			switch(val)
			{
				case EVENT__RUN_TIME_STATUS.STOPPED:
					return "Stopped";
				case EVENT__RUN_TIME_STATUS.STARTED:
					return "Started";
				case EVENT__RUN_TIME_STATUS.ACTIVE:
					return "Active";
				default:
					return "Undefined [" + (int)val + "]";
			}
		}
		#endregion Query - RUN_TIME_STATUS

		#region Query - PASSWORD
		/// <summary>
		/// Query sub-values into human-readable format for the PASSWORD event type
		/// </summary>
		protected string query_PASSWORD_B0(byte[] sub_values)
		{
			sysevent_RecordObj.EVENT__PASSWORD_B0 val = (EVENT__PASSWORD_B0)sub_values[0];
			switch(val)
			{
				case EVENT__PASSWORD_B0.ENABLED:
					return "Enabled";
				case EVENT__PASSWORD_B0.DISABLED:
					return "Disabled";
				case EVENT__PASSWORD_B0.LEVEL_1_CHANGED:
					return "Level 1 Password Changed";
				case EVENT__PASSWORD_B0.LEVEL_2_CHANGED:
					return "Level 2 Password Changed";
				case EVENT__PASSWORD_B0.LEVEL_1_GRANTED:
					return "Level 1 Access Granted";
				case EVENT__PASSWORD_B0.LEVEL_2_GRANTED:
					return "Level 2 Access Granted";
				case EVENT__PASSWORD_B0.INVALID_PASSWORD_GIVEN:
					return "Invalid Password Given";
				default:
					return "Undefined [" + (int)val + "]";
			}
		}
		protected string query_PASSWORD_B1(byte[] sub_values)
		{
			// For password events the port is sub-value byte 1, which is record byte 18.
			return query_EVENT__PORT(sub_values[1]);
		}
		#endregion Query - PASSWORD

		#region Query - CHANGE_FIRMWARE
		/// <summary>
		/// Query sub-values into human-readable format for the CHANGE_FIRMWARE event type
		/// </summary>
		protected string query_CHANGE_FIRMWARE_B0(byte[] sub_values)
		{
			sysevent_RecordObj.EVENT__CHANGE_FIRMWARE val = (EVENT__CHANGE_FIRMWARE)sub_values[0];
			switch(val)
			{
				case EVENT__CHANGE_FIRMWARE.COMM_RUN:
					return "Comm Run Changed";
				case EVENT__CHANGE_FIRMWARE.DSP1_RUN:
					return "DSP1 Run Changed";
				case EVENT__CHANGE_FIRMWARE.COMM_BOOT:
					return "Comm Boot Changed";
				case EVENT__CHANGE_FIRMWARE.FPGA:
					return "FPGA Changed";
                case EVENT__CHANGE_FIRMWARE.DSP2_RUN:
                    return "DSP2 Changed";
				default:
					return "Undefined [" + (int)val + "]";
			}
		}
		protected string query_CHANGE_FIRMWARE_B1_B4(byte[] sub_values)
		{
			// The four firmware bytes 1 through 4 (record bytes 18–21) are formatted by
			// util.ToString.
			return util.ToString(sub_values, 1, 4);
		}
		#endregion Query - CHANGE_FIRMWARE

		#region Query - CHANGE_TIME
		/// <summary>
		/// Query sub-values into human-readable format for the CHANGE_TIME event type
		/// </summary>
		protected string query_CHANGE_TIME_B0(byte[] sub_values)
		{
			sysevent_RecordObj.EVENT__CHANGE_TIME_B0 val = (EVENT__CHANGE_TIME_B0)sub_values[0];
			switch(val)
			{
				case EVENT__CHANGE_TIME_B0.OLD_TIME:
					return "Before-Time-Change record";
				case EVENT__CHANGE_TIME_B0.NEW_TIME:
					return "After-Time-Change record";
				default:
					return "Undefined [" + (int)val + "]";
			}
		}
		protected string query_CHANGE_TIME_B1(byte[] sub_values)
		{
			// For time change events the port is sub-value byte 1, after the before/after flag in
			// byte 0.
			return query_EVENT__PORT(sub_values[1]);
		}
		#endregion Query - CHANGE_TIME

        #region Query - LOG_DOWNLOAD
        /// <summary>
        /// Query sub-values into human-readable format for the LOG_DOWNLOAD event type
        /// </summary>
        protected string query_LOG_DOWNLOAD_B0(byte[] sub_values)
        {
            sysevent_RecordObj.EVENT__LOG_DOWNLOAD_B0 val = (EVENT__LOG_DOWNLOAD_B0)sub_values[0];
            switch(val)
            {
                case EVENT__LOG_DOWNLOAD_B0.STARTED_RECORDING:
                    return "Log Retrieval Started with log still recording";
                case EVENT__LOG_DOWNLOAD_B0.STARTED_PAUSED:
                    return "Log Retrieval Started with log paused";
                case EVENT__LOG_DOWNLOAD_B0.ENDED:
                    return "Log Retrieval Ended";
                case EVENT__LOG_DOWNLOAD_B0.ENDED__RECORDS_DROPPED:
                    return "Log Retrieval Ended - Records Dropped.";
                default:
                    return "Undefined [" + (int)val + "]";
            }
        }
        protected string query_LOG_DOWNLOAD_B1(byte[] sub_values)
        {
            // Byte 1 names the log being retrieved. This numbering is separate from
            // EVENT__FEATURE_RESET_B0: FLICKER is 8 here and 13 there.
            sysevent_RecordObj.EVENT__LOG_DOWNLOAD_B1 val = (EVENT__LOG_DOWNLOAD_B1)sub_values[1];
            switch(val)
            {
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_1 :
                    return "Interval 1";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_2 :
                    return "Interval 2";
                case EVENT__LOG_DOWNLOAD_B1.LIMIT_LOG_DET :
                    return "Limit Log Details";
                case EVENT__LOG_DOWNLOAD_B1.LIMIT_LOG_SS :
                    return "Limit Log Snapshots";
                case EVENT__LOG_DOWNLOAD_B1.DIGITAL_INPUT_DET :
                    return "Digital Input Details";
                case EVENT__LOG_DOWNLOAD_B1.DIGITAL_INPUT_SS :
                    return "Digital Input Snapshots";
                case EVENT__LOG_DOWNLOAD_B1.DIGITAL_OUTPUT_DET :
                    return "Digital Output Details";
                case EVENT__LOG_DOWNLOAD_B1.DIGITAL_OUTPUT_SS :
                    return "Digital Output Snapshots";
                case EVENT__LOG_DOWNLOAD_B1.FLICKER :
                    return "Flicker";
                case EVENT__LOG_DOWNLOAD_B1.WAVEFORM_TRIGGER :
                    return "Waveform Trigger";
                case EVENT__LOG_DOWNLOAD_B1.SYSTEM_EVENT :
                    return "System Event";
                case EVENT__LOG_DOWNLOAD_B1.WAVEFORM_SAMPLES:
                    return "Waveform Samples";
                case EVENT__LOG_DOWNLOAD_B1.PQ_LOG :
                    return "PQ Log";
                case EVENT__LOG_DOWNLOAD_B1.RESET_LOG :
                    return "Reset Log";
                    
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_3 :
                    return "Interval 3";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_4 :
                    return "Interval 4";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_5 :
                    return "Interval 5";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_6 :
                    return "Interval 6";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_7 :
                    return "Interval 7";
                case EVENT__LOG_DOWNLOAD_B1.INTERVAL_8 :
                    return "Interval 8";
                    
                case EVENT__LOG_DOWNLOAD_B1.EVENT_TRIGGERED:
                    return "Event Triggered";
                case EVENT__LOG_DOWNLOAD_B1.TRANSIENT:
                    return "Transient";

                default:
                    return "Undefined [" + (int)val + "]";
            }
        }
        protected string query_LOG_DOWNLOAD_B2(byte[] sub_values)
        {
            // For log download events the port is in byte 2; bytes 0 and 1 hold the state and the
            // log.
            string query = query_EVENT__PORT(sub_values[2]);
            // Only Ethernet 1 and Ethernet 2 carry the sequence and protocol detail in bytes 3–6.
            // For any other port the result is just the port name.
            switch((sysevent_RecordObj.EVENT__PORT)sub_values[2])
            {
                case sysevent_RecordObj.EVENT__PORT.ETHERNET_1:
                case sysevent_RecordObj.EVENT__PORT.ETHERNET_2:
                    query += ", " + query_LOG_DOWNLOAD_SEQUENCE(sub_values);
                    break;
            }
            return query;
        }
        protected string query_LOG_DOWNLOAD_SEQUENCE(byte[] sub_values)
        {
            string result = "";
            string load = "";
            // Byte 3 picks which record of the pair this is. An unknown value leaves result empty,
            // so the text ends with a separator, e.g. "Unknown [7], ".
            switch(sub_values[3])
            {
                case 0:
                    load = "First Record";
                    result = query_LOG_DOWNLOAD__FIRST_RECORD(sub_values);
                    break;
                case 1:
                    load = "Second Record";
                    result = query_LOG_DOWNLOAD__SECOND_RECORD(sub_values);
                    break;
                default:
                    load = "Unknown [" + sub_values[3] + "]";
                    break;
            }
            load += ", " + result;
            return load;
        }
        protected string query_LOG_DOWNLOAD__FIRST_RECORD(byte[] sub_values)
        {
            string result = "";
            // Byte 4 holds the protocol in the first record. A value with no named member prints
            // through ToString as its number, e.g. "Unknown [9]".
            sysevent_RecordObj.EVENT__LOG_DOWNLOAD__PROTOCOL proto = (EVENT__LOG_DOWNLOAD__PROTOCOL)sub_values[4];
            switch(proto)
            {
                case sysevent_RecordObj.EVENT__LOG_DOWNLOAD__PROTOCOL.MODBUS_TCP:
                    result += "Modbus TCP Protocol";
                    break;
                case sysevent_RecordObj.EVENT__LOG_DOWNLOAD__PROTOCOL.FTP:
                    result += "FTP Protocol";
                    break;
                default:
                    result += "Unknown [" + proto.ToString() + "]";
                    break;
            }
            result += ", ";
            // The first record carries two dotted address parts in sub-value bytes 5 and 6. The
            // second record carries its two parts in bytes 4 and 5.
            result += "IP: " + sub_values[5] + "." + sub_values[6];
            return result;
        }
        protected string query_LOG_DOWNLOAD__SECOND_RECORD(byte[] sub_values)
        {
            string result = "";
            // This text starts with its own ", ", and the caller adds another. A second record
            // therefore reads like "Second Record, , IP: 1.2".
            result += ", IP: " + sub_values[4] + "." + sub_values[5];
            return result;
        }
        #endregion Query - LOG_DOWNLOAD

		#region Query - FEATURE_RESET
		/// <summary>
		/// Query sub-values into human-readable format for the FEATURE_RESET event type
		/// </summary>
		protected string query_FEATURE_RESET_B0(byte[] sub_values)
		{
            sysevent_RecordObj.EVENT__FEATURE_RESET_B0 val = (EVENT__FEATURE_RESET_B0)sub_values[0];
			// The enum member name is the export text, so renaming a member changes the exported
			// output. A byte with no named member prints as its digits.
			return val.ToString();
		}
		protected string query_FEATURE_RESET_B1(byte[] sub_values)
		{
			// For feature reset events the port is sub-value byte 1, after the reset target in
			// byte 0.
			return query_EVENT__PORT(sub_values[1]);
		}
		#endregion Query - FEATURE_RESET

		#region Query - SYSTEM_INITIALIZATION_PROBLEM
		/// <summary>
		/// Query sub-values into human-readable format for the SYSTEM_INITIALIZATION_PROBLEM event type
		/// </summary>
		protected string[] query_SYSTEM_INITIALIZATION_PROBLEM(byte[] sub_values)
		{
			ArrayList strings = new ArrayList();
			sysevent_RecordObj.EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0 val = (EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0)sub_values[0];
			switch(val)
			{
				case EVENT__SYSTEM_INITIALIZATION_PROBLEM_B0.LOG_INITIALIZATION:
					strings.Add("Problem Initializing Logs");
					strings.Add(query_SIP__LOG_INITIALIZATION(sub_values));
					break;
				default:
					strings.Add("Undefined [" + (int)val + "]");
					break;
			}
			return (string[])strings.ToArray(typeof(String));
		}

		/// <summary>
		/// Converts the log initialization flags into a quoted, human-readable string
		/// </summary>
		protected string query_SIP__LOG_INITIALIZATION(byte[] sub_values)
		{
			// The whole flag text is wrapped in double quotes so it stays one CSV field.
			string result = "\"";
			// Byte 1 is a bit mask of the values 1, 2 and 4, and several can be set at once. With
			// flags 5 the result lists the missing-files and folders-created messages, each ending
			// in " |". With flags 0 it is just an empty quoted pair.
			int flags = sub_values[1];
			if((flags & (int)EVENT__SIP__LOG_INITIALIZATION_B1.FILES_MISSING) != 0)
				result += " Log Files Missing: Cannot Start Logging. |";
			if((flags & (int)EVENT__SIP__LOG_INITIALIZATION_B1.TOO_MUCH_MEMORY_ALLOCATED) != 0)
				result += " Too Much Memory Allocated To Log: Cannot Start Logging. |";
			if((flags & (int)EVENT__SIP__LOG_INITIALIZATION_B1.LOG_FOLDER_AND_FILES_INITIALIZED) != 0)
				result += " Log Folders and Files Created. |";
			result += "\"";
			return result;
		}
		#endregion Query - SYSTEM_INITIALIZATION_PROBLEM

        #region Query - SERIAL_NUMBER_CHANGE
        /// <summary>
        /// Converts the serial number change bytes to a string
        /// </summary>
        protected string query_SERIAL_NUMBER_CHANGE(byte[] sub_values)
        {
            string result = "";
            // Byte 0 picks the first or second record. An unknown value yields "Unknown [n], "
            // with no detail, since ToString of an unnamed value gives its digits.
            sysevent_RecordObj.EVENT__CHANGE_SERIAL__SEQUENCE seq = (EVENT__CHANGE_SERIAL__SEQUENCE)sub_values[0];
            string load = "";
            string query = "";
            switch(seq)
            {
                case sysevent_RecordObj.EVENT__CHANGE_SERIAL__SEQUENCE.FIRST_RECORD:
                    load = "First Record";
                    query = query_SERIAL_NUMBER_CHANGE__FIRST_RECORD(sub_values);
                    break;
                case sysevent_RecordObj.EVENT__CHANGE_SERIAL__SEQUENCE.SECOND_RECORD:
                    load = "Second Record";
                    query = query_SERIAL_NUMBER_CHANGE__SECOND_RECORD(sub_values);
                    break;
                default:
                    load = "Unknown [" + seq.ToString() + "]";
                    break;
            }
            result = load + ", " + query;
            return result;
        }
        /// <summary>
        /// Converts the first record part of the serial number change bytes to a string
        /// </summary>
        protected string query_SERIAL_NUMBER_CHANGE__FIRST_RECORD(byte[] sub_values)
        {
            string result = "";
            result += query_EVENT__PORT(sub_values[1]) + ", ";
            // In the first record, byte 1 is the port and bytes 2–6 are five serial bytes printed
            // in hex after "S:".
            result += "S:" + util.toHex(util.subarr(sub_values, 2, 5));
            return result;
        }
        /// <summary>
        /// Converts the second record part of the serial number change bytes to a string
        /// </summary>
        protected string query_SERIAL_NUMBER_CHANGE__SECOND_RECORD(byte[] sub_values)
        {
            string result = "";
            // In the second record, bytes 1–3 are three serial bytes printed in hex after "S:".
            result += "S:" + util.toHex(util.subarr(sub_values, 1, 3));
            return result;
        }
		#endregion Query - SERIAL_NUMBER_CHANGE

		#region Query - EVENT__PORT
		/// <summary>
		/// Converts the byte value into a string representing the port (for the sysevent log)
		/// </summary>
		/// <param name="port_index">the byte value for the event</param>
		/// <returns>a string representation of the port num</returns>
		protected string query_EVENT__PORT(byte port_index)
		{
			// Port values are not contiguous: 6 and 7 have no member. INTERNAL_USE (0) has no case
			// here, so byte 0 prints "Undefined [0]".
			sysevent_RecordObj.EVENT__PORT port = (sysevent_RecordObj.EVENT__PORT)port_index;
			switch(port)
			{
				case sysevent_RecordObj.EVENT__PORT.PORT_1__IR_OPTICAL:
					return "IR/Optical (Port 1)";
				case sysevent_RecordObj.EVENT__PORT.LCD_TOUCH_SCREEN:
					return "LCD Touch Screen";
				case sysevent_RecordObj.EVENT__PORT.ETHERNET_1:
					return "Ethernet 1";
				case sysevent_RecordObj.EVENT__PORT.ETHERNET_2:
					return "Ethernet 2";
				case sysevent_RecordObj.EVENT__PORT.PORT_3__RS485_1:
					return "RS485 1 (Port 3)";
                case sysevent_RecordObj.EVENT__PORT.PORT_4__RS485_2:
                    return "RS485 2 (Port 4)";
                case sysevent_RecordObj.EVENT__PORT.PORT_2__USB_SERIAL:
                    return "USB Serial (Port 2)";
				default:	
					return "Undefined [" + (int)port + "]";
			}
		}
		#endregion Query - EVENT_PORT

        #region Query - BIO_BYTE_CHANGE
        /// <summary>
        /// Converts the BIO-BYTE change bytes to a string
        /// </summary>
        protected string query_BIO_BYTE_CHANGE(byte[] sub_values)
        {
            string result = "";
            sysevent_RecordObj.EVENT__BIO_BYTE_SEQUENCE seq = (EVENT__BIO_BYTE_SEQUENCE)sub_values[0];
            switch(seq)
            {
                case sysevent_RecordObj.EVENT__BIO_BYTE_SEQUENCE.FIRST_RECORD:
                    result = query_BIO_BYTE_CHANGE__FIRST_RECORD(sub_values);
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_SEQUENCE.SECOND_RECORD:
                    result = query_BIO_BYTE_CHANGE__SECOND_RECORD(sub_values);
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_SEQUENCE.THIRD_RECORD:
                    result = query_BIO_BYTE_CHANGE__THIRD_RECORD(sub_values);
                    break;
                default:
                    // ToString of an unnamed value gives its digits, e.g. "Unknown [5]".
                    result = "Unknown [" + seq.ToString() + "]";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Converts the first record part of the BIO-BYTE change bytes to a string
        /// </summary>
        protected string query_BIO_BYTE_CHANGE__FIRST_RECORD(byte[] sub_values)
        {
            string result = "";
            // Byte 1 identifies the board. Unlike the other decoders, an unrecognized value gives
            // "Unknown Board" with no number.
            switch((sysevent_RecordObj.EVENT__BIO_BYTE_ID)sub_values[1])
            {
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.ANALOG_BOARD:
                    result = "Analog Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.DIGITAL_BOARD:
                    result = "Digital Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.ETHERNET_1_BOARD:
                    result = "Network Board 1";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.FRONT_PANEL_BOARD:
                    result = "Front Panel Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.SLOT_1_BOARD:
                    result = "Slot 1 Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.SLOT_2_BOARD:
                    result = "Slot 2 Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.SLOT_3_BOARD:
                    result = "Slot 3 Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.SLOT_4_BOARD:
                    result = "Slot 4 Board";
                    break;
                case sysevent_RecordObj.EVENT__BIO_BYTE_ID.NOT_DEFINED:
                    result = "Board not defined";
                    break;
                default:
                    result = "Unknown Board";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Converts the second record part of the BIO-BYTE change bytes to a string
        /// </summary>
        protected string query_BIO_BYTE_CHANGE__SECOND_RECORD(byte[] sub_values)
        {
            string result = "";
            return result;
        }
        /// <summary>
        /// Converts the third record part of the BIO-BYTE change bytes to a string
        /// </summary>
        protected string query_BIO_BYTE_CHANGE__THIRD_RECORD(byte[] sub_values)
        {
            string result = "";
            return result;
        }
        #endregion Query - BIO_BYTE_CHANGE

        #region Query - V_SWITCH_CHANGE
        /// <summary>
        /// Converts the V-Switch change bytes to a string
        /// </summary>
        protected string query_V_SWITCH_CHANGE(byte[] sub_values)
        {
            string result = "";
            return result;
        }
        #endregion Query - V_SWITCH_CHANGE

        #region Query - SECURITY_CHANGE
        /// <summary>
        /// Converts the security change bytes to a string
        /// </summary>
        protected string query_SECURITY_CHANGE(byte[] sub_values)
        {
            string result = "";
            return result;
        }
        #endregion Query - SECURITY_CHANGE

        #endregion Query Event Sub-values Functions
	}
}
