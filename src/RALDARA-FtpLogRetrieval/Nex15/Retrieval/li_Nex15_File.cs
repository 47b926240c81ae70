/*
 * Reads records from a device log stored as a run of fixed-size numbered files under \C\LOGS,
 * keeping one FileInterface handle per file. Once dir, log_type, ps, header and rec_desc are set,
 * init builds a LogFileMap from the header and the log size settings. It also names each handle
 * after its eight-digit file number. retrieve_record_e turns an external index into a file and a
 * byte offset through LogFileMap.get_location_ext, reuses the file the previous call left open,
 * seeks and imports one record, and retrieve_records_e loops it over a range. begin_retrieval and
 * end_retrieval open marker files under the PAUSED and RUNNING folders, and clean closes every
 * handle.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.FtpLogRetrieval.Logs;
using RALDARA.FtpLogRetrieval.Logs.RecordObjs;

namespace RALDARA.FtpLogRetrieval
{
    public class li_Nex15_File : LogInterface
    {
        //constants
        public const string FILE_PATH = @"\C\LOGS";

        //members
        /// <summary>
        /// This log is composed of many smaller log files.
        /// </summary>
        private ProgrammableSettings _ps = null;
        private LogHeader _header = null;
        public DirectoryInterface dir;
        /// <summary>
        /// Slot i holds the file numbered mapping.first_file_num + i; RecordFileLocation.file_num
        /// indexes this array.
        /// </summary>
        public FileInterface[] files; // one per file on the groc.
        /// <summary>
        /// Built by init; total_records and retrieve_record_e read it, so init must run first.
        /// </summary>
        public LogFileMap mapping;

        private LOG_TYPES _log_type = LOG_TYPES.LOG_TYPES_COUNT;
        private RecordDescriptor _rec_desc = null;
        private RecordList _records = null;
        /// <summary>
        /// Index into files of the handle left open by the last successful retrieve_record_e, or -1
        /// when none is being tracked.
        /// </summary>
        private int cur_file_open = -1;
        /// <summary>
        /// Stream position just after the last record read from cur_file_open, or -1.
        /// </summary>
        private long cur_file_open_pos = -1;

        #region members as properties
        public LOG_TYPES log_type { get { return _log_type; }
            set { _log_type = value; }
        }
        public RecordDescriptor rec_desc
        {
            get { return _rec_desc; }
            set
            {
                // A descriptor is accepted only when it is non-null and matches _log_type, so
                // log_type must be set before it. It is initialised from ps only if ps was already
                // assigned, because the ps setter never calls init.
                if ( (value != null) && (value.log_type == _log_type) )
                {
                    _rec_desc = value;
                    if (_ps != null)
                    {
                        _rec_desc.init(_ps);
                    } //else do later
                }
            }
        }
        public ProgrammableSettings ps { get { return _ps; } set { _ps = value; } }
        public LogHeader header
        {
            get { return _header; }
            set
            {
                _header = value;
                // Passes the header to the descriptor only if rec_desc is already set; assigning
                // header after rec_desc makes both init calls happen.
                if (_rec_desc != null) { _rec_desc.init(_header); } //else do later
            }
        }
        public RecordList retrieved_records
        {
            get { return _records; }
            set { _records = value; }
        }
        public uint total_records { get { return mapping.total_records; } }
        #endregion members as properties

        #region member functions
        public li_Nex15_File() : base()
        {
            cur_file_open = -1; // none are open.
            cur_file_open_pos = -1;
        }
        ~li_Nex15_File()
        {
            clean();
        }
        /// <summary>
        /// Returns -2 when ps or header is missing, -1 when the settings allocate no files for this
        /// log type, and 1 after the map and handles are built. dir must already be set because
        /// every handle comes from dir.query_fi.
        /// </summary>
        public int init()
        {
            if (_ps == null || _header == null)
            {
                return -2;
            }

            int first_file_num = (int)_ps.log_size_config.get_first_file(_log_type);

            //allocate at least one file.
            num_files_retrieved = 0;
            mapping = new LogFileMap();
            mapping.init(first_file_num, _header);

            if (_ps.log_size_config.get_file_alloc(_log_type) > 0)
            {
                uint num_files = (uint)_ps.log_size_config.get_file_alloc(_log_type);
                files = new FileInterface[num_files];
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = dir.query_fi();
                    // Names are zero-padded to eight digits: with first file 12, slot 0 becomes
                    // \C\LOGS\00000012.bin and slot 1 becomes \C\LOGS\00000013.bin.
                    files[i].filename = FILE_PATH + @"\" + ((int)(i + mapping.first_file_num)).ToString("00000000") + ".bin";
                }
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Closes each allocated handle; the finalizer also calls this, so it has to tolerate files
        /// never having been built.
        /// </summary>
        public void clean()
        {
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    files[i].close();
                }
            }
        }
        /// <summary>
        /// Opens \C\SYSTEM\LOGS\PAUSED\&lt;short name&gt;.DMY read-only and closes it again. A
        /// negative status from open is returned as is; otherwise success is reported.
        /// </summary>
        public int begin_retrieval()
        {

            
            FileInterface file = dir.query_fi();
            //create dummy files to ensure groc doesn't write.
            string log_name = _query_logname_short(log_type);
            if (log_name != "")
            {
                file.filename = @"\C\SYSTEM\LOGS\PAUSED\" + log_name + ".DMY";
                file.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY;
                int status = file.open();
                if (status < 0)
                {
                    return status;
                }
                file.close();
            }
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }
        /// <summary>
        /// Same as begin_retrieval but with the RUNNING folder, so it pairs with that call once
        /// reading is done.
        /// </summary>
        public int end_retrieval()
        {
            string log_name = _query_logname_short(log_type);
            if (log_name != "")
            {
                FileInterface file = dir.query_fi();
                //create dummy files to ensure groc doesn't write.
                file.filename = @"\C\SYSTEM\LOGS\RUNNING\" + _query_logname_short(log_type) + ".DMY";
                file.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY;
                int status = file.open();
                if (status < 0)
                {
                    return status;
                }
                file.close();
            }
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }

        public int num_files_retrieved = 0;
        
        /// <summary>
        /// Gives the short name used in the marker file names. Types not listed, such as EN50160 or
        /// LOG_TYPES_COUNT, give UNKNOWN rather than an empty string.
        /// </summary>
        protected string _query_logname_short(LOG_TYPES logtype)
        {
            switch (logtype)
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

                default:
                    break;
            }
            return "UNKNOWN";
        }
        /// <summary>
        /// Builds an empty record object of the class that can parse this log type, bound to the
        /// current descriptor. The eight interval logs and the event-triggered log share
        /// Int_RecordObj, flicker uses the plain base_RecordObj, and any other type returns null.
        /// </summary>
        public base_RecordObj query_record_obj()
        {
            switch (_log_type)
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
                    {
                        base_RecordObj rec = new Int_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec;
                    }
                case LOG_TYPES.LIMIT_LOG: 
                    {
                        base_RecordObj rec = new Limit_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.DIGITAL_INPUT: 
                    {
                        base_RecordObj rec = new DI_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.DIGITAL_OUTPUT: 
                    {
                        base_RecordObj rec = new DO_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.FLICKER: 
                    {
                        base_RecordObj rec = new base_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.SYSTEM_EVENT: 
                    {
                        base_RecordObj rec = new sysevent_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.WAVEFORM: 
                    {
                        base_RecordObj rec = new Wave_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.PQ_LOG: 
                    {
                        base_RecordObj rec = new PQ_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                case LOG_TYPES.TRANSIENT: 
                    {
                        base_RecordObj rec = new Transient_RecordObj();
                        rec.rec_desc = _rec_desc;
                        return rec; 
                    }
                default:
                    break;
            }
            return null;
        }

        public int retrieve_record_i(out base_RecordObj record, int index_internal)
        {
            record = null;
            return 0; //this basically does nothing.
        }
        /// <summary>
        /// Returns 1 when a record was read and the file still has data, and 2 when that record
        /// ended the file, which is then closed. Any other value is the failing open, seek or
        /// import result passed through. Both success codes are greater than 0, which is how
        /// retrieve_records_e accepts a record.
        /// </summary>
        public int retrieve_record_e(out base_RecordObj record, int index_external)
        {
            // query a record from the internal (file server view) into an object
            // and return it.  The external (user view) must also be consistant.
            // this uses the mapping to find the individual file.

            //calc files and stuff
            record = query_record_obj();
            // With record_size 256 there are 4096 records per 1 MiB file, so external index 5000
            // maps to file slot 1 at byte offset (5000 % 4096) * 256 = 231424.
            RecordFileLocation loc = mapping.get_location_ext((uint)index_external);

            //handle file opens.  (this way the same file isn't repeatedly opened.)
            if (cur_file_open >= 0)
            {
                // A handle is closed only when the request moves to a different file; a new offset
                // in the same file keeps it open and is handled by the seek below.
                if ((cur_file_open != loc.file_num) || (cur_file_open_pos != loc.file_offset))
                {
                    if (cur_file_open != loc.file_num)
                    {//if it was different, it means we moved onto a new file.  Close old one.
                        files[cur_file_open].close();
                    }
                }
            }
            //file is not open- open it and seek to the right location.
            if (files[loc.file_num].state != FI_STATE.OPEN)
            {
                // A handle with no mode yet is opened read-only; a mode already set is kept.
                if (files[loc.file_num].mode == FI_OPEN_MODE.NONE)
                {
                    files[loc.file_num].mode = FI_OPEN_MODE.READ_ONLY;
                }
                // Environment.TickCount is in milliseconds, so each open adds its elapsed
                // milliseconds to the speed_per_file list.
                long start_time = Environment.TickCount;
                int ret = files[loc.file_num].open();
                long end_time = Environment.TickCount;
                GLOBALS.status.speed_per_file.Add((float)(end_time - start_time));
                // Counted before the result is checked, so a failed open also counts.
                ++num_files_retrieved;
                
                if (ret <= 0)
                {
                    return ret;
                }
            }
            // Sequential reads leave the file positioned just after the previous record, so the
            // seek is skipped when the next record follows on directly.
            if (files[loc.file_num].cur_pos != loc.file_offset)
            {
                //we have a different file ready to open, but we haven't reached the end of our file just yet...
                int ret = files[loc.file_num].seek(loc.file_offset);
                if (ret <= 0)
                {
                    return ret;
                }
            }

            //import it. 
            int retret = record.import(files[loc.file_num]);
            if (retret > 0)
            {
                // Reaching the file length means the next index lives in the following file, so
                // the handle is closed here instead of on the next call.
                if (files[loc.file_num].cur_pos == files[loc.file_num].length)
                {
                    //we've reached the end of the file, go to next one.
                    files[loc.file_num].close();
                    cur_file_open = -1; cur_file_open_pos = -1;
                    return 2;
                }
                cur_file_open = (int)loc.file_num;
                cur_file_open_pos = files[loc.file_num].cur_pos;
                return 1;
            }
            cur_file_open = -1; cur_file_open_pos = -1;
            return retret;
        }

        public int retrieve_records_i(out RecordList records, int first_internal, int last_internal)
        {
            records = null;
            return 0;//doesn't do anything
        }
        /// <summary>
        /// Reads every external index from old_ext_index through new_ext_index: for example, 5 to 9
        /// gives num 5 and reads 5, 6, 7, 8, 9 in turn, letting retrieve_record_e stay in one open
        /// file. When old is greater than new, the count runs forward across the top of the
        /// positive int range and back through new. The return is num, not records.Count; calls
        /// returning 0 or less add no entry.
        /// </summary>
        public int retrieve_records_e(out RecordList records, int old_ext_index, int new_ext_index)
        {
            //do calcs
            uint num = 0;
            if (old_ext_index <= new_ext_index)
            {
                num = (uint)(new_ext_index - old_ext_index + 1);
            }
            else if (old_ext_index > new_ext_index)
            {
                num = (uint)((int.MaxValue) - old_ext_index + new_ext_index + 2);
            }
            else
            {
                num = (mapping.total_records > 0) ? (uint)1 : (uint)0; 
            }

            if (num <= 0) //nothing to get.
            {
                records = null;
                return 0;
            }
            
            //make the records list.
            records = new RecordList();

            //loop to get records.
            LogInterface logi = (LogInterface)this;
            for (uint iter = 0, index = (uint)old_ext_index, max_index = (uint)(new_ext_index + 1) % (Int32.MaxValue); iter < num; iter++)
            {
                base_RecordObj rec;
                if (logi.retrieve_record_e(out rec, (int)index) > 0)
                {
                    records.Add(rec);
                }
                // Steps modulo int.MaxValue, so the index after 2147483646 is 0.
                index = (index + 1) % (Int32.MaxValue);
            }
            // The same list is returned through the out parameter and kept in retrieved_records.
            logi.retrieved_records = records;
            return (int)num;
        }
        #endregion member functions
        #region internal_classes
        /// <summary>
        /// Where one record sits: file_num is the slot in files, and file_offset is a byte offset
        /// into that file.
        /// </summary>
        public class RecordFileLocation
        {
            public uint file_num;
            public uint first_file_num;
            public uint file_offset;
            public uint internal_index;
            public uint external_index;
        }
        public class LogFileMap
        {
            #region constants
            /// <summary>
            /// Every log file is 1 MiB; records are packed from offset 0 with no header.
            /// </summary>
            public const uint _FILE_SIZE = 1048576;
            /// <summary>
            /// Internal indices run modulo 2^31.
            /// </summary>
            private const uint _INDEX_ROLLOVER = (uint)(2147483648);
            #endregion constants	
            #region members
            public uint file_size;
            public uint record_size;
            public uint records_per_file;
            public uint first_file_num;
            public uint num_files;
            /// <summary>
            /// records_per_file * num_files; bytes at the end of a file too few for a whole record
            /// are never addressed.
            /// </summary>
            public uint total_records;

            public uint oldest_external_index;
            public uint oldest_internal_index;
            public uint newest_external_index;
            public uint newest_internal_index;
            public uint first_internal_index;
            public uint last_internal_index;
            #endregion members
            #region member_functions
            /// <summary>
            /// Shifts the external index by the internal-minus-external gap of the newest pair, or
            /// of the oldest pair when the index is above newest_external_index. The uint
            /// subtraction wraps modulo 2^32, and since 2^32 is a multiple of 2^31 the final modulo
            /// still gives the right value. Example: newest external 100, newest internal 50,
            /// external 90 gives 90 - 50 = 40.
            /// </summary>
            public uint get_internal(uint external_index)
            {
                if (external_index > newest_external_index)
                {
                    return (external_index + (oldest_internal_index - oldest_external_index) + _INDEX_ROLLOVER) % _INDEX_ROLLOVER;
                }
                else
                {
                    return (external_index + (newest_internal_index - newest_external_index) + _INDEX_ROLLOVER) % _INDEX_ROLLOVER;
                }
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
            /// file_num is the external index divided by records_per_file, and the offset is the
            /// remainder times record_size. A file_num at or beyond num_files is set to slot 0:
            /// with 8 files of 4096 records, index 40000 gives slot 9, which becomes slot 0 at
            /// offset (40000 % 4096) * 256 = 802816.
            /// </summary>
            public RecordFileLocation get_location_ext(uint external_index)
            {
                RecordFileLocation loc = new RecordFileLocation();
                loc.file_num = external_index / records_per_file;
                loc.first_file_num = first_file_num;
                loc.file_offset = (external_index % records_per_file) * record_size;
                loc.external_index = external_index;
                loc.internal_index = get_internal(external_index);

                if (loc.file_num >= num_files)
                {
                    loc.file_num = 0;
                }
                return loc;
            }
            /// <summary>
            /// num_files comes from dividing memory_allocated by 1 MiB, so 8 MiB gives 8 files.
            /// With a 256-byte record that is 4096 records per file and 32768 in total.
            /// </summary>
            public void init(int first_file, LogHeader header)
            {
                file_size = _FILE_SIZE;
                record_size = header.record_size;
                records_per_file = file_size / record_size;
                first_file_num = (uint)first_file;
                num_files = (header.memory_allocated / file_size);
                total_records = records_per_file * num_files;
                oldest_external_index = header.oldest_external_index;
                oldest_internal_index = header.oldest_internal_index;
                newest_external_index = header.newest_external_index;
                newest_internal_index = header.newest_internal_index;
                // Caches the internal indices of the first and last external positions the files
                // can hold, using the index pairs copied just above.
                first_internal_index = get_internal(0);
                last_internal_index = get_internal(total_records - 1);
            }
            #endregion member_functions
        }
        #endregion internal_classes
    }
}
