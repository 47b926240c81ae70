/*
 * Reads the single EN50160 record the device exposes, through the same LogInterface shape used by
 * the multi-file logs. Callers set log_type, ps, rec_desc and header through the properties. The
 * setters pass the settings and the header into the record descriptor once both sides are present.
 * retrieve_record_e ignores its index: on each call it opens the fixed path in
 * LOG_EN50160_FILE_NAME read-only, imports one EN50160_RecordObj and closes the file again.
 * retrieve_records_e repeats that call over a range of external indices and keeps the list in
 * retrieved_records, while init, begin_retrieval and end_retrieval only report success.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.FtpLogRetrieval.Logs;
using RALDARA.FtpLogRetrieval.Logs.RecordObjs;

namespace RALDARA.FtpLogRetrieval
{
    public class li_Nex15_EN50160 : LogInterface
    {
        /// <summary>
        /// This is defined per a specification from the MQX products group.
        /// </summary>
		/// <remarks>
		/// Note that it also "happens" to match a pointer to a constant
		/// so we should be careful about what we do with this.
		/// </remarks>
        public const string LOG_EN50160_FILE_NAME = @"\\modbusmap\4x\0x2325\0xB1";

        private ProgrammableSettings _ps = null;
        private LogHeader _header = null;
        public DirectoryInterface dir;
        public FileInterface[] files; // one per file on the groc.
        public li_Nex15_File.LogFileMap mapping;

        /// <summary>
        /// Starts at LOG_TYPES_COUNT, for which query_record_obj returns null. It must be set to
        /// EN50160 before records can be built and before rec_desc is assigned.
        /// </summary>
        private LOG_TYPES _log_type = LOG_TYPES.LOG_TYPES_COUNT;
        private RecordDescriptor _rec_desc = null;
        private RecordList _records = null;
        private int cur_file_open = -1;
        private long cur_file_open_pos = -1;

        #region members as properties
        public LOG_TYPES log_type { get { return _log_type; }
            set { _log_type = value; }
        }
        public RecordDescriptor rec_desc
        {
            get { return _rec_desc; }
            // A descriptor is accepted only when it is non-null and its log_type equals _log_type,
            // so a null or mismatched value leaves the old one in place. It is initialised from ps
            // here only if ps was assigned first, because the ps setter never calls init.
            set
            {
                if ((value != null) && (value.log_type == _log_type))
                {
                    _rec_desc = value;
                    if (_ps != null)
                    {
                        _rec_desc.init(_ps);
                    } //else do later
                }
            }
        }
        public ProgrammableSettings ps { get { return _ps; } 
            set { _ps = value; } 
        }
        public LogHeader header
        {
            get { return _header; }
            // Passes the header to the descriptor only if rec_desc is already set, so the order
            // log_type, ps, rec_desc, header runs both init calls.
            set
            {
                _header = value;
                if (_rec_desc != null) { _rec_desc.init(_header); } //else do later
            }
        }
        public RecordList retrieved_records
        {
            get { return _records; }
            set { _records = value; }
        }
        /// <summary>
        /// Fixed at 1 because this log is a single record read from one fixed path.
        /// </summary>
        public uint total_records { get { return 1; } }
        #endregion members as properties

        #region member functions
        public li_Nex15_EN50160() : base()
        {
            cur_file_open = -1; // none are open.
            cur_file_open_pos = -1;
        }
        ~li_Nex15_EN50160()
        {
            clean();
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

        public int num_files_retrieved = 0;
        
        
        /// <summary>
        /// Builds an empty EN50160_RecordObj bound to the current descriptor, or returns null for
        /// any other log_type.
        /// </summary>
        public base_RecordObj query_record_obj()
        {
            switch (_log_type)
            {
                case LOG_TYPES.EN50160:
                    {
                        base_RecordObj rec = new EN50160_RecordObj();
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
        /// index_external is not used, so every call reads the same record from a freshly opened
        /// file. Returns 0 without opening anything when query_record_obj gives null. Otherwise it
        /// returns the import result, and the file is closed after the import whatever that result
        /// is.
        /// </summary>
        public int retrieve_record_e(out base_RecordObj record, int index_external)
        {
            FileInterface file = dir.query_fi();
            file.filename = LOG_EN50160_FILE_NAME;
            file.mode = FI_OPEN_MODE.READ_ONLY;
            record = query_record_obj();
            if (record == null)
            {
                return 0;
            }
            file.open();
            int retval = record.import(file);
            file.close();
            return retval;
        }

        public int retrieve_records_i(out RecordList records, int first_internal, int last_internal)
        {
            records = null;
            return 0;//doesn't do anything
        }
        /// <summary>
        /// Reads every external index from old_ext_index through new_ext_index: for example, 5 to 9
        /// gives num 5 and the indices 5, 6, 7, 8, 9. When old is greater than new, the count runs
        /// forward across the top of the positive int range and back through new. The return is
        /// num, the count requested, not records.Count. A call that returns 0 or less adds no
        /// entry, and with num 0 records stays null.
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
            // The same list object is handed back through the out parameter and kept for later
            // reads.
            logi.retrieved_records = records;
            return (int)num;
        }
        #endregion member functions
    }
}
