/*
 * Reads and writes one interval-style log record. import pulls an 8-byte record-number block, an
 * 8-byte timestamp and a payload sized by the rd_Int_RecordObj descriptor held in rec_desc, then
 * splits the payload into that descriptor's items. export sends a record that has already been
 * imported to one of three outputs: a binary record of the timestamp and item bytes padded with
 * zeros, one CSV row, or the CSV header row. The header labels come from the global device
 * settings for the record's log type.
 */
using System;
using RALDARA.Utilities.IO;
using RALDARA.Utilities;

namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    public class Int_RecordObj : base_RecordObj
    {
        protected DateTime _timestamp;
        protected long _record_num;
        /// <summary>
        /// Null until import assigns it, so all three export paths need a prior successful import.
        /// </summary>
        public ItemDescriptor[] items;
        public override DateTime timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        public override long record_num
        {
            get { return _record_num; }
            set { _record_num = value; }
        }
        public override RecordDescriptor rec_desc
        {
            get
            {
                return _rec_desc;
            }
            set
            {
                _rec_desc = value;
            }
        }
        /// <param name="arr">The data stream for importing the LogRecord data</param>
        /// <returns>The number of bytes imported</returns>
        public override int import(FileInterface arr)
        {
            // Needs rec_desc to be an rd_Int_RecordObj, because of the cast below. Returns -3 or
            // -2 if the record-number or timestamp read gets nothing, -4 if the payload is short,
            // and otherwise the item count.
            int size;
            byte[] data;
            size = arr.read(out data, 8);
            if (size <= 0)
                return -3;
            _record_num = util.ToUInt32(data, 0, true);

            size = arr.read(out data, 8);
            if (size <= 0)
                return -2;
            _timestamp = util.toDate(data);

            // size_record_data already includes the 8 timestamp bytes read above. With a data size
            // of 40, 32 payload bytes are read, so 8 + 8 + 32 = 48 bytes in total.
            int size_record_data = (int)((rd_Int_RecordObj)_rec_desc).size_record_data - 8;

            int r = arr.read(out data, size_record_data);
            if (r < size_record_data)
                return -4;

            /* We're changing our internal decoding...
             * so we're going to directly read these items
             * from the descriptor... */
            items = _rec_desc.items;

            // rd_Int_RecordObj.items returns a fresh clone, so parsing here never changes the
            // descriptor's own list. Items sit back to back: with sizes 4, 4 and 8 they parse at
            // offsets 0, 4 and 8.
            int start = 0;
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Parse(data, start, true);
                start += (int)items[i].size;
            }
            return items.Length;
        }

        /// <summary>
        /// The record number is not written, only the timestamp and the item bytes. Returns -10 if
        /// the timestamp write fails and -12 if the padding write fails.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            uint size = 0;
            int stat = arr.write(util.toArr(this._timestamp), 8);
            if (stat <= 0) return -10;
            size = 8;

            for (int i = 0; i < items.Length; i++)
            {
                stat = arr.write(items[i].ToArr(true), (int)items[i].size);
                size += (uint)items[i].size;
            }
            int s = (int)size;
            // If util.round_to_power gives more than s, the difference is written as zero bytes
            // and the rounded size is returned. For example, a result of 32 for s = 24 adds 8
            // zeros and returns 32.
            int rs = (int)util.round_to_power(s, 2);
            if (rs > s)
            {
                rs -= s;
                byte[] arr2 = new byte[rs];
                stat = arr.write(arr2, rs);
                if (stat <= 0) return -12;
                return (int)(s+rs);
            }
            return (int)s;
        }

        protected int export_CSV_RECORD(FileInterface _out)
        {
            // Unlike the header export, this does not open the stream; it needs a stream already
            // opened write-only.
            if (_out.mode != FI_OPEN_MODE.WRITE_ONLY || _out.state != FI_STATE.OPEN)
            {
                return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            }
            _out.write("'" + util.toHex(this.record_num) + ", ");
            _out.write(this.timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff"));
            for (int i = 0; i < items.Length; i++)
            {
                _out.write(", ");
                _out.write(items[i].ToString());
            }
            _out.write("\r\n");
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }
        protected int export_CSV_HEADER(FileInterface _out)
        {
            // Opens the stream itself in write-only mode, so the header is the usual first call on
            // a new CSV file.
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                int stat = _out.open();
                if (stat <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            _out.write("int_index, Timestamp");
            for (int i = 0; i < items.Length; i++)
            {
                _out.write(", ");
                // Labels are taken by the same index i as items, so the settings' item list must
                // be at least as long as items and in the same order.
                ProgrammableSettings.ps_ItemLogTemplate.LogItem log_item = GLOBALS.device.ps.get_item_log(this._rec_desc.log_type).items[i];
                string str = log_item.line + ":" + log_item.point + " [" + log_item.ftype + "/" + log_item.size + "byte]";
                _out.write(str);
            }
            _out.write("\r\n");
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }

        /// <summary>
        /// Given a data format, export this record from its internally stored location,
        /// and into the correct format to be view later.
        /// </summary>
        /// <param name="arr">The FileInterface that this record will be written into.</param>
        /// <param name="format">The format for the file</param>
        /// <returns>The number of bytes written.</returns>
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD:
                    return export_NBL_LOG_RECORD(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return export_CSV_RECORD(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return export_CSV_HEADER(arr);
            }
            // Any other format writes nothing and returns -1.
            return -1;
        }

    }
}
