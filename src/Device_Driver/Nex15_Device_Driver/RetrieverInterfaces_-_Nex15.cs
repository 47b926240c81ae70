/*
 * Reads device log records for a log type from storage. li_Nex15_File uses LogFileMap to turn an
 * external record index into a file number and byte offset within a set of 1 MB .bin files. It
 * opens those files only when needed, seeks to the record and imports one record object chosen by
 * log type. The open file and position are kept between calls, so reading records in sequence
 * avoids reopening and seeking. Callers set dir, log_type, ps and header before init, which builds
 * the map and the file array. li_Nex15_EN50160 instead reads a single record from one fixed path
 * on every call.
 */
namespace RALDARA.LogRetrieval
{
	using System;
	using RALDARA.Utilities;
	using RALDARA.Utilities.IO;
	using RALDARA.LogRetrieval.Logs;
	using RALDARA.LogRetrieval.Logs.RecordObjs;

	public class li_Nex15_File : LogInterface
	{
		/// <summary>
		/// Result of get_location_ext: which entry of the files array holds the record, its byte
		/// offset there, and both forms of its index.
		/// </summary>
		public class RecordFileLocation
		{
			/// <summary>
			/// Zero-based position in the files array, relative to first_file_num; set to 0 when
			/// the computed number is past num_files.
			/// </summary>
			public uint file_num;
			public uint first_file_num;
			public uint file_offset;
			public uint internal_index;
			public uint external_index;

			public RecordFileLocation()
			{ }
		}

		public class LogFileMap
		{
			/// <summary>
			/// Files are taken to be exactly 1 MiB, so records_per_file is the floor of 1048576 /
			/// record_size; with record_size 100 that is 10485 records and 76 unused bytes per
			/// file.
			/// </summary>
			public const uint _FILE_SIZE = 1048576;			// 1MB
			/// <summary>
			/// 2^31; internal indexes are kept in the range 0 to 2^31 - 1.
			/// </summary>
			private const uint _INDEX_ROLLOVER = 2147483648;

			public uint file_size;
			public uint record_size;
			public uint records_per_file;
			public uint first_file_num;
			public uint num_files;
			public uint total_records;
			public uint oldest_external_index;
			public uint oldest_internal_index;
			public uint newest_external_index;
			public uint newest_internal_index;
			public uint first_internal_index;
			public uint last_internal_index;

			/// <summary>
			/// Adds the gap between the internal and external index, taken from the oldest pair
			/// when the index is past the newest external index and from the newest pair otherwise.
			/// A negative gap wraps through uint and then through the modulo: newest_internal 5,
			/// newest_external 20 and external 10 give 2^31 - 5.
			/// </summary>
			public uint get_internal(uint external_index)
			{
				if(external_index > newest_external_index)
					return (external_index + (oldest_internal_index - oldest_external_index) + _INDEX_ROLLOVER) % _INDEX_ROLLOVER;
				else
					return (external_index + (newest_internal_index - newest_external_index) + _INDEX_ROLLOVER) % _INDEX_ROLLOVER;
			}
			public uint get_external(uint internal_index)
			{
				return 0;
			}
			public RecordFileLocation get_location_int(uint internal_index)
			{
				return null;
			}
			/// <summary>
			/// Splits the external index by records_per_file: with 10485 records of 100 bytes per
			/// file, external 20000 gives file 1, offset 9515 * 100 = 951500. init must run first,
			/// or records_per_file is 0 and the division throws.
			/// </summary>
			public RecordFileLocation get_location_ext(uint external_index)
			{
				RecordFileLocation ret = new RecordFileLocation();

				ret.file_num = external_index / records_per_file;

				ret.first_file_num = first_file_num;
				ret.file_offset = (external_index % records_per_file) * record_size;
				ret.external_index = external_index;
				ret.internal_index = get_internal(external_index);

				// Any index beyond the allocated files is sent to file 0.
				if (ret.file_num >= num_files) ret.file_num = 0;
				
				return ret;
			}
			/// <summary>
			/// Copies the sizes and both index pairs from the header; first_file comes from the
			/// settings. num_files truncates memory_allocated to whole MiB, and a record_size of 0
			/// throws DivideByZeroException.
			/// </summary>
			public void init(int first_file, LogHeader header)
			{
				// All 1MB, first file num stored externally

				file_size = _FILE_SIZE;
				record_size = header.record_size;
				records_per_file = file_size / record_size;

				first_file_num = (uint)first_file;
				num_files = header.memory_allocated / file_size;
				total_records = records_per_file * num_files;

				oldest_external_index = header.oldest_external_index;
				oldest_internal_index = header.oldest_internal_index;
				newest_external_index = header.newest_external_index;
				newest_internal_index = header.newest_internal_index;

				// Has to run after the index pairs are copied, because get_internal reads them.
				// When total_records is 0, total_records - 1 wraps to uint.MaxValue.
				first_internal_index = get_internal(0);
				last_internal_index = get_internal(total_records - 1);
			}
		}

		/// <summary>
		/// Folder for the numbered log files, which are named with eight zero-padded digits and
		/// ".bin".
		/// </summary>
		public const string FILE_PATH = @"\C\LOGS";

		private ProgrammableSettings _ps;
		private LogHeader _header;

		public DirectoryInterface dir;
		public FileInterface[] files;
		public LogFileMap mapping;

		private LOG_TYPES _log_type;
		private RecordDescriptor _rec_desc;
		private RecordList _records;

		// Retirever overloads
		private int cur_file_open;
		/// <summary>
		/// cur_file_open is the files entry left open by the last retrieve_record_e, or -1; this
		/// field holds the file position after that read.
		/// </summary>
		private long cur_file_open_pos;
		/// <summary>
		/// Counts the file opens done by retrieve_record_e since init.
		/// </summary>
		public int num_files_retrieved;

		public LOG_TYPES log_type
		{
			get { return this._log_type; }
			set { this._log_type = value; }
		}
		public RecordDescriptor rec_desc
		{
			get { return this._rec_desc; }
			// Ignores null and descriptors of another log type, so log_type must be set first. The
			// descriptor is initialised from ps only if ps is already set.
			set
			{
				if(value != null)
					if(value.log_type == this._log_type)
					{
						this._rec_desc = value;

						if(this._ps != null)
							this._rec_desc.init(this._ps);
					}
			}
		}
		public ProgrammableSettings ps
		{
			get { return this._ps; }
            set { this._ps = value; }
		}
		public LogHeader header
		{
			get { return this._header; }
			// Re-initialises any descriptor that is already set, so setting header after rec_desc
			// reinitialises it from the header.
			set
			{
				this._header = value;
				if(this._rec_desc != null) this._rec_desc.init(this._header);
			}
		}
		public RecordList retrieved_records
		{
			get { return this._records; }
			set { this._records = value; }
		}
		public uint total_records
		{
			// Reads mapping, so it throws until init has run.
			get { return this.mapping.total_records; }
		}

		/// <summary>
		/// Returns -2 if ps or header is missing, -1 if the settings allocate no files, and 1 on
		/// success. The array length comes from get_file_alloc, not from mapping.num_files, and dir
		/// must be set.
		/// </summary>
		public int init()
		{
			if(this._ps == null || this._header == null) return -2;

			int files_offset = (int)this._ps.log_size_config.get_first_file(this._log_type);

			this.num_files_retrieved = 0;

			this.mapping = new LogFileMap();
			this.mapping.init(files_offset, this._header);


			if(this._ps.log_size_config.get_file_alloc(this._log_type) > 0)
			{
				uint k = this._ps.log_size_config.get_file_alloc(this._log_type);

				this.files = new FileInterface[k];

				for(int i = 0; i < this.files.Length; i++)
				{
					this.files[i] = this.dir.query_fi();
					// Example: with first_file_num 12, entry 3 is \C\LOGS\00000015.bin.
					this.files[i].filename = li_Nex15_File.FILE_PATH + @"\" + ((int)(i + this.mapping.first_file_num)).ToString(@"00000000") + ".bin";
				}

				return 1;
			}
				
			return -1;
		}
		/// <summary>
		/// Closes every file handle; the finalizer calls this too.
		/// </summary>
		public void clean()
		{
			if (this.files != null)
			{
				for(int i=0; i< this.files.Length; i++ )
					this.files[i].close();
			}
		}
		/// <summary>
		/// Opens PAUSED\&lt;name&gt;.DMY read-only and closes it without reading, returning a
		/// negative open result unchanged. _query_logname_short never returns an empty string, so
		/// the open is attempted for every type, including UNKNOWN.
		/// </summary>
		public int begin_retrieval()
		{
			FileInterface fi = dir.query_fi();
			string name = _query_logname_short(this.log_type);

			if(name != "")
			{
				fi.filename = GLOBALS.device.meterid.RunPausePath + @"\PAUSED\" + name + ".DMY";
				fi.mode = FI_OPEN_MODE.READ_ONLY;
				int res = fi.open();
				
				if(res < 0)
					return res;

				fi.close();
			}

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		/// <summary>
		/// Same as begin_retrieval, but with the RUNNING folder.
		/// </summary>
		public int end_retrieval()
		{
			string name = _query_logname_short(this.log_type);

			if(name != "")
			{
				FileInterface fi = dir.query_fi();
				fi.filename = GLOBALS.device.meterid.RunPausePath + @"\RUNNING\" + this._query_logname_short(this.log_type) + ".DMY";
				fi.mode = FI_OPEN_MODE.READ_ONLY;
				int res = fi.open();

				if(res < 0)
					return res;

				fi.close();
			}
			
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		/// <summary>
		/// Short name used in the marker file paths. Grouped and unlisted types fall through to
		/// "UNKNOWN".
		/// </summary>
		protected string _query_logname_short(LOG_TYPES logtype)
		{
			switch(logtype)
			{
				case LOG_TYPES.INTERVAL_1:
					return "INT1";
					
				case LOG_TYPES.INTERVAL_2:
					return "INT2";
					
				case LOG_TYPES.INTERVAL_3:
					return "INT3";
					
				case LOG_TYPES.INTERVAL_4:
					return "INT4";
					
				case LOG_TYPES.INTERVAL_5:
					return "INT5";
					
				case LOG_TYPES.INTERVAL_6:
					return "INT6";
					
				case LOG_TYPES.INTERVAL_7:
					return "INT7";
					
				case LOG_TYPES.INTERVAL_8:
					return "INT8";
					
				case LOG_TYPES.EVENT_TRIGGERED:
					return "ET";

				case LOG_TYPES.LIMIT_LOG:
					return "LIMIT";

				case LOG_TYPES.DIGITAL_INPUT:
					return "DIGIN";
					
				case LOG_TYPES.DIGITAL_OUTPUT:
					return "DIGOUT";
					
				case LOG_TYPES.FLICKER:
					return "FLICKER";
					
				case LOG_TYPES.SYSTEM_EVENT:
					return "SYSEVENT";
					
				case LOG_TYPES.WAVEFORM:
					return "WAVEFORM";
					
				case LOG_TYPES.PQ_LOG:
					return "PQ";
					
				case LOG_TYPES.TRANSIENT:
					return "TRANS";

				case LOG_TYPES.INTERVAL_9:
				case LOG_TYPES.INTERVAL_10:
				
				case LOG_TYPES.CUSTOM_1:
				case LOG_TYPES.CUSTOM_2:
				case LOG_TYPES.CUSTOM_3:
				case LOG_TYPES.CUSTOM_4:
				case LOG_TYPES.CUSTOM_5:
				case LOG_TYPES.CUSTOM_6:
				
				case LOG_TYPES.EN50160:

				default:
					return "UNKNOWN";
			}
		}

		// Retriever functions
		public base_RecordObj query_record_obj()
		{
			// Interval 1–8 and event-triggered logs share Int_RecordObj and flicker gets the base
			// class. Each object gets the current rec_desc, and the remaining types get null.
			base_RecordObj ret;

			switch(this._log_type)
			{
				case LOG_TYPES.INTERVAL_1:
				case LOG_TYPES.INTERVAL_2:
				case LOG_TYPES.INTERVAL_3:
				case LOG_TYPES.INTERVAL_4:
				case LOG_TYPES.INTERVAL_5:
				case LOG_TYPES.INTERVAL_6:
				case LOG_TYPES.INTERVAL_7:
				case LOG_TYPES.INTERVAL_8:
				case LOG_TYPES.EVENT_TRIGGERED:

					ret = new Int_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.LIMIT_LOG:

					ret = new Limit_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.DIGITAL_INPUT:
					
					ret = new DI_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.DIGITAL_OUTPUT:
					
					ret = new DO_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.FLICKER:
					
					ret = new base_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.SYSTEM_EVENT:

					ret = new sysevent_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.WAVEFORM:
					
					ret = new Wave_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.PQ_LOG:
					
					ret = new PQ_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.TRANSIENT:
					
					ret = new Transient_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					break;

				case LOG_TYPES.INTERVAL_9:
				case LOG_TYPES.INTERVAL_10:
				
				case LOG_TYPES.CUSTOM_1:
				case LOG_TYPES.CUSTOM_2:
				case LOG_TYPES.CUSTOM_3:
				case LOG_TYPES.CUSTOM_4:
				case LOG_TYPES.CUSTOM_5:
				case LOG_TYPES.CUSTOM_6:
				
				case LOG_TYPES.EN50160:
				default:

					ret = null;
					break;
					
			}
			
			return ret;
		}
		public int retrieve_record_i(out base_RecordObj record, int index_internal)
		{
			record = null;
			return 0;
		}
		/// <summary>
		/// Reuses the file left open by the previous call when it holds this record, otherwise
		/// opens it lazily. It seeks only when the position differs, then imports one record.
		/// Returns 1, or 2 when the read reached the end of the file, or the failing open, seek or
		/// import result.
		/// </summary>
		public int retrieve_record_e(out base_RecordObj record, int index_external)
		{
			record = this.query_record_obj();

			RecordFileLocation loc = this.mapping.get_location_ext((uint)index_external);

			// The old file is closed only when a different file is needed; a different offset in
			// the same file is handled by the seek below.
			if(this.cur_file_open >= 0)
				if((this.cur_file_open != loc.file_num) ||
					(this.cur_file_open_pos != loc.file_offset))
						if(this.cur_file_open != loc.file_num) this.files[this.cur_file_open].close();

			if(this.files[loc.file_num].state != FI_STATE.OPEN)
			{
				if(this.files[loc.file_num].mode == FI_OPEN_MODE.NONE)
					this.files[loc.file_num].mode = FI_OPEN_MODE.READ_ONLY;

				long t0 = System.Environment.TickCount;
				int ret = this.files[loc.file_num].open();
				long t1 = System.Environment.TickCount;

				// TickCount is in milliseconds, so each open adds its duration in ms to
				// speed_per_file.
				GLOBALS.status.speed_per_file.Add((float)(t1-t0));
				this.num_files_retrieved++;

				// Here an open result of 0 also counts as failure.
				if(ret <= 0) return ret;
			}

			if(this.files[loc.file_num].cur_pos != loc.file_offset)
			{
				int seek_ret = this.files[loc.file_num].seek(loc.file_offset);
				if(seek_ret <= 0) return seek_ret;
			}

			int retv = record.import(this.files[loc.file_num]);
			if(retv > 0)
			{
				// After the last record in a file the file is closed and the stored state cleared,
				// so the next call opens the following file fresh.
				if(this.files[loc.file_num].cur_pos == this.files[loc.file_num].length)
				{
					this.files[loc.file_num].close();
					this.cur_file_open = -1;
					this.cur_file_open_pos = -1;
					return 2;	// last record in file: will need to close file unless last file also
				}

				this.cur_file_open = (int)loc.file_num;
				this.cur_file_open_pos = this.files[loc.file_num].cur_pos;

				return 1;	// all is well
			}	

			// A failed import clears the stored file so the next call does not trust its position.
			this.cur_file_open = -1;
			this.cur_file_open_pos = -1;
			return retv;	// some error occurred
		}
		public int retrieve_records_i(out RecordList records, int first_internal, int last_internal)
		{
			records = null;
			return 0;
		}
		public int retrieve_records_e(out RecordList records, int old_ext_index, int new_ext_index)
		{
			// Counts the range inclusively, e.g. old 5 and new 9 give 5 records; when old is
			// greater than new the count spans the wrap after int.MaxValue.
			uint total;

			if (old_ext_index <= new_ext_index)
				total = (uint)(new_ext_index - old_ext_index + 1);
			else if (old_ext_index > new_ext_index)
				total = (uint)(int.MaxValue - old_ext_index + new_ext_index + 2);
			else
				total = (uint)(this.mapping.total_records == 0 ? 0 : 1);

			if (total <= 0)
			{
				records = null;
				return 0;
			}

			records = new RecordList();

			// This function is a container for this call
			LogInterface li = this;

			// c counts attempts, not successes: records whose retrieval returns 0 or less are left
			// out, yet the returned count is still total.
			uint c = 0;
			uint ext_index = (uint)old_ext_index;


			while(c < total)
			{
				base_RecordObj rec;
				int ret = li.retrieve_record_e(out rec, (int)ext_index);

				if(ret > 0)
				{
					records.Add(rec);
				}
				
				c++;
				// The index wraps modulo int.MaxValue, so 2147483646 is followed by 0.
				ext_index = (ext_index + 1) % 2147483647;
			}

			// Stored so that retrieved_records returns this list afterwards.
			li.retrieved_records = records;
			return (int)total;
		}

		/// <summary>
		/// Starts with no file open, so the first retrieve_record_e skips the close step.
		/// </summary>
		public li_Nex15_File()
		{
			this.cur_file_open = -1;
			this.cur_file_open_pos = -1;
		}

		/// <summary>
		/// Releases any open file handles when the object is collected.
		/// </summary>
		~li_Nex15_File()
		{
			this.clean();
		}
	}

	/// <summary>
	/// Reads the EN50160 record from one fixed path and has no file map, file array or marker
	/// files.
	/// </summary>
	public class li_Nex15_EN50160 : LogInterface
	{
		public const string LOG_EN50160_FILE_NAME = @"\\modbusmap\4x\0x2325\0xB1";

		private ProgrammableSettings _ps;
		private LogHeader _header;

		public DirectoryInterface dir;
		public FileInterface[] files;
		public li_Nex15_File.LogFileMap mapping;

		private LOG_TYPES _log_type;
		private RecordDescriptor _rec_desc;
		private RecordList _records;

		// Retirever overloads
		private int cur_file_open;
		private long cur_file_open_pos;
		public int num_files_retrieved;

		public LOG_TYPES log_type
		{
			get { return this._log_type; }
			set { this._log_type = value; }
		}
		public RecordDescriptor rec_desc
		{
			get { return this._rec_desc; }
			set
			{
				if(value != null)
					if(value.log_type == this._log_type)
					{
						this._rec_desc = value;

						if(this._ps != null)
							this._rec_desc.init(this._ps);
					}
			}
		}
		public ProgrammableSettings ps
		{
			get { return this._ps; }
			set { this._ps = value; }
		}
		public LogHeader header
		{
			get { return this._header; }
			set
			{
				this._header = value;
				if(this._rec_desc != null) this._rec_desc.init(this._header);
			}
		}
		public RecordList retrieved_records
		{
			get { return this._records; }
			set { this._records = value; }
		}
		public uint total_records
		{
			// Always reports one record, whatever the header says.
			get { return 1; }
		}

		public int init()
		{
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		public void clean()
		{
		}
		public int begin_retrieval()
		{
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		public int end_retrieval()
		{
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		// Retriever functions
		public base_RecordObj query_record_obj()
		{
			// Only the EN50160 type gets a record object.
			switch(this._log_type)
			{
				case LOG_TYPES.EN50160:

					base_RecordObj ret = new EN50160_RecordObj();
					ret.rec_desc = this._rec_desc;
					
					return ret;
					
				default:
					
					return null;
			}
		}
		public int retrieve_record_i(out base_RecordObj record, int index_internal)
		{
			record = null;
			return 0;
		}
		/// <summary>
		/// Ignores the index and opens, imports and closes the fixed file on every call. The open
		/// result is not checked, and the import result is returned.
		/// </summary>
		public int retrieve_record_e(out base_RecordObj record, int index_external)
		{
			FileInterface fi = this.dir.query_fi();

			fi.filename = @LOG_EN50160_FILE_NAME;
			fi.mode = FI_OPEN_MODE.READ_ONLY;
			record = this.query_record_obj();

			fi.open();
			int ret = record.import(fi);
			fi.close();

			return ret;
		}
		public int retrieve_records_i(out RecordList records, int first_internal, int last_internal)
		{
			records = null;
			return 0;
		}
		/// <summary>
		/// Uses the same range count as the file class, so each index in the range reads the same
		/// fixed file again, and n indexes give up to n copies of the record.
		/// </summary>
		public int retrieve_records_e(out RecordList records, int old_ext_index, int new_ext_index)
		{
			uint total;

			if (old_ext_index <= new_ext_index)
				total = (uint)(new_ext_index - old_ext_index + 1);
			else if (old_ext_index > new_ext_index)
				total = (uint)(int.MaxValue - old_ext_index + new_ext_index + 2);
			else
				total = (uint)(this.mapping.total_records == 0 ? 0 : 1);

			if (total <= 0)
			{
				records = null;
				return 0;
			}

			records = new RecordList();

			// This function is a container for this call
			LogInterface li = this;

			uint c = 0;
			uint ext_index = (uint)old_ext_index;


			while(c < total) // total == 0 means we'll quit early
			{
				base_RecordObj rec;
				int ret = li.retrieve_record_e(out rec, (int)ext_index);

				if(ret > 0)
				{
					records.Add(rec);
				}
				
				c++;
				ext_index = (ext_index + 1) % 2147483647;
			}
			
			li.retrieved_records = records;
			return (int)total;
		}

		/// <summary>
		/// Starts with no file open, as in li_Nex15_File.
		/// </summary>
		public li_Nex15_EN50160()
		{
			this.cur_file_open = -1;
			this.cur_file_open_pos = -1;
		}

		~li_Nex15_EN50160()
		{
			this.clean();
		}
	}
}
