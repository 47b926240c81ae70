/*
 * Describes the layout of a log record, so record objects know how many bytes to read and which
 * items to parse. The base class takes its size from a log header. rd_Int_RecordObj builds its
 * size and item list from programmable settings for one interval or event log, so log_type must be
 * set before init(ProgrammableSettings) runs.
 */
namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
	public class RecordDescriptor
	{
		protected int _record_size;
		protected LOG_TYPES _log_type;

		public virtual long record_size
		{
			get { return this._record_size; }
		}
		
		public virtual LOG_TYPES log_type
		{
			get { return this._log_type; }
			set { this._log_type = value; }
		}

		public virtual FTypeItem[] items {
			get { return null; }
		}

		public virtual int init(ProgrammableSettings ps) { return 0; }
		public virtual int init(LogHeader header)
		{
			this._record_size = (int)header.record_size;
			return 0; 
		}

		public RecordDescriptor() { }
		public RecordDescriptor(LOG_TYPES type) { this.log_type = type; }
	}

	public class rd_Int_RecordObj : RecordDescriptor
	{
		public LogHeader _header;
		public long size_record_header;
		public long size_record_data;
		protected FTypeItem[] _items;

		public override long record_size
		{
			// The size is an 8-byte record header plus the data size from settings; e.g. 8 + 32 =
			// 40 bytes.
			get { return this.size_record_header + this.size_record_data; }
		}

		public override LOG_TYPES log_type
		{
			get { return this._log_type; }
			set { 
				// Values other than the interval and event-triggered types are dropped, and the
				// previous type stays in place.
				switch (value)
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
						this._log_type = value;
						break;
					default: break;
				}
			}
		}

		public override FTypeItem[] items
		{
			get { return FTypeItemFactory.clone_ftype_list(_items); }
		}

		public override int init(ProgrammableSettings ps)
		{
			this._items = (FTypeItem[])ps.get_item_log(this._log_type).query_ItemDescriptors();
			this.size_record_header = 8;
			this.size_record_data = ps.get_item_log(this._log_type).record_size;
			return 0;
		}

		public override int init(LogHeader header)
		{
			// Unlike the base version, this keeps the header, leaves the sizes unset and returns
			// 1.
			this._header = header;
			return 1;
		}

		public rd_Int_RecordObj() { }
		public rd_Int_RecordObj(LOG_TYPES logtype) { this.log_type = logtype; }
	}
}
