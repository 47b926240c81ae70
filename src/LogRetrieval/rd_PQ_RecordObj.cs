/*
 * Describes PQ_LOG records, taking the record size from the LogHeader given to init(LogHeader).
 */
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
	public class rd_PQ_RecordObj : RecordDescriptor
	{
		protected LogHeader _header;

		#region Overloaded Public Members
		public override long record_size
		{
			// _header is null until init(LogHeader) runs, so reading record_size earlier throws.
			get { return _header.record_size; }
		}

		public override LOG_TYPES log_type
		{
			get {return _log_type;}
			set {
					// Only PQ_LOG is accepted; any other value returns early and leaves the type
					// unchanged.
					switch(value)
					{
						case LOG_TYPES.PQ_LOG:
							break;
						default:
							return;
					}
					_log_type = value;
				}
		}

		public override int init(ProgrammableSettings ps)
		{
			return 0;
		}

		public override int init(LogHeader header)
		{
			_header = header;
			return 1;
		}
		#endregion

		public rd_PQ_RecordObj()
		{
			log_type = LOG_TYPES.PQ_LOG;
		}
	}
}
