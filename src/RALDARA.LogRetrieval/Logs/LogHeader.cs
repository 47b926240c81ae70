using System;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs
{
    /// <summary>
    /// Information summarizing the log it belongs to. The log in question
    /// aggregrates Records Object Data
    /// 
    /// For Record Objects, the term "external" is used to refer
    /// to record indices and "internal" to data pointers. The two types
    /// are not interchangeable. A record index (external) refers to a
    /// record. A pointer to a record's data (internal) must be calculated
    /// from the record index (external) by using the log's header.
    /// Data_pointer = Header_pointer + Header_size + (record_size*record_index)
    /// </summary>
    /// 
    public class LogHeader
    {
        #region Attribute Declaration Block
        
        #region Constants
        //each header is 60 bytes
        public const int LOGHEADER_BYTE_SIZE = 60;

        //external file tags
        protected const string NBL_LOG_TAG_INTERVAL_1 = "INT LOG 01 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_2 = "INT LOG 02 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_3 = "INT LOG 03 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_4 = "INT LOG 04 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_5 = "INT LOG 05 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_6 = "INT LOG 06 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_7 = "INT LOG 07 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_8 = "INT LOG 08 BLOCK";
        protected const string NBL_LOG_TAG_EVENT_TRIGGERED = "EVENT TRIG BLOCK";
        protected const string NBL_LOG_TAG_LIMIT_DETAILS = "SEQ EVT DE BLOCK";
        protected const string NBL_LOG_TAG_LIMIT_SNAPSHOT = "SEQ EVT SS BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_INPUT_DETAILS = "DIG IN  DE BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_INPUT_SNAPSHOT = "DIG IN  SS BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_OUTPUT_DETAILS = "DIG OUT DE BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_OUTPUT_SNAPSHOTS = "DIG OUT SS BLOCK";
        protected const string NBL_LOG_TAG_FLICKER = "FLICKER    BLOCK";
        protected const string NBL_LOG_TAG_WAVEFORM = "WAVEFORM   BLOCK";
        protected const string NBL_LOG_TAG_SYSTEM_EVENTS = "SYS EVENTS BLOCK";
        protected const string NBL_LOG_TAG_PQ = "PQ LOG     BLOCK";
        protected const string NBL_LOG_TAG_TRANSIENT = "TRANSIENT  BLOCK";
        protected const string NBL_LOG_TAG_EN50160 = "EN50160    BLOCK";

        //exported lost files on external storage device start with this.
        //7-byte Filetype descriptor, '\n', 8-byte internal date, 4-byte external index hex, '\n'FFFF...(rest-of-file)
        protected const string NBL_LOG_TAG_EX_FTP = "N15FTPLH";
        #endregion

        public uint record_size;
        public DateTime oldest_time;
        public uint oldest_external_index;
        public uint oldest_internal_index;
        public DateTime newest_time;
        public uint newest_external_index;
        public uint newest_internal_index;
        public uint record_count;
        public uint memory_allocated;
        /// <summary>
        /// dependent on the type of the log aggregrator
        /// </summary>
        public LogValidBitFlags valid_bitmap = new LogValidBitFlags();

#region Header Import

        /// <summary>
        /// Reads the header from the given file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns>-4 if unable to read header. -3,-2 for BAD FP. count found in header on pass</returns>
        public int import(FileInterface file)
        {
            if (file.state != FI_STATE.OPEN)
            {
                // The mode is set before open so an unopened file is opened read-only.
                file.mode = FI_OPEN_MODE.READ_ONLY;
                int retVal = file.open();
                if (retVal <= 0)
                    return -2;  //remember log files are backward compat with csv file, so append may occure.
            }
            else if (file.state != FI_STATE.OPEN || file.mode != FI_OPEN_MODE.READ_ONLY)
                return -3;
            byte[] readbuff;
            
            // A short read returns -4 and leaves every field holding its value from before the
            // call.
            int read = file.read(out readbuff, LOGHEADER_BYTE_SIZE);
            if (read == LOGHEADER_BYTE_SIZE)
            {
                // Layout of the 60-byte header read here: record_size at 0, oldest_time at 4 (12
                // bytes), oldest external and internal indices at 16 and 20, newest_time at 24 (12
                // bytes), newest indices at 36 and 40, record_count at 44, memory_allocated at 48,
                // and 8 bytes of valid flags from 52 to 60.
                record_size = RALDARA.Utilities.util.ToUInt32(readbuff, 0, true);
                oldest_time = RALDARA.Utilities.util.toDate(readbuff, 4);
                oldest_external_index = RALDARA.Utilities.util.ToUInt32(readbuff, 16, true);
                oldest_internal_index = RALDARA.Utilities.util.ToUInt32(readbuff, 20, true);
                newest_time = RALDARA.Utilities.util.toDate(readbuff, 24);
                newest_external_index = RALDARA.Utilities.util.ToUInt32(readbuff, 36, true);
                newest_internal_index = RALDARA.Utilities.util.ToUInt32(readbuff, 40, true);
                record_count = RALDARA.Utilities.util.ToUInt32(readbuff, 44, true);
                memory_allocated = RALDARA.Utilities.util.ToUInt32(readbuff, 48, true);
                // A fresh flag object, so bits from an earlier import never carry over.
                valid_bitmap = new LogValidBitFlags();
                valid_bitmap._set(readbuff, 52); //might be unset
                // The count is returned as int, so callers tell success from the negative error
                // codes by sign.
                return (int)record_count;
            }
            else
                return -4;
        }
        #endregion
        #region Export
        /// <summary>
        /// Maps a log type to its 16-character block tag; LIMIT_LOG and the digital logs get their
        /// details (DE) tags.
        /// </summary>
        public static string query_nbl_logtag(LOG_TYPES logtype)
        {
            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                    return NBL_LOG_TAG_INTERVAL_1;
                case LOG_TYPES.INTERVAL_2:
                    return NBL_LOG_TAG_INTERVAL_2;
                case LOG_TYPES.INTERVAL_3:
                    return NBL_LOG_TAG_INTERVAL_3;
                case LOG_TYPES.INTERVAL_4:
                    return NBL_LOG_TAG_INTERVAL_4;
                case LOG_TYPES.INTERVAL_5:
                    return NBL_LOG_TAG_INTERVAL_5;
                case LOG_TYPES.INTERVAL_6:
                    return NBL_LOG_TAG_INTERVAL_6;
                case LOG_TYPES.INTERVAL_7:
                    return NBL_LOG_TAG_INTERVAL_7;
                case LOG_TYPES.INTERVAL_8:
                    return NBL_LOG_TAG_INTERVAL_8;
                case LOG_TYPES.EVENT_TRIGGERED:
                    return NBL_LOG_TAG_EVENT_TRIGGERED;
                case LOG_TYPES.LIMIT_LOG:
                    return NBL_LOG_TAG_LIMIT_DETAILS;
                case LOG_TYPES.DIGITAL_INPUT:
                    return NBL_LOG_TAG_DIGITAL_INPUT_DETAILS; 
                case LOG_TYPES.DIGITAL_OUTPUT:
                    return NBL_LOG_TAG_DIGITAL_OUTPUT_DETAILS;
                case LOG_TYPES.FLICKER:
                    return NBL_LOG_TAG_FLICKER;
                case LOG_TYPES.SYSTEM_EVENT:
                    return NBL_LOG_TAG_SYSTEM_EVENTS;
                case LOG_TYPES.WAVEFORM:
                    return NBL_LOG_TAG_WAVEFORM;
                case LOG_TYPES.PQ_LOG:
                    return NBL_LOG_TAG_PQ;
                case LOG_TYPES.TRANSIENT:
                    return NBL_LOG_TAG_TRANSIENT;
                case LOG_TYPES.EN50160:
                    return NBL_LOG_TAG_EN50160;
                default:
                    // Types without a tag get a blank string rather than an error.
                    return "                 ";
            }
        }

        #region formatted output functions
        /// <summary>
        /// This layout is 48 bytes, not the 60 read by import, and its field order differs:
        /// memory_allocated 4, record size 2, newest external index 4, two dates of 8 each, flags
        /// 8, zeros 2, record_count 4, zeros 8.
        /// </summary>
        private int export_NBL_LOG_HEADER(FileInterface arr)
        {
            //import checks this to guess the maximum number of files stored
            //on meter. If it rolls-over (uint16) then read it off with the other
            //word (uint16), otherwise we can get away with this extra word
            //all zeros.
            arr.write(RALDARA.Utilities.util.toArr(memory_allocated), 4);
            //stored in header as ushort. Will assume record sizes never go over
            //uint16 in size
            UInt16 sz;
            // Sizes of 0x10000 or more write only the upper 16 bits, e.g. 70000 (0x00011170) is
            // written as 1; smaller sizes are written as they are.
            if (record_size >= 0x00010000)
                sz = (UInt16)(record_size / 0x00010000);
            else
                sz = (UInt16)record_size;
            arr.write(RALDARA.Utilities.util.toArr(sz), 2);

            arr.write(RALDARA.Utilities.util.toArr(newest_external_index), 4);
            // Each date gets 8 bytes here, while import reads them 12 bytes apart.
            arr.write(RALDARA.Utilities.util.toArr(oldest_time), 8);
            arr.write(RALDARA.Utilities.util.toArr(newest_time), 8);
            arr.write(valid_bitmap.toArr(), 8);

            //These bytes are internal pointers we don't have access to, so we must
            //write zeros. They can be calculated by external software if given
            //a array blob of the file as retrieved from the meter itself. Note
            //that, since these are internal, they are only valid if the meter's
            //log pointers haven't been unloaded or reset since the record was
            //retrieved. 
            arr.write(new byte[2], 2);

            arr.write(RALDARA.Utilities.util.toArr(record_count), 4);


            // Eight trailing zero bytes close the layout at 48 bytes.
            arr.write(new byte[6], 6);
            arr.write(RALDARA.Utilities.util.toArr((UInt16)0), 2);
            // Returns 0 whatever the writes report.
            return 0;
        }
        protected int _export_CSV_RECORD(FileInterface _out)
        {
            //first open the file if the file isn't already open
            int er;
            // A file open in any other mode, such as WRITE_ONLY right after the header, is
            // reopened in APPEND.
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.APPEND)
            {
                _out.mode = FI_OPEN_MODE.APPEND;
                er = _out.open();
                if (er <= 0)
                    return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }

            //timestamp
            er = _out.write("'" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            //internal stuff
            er |= _out.write(record_size + ", ");
            // Columns follow the names written by _export_CSV_HEADER; change both together.
            er |= _out.write(oldest_time.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            er |= _out.write(oldest_external_index + ", ");
            // Internal indices are written as hex; the leading apostrophe, as on the timestamp,
            // makes spreadsheet programs keep the cell as text.
            er |= _out.write("'" + RALDARA.Utilities.util.toHex(oldest_internal_index) + ", ");

            er |= _out.write(newest_time.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            er |= _out.write(newest_external_index + ", ");
            er |= _out.write("'" + RALDARA.Utilities.util.toHex(newest_internal_index) + ", ");

            er |= _out.write(record_count + ", ");
            er |= _out.write(memory_allocated + ", ");
            er |= _out.write("'" + valid_bitmap.ToString() + ", ");

            er |= _out.write("\r\n");

            // SUCCESS is reported whatever the writes combined into er.
            return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.SUCCESS);
        }
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            int er;             
            // Write this before any records: a file left open in APPEND is reopened here as
            // WRITE_ONLY.
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                er = _out.open();
                if (er <= 0)
                    return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            er = _out.write( 
                "timestamp, "
                + "record_size, "
                + "oldest_time, "
                + "oldest_ext_index, "
                + "oldest_int_index, "
                + "newest_time, "
                + "newest_ext_index, "
                + "newest_int_index, "
                + "record_count, "
                + "memory_allocated, "
                + "valid_bits"
                + "\r\n");
            // Unlike the record export, the raw write result is returned instead of an ErrorLog
            // code.
            return er;
        }
        #endregion
        /// <summary>
        /// Writes the header to the given file in the requested format.
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="format"></param>
        /// <returns>-1 for an unsupported format</returns>
        public int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case RecordObjs.EXPORT_FORMAT.NBL_LOG_HEADER:
                    return export_NBL_LOG_HEADER(arr);
                case RecordObjs.EXPORT_FORMAT.TEXT_FILE_CSV:
                    return _export_CSV_RECORD(arr);
                case RecordObjs.EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return _export_CSV_HEADER(arr);
                default:
                    return -1;
            }
        }
        #endregion
        #endregion
    }
    
}
