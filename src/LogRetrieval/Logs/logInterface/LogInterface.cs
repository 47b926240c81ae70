/*
 * Describes what the retriever needs from each device log: its LOG_TYPES value, record layout,
 * header, collected records and record count, plus int-returning calls to prepare, start, fetch a
 * record by index, end and clean up.
 */
using RALDARA.LogRetrieval.Logs.RecordObjs;

namespace RALDARA.LogRetrieval.Logs
{
    /// <summary>
    /// A log of a device, retrieved record by record.
    /// </summary>
    public interface LogInterface
    {
        LOG_TYPES log_type { get; set; }
        RecordDescriptor rec_desc { get; set; }
        LogHeader header { get; set; }
        RecordList retrieved_records { get; set; }
        uint total_records { get; }

        int init();
        void clean();
        int begin_retrieval();
        int end_retrieval();
        int retrieve_record_e(out base_RecordObj record, int index_external);
    }
}
