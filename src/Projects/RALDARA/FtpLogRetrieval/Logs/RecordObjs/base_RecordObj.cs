using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// _rec_desc is not serialized, so rec_desc must be set again after deserialization before any
    /// size or export call.
    /// </summary>
    [Serializable()]
    public class base_RecordObj
    {
        protected byte[] record_arr;

        /// <summary>
        /// Int_RecordObj overrides both properties with its own fields, so these fields stay unused
        /// there.
        /// </summary>
        DateTime _timestamp;
        long _record_num;
        /// <summary>
        /// The RecordDescriptor should keep track of all the static, and non-serializable,
        /// pieces of the LogRecord.  Things like: log_type, cr400/cr2500, dt, point -> name+conv code 
        /// relations, etc...
        /// This is a NonSerialized field, and must be reinitialized after restoration.
        /// </summary>
        [NonSerialized()]
        protected RecordDescriptor _rec_desc;

        /// <summary>
        /// Will be overridden by derived classes: Reports the timesamp of the LogRecord
        /// </summary>
        public virtual DateTime timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        /// <summary>
        /// Will be overridden by derived classes: Reports the record index of this specific LogRecord
        /// </summary>
        public virtual long record_num
        {
            get { return _record_num; }
            set { _record_num = value; }
        }
        /// <summary>
        /// The RecordDescriptor should keep track of all the static, and non-serializable,
        /// pieces of the LogRecord.  Things like: log_type, cr400/cr2500, dt, point -> name+conv code 
        /// relations, etc...
        /// This is a NonSerialized field, and must be reinitialized after restoration.
        /// </summary>
        public virtual RecordDescriptor rec_desc
        {
            get { return _rec_desc; }
            set { _rec_desc = value; }
        }
        /// <summary>
        /// Gets the total size of the record.
        /// </summary>
        public virtual int GetSize()
        {
            // Throws if no descriptor has been set.
            return (int)rec_desc.record_size;
        }
        /// <summary>
        /// Provides the mechanisms for populating a LogRecord with data.
        /// </summary>
        public virtual int import(byte[] arr)
        {
            return import(arr, true);
        }
        /// <summary>
        /// Provides the mechanisms for populating a LogRecord with data.
        /// </summary>
        /// <param name="arr">The byte array with the data needed to fill the LogRecord</param>
        /// <param name="is_msb">Flag to specify whether or not the source of the byte array is from
        /// a big-endian type file system or little endian type file system.  Most embedded systems
        /// are big endian type.</param>
        public virtual int import(byte[] arr, bool is_msb)
        {
            /* We've got to store off the record array in case the data needs to be written later
             or into a special format for file exportation. */
            this.record_arr = new byte[_rec_desc != null ? (int)_rec_desc.record_size : arr.Length];
            // With no descriptor the buffer matches the input length. Otherwise input longer than
            // record_size is cut off, and shorter input leaves trailing zero bytes.
            Array.Copy(arr, this.record_arr, Math.Min(arr.Length, this.record_arr.Length));

            return 1;
        }
        public virtual TempObj.FUNC_FromArr QueryFromArr()
        {
            return new TempObj.FUNC_FromArr(FromArr);
        }
        /// <summary>
        /// Builds a record with no descriptor. Returns null when import reports a non-positive
        /// status.
        /// </summary>
        public static object FromArr(byte[] arr, bool is_msb)
        {
            base_RecordObj r = new base_RecordObj();
            int stat = r.import(arr, is_msb);
            if (stat > 0) return r;
            return null;
        }
        /// <param name="arr">The data stream for importing the LogRecord data</param>
        /// <returns>The number of bytes imported</returns>
        public virtual int import(FileInterface arr)
        {

            /* We've got to store off the record array in case the data needs to be written later
             or into a special format for file exportation. */
            int r = arr.read(out record_arr, (int)_rec_desc.record_size);
            // The whole record is read in one call. record_num comes from the first four bytes and
            // the timestamp starts at offset 8, so the header is 8 bytes.
            record_num = util.ToUInt32(record_arr, 0, true);
            timestamp = util.toDate(record_arr, 8);


            if (RALDARA.FtpLogRetrieval.Utilities.Settings.auto_store_binary)
            {
                _export_record_arr();
            }

            return r;
        }
        /// <summary>
        /// Given a data format, export this record from its internally stored location,
        /// and into the correct format to be view later.
        /// </summary>
        /// <param name="arr">The FileInterface that this record will be written into.</param>
        /// <param name="format">The format for the file</param>
        /// <returns>The number of bytes written.</returns>
        public virtual int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD:
                    // The 8-byte header is skipped. With record_size 48, bytes 8 to 47 are
                    // written, which is 40 bytes.
                    return arr.write(util.subarr(this.record_arr, 8, (int)_rec_desc.record_size - 8), (int)_rec_desc.record_size - 8);
            }
            return -1;
        }
        /// <summary>
        /// Export this LogRecord to a byte array.
        /// </summary>
        /// <returns>Returns this LogRecord data in byte form.</returns>
        public virtual byte[] ToArr()
        {
            // Callers get a copy, so changing it leaves the stored record untouched.
            byte[] arr = (byte[])this.record_arr.Clone();
            return arr;
        }

        /// <summary>
        /// These statics are shared by every record, so only one dump file is open at a time. A new
        /// log type closes it and opens another.
        /// </summary>
        static LOG_TYPES _last_export_type = LOG_TYPES.UNKNOWN;
        static DirectoryInterface _export_di = null;
        static FileInterface _export_fi = null;
        protected void _export_record_arr()
        {
            if ((_last_export_type != _rec_desc.log_type) || (_export_fi == null))
            {
                // WAVEFORM and TRANSIENT never become _last_export_type, so every record of those
                // types opens its own dump file.
                switch (_rec_desc.log_type)
                {
                    case LOG_TYPES.WAVEFORM:
                    case LOG_TYPES.TRANSIENT:
                        break;
                    default:
                        _last_export_type = _rec_desc.log_type;
                        break;
                }

                /* close export file streams (if applicable) */
                if (_export_fi != null)
                    _export_fi.close();
                if (_export_di != null)
                    _export_di.close();

                /* create a new log export, and create directories as necessary */
                string folder = "";
                string filename = "";

                string meter_designation = GLOBALS.device.ps.meter_id.meter_designation;
                string serial_number = GLOBALS.device.meterid.serial_number;

                folder = RALDARA.FtpLogRetrieval.Utilities.LogRetrievalManager.get_meter_root_folder(RALDARA.FtpLogRetrieval.Utilities.Settings.cur_local_path);
                // Dump files go to <meter root>/logs/<log type>/dump.
                folder = util.make_filename(folder, "logs\\" + _rec_desc.log_type.ToString());
                folder = util.make_filename(folder, "dump");
                _export_di = new di_FileSystem();
                _export_di.location = folder;
                _export_di.mode = DI_MODE.CREATE;

                // The name uses the record that opened the file. Later records of the same type
                // are appended, so the name shows only the first record's number and time.
                filename = ""
                    + _rec_desc.log_type.ToString()
                    + "_" + util.toHex((int)this.record_num)
                    + "_" + this.timestamp.ToString("yyyy-MM-dd_HH-mm-ss")
                    + ".bin";
                _export_fi = _export_di.query_fi();
                _export_fi.filename = filename;
                _export_fi.mode = FI_OPEN_MODE.WRITE_ONLY;
                int stat = _export_fi.open();
                // The opening record is written only if the file opened.
                if (stat > 0)
                {
                    _export_fi.write(record_arr, record_arr.Length);
                }
            }
            else
            {
                _export_fi.write(record_arr, record_arr.Length);
            }
        }
    }
}
