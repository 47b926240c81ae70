/*
 * Holds the header fields of one log (record size and count, oldest and newest timestamps and
 * indexes, allocated memory and a valid bitmap) and moves them between FileInterface files and
 * these fields. import fills the fields from a 60-byte block and returns the record count. export
 * writes them either as a binary header or as CSV text, with the CSV column line and the data rows
 * written by separate calls that each open the file in their own mode. query_nbl_logtag maps a log
 * type to the tag text of its block.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;    
    using System;

    public class LogHeader
    {
        /// <summary>
        /// Byte length of the block import reads; its last field, the 8-byte bitmap, starts at
        /// 0x34, so 52 + 8 = 60.
        /// </summary>
        public const int LOGHEADER_BYTE_SIZE = 60;
        protected const string NBL_LOG_TAG_DIGITAL_INPUT_DETAILS = "DIG IN  DE BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_INPUT_SNAPSHOT = "DIG IN  SS BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_OUTPUT_DETAILS = "DIG OUT DE BLOCK";
        protected const string NBL_LOG_TAG_DIGITAL_OUTPUT_SNAPSHOTS = "DIG OUT SS BLOCK";
        protected const string NBL_LOG_TAG_EN50160 = "EN50160    BLOCK";
        protected const string NBL_LOG_TAG_EVENT_TRIGGERED = "EVENT TRIG BLOCK";
        protected const string NBL_LOG_TAG_EX_FTP = "N15FTPLH";
        protected const string NBL_LOG_TAG_FLICKER = "FLICKER    BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_1 = "INT LOG 01 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_2 = "INT LOG 02 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_3 = "INT LOG 03 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_4 = "INT LOG 04 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_5 = "INT LOG 05 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_6 = "INT LOG 06 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_7 = "INT LOG 07 BLOCK";
        protected const string NBL_LOG_TAG_INTERVAL_8 = "INT LOG 08 BLOCK";
        protected const string NBL_LOG_TAG_LIMIT_DETAILS = "SEQ EVT DE BLOCK";
        protected const string NBL_LOG_TAG_LIMIT_SNAPSHOT = "SEQ EVT SS BLOCK";
        protected const string NBL_LOG_TAG_PQ = "PQ LOG     BLOCK";
        protected const string NBL_LOG_TAG_SYSTEM_EVENTS = "SYS EVENTS BLOCK";
        protected const string NBL_LOG_TAG_TRANSIENT = "TRANSIENT  BLOCK";
        protected const string NBL_LOG_TAG_WAVEFORM = "WAVEFORM   BLOCK";
        public uint memory_allocated;
        public DateTime newest_time;
        public uint newest_external_index;
        public uint newest_internal_index;
        public DateTime oldest_time;
        public uint oldest_external_index;
        public uint oldest_internal_index;
        public uint record_count;
        public uint record_size;
        /// <summary>
        /// Replaced by a new instance on each successful import, so references taken before an
        /// import keep the old flags.
        /// </summary>
        public LogValidBitFlags valid_bitmap = new LogValidBitFlags();

        /// <summary>
        /// Writes 48 bytes in this order: memory (4), record size (2), newest external index (4),
        /// oldest and newest time (8 each), bitmap (8), 2 zero bytes, record count (4), 6 zero
        /// bytes and a zero ushort; this is not the layout import reads. Always returns 0.
        /// </summary>
        private int export_NBL_LOG_HEADER(FileInterface arr)
        {
            arr.write(util.toArr(this.memory_allocated), 4);
            ushort num = 0;
            // The size field here is 2 bytes, so sizes of 0x10000 and up are written in units of
            // 0x10000 with the remainder dropped: 0x30000 gives 3 and 0x12345 gives 1, while
            // 0x1234 is written as is.
            if (this.record_size >= 0x10000)
            {
                num = (ushort) (this.record_size / 0x10000);
            }
            else
            {
                num = (ushort) this.record_size;
            }
            arr.write(util.toArr(num), 2);
            arr.write(util.toArr(this.newest_external_index), 4);
            arr.write(util.toArr(this.oldest_time), 8);
            arr.write(util.toArr(this.newest_time), 8);
            arr.write(this.valid_bitmap.toArr(), 8);
            arr.write(new byte[2], 2);
            arr.write(util.toArr(this.record_count), 4);
            arr.write(new byte[6], 6);
            arr.write(util.toArr((ushort) 0), 2);
            return 0;
        }

        /// <summary>
        /// Reopens the file write-only unless it is already open in that mode, then writes the
        /// column line that _export_CSV_RECORD rows follow, and returns the result of that write.
        /// </summary>
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            if ((_out.state != FI_STATE.OPEN) || (_out.mode != FI_OPEN_MODE.WRITE_ONLY))
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                if (_out.open() <= 0)
                {
                    // On open failure the ErrorLog.report result for UNABLE_TO_OPEN_FILE is
                    // returned in place of a write count.
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
            }
            int num = _out.write("timestamp, record_size, oldest_time, oldest_ext_index, oldest_int_index, newest_time, newest_ext_index, newest_int_index, record_count, memory_allocated, valid_bits\r\n");
            return num;
        }

        /// <summary>
        /// Reopens the file for append unless it is already open that way, then writes one row in
        /// the same column order as the header line.
        /// </summary>
        protected int _export_CSV_RECORD(FileInterface _out)
        {
            if ((_out.state != FI_STATE.OPEN) || (_out.mode != FI_OPEN_MODE.APPEND))
            {
                _out.mode = FI_OPEN_MODE.APPEND;
                if (_out.open() <= 0)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
            }
            // The first column is the local time of the export, not a time from the log; this
            // timestamp, both internal indexes and the bitmap are each prefixed with a single
            // quote.
            int num = _out.write("'" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            num |= _out.write(this.record_size + ", ");
            num |= _out.write(this.oldest_time.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            num |= _out.write(this.oldest_external_index + ", ");
            num |= _out.write("'" + util.toHex((long) this.oldest_internal_index) + ", ");
            num |= _out.write(this.newest_time.ToString("yyyy/MM/dd HH:mm:ss.fff") + ", ");
            num |= _out.write(this.newest_external_index + ", ");
            num |= _out.write("'" + util.toHex((long) this.newest_internal_index) + ", ");
            num |= _out.write(this.record_count + ", ");
            num |= _out.write(this.memory_allocated + ", ");
            num |= _out.write("'" + this.valid_bitmap.ToString() + ", ");
            num |= _out.write("\r\n");
            // The result comes from ErrorLog.report with SUCCESS once every field has been
            // written.
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }

        /// <summary>
        /// Dispatches on format, and any format not handled here returns -1. For a CSV file, call
        /// with TEXT_FILE_CSV_HEADER before TEXT_FILE_CSV so that the appended rows follow the
        /// column line.
        /// </summary>
        public int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_HEADER:
                    return this.export_NBL_LOG_HEADER(arr);

                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return this._export_CSV_RECORD(arr);

                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return this._export_CSV_HEADER(arr);
            }
            return -1;
        }

        public int import(FileInterface file)
        {
            // A file that is not open is opened read-only here; if open() returns 0 or less the
            // result is -2.
            if (file.state != FI_STATE.OPEN)
            {
                file.mode = FI_OPEN_MODE.READ_ONLY;
                if (file.open() <= 0)
                {
                    return -2;
                }
            }
            else if ((file.state != FI_STATE.OPEN) || (file.mode != FI_OPEN_MODE.READ_ONLY))
            {
                // Reached only for a file that is already open, so -3 means it is open in a mode
                // other than READ_ONLY.
                return -3;
            }
            byte[] returnArray;
            // Reading fewer than 60 bytes returns -4 and leaves every field unchanged.
            int num = file.read(out returnArray, LOGHEADER_BYTE_SIZE);
            if (num == LOGHEADER_BYTE_SIZE)
            {
                // Offsets: record size 0, oldest time 4, oldest external and internal index 0x10
                // and 20, newest time 0x18, newest external and internal index 0x24 and 40, count
                // 0x2c, memory 0x30, bitmap 0x34; each time has 12 bytes before the next field.
                this.record_size = util.ToUInt32(returnArray, 0, true);
                this.oldest_time = util.toDate(returnArray, 4);
                this.oldest_external_index = util.ToUInt32(returnArray, 0x10, true);
                this.oldest_internal_index = util.ToUInt32(returnArray, 20, true);
                this.newest_time = util.toDate(returnArray, 0x18);
                this.newest_external_index = util.ToUInt32(returnArray, 0x24, true);
                this.newest_internal_index = util.ToUInt32(returnArray, 40, true);
                this.record_count = util.ToUInt32(returnArray, 0x2c, true);
                this.memory_allocated = util.ToUInt32(returnArray, 0x30, true);
                this.valid_bitmap = new LogValidBitFlags();
                this.valid_bitmap._set(returnArray, 0x34);
                // The count is cast to int, so 0 means an empty log rather than a failure, and a
                // count of 0x80000000 or more comes back negative like the error codes.
                return (int) this.record_count;
            }
            return -4;
        }

        /// <summary>
        /// LIMIT_LOG, DIGITAL_INPUT and DIGITAL_OUTPUT map to their details tags; any type not
        /// listed gets a string of spaces.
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
            }
            return "                 ";
        }
    }
}
