namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// The formats a log, its header or its records are exported to.
    /// </summary>
    public enum EXPORT_FORMAT
    {
        EXPORT_NONE = 0,
        NBL_LOG = 10,
        NBL_LOG_HEADER = 11,
        NBL_LOG_RECORD = 12,
        NBL_LOG_RECORD_DET = 13,
        NBL_LOG_RECORD_SS = 14,
        TEXT_FILE_CSV = 20,
        TEXT_FILE_CSV_HEADER = 21,
        FLAT_FILE = 30,
        TOC_TAR_FILE = 40
    }
}
