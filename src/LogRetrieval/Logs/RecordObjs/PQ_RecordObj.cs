/*
 * Holds power-quality log records, each read from the file as a fixed 256-byte block. PQ_RecordObj
 * is a thin wrapper that forwards import, export and ToArr to a Nex15_PQRecord. That record keeps
 * the raw bytes and hands field decoding and CSV rows to its Nex15_PQStruct. A CSV export should
 * start with the header format: the header writer opens the output file, while the row writer
 * refuses any file not already open for writing. rd_PQ_RecordObj takes its record size from a log
 * header rather than the programmable settings, so its init(LogHeader) must be called before
 * record_size is read.
 */
using System;
using System.IO;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.FtpLogRetrieval.Utilities;

namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// PQ log record whose members all forward to the nested Nex15_PQRecord created in the
    /// constructor.
    /// </summary>
    [Serializable]
    public class PQ_RecordObj : base_RecordObj
    {
        public Nex15_PQRecord record = null;

        /// <summary>
        /// Record number and timestamp are read from the wrapped structure, so they hold zero or
        /// default values until an import fills it.
        /// </summary>
        public override System.DateTime timestamp { get { return this.record.fs.timestamp; } }
        public override long record_num { get { return (long)this.record.fs.record_number; } }

        /// <summary>
        /// Byte-array imports use is_msb true by default and, unlike the file import, leave
        /// record_arr untouched.
        /// </summary>
        public override int import(byte[] arr)
        {
            return this.import(arr, true);
        }
        public override int import(byte[] arr, bool is_msb)
        {
            return this.record.import(arr, is_msb);
        }
        /// <summary>
        /// The inner import's result is returned unchanged; record_arr is copied up from the inner
        /// record before _export_record_arr may run under auto_store_binary.
        /// </summary>
        public override int import(FileInterface arr)
        {
            int res = this.record.import(arr);
            this.record_arr = this.record.record_arr;
            if (Settings.auto_store_binary) {
                this._export_record_arr();
            }
            return res;            
        }
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            return record.export(arr, format);
        }

        public override byte[] ToArr()
        {
            byte[] res = this.record.ToArr();
            return res;
        }

        #region constructor

        public PQ_RecordObj() : base() { record = new PQ_RecordObj.Nex15_PQRecord(); }

        #endregion

        #region inner class

        #region Nex15_PQStruct

        /// <summary>
        /// Decoded fields of one PQ record. Byte layout: 0-3 record number, 4 contiguous, 5 manual
        /// trigger, 6-9 error status, 10-11 version, 12-15 DSP time counter, 16-25 timestamp, 26-27
        /// reserved. The RMS data block starts at 28, and 224-255 are reserved.
        /// </summary>
        [Serializable]
        public class Nex15_PQStruct
        {
            public UInt32 record_number;
            public Byte contiguous;

            public Byte manual_trigger;
            public UInt32 error_status;
            public Byte[] record_version = new Byte[2];
            public UInt32 dsp_time_counter;
            public DateTime timestamp;
            public byte[] reserved3 = new byte[2];
            public Wave_RecordObj.DSP_RMS_Block_Val data = new Wave_RecordObj.DSP_RMS_Block_Val();
            public byte[] reserved2 = new byte[32];

            public int import(Byte[] arr)
            {
                return import(arr, true);
            }
            /// <summary>
            /// Returns -1 for a null array and 1 otherwise; the array length is not checked, so it
            /// must hold at least 256 bytes or the copy at offset 224 throws.
            /// </summary>
            public int import(Byte[] arr, bool is_msb)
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
                // The timestamp is decoded by util.toDateMS from offset 16 and does not take the
                // is_msb flag.
                timestamp = util.toDateMS(arr, 16);

                Array.Copy(arr, 26, this.reserved3, 0, 2);
                this.data.import(util.subarr(arr, 28), is_msb);
                Array.Copy(arr, 224, this.reserved2, 0, 32);
                
                return 1;
            }
            public int _export_CSV(FileInterface _out)
            {
                return _export_CSV(_out, true);
            }
            /// <summary>
            /// Horizontal mode writes one comma-separated row whose first column is blank, under
            /// the header's PQ Log column. Vertical mode writes a divider line and then one
            /// labelled field per line. Both return 1.
            /// </summary>
            public int _export_CSV(FileInterface _out, bool horizontal)
            {
                if (!horizontal)
                {
                    _out.write("--------------------------------------------\r\n");
                    _out.write(string.Format("PQ Record, , {0:d}\r\n", record_number));

                    string utc_tss = this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff");
                    _out.write(string.Format(" , Timestamp, {0}\r\n", utc_tss));

                    _out.write(string.Format(" , Record Version, {0:d}.{1:d}\r\n", record_version[0], record_version[1]));

                    _out.write(string.Format(" , Contiguous, {0:d}\r\n", contiguous));
                    _out.write(string.Format(" , Manual Trigger, {0:d}\r\n", manual_trigger));
                    _out.write(string.Format(" , Error Status, {0:d}\r\n", error_status));
                    _out.write(string.Format(" , DSP Time Counter, {0:d}\r\n", dsp_time_counter));
                    data._export_CSV_vertical(_out);

                }
                else
                {

                    _out.write(string.Format(" , {0:d}, ", record_number));
                    string utc_tss = this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff");
                    _out.write(string.Format("{0}, ", utc_tss));

                    _out.write(string.Format("{0:d}.{1:d}, ", record_version[0], record_version[1]));

                    _out.write(string.Format("{0:d}, ", contiguous));
                    _out.write(string.Format("{0:d}, ", manual_trigger));
                    _out.write(string.Format("{0:d}, ", error_status));
                    _out.write(string.Format("{0:d}, ", dsp_time_counter));
                    data._export_CSV_horizontal(_out);

                }
                return 1;
            }

            /// <summary>
            /// Rebuilds a 256-byte array at the offsets import reads. The reserved bytes are not
            /// copied and stay zero, and the data block is copied at offset 28 for whatever length
            /// data.ToArr returns.
            /// </summary>
            public virtual byte[] ToArr()
            {
                byte[] arr = new byte[256];

                Array.Copy(util.toArr(record_number), 0, arr, 0, 4);
                arr[4] = contiguous;
                arr[5] = manual_trigger;

                Array.Copy(util.toArr(error_status), 0, arr, 6, 4);
                arr[10] = record_version[0];
                arr[11] = record_version[1];
                Array.Copy(util.toArr(dsp_time_counter), 0, arr, 12, 4);
                Array.Copy(util.toArr(timestamp, true), 0, arr, 16, 10);
                Byte[] arr0 = this.data.ToArr();
                Array.Copy(arr0, 0, arr, 28, arr0.Length);
                return arr;
            }
        }

        #endregion

        #region Nex15_PQRecord

        /// <summary>
        /// Pairs the decoded structure fs with the raw 256 bytes last read from a file.
        /// </summary>
        [Serializable]
        public class Nex15_PQRecord
        {
            public Nex15_PQStruct fs;
            public byte[] record_arr;
            #region export functions

            /// <summary>
            /// Opens the output for writing if needed and writes a single header line. Its first
            /// eight columns follow the order of the horizontal row; the method returns whatever
            /// ErrorLog.report gives for SUCCESS.
            /// </summary>
            public int _export_csv_header(FileInterface _out)
            {

                if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
                {
                    _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                    int err = _out.open();
                    if (err <= 0)
                        return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
                #region header
                _out.write("PQ Log, ");
                _out.write("Record#, ");
                _out.write("Timestamp, ");
                _out.write("Version, ");
                _out.write("Contiguous, ");
                _out.write("Manual Trigger, ");
                _out.write("Error Status, ");
                _out.write("DSP TTC, ");
                // 18 RMS and 18 mean columns come first among the data-block columns; later, six
                // transient columns repeat for each of 3 indexes.
                for (int i = 0; i < 18; i++)
                    _out.write("RMS[" + i + "], ");
                for (int i = 0; i < 18; i++)
                    _out.write("Mean[" + i + "], ");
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
#endregion

                return ErrorLog.report(ERROR_CODES.SUCCESS);

            }

            /// <summary>
            /// Unlike the header writer, this does not open the file; a file not open write-only
            /// gets INVALID_PROCESSING_STATE, so the header export or another open must come first.
            /// </summary>
            public int _export_csv(FileInterface arr)
            {

                if (arr.mode != FI_OPEN_MODE.WRITE_ONLY || arr.state != FI_STATE.OPEN)
                    return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);

                return fs._export_CSV(arr);
            }
            /// <summary>
            /// Converts the record to its NBL form and writes it as a fixed 128-byte block,
            /// returning -1 only when opening the file fails.
            /// </summary>
            public int _export_nbl(FileInterface _out)
            {
                if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
                {
                    _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                    int err = _out.open();
                    if (err <= 0)
                        return -1;
                }

                NblDocument.NBL_PQ_Record rec = new RALDARA.FtpLogRetrieval.Logs.NblDocument.NBL_PQ_Record(this);

                // A MemoryStream over a fixed array cannot grow, so the NBL record must fit in 128
                // bytes; any bytes it leaves unwritten go out as zeros. The file write result is
                // not checked, and 1 is returned.
                byte[] arr = new byte[4 * 32];
                System.IO.MemoryStream ms = new MemoryStream(arr);
                System.IO.BinaryWriter bw = new BinaryWriter(ms);
                rec.WriteStreamMSB(bw);
                _out.write(arr, arr.Length);

                return 1;
            }


#endregion

        

            #region inport function

            public int import(Byte[] arr) { return import(arr, true); }
            public int import(Byte[] arr, bool is_msb) {

                return fs.import(arr, is_msb);

            }
            /// <summary>
            /// Needs a file already open read-only, else returns -1, and exactly 256 bytes must be
            /// read, else -2; the raw bytes are kept in record_arr and then decoded with is_msb
            /// true.
            /// </summary>
            public int import(FileInterface file)
            {
                if (file.mode != FI_OPEN_MODE.READ_ONLY || file.state != FI_STATE.OPEN)
                    return -1;

                Byte[] arr;
                int count = 256;
                int cs = file.read(out arr, count);
                if (cs != count)
                    return -2;

                this.record_arr = arr;
                return fs.import(arr);
            }

            #endregion
            /// <summary>
            /// Only the CSV header, CSV and NBL_LOG_RECORD formats are handled; any other returns
            /// -1.
            /// </summary>
            public int export(FileInterface filename, EXPORT_FORMAT format)
            {
                switch (format)
                {
                    case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                        return this._export_csv_header(filename);
                    case EXPORT_FORMAT.TEXT_FILE_CSV:
                        return this._export_csv(filename);
                    case EXPORT_FORMAT.NBL_LOG_RECORD:
                        return this._export_nbl(filename);
                    default:
                        return -1;
                }
            }

            public virtual byte[] ToArr()
            {
                byte[] arr = this.fs.ToArr();
                return arr;
            }

            #region constructor

            public Nex15_PQRecord() : base() { fs = new PQ_RecordObj.Nex15_PQStruct(); }
            /// <summary>
            /// Imports from the file at construction and discards the result, so a failed read
            /// leaves fs with its default field values.
            /// </summary>
            public Nex15_PQRecord(FileInterface arr) : this() { this.import(arr); }

            #endregion
        }

        #endregion

        #endregion
    }

    #region record descriptor

    /// <summary>
    /// Descriptor for PQ logs whose record size is whatever the supplied log header reports.
    /// </summary>
    public class rd_PQ_RecordObj : RecordDescriptor
    {
        protected LogHeader _header;
        public override long record_size
        {
            // _header is set only by init(LogHeader), so reading record_size before that call
            // dereferences null.
            get { return _header.record_size; }
        }
        public override LOG_TYPES log_type
        {
            get
            {
                return _log_type;
            }
            set
            {
                // Only PQ_LOG is accepted; other values are ignored.
                switch (value)
                {
                    case LOG_TYPES.PQ_LOG:
                        _log_type = value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The settings-based init does nothing and returns 0, since the size here comes from the
        /// log header.
        /// </summary>
        public override int init(ProgrammableSettings ps)
        {
            return 0;
        }

        public override int init(LogHeader header)
        {
            this._header = header;
            return 1;
        }

        public rd_PQ_RecordObj() : base() { this.log_type = LOG_TYPES.PQ_LOG; }

    }

    #endregion
} //end namespace
