/*
 * Tracks the progress of a log retrieval run and derives counts, speed and time estimates from it.
 * Callers add log types to logs_to_retrieve and per-file durations to speed_per_file. Each
 * property recomputes its value on every read from those lists and from the shared device and
 * manager state. The file-based estimates look only at the log selected by
 * LogRetrievalManager.current_log. init resets the lists and the log counter, and the constructor
 * calls it, so a new instance starts with empty, non-null lists.
 */
using System;
using System.Collections;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Utilities;

namespace RALDARA.LogRetrieval
{
    public class InterfaceStatus
    {
        public string current_status;
        public int current_log_num;
        public ArrayList logs_to_retrieve;
        public ArrayList speed_per_file;

        public int num_logs
        {
            get
            {
                int ret_val = 0;
                foreach (object obj in logs_to_retrieve)
                {
                    LOG_TYPES log_type = (LOG_TYPES)obj;
                    switch (log_type)
                    {
                        // UNKNOWN adds every device log, or 15 when the device list is absent. For
                        // example, entries {UNKNOWN, one named type} with 9 device logs give 10.
                        case LOG_TYPES.UNKNOWN:
                            if (GLOBALS.device == null || GLOBALS.device.logs == null)
                                ret_val += 15;
                            else
                                ret_val += GLOBALS.device.logs.Length; break;
                        default:
                            ret_val += 1; break;
                            
                    }
                    
                }
                return ret_val;
            }
        }
       
        public float transfer_speed
        {
            get
            {
                float msec_per_file = avg_speed_per_file;
                // Each file is taken as 2^20 bytes, so an average of 500 per file gives
                // 1048576/500 ≈ 2097. A zero average returns 0 instead of dividing.
                float bytes_per_file = (int)Math.Pow(2, 20); // 1 MB per file
                if (msec_per_file == 0)
                    return 0;
                else
                    return bytes_per_file / msec_per_file;
            }
        }

        public int num_files_retrieved
        {
            get 
            {
                if (GLOBALS.device == null)
                    return 0;
                if (GLOBALS.device.logs == null)
                    return 0;
                LogInterface l = GLOBALS.device.logs[
                    LogRetrievalManager.current_log];
                // A log that is not file-based counts as a single file.
                if (l is li_Nex15_File)
                {
                    li_Nex15_File file_log = (li_Nex15_File)l;
                    if (file_log == null)
                        return 0;
                    return file_log.num_files_retrieved;
                }
                else
                    return 1;
            }
        }

        public float avg_speed_per_file
        {
            get
            {
                if (speed_per_file == null)
                    return 0;
                if (speed_per_file.Count == 0)
                    return 0;
                float sum = 0;
                for (int i = 0; i < speed_per_file.Count; i++)
                {
                    // Each entry must be a boxed float, because unboxing a boxed int or double
                    // here throws InvalidCastException.
                    sum += (float)speed_per_file[i];
                }
                return sum / speed_per_file.Count;
            }
        }

        public int num_files_total
        {
            get
            {
                if (GLOBALS.device == null)
                    return 0;
                if (GLOBALS.device.logs == null)
                    return 0;
                int ret_val = 0;
                LogInterface l = GLOBALS.device.logs[
                    LogRetrievalManager.current_log];
                if (l is li_Nex15_File)
                {
                    li_Nex15_File file_log = (li_Nex15_File)l;
                    if (file_log != null && file_log.mapping != null)
                    {
                        int rec_per_file = (int)file_log.mapping.records_per_file;
                        if (rec_per_file <= 0)
                            rec_per_file = 1; // avoid div by 0 error...
                        // Records per file is rounded to the nearest whole file. For example, 250
                        // records at 100 per file gives 2.5 + 0.5, truncated to 3.
                        float tmp_ret_val =
                            (float)LogRetrievalManager.current_total_records /
                            rec_per_file;
                        tmp_ret_val += 0.5f;
                        ret_val += (int)tmp_ret_val;
                    }
                        // A file log with no mapping reports zero files.
                        return ret_val;
                }
                else
                    return 1;
            }
        }

        public int seconds_total
        {
            get
            {
                // Durations are divided by 1000 and truncated. For example, an average of 400 over
                // 3 files gives 1.2, reported as 1.
                return (int)(avg_speed_per_file * num_files_total / 1000);
            }
        }

        public float seconds_remaining
        {
            get
            {
                int files_to_retrieve = num_files_total;
                // This can go negative if more files were retrieved than the estimate counts.
                int files_remaining = files_to_retrieve - num_files_retrieved;
                return files_remaining * avg_speed_per_file / 1000;
            }
        }

        public void init()
        {
            // New lists replace the old ones, so earlier durations and log types drop out of every
            // estimate.
            speed_per_file = new ArrayList();
            logs_to_retrieve = new ArrayList();
            current_log_num = 0;
        }

        public InterfaceStatus()
        {
            init();
        }
    }
}
