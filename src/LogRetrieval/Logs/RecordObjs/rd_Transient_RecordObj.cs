/*
 * Describes transient log records. The record size comes from the log header given to
 * init(LogHeader), and the log type setter accepts only TRANSIENT.
 */
namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
  /// <summary>
  /// Record descriptor for Transient Log Records.
  /// </summary>
  public class rd_Transient_RecordObj : RecordDescriptor
  {
    protected LogHeader	  _header = null;

    public override long		record_size { get { return _header.record_size; } }
    public override LOG_TYPES	log_type
    {
      get { return _log_type; }
      // Any other value is ignored without error.
      set { if (value == LOG_TYPES.TRANSIENT) _log_type = value;}
    }

    public override int	init(ProgrammableSettings ps)   { return 0; }
    public override int	init(LogHeader header) { _header = header; return 1; }
    public rd_Transient_RecordObj()
    {
      log_type = LOG_TYPES.TRANSIENT;
    }
  };
}
