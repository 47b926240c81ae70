/*
 * Holds one log record's raw bytes, record number and timestamp. The record is read from a
 * FileInterface as laid out by its RecordDescriptor, then written out as a packed binary record or
 * as CSV. base_RecordObj keeps the whole record buffer and can dump each record to a binary file
 * per log type. Int_RecordObj instead parses the data bytes into the descriptor's items and
 * exports those. rec_desc must be set before import, and for CSV the TEXT_FILE_CSV_HEADER export
 * comes before any TEXT_FILE_CSV rows.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval;
using RALDARA.LogRetrieval.Utilities;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
	[Serializable]
	public class base_RecordObj
	{
		protected byte[] record_arr;
		private DateTime _timestamp;
		private long _record_num;
		[NonSerialized]
		protected RecordDescriptor _rec_desc;

		public virtual DateTime timestamp
		{
			get { return this._timestamp; }
			set { this._timestamp = value; }
		}

		public virtual long record_num
		{
			get { return this._record_num; }
			set { this._record_num = value; }
		}

		public virtual RecordDescriptor rec_desc
		{
			get { return this._rec_desc; }
			set { this._rec_desc = value; }
		}

		public virtual int GetSize() { return (int)this.rec_desc.record_size; }

		public virtual int import(byte[] arr) { return this.import(arr, true); }
		public virtual int import(byte[] arr, bool is_msb) { 
			// The buffer size comes from the descriptor when one is set, otherwise from the input;
			// a shorter input leaves a zero-filled tail and a longer one is cut off.
			this.record_arr = new byte[ this._rec_desc != null ? (int)this._rec_desc.record_size : arr.Length ];
			Array.Copy(arr, this.record_arr, Math.Min(arr.Length, this.record_arr.Length));
			return 1;
		}

		public virtual TempObj.FUNC_FromArr QueryFromArr() { return FromArr; }
		public static object FromArr(byte[] arr, bool is_msb)
		{
			// No descriptor is set on this new record, so its buffer takes the length of arr.
			base_RecordObj record = new base_RecordObj();
			int err = record.import(arr, is_msb);
			if (err > 0)
				return record;
			else
				return null;
		}

		public virtual int import(FileInterface arr)
		{
			// Reads one whole record; the record number is taken from offset 0 and the timestamp
			// from offset 8.
			int res = arr.read(out this.record_arr, (int)this._rec_desc.record_size);
			this.record_num = util.ToUInt32(this.record_arr, 0, true);
			this.timestamp = util.toDate(this.record_arr, 8);
			if (LogRetrieval.Utilities.Settings.auto_store_binary)
				_export_record_arr();
			return res;
		}

		public virtual int export(FileInterface arr, EXPORT_FORMAT format)
		{
			switch (format)
			{
				case EXPORT_FORMAT.NBL_LOG_RECORD:
					// Writes record_size - 8 bytes starting at offset 8, leaving out the first 8
					// bytes.
					return arr.write(util.subarr(this.record_arr, 8, (int)this._rec_desc.record_size - 8), (int)this._rec_desc.record_size - 8);
				default: return -1;
			} 
		}

		public virtual byte[] ToArr() { return (byte[])this.record_arr.Clone(); }

		private static RALDARA.Utilities.IO.FileInterface _export_fi;
		private static RALDARA.Utilities.IO.DirectoryInterface _export_di;
		private static LOG_TYPES _last_export_type;

		/// <summary>
		/// The writer state is static and shared by every record. A new dump file opens when the
		/// log type differs from the last one or no file is open; otherwise the record is appended
		/// to the current file. TRANSIENT and WAVEFORM never become _last_export_type, so each such
		/// record gets its own file.
		/// </summary>
		protected void _export_record_arr()
		{
			if (_last_export_type != _rec_desc.log_type || _export_fi==null)
			{
				if (_rec_desc.log_type != LOG_TYPES.TRANSIENT && _rec_desc.log_type != LOG_TYPES.WAVEFORM)
					_last_export_type = _rec_desc.log_type;

				string base_dir;
				string logpath;

				if (_export_fi != null)
					_export_fi.close();
				if (_export_di != null)
					_export_di.close();

				base_dir = "";

				base_dir = LogRetrievalManager.get_meter_root_folder( Settings.cur_local_path );
				base_dir = util.make_filename(base_dir, "logs\\" + this._rec_desc.log_type);
				base_dir = util.make_filename(base_dir, "dump");

				_export_di = new di_FileSystem();
				_export_di.location = base_dir;
				_export_di.mode = DI_MODE.CREATE;

				// The name comes from the record that opens the file, so later records appended to
				// it do not show in the name.
				logpath = "" + _rec_desc.log_type + "_" + util.toHex((int)this.record_num) + "_" + this.timestamp.ToString("yyyy-MM-dd_HH-mm-ss") + ".bin";

				_export_fi = _export_di.query_fi();
				_export_fi.filename = logpath;
				_export_fi.mode = FI_OPEN_MODE.WRITE_ONLY;
				int ec = _export_fi.open();
				if (ec > 0)
					_export_fi.write(this.record_arr, this.record_arr.Length);
				else
					return;
			}
			else
				_export_fi.write(this.record_arr, this.record_arr.Length);
		}
	}

	[Serializable]
	public class Int_RecordObj : base_RecordObj
	{
		protected DateTime _timestamp;
		protected long _record_num;
		public ItemDescriptor[] items;

		public override DateTime timestamp
		{
			get { return this._timestamp; }
			set { this._timestamp = value; }
		}
		public override long record_num
		{
			get { return this._record_num; }
			set { this._record_num = value; }
		}
		public override RecordDescriptor rec_desc
		{
			get { return this._rec_desc; }
			set { this._rec_desc = value; }
		}


		public override int import(FileInterface arr)
		{
			byte[] header;
			if ((arr.read(out header, 8)) <= 0)
				return -3;
			this._record_num = util.ToUInt32(header, 0, true);

			if ( arr.read(out header, 8) <= 0 )
				return -2;
			this._timestamp = util.toDate(header);

			// The data region leaves out the 8-byte timestamp already read; e.g. a
			// size_record_data of 40 leaves 32 bytes for the items.
			int data_len = (int)(((rd_Int_RecordObj)this._rec_desc).size_record_data - 8);
			byte[] data;
			int result = arr.read(out data, data_len);
			if (result < data_len)
				return -4;

			// Items are parsed back to back, each starting where the previous one's size ends. The
			// result is the item count, while -3, -2 and -4 mark a failed read of the number, the
			// timestamp or the data.
			this.items = this._rec_desc.items;
			int offset = 0;
			for (int ii = 0; ii < this.items.Length; ii++)
			{
				this.items[ii].Parse(data, offset, true);
				offset += (int)this.items[ii].size;
			}
			return this.items.Length;
		}

		protected int export_NBL_LOG_RECORD(FileInterface arr)
		{
			int ec;
			// The packed record is the 8-byte timestamp followed by each item's bytes; the record
			// number is not written.
			ec = arr.write(util.toArr(this._timestamp), 8);
			if (ec <= 0) return -10;
			uint bytes = 8;
			for (int ii = 0; ii < this.items.Length; ii++)
			{
				ec = arr.write( items[ii].ToArr(true), (int)items[ii].size);
				bytes += this.items[ii].size;
			}
			int total_bytes = (int)bytes;
			// When util.round_to_power yields more than the bytes written, zero bytes fill the gap
			// and the padded length is returned.
			int rounded_size = (int)util.round_to_power(total_bytes, 2);
			if (rounded_size > total_bytes)
			{
				rounded_size -= total_bytes;
				byte[] pad = new byte[ rounded_size ];
				ec = arr.write(pad, rounded_size);
				if (ec <= 0) return -12;
				return total_bytes + rounded_size;
			}
			return total_bytes;
		}
		protected int export_CSV_RECORD(FileInterface _out)
		{
			/********
			 * This function assumes that the header has already been written
			 */

			if (_out.mode != FI_OPEN_MODE.WRITE_ONLY || _out.state != FI_STATE.OPEN)
				return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);

			/* Write out the row */
			_out.write("'" + util.toHex(this.record_num) +", ");
			_out.write(this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff"));
			// There is one column per parsed item, in the same order as the header's columns,
			// which come from the device's item log for this log type.
			for (int ii = 0; ii < this.items.Length; ii++)
			{
				_out.write(", ");
				_out.write(this.items[ii].ToString());
			}
			_out.write("\r\n");

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		protected int export_CSV_HEADER(FileInterface _out)
		{
			/* Ask us to write out the header row */
			if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
			{
				_out.mode = FI_OPEN_MODE.WRITE_ONLY;
				// An output not already open for writing is switched to write-only and opened
				// here, so the header call also starts the file.
				int ec = _out.open();

				if (ec <= 0)
					return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
			}

			/* Write out the timestamp header */
			/* Write out the data headers */
			_out.write("int_index, Timestamp");
			for (int ii = 0; ii < this.items.Length; ii++)
			{
				_out.write(", ");
				ProgrammableSettings.ps_ItemLogTemplate.LogItem item = GLOBALS.device.ps.get_item_log(this._rec_desc.log_type).items[ii];
				string str = item.line + ":" + item.point + " [" + item.ftype + "/" + item.size + "byte]";
				_out.write(str);
			}
			_out.write("\r\n");

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int export(FileInterface arr, EXPORT_FORMAT format)
		{
			switch (format)
			{
				case EXPORT_FORMAT.NBL_LOG_RECORD:
					return this.export_NBL_LOG_RECORD(arr);
				case EXPORT_FORMAT.TEXT_FILE_CSV:
					return this.export_CSV_RECORD(arr);
				case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
					return this.export_CSV_HEADER(arr);
				default:
					return -1;
			}
		}
	}
}
