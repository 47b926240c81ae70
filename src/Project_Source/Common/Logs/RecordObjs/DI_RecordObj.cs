/*
 * Describes and decodes digital-input log records. rd_DI_RecordObj is the per-log descriptor: init
 * takes the item descriptors from the programmable settings and fixes the header, detail and data
 * sizes, whose sum is the record length. DI_RecordObj.import reads that many bytes and splits off
 * the record number, timestamp and an 8-byte block of input-state bit maps. It then parses each
 * item from the remaining bytes in order. The export methods write the decoded record back as
 * binary in three layouts or as CSV lines, and the fields they read are the ones import fills.
 */
using System;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.Utilities;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
	public class rd_DI_RecordObj: rd_Int_RecordObj
	{		
		/// <summary>
		/// Byte count of the block between header and item data; init sets it to 16.
		/// </summary>
		public long size_record_details;
		
		public override long record_size
		{
			// With init's sizes this is 8 + 16 + the summed item sizes, which is the number of
			// bytes import reads for each record.
			get { return size_record_header + size_record_details + size_record_data; }
		}
		
		public override LogRetrieval.Logs.LOG_TYPES log_type
		{
			get 
			{
				return base.log_type; 
			}
			// Only DIGITAL_INPUT is accepted; any other value leaves the stored log type unchanged
			// and raises no error.
			set
			{
                switch (value)
                {
                    case LOG_TYPES.DIGITAL_INPUT:
                        base._log_type = value;
                        break;
                }
			}
			
		}
		
		public override int init(ProgrammableSettings ps)
		{
			// The item list comes from the settings' item log for the current log type, so
			// log_type must be set before init runs.
			this._items = (FTypeItem[])ps.get_item_log(this._log_type).query_ItemDescriptors();
            //************************************************
            // Size FIELDS
			size_record_header = sizeof(long);	// record_num + timestamp
			// 8 + 4 + 4 = 16 bytes. With the 8-byte header this covers the first 24 bytes, which
			// import splits into record number, timestamp and detail bytes, so item data starts at
			// offset 24.
			size_record_details = sizeof(long) + 4 + 4;				// contInput + int_input_states + ext_input_states + ext_valid + reserved
            // The sum of all item sizes; import copies and parses exactly this many bytes.
            size_record_data = FTypeItemFactory.get_ftype_list_size(_items);

			return 0;
		}

        public rd_DI_RecordObj():base()
        {
            //NOTHING
        }
		
		public rd_DI_RecordObj(LogRetrieval.Logs.LOG_TYPES logtype):this()
        {
            // Goes through the property setter, so an argument other than DIGITAL_INPUT leaves the
            // base value in place.
            this.log_type = logtype;
        }
        
	}

	[Serializable]
	public class DI_RecordObj: Int_RecordObj
    {
        /// <summary>
        /// Taken from the top bit of the timestamp's last byte, not from the detail block.
        /// </summary>
        public bool continuous;
        public BitFlagMap int_input_states;
        /// <summary>
        /// Four one-byte maps, read from detail bytes 1 to 4.
        /// </summary>
        public BitFlagMap[] ext_input_states;
        public BitFlagMap ext_valid;
        public byte[] reserved;

        #region IO Functions

        public override int import(RALDARA.Utilities.IO.FileInterface arr)
        {
        	byte[] bys_timestamp = new byte[8]; 
        	byte[] bys_record_num = new byte[8];
        	byte[] bys_details = new byte[8];
        	
            // Reads one full record of the descriptor's record_size; a failed or empty read is
            // reported and its code is returned.
            if (arr.read(out this.record_arr, (int)rec_desc.record_size) <= 0)
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");

        	Array.Copy(record_arr,  0,  bys_record_num, 0, 8);
        	Array.Copy(record_arr,  8,  bys_timestamp, 0, 8);
        	Array.Copy(record_arr, 16,  bys_details, 0, 8);
     
            _record_num = util.ToUInt32(bys_record_num, 0, true);
            _timestamp = util.toDate(bys_timestamp);
            // Bit 7 of timestamp byte 7; for example, a byte of 0x80 gives true and 0x7F gives
            // false.
            this.continuous = (bys_timestamp[7] >> 7 & 0x1) == 1 ? true : false;
            this.int_input_states = new BitFlagMap(1);
            this.ext_input_states = new BitFlagMap[4];
            for (int i = 0; i < 4; i++)
                this.ext_input_states[i] = new BitFlagMap(1);
            ext_valid = new BitFlagMap(1);
            reserved = new byte[2];			
            
            // Detail layout: byte 0 holds the internal states, bytes 1-4 the external states, byte
            // 5 the validity map and bytes 6-7 are reserved.
            this.int_input_states._set(bys_details, 0);
            for (int i = 0; i < 4; i++)
            	this.ext_input_states[i]._set(bys_details, 1 + i);
            this.ext_valid._set(bys_details, 5);
            Array.Copy(bys_details, 6, reserved, 0, 2);              
            
            
            // This cast requires the descriptor to be an rd_DI_RecordObj; any other descriptor
            // type throws InvalidCastException.
            int dataSize = (int)((rd_DI_RecordObj)this._rec_desc).size_record_data;
            byte[] tmp_arr = new byte[dataSize];
			Array.Copy(this.record_arr, (int)( sizeof(long) + sizeof(long) + 8), tmp_arr, 0, dataSize);            
            
			this.items = this._rec_desc.items;			
			int idx = 0;
			// Items are parsed back to back, each starting where the previous one ends; for
			// example, sizes 4 and 2 give offsets 0 and 4.
			for (int i = 0; i < this.items.Length; i++)
			{
				this.items[i].Parse(tmp_arr, idx, true);
				idx += (int)this.items[i].size;
			}
			
			if (Settings.auto_store_binary)
					this._export_record_arr();
            // Returns the item count on success; the read-failure path returns the error code
            // instead.
            return items.Length;
        }

        /// <summary>
        /// Layout: 8-byte timestamp, the 8 detail bytes, each item, then zero padding; the record
        /// number is not written.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            int res;
            res = arr.write(util.toArr(this._timestamp), sizeof(long));
            // Only a failed timestamp write returns -10; the results of later writes do not change
            // the return value.
            if (res <= 0)
                return -10;

            arr.write(this.int_input_states.toArr(), 1);
            for (int i = 0; i < 4; i++)
                arr.write(this.ext_input_states[i].toArr(), 1);
            arr.write(this.ext_valid.toArr(), 1);
            arr.write(this.reserved, 2);

            uint tot_size = 16; // meta_data + reserver + reserver2
            for (int i = 0; i < this.items.Length; i++)
            {
                res = arr.write(this.items[i].ToArr(true), (int)this.items[i].size);
                tot_size += this.items[i].size;
            }
            // Pads with zero bytes up to the size round_to_power returns; if that is 32 for a
            // 26-byte total, six zero bytes are written and 32 is returned.
            int new_size = (int)util.round_to_power(tot_size, 2);
            int diff_size = new_size - (int)tot_size;
            res = arr.write(new byte[diff_size], diff_size);
            tot_size += (uint)diff_size;

            return (int)tot_size;
        }

        /// <summary>
        /// Writes only the 16 leading bytes of the NBL_LOG_RECORD layout, with no items and no
        /// padding.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
        	int res;
            res = arr.write(util.toArr(this._timestamp), sizeof(long));
            if(res <= 0)
                return -10;

            res = arr.write(this.int_input_states.toArr(), 1);
            // Each write runs only while the previous one succeeded, so the check below returns
            // the first failure's result.
            for (int i = 0; i < 4 && res > 0; i++)
                res = arr.write(this.ext_input_states[i].toArr(), 1);
            if (res > 0)
                res = arr.write(this.ext_valid.toArr(), 1);
            if (res > 0)
                res = arr.write(this.reserved, 2);
            
            if (res <= 0)
                return res;
            return 16;
        }

        protected int export_NBL_LOG_RECORD_SS(FileInterface arr)
        {
            int res;
            res = arr.write(util.toArr(this._timestamp), sizeof(long));
            if (res <= 0)
                return -10;

            // Starts at 8 for the timestamp; the detail bytes are not part of this layout.
            uint tot_size = 8; // sizeof(long)
            for (int i = 0; i < this.items.Length; i++)
            {
                res = arr.write(this.items[i].ToArr(true), (int)this.items[i].size);
                tot_size += this.items[i].size;
                // Returns -11 for a failed item write, -12 for failed padding and -10 for a failed
                // timestamp write.
                if (res <= 0)
                    return -11;
            }

            int old_size = (int)tot_size;
            int new_size = (int)util.round_to_power(old_size, 2);
            // No padding is written when the total already equals the rounded size; either way the
            // written byte count is returned.
            if (new_size > old_size)
            {
                new_size = new_size - old_size;
                byte[] zeroes = new byte[new_size];
                res = arr.write(zeroes, new_size);
                if (res <= 0)
                    return -12;
                return old_size + new_size;
            }
            else
            {
                return old_size;
            }

        }

        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD:
                    return this.export_NBL_LOG_RECORD(arr);

                case EXPORT_FORMAT.NBL_LOG_RECORD_DET:
                    return this.export_NBL_LOG_RECORD_DET(arr);

                case EXPORT_FORMAT.NBL_LOG_RECORD_SS:
                    return this.export_NBL_LOG_RECORD_SS(arr);

                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return this._export_CSV(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return this._export_CSV_HEADER(arr);
            }

            // Any format not listed above returns -1.
            return -1;
        }

        protected int _export_CSV(FileInterface _out)
        {//int_index, calendartime, int input_states, external input states
        	int result;
            // Reopens the output for writing unless it is already open in write-only mode.
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                result = _out.open();
                if (result <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }

            // Rejects a record whose raw bytes do not hold at least the 24 leading bytes that
            // import splits off.
            if (this.record_arr == null || this.record_arr.Length < 24)
                return ErrorLog.report(ERROR_CODES.INVALID_SIZE);

			// Results are combined with OR, so a negative result from any of these writes leaves
			// result negative; the item writes below are not included.
			result  = _out.write("'" + util.toHex(this.record_num) + ", ");
			result |= _out.write(util.ToString(this.timestamp) + ", ");
			result |= _out.write("'" + this.int_input_states.ToString() + ", ");
            result |= _out.write("'");
            // The four external maps go into one field with no separator between them.
            for (int i = 0; i < this.ext_input_states.Length; i++)
                result |= _out.write(this.ext_input_states[i].ToString());
            result |= _out.write(", ");
            result |= _out.write("'" + this.ext_valid.ToString());
			
            for (int i = 0; i < this.items.Length; i++)
            {
                _out.write(", ");
                _out.write(this.items[i].ToString());
            }
            
			result |= _out.write("\r\n");
			return result;
        }

        protected int _export_CSV_HEADER(FileInterface _out)
        {//int_index, calendartime, int input_states, external input states
            int result;
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                result = _out.open();
                if (result <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
			// Only this write's result is returned; these five column names match the five fixed
			// fields of _export_CSV.
			result  = _out.write("int_index, timestamp, int_input, ext_inputs, ext_valid");
	
			for (int i = 0; i < this.items.Length; i++)
			{
				_out.write(", ");
				
				// Looks up item i in the settings item log for the descriptor's log type, so that
				// log needs at least as many items as this record.
				ProgrammableSettings.ps_ItemLogTemplate.LogItem logitem = GLOBALS.device.ps.get_item_log(_rec_desc.log_type).items[i];
				string logname  = logitem.line + ":" + logitem.point + " [" + logitem.ftype +  "/" + logitem.size + "byte]";
                _out.write(logname);
			}
			
			_out.write("\r\n");
			return result;
        }

        #endregion
	}
}
