/*
 * Decodes, re-encodes and exports one 256-byte power-quality log record. Nex15_PQRecord reads the
 * raw bytes from an open FileInterface and keeps them in record_arr, then Nex15_PQStruct decodes
 * them from fixed byte offsets. PQ_RecordObj forwards base_RecordObj's import, export, ToArr,
 * timestamp and record number to its single record. The two-byte record version decides the
 * timestamp resolution and which extra fields the CSV output and ToArr include. A CSV header
 * should be written from a decoded record so that its columns match the rows written afterward.
 */
using System;
using System.IO;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
	[Serializable]
	public class PQ_RecordObj : base_RecordObj
	{
		/// <summary>
		/// Fields follow the record's byte layout: bytes 0-27 hold the header fields, 28-223 the
		/// RMS block, and 224-255 the input mask, user flags and reserved bytes. The four DSP
		/// blocks and multicycle_update_timestamp are not filled by import.
		/// </summary>
		[Serializable]
		public class Nex15_PQStruct
		{
			public uint record_number;
			public byte contiguous;
			public byte manual_trigger;
			public uint error_status;
			/// <summary>
			/// Byte 10 is the major part and byte 11 the minor part; IsRecordVersionLessThanThree
			/// combines them as a big-endian word.
			/// </summary>
			public byte[] record_version = new byte[2];
			public byte[] reserved3 = new byte[2];
			public uint dsp_time_counter;
			public DateTime timestamp;
			public Wave_RecordObj.DSP_RMS_Block_Val data = new Wave_RecordObj.DSP_RMS_Block_Val();
			public ushort high_speed_digital_input_mask;
			public ushort usr_voltage_flag;
			public ushort usr_current_flag;
			public byte[] reserved2 = new byte[26];
			public Wave_RecordObj.DSP_RMS_Block_Basic dsp_basic_param = new Wave_RecordObj.DSP_RMS_Block_Basic();
			public Wave_RecordObj.DSP_RMS_Block_Cal dsp_cal_info = new Wave_RecordObj.DSP_RMS_Block_Cal();
			public Wave_RecordObj.DSP_RMS_Block_WaveSet dsp_wave_settings = new Wave_RecordObj.DSP_RMS_Block_WaveSet();
			public Wave_RecordObj.DSP_RMS_Block_Transfer dsp_transfer_info = new Wave_RecordObj.DSP_RMS_Block_Transfer();
			public UInt16[] multicycle_update_timestamp = new UInt16[4];

			public Nex15_PQStruct()
			{
			}
			public int import(byte[] arr) { return import(arr, true); }
			/// <summary>
			/// Returns -1 for a null array and 1 otherwise. The array needs at least 256 bytes,
			/// because the last copy reads bytes 230-255. is_msb selects the byte order of the
			/// integer fields.
			/// </summary>
			public int import(byte[] arr, bool is_msb)
			{
				if (arr == null)
					return -1;
				record_number = util.ToUInt32(arr, 0, is_msb);
				contiguous = arr[4];
				manual_trigger = arr[5];
				error_status = util.ToUInt32(arr, 6, is_msb);
				record_version[0] = arr[10];
				record_version[1] = arr[11];
				dsp_time_counter = util.ToUInt32(arr, 12, is_msb);
				// The timestamp takes bytes 16-25. Versions below 3 decode it at millisecond
				// resolution and later versions at microsecond resolution, so the version bytes
				// must be set before this point.
				if (IsRecordVersionLessThanThree())
					timestamp = util.toDateMS(arr, 16);
				else
					timestamp = util.toDateuS(arr, 16);
				Array.Copy(arr, 26, reserved3, 0, 2);
				// The RMS block is decoded from the rest of the array starting at offset 28; the
				// next field starts at 224.
				data.import(util.subarr(arr, 28), is_msb);
				high_speed_digital_input_mask = util.ToUInt16( arr, 224, is_msb);
				usr_voltage_flag = util.ToUInt16(arr, 226, is_msb);
				usr_current_flag = util.ToUInt16(arr, 228, is_msb);
				Array.Copy(arr, 230, reserved2, 0, 26);
				return 1;
			}

			public int _export_CSV(FileInterface _out) { return _export_CSV(_out, true); }
			/// <summary>
			/// Vertical output writes one labelled row per field. Horizontal output is the default
			/// and writes one comma-separated row in the same column order as _export_csv_header.
			/// The leading " , " fills the "PQ Log" column.
			/// </summary>
			public int _export_CSV(FileInterface _out, bool horizontal)
			{
				if (horizontal == false)//Not Horizontoal
				{
					_out.write("--------------------------------------------\r\n");
					_out.write(String.Format("PQ Record, , {0:d}\r\n", this.record_number));
					string timeref = this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ffffff");
					_out.write(String.Format(" , Timestamp, {0}\r\n", timeref));
					_out.write(String.Format(" , Record Version, {0:d}.{1:d}\r\n", this.record_version[0], this.record_version[1]));
					_out.write(String.Format(" , Contiguous, {0:d}\r\n", this.contiguous));
					_out.write(String.Format(" , Manual Trigger, {0:d}\r\n", this.manual_trigger));
					_out.write(String.Format(" , Error Status, {0:d}\r\n", this.error_status));
					_out.write(String.Format(" , DSP Time Counter, {0:d}\r\n", this.dsp_time_counter));
					_out.write(String.Format(" , High Speed digital input mask, {0:d}\r\n", this.high_speed_digital_input_mask));
					// Only records of version 3 or later print the user flags, the four DSP
					// parameter blocks and the multicycle timestamps.
					if (!IsRecordVersionLessThanThree())
					{
                        _out.write(String.Format("Usr Voltage Flags, {0:d}\r\n", this.usr_voltage_flag));
                        _out.write(String.Format("Usr Current Flags, {0:d}\r\n", this.usr_current_flag));
						this.dsp_basic_param._export_CSV(_out);
						this.dsp_cal_info._export_CSV(_out);
						this.dsp_wave_settings._export_CSV(_out);
						this.dsp_transfer_info._export_CSV(_out);
						_out.write(String.Format("Multicycle Timestamp, {0:d} {1:d} {2:d} {3:d} \r\n", multicycle_update_timestamp[0], multicycle_update_timestamp[1], multicycle_update_timestamp[2], multicycle_update_timestamp[3]));//Multicycle Timestamp
					}
					data._export_CSV_vertical(_out);
				}
				else//if it's not vertical, then it's horizontal
				{
					_out.write(String.Format(" , {0:d}, ", this.record_number));
					string timeref = this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ffffff");
					_out.write(String.Format("{0}, ", timeref));
					_out.write(String.Format("{0:d}.{1:d}, ", this.record_version[0], this.record_version[1]));
					_out.write(String.Format("{0:d}, ", this.contiguous));
					_out.write(String.Format("{0:d}, ", this.manual_trigger));
					_out.write(String.Format("{0:d}, ", this.error_status));//Does not include record_version 
					_out.write(String.Format("{0:d}, ", this.dsp_time_counter));
					_out.write(String.Format("{0:d}, ", this.high_speed_digital_input_mask));
					if (!IsRecordVersionLessThanThree())
					{
						_out.write(String.Format("{0:d}, ", this.usr_voltage_flag));
						_out.write(String.Format("{0:d}, ", this.usr_current_flag));
						// The four multicycle values are separated by spaces, so they fill the
						// single "Multicycle Timestamp" column in the header.
						_out.write(String.Format("{0:d} {1:d} {2:d} {3:d},", multicycle_update_timestamp[0], multicycle_update_timestamp[1], multicycle_update_timestamp[2], multicycle_update_timestamp[3]));
					}
					data._export_CSV_horizontal(_out);
				}
				return 1;
			}

			/// <summary>
			/// Rebuilds the 256-byte image using util.toArr's default byte order. Bytes 26-27 and
			/// 230-255 stay zero. Records older than version 3 also leave 226-229 zero.
			/// </summary>
			public virtual byte[] ToArr()
			{
				byte[] b = new byte[256];
				Array.Copy(RALDARA.Utilities.util.toArr(this.record_number), 0, b, 0, 4);
				b[4] = this.contiguous;
				b[5] = this.manual_trigger;
				Array.Copy(RALDARA.Utilities.util.toArr(this.error_status), 0, b, 6, 4);
				b[10] = this.record_version[0];
				b[11] = this.record_version[1];
				Array.Copy(RALDARA.Utilities.util.toArr(this.dsp_time_counter), 0, b, 12, 4);
				// The timestamp is written as 10 bytes at offset 16, which matches the span import
				// reads.
				Array.Copy(RALDARA.Utilities.util.toArr(this.timestamp, true), 0, b, 16, 10);
				byte[] temp = data.ToArr();
				// The RMS block is copied at offset 28 for its full length, so it must fit before
				// the input mask at 224.
				Array.Copy(temp, 0, b, 28, temp.Length);
				Array.Copy(RALDARA.Utilities.util.toArr(this.high_speed_digital_input_mask), 0, b, 224, 2);
				if (!IsRecordVersionLessThanThree())
				{
					Array.Copy(RALDARA.Utilities.util.toArr(this.usr_voltage_flag), 0, b, 226, 2);
					Array.Copy(RALDARA.Utilities.util.toArr(this.usr_current_flag), 0, b, 228, 2);
				}
				return b;
			}

			public bool IsRecordVersionLessThanThree()
			{
				// Byte 10 is the high byte. {0,2} gives 2, which is less than 3. {1,0} gives 256,
				// so any nonzero major byte counts as version 3 or later.
				UInt16 ver = (UInt16)(record_version[0] * 256 + record_version[1]);
				if (ver < 3)
					return true;
				return false;

			}


		}

		/// <summary>
		/// Pairs the decoded fields in fs with the raw bytes in record_arr, which only the file
		/// import sets. It also routes each export format to its writer.
		/// </summary>
		[Serializable]
		public class Nex15_PQRecord
		{
			public Nex15_PQStruct fs;
			public byte[] record_arr;


			/// <summary>
			/// Opens the file for writing if it is not already open and returns the error code when
			/// that fails. The version-dependent columns come from fs, so fs should be decoded
			/// before the header is written.
			/// </summary>
			public int _export_csv_header(FileInterface _out)
			{
				if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
				{
					_out.mode = FI_OPEN_MODE.WRITE_ONLY;
					int result = _out.open();
					if (result <= 0) return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
				}

				// file open
				_out.write("PQ Log, ");
				_out.write("Record#, ");
				_out.write("Timestamp, ");
				_out.write("Version, ");// added for '08 release
				_out.write("Contiguous, ");
				_out.write("Manual Trigger, ");
				_out.write("Error Status, ");//Does not include record_version
				_out.write("DSP TTC, ");
				_out.write("high speed digital input mask, ");
				if (!fs.IsRecordVersionLessThanThree())
				{
					_out.write("Usr Voltage Flags, ");
					_out.write("Usr Current Flags, ");
					_out.write("Multicycle Timestamp, ");
				}
				// Lists 18 RMS columns and then 18 mean columns.
				for (int i = 0; i < 18; i++) _out.write("RMS[" + i + "], ");
				for (int i = 0; i < 18; i++) _out.write("Mean[" + i + "], ");
				_out.write("Period Count, ");
				_out.write("Cycle Completed Count, ");
				_out.write(", ");
				_out.write("Ref Sample Index, ");
				_out.write("Abs Sample Index, ");
				_out.write("HSI Transitions, ");
				_out.write("HSI States, ");
				_out.write("DSP Runtime Type, ");
				_out.write("DSP Runtime Version, ");
				_out.write("DSP Runtime ID, ");
				_out.write("Voltage RMS Sag Flags, ");
				_out.write("Voltage RMS Surge Flags, ");
				_out.write("Voltage Waveshape Flags, ");
				_out.write("Transient Pos Overrange Flags, ");
				_out.write("Transient Neg Overrange Flags, ");
				for (int i = 0; i < 3; i++)
				{
					_out.write("Transient Pos Max Sample Index [" + i + "], ");
					_out.write("Transient Neg Max Sample Index [" + i + "], ");
					_out.write("Transient Pos Max Sample Value [" + i + "], ");
					_out.write("Transient Neg Max Sample Value [" + i + "], ");
					_out.write("Transient Pos Max Sample Duration [" + i + "], ");
					_out.write("Transient Neg Max Sample Duration [" + i + "], ");
				}
				_out.write("Current RMS Sag Flags, ");
				_out.write("Current RMS Surge Flags, ");
				_out.write("Current COR Flags, ");
				_out.write("Voltage RMS Sag Transitions, ");
				_out.write("Voltage RMS Surge Transitions, ");
				_out.write("Current RMS Sag Transitions, ");
				_out.write("Current RMS Surge Transitions, ");


				_out.write("\r\n");

				return ErrorLog.report(ERROR_CODES.SUCCESS);
			}

			/// <summary>
			/// This export does not open the file, unlike the header and NBL writers. The file must
			/// already be open for writing. The row is always written horizontally.
			/// </summary>
			public int _export_csv(FileInterface arr)
			{// FileInterface must be openned
				if (arr.mode != FI_OPEN_MODE.WRITE_ONLY || arr.state != FI_STATE.OPEN)
					return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
				return this.fs._export_CSV(arr);
			}

			/// <summary>
			/// The record is serialized most-significant byte first into a fixed 128-byte buffer.
			/// That buffer cannot grow, so the serialized record must fit in 128 bytes. All 128
			/// bytes are written. The method returns -1 if the file cannot be opened and 1
			/// otherwise.
			/// </summary>
			public int _export_nbl(FileInterface _out)
			{
				if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
				{
					_out.mode = FI_OPEN_MODE.WRITE_ONLY;
					int result = _out.open();
					if (result <= 0) return -1;
				}
				NblDocument.NBL_PQ_Record temp = new NblDocument.NBL_PQ_Record(this);
				byte[] array = new byte[128];
				MemoryStream ms = new MemoryStream(array);
				BinaryWriter bw = new BinaryWriter(ms);
				temp.WriteStreamMSB(bw);
				_out.write(array, array.Length);
				return 1;
			}


			public int import(byte[] arr) { return import(arr, true); }
			public int import(byte[] arr, bool is_msb) { return fs.import(arr, is_msb); }
			/// <summary>
			/// Needs a file that is already open read-only. It reads 256 bytes, returns -2 for a
			/// short read, stores the raw bytes, and decodes them most-significant byte first. If
			/// the read gives null, decoding returns -1.
			/// </summary>
			public int import(FileInterface file)
			{
				if (file.mode != FI_OPEN_MODE.READ_ONLY || file.state != FI_STATE.OPEN)
					return -1;
				byte[] rec;
				int ret_val = file.read(out rec, 256);
				if (rec != null && rec.Length < 256) return -2;
				this.record_arr = rec;

				return fs.import(rec);
			}


			/// <summary>
			/// NBL_LOG_RECORD_DET, NBL_LOG_RECORD_SS and any unlisted format return -1 without
			/// writing.
			/// </summary>
			public int export(FileInterface filename, EXPORT_FORMAT format)
			{
				switch (format)
				{
					case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
						return _export_csv_header(filename);
					case EXPORT_FORMAT.TEXT_FILE_CSV:
						return _export_csv(filename);
					case EXPORT_FORMAT.NBL_LOG_RECORD:
						return _export_nbl(filename);
					case EXPORT_FORMAT.NBL_LOG_RECORD_DET:
					case EXPORT_FORMAT.NBL_LOG_RECORD_SS:
					default:
						return -1;
				}

			}

			public virtual byte[] ToArr() { return this.fs.ToArr(); }

			public Nex15_PQRecord()
			{
				this.fs = new Nex15_PQStruct();
			}
			/// <summary>
			/// Decodes straight from the file. The import result is not kept, so callers check fs
			/// or record_arr instead.
			/// </summary>
			public Nex15_PQRecord(FileInterface arr)
			{
				this.fs = new Nex15_PQStruct();
				import(arr);
			}
		}

		/// <summary>
		/// Single record that every override forwards to; the constructor creates it empty.
		/// </summary>
		public Nex15_PQRecord record;

		public PQ_RecordObj()
		{
			record = new Nex15_PQRecord();
		}

		public override DateTime timestamp
		{
			get { return record.fs.timestamp; }
		}

		public override long record_num
		{
			get { return record.fs.record_number; }
		}

		public override int import(byte[] arr)
		{ return import(arr, true); }

		public override int import(byte[] arr, bool is_msb)
		{ return record.import(arr, is_msb); }

		/// <summary>
		/// Copies the raw bytes into the base record_arr. When Settings.auto_store_binary is set,
		/// it then stores them through _export_record_arr, whether or not the import succeeded. The
		/// import result is returned afterward.
		/// </summary>
		public override int import(FileInterface arr)
		{
			int result = record.import(arr);
			this.record_arr = record.record_arr;
			if (RALDARA.LogRetrieval.Utilities.Settings.auto_store_binary) this._export_record_arr();
			return result;
		}
		public override int export(FileInterface arr, EXPORT_FORMAT format)
		{ return record.export(arr, format); }

		public override byte[] ToArr()
		{ return record.ToArr(); }

	}
}
