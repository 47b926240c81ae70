/*
 * Formats error reports and diagnostic lines and, when LOG_ERRORS is set, routes them to a dated
 * text file, a warning message box or the MsgLog listeners, as output_mode selects. Every report
 * overload funnels into one private report. That method drops silent codes, prefixes the calling
 * method when no location id is given, adds the code text and passes the result to append. append
 * then timestamps and tags the text through _gen_output_str inside the chosen sink. All state is
 * static, so the flag, log name, mode and output folder are shared by every caller.
 */
using System;
using System.IO;

namespace RALDARA.Utilities {

////////////////////////////////////////////////////////////////////////////
public class ErrorLog {
    /// <summary>
    /// Defaults to false, so nothing is emitted until a caller sets it.
    /// </summary>
    public static bool LOG_ERRORS;
    public static string ERROR_LOG_NAME;
    /// <summary>
    /// Listener mode sends lines to MsgLog; if that throws, _append_LISTENER falls back to a
    /// message box.
    /// </summary>
    public static MESSAGE_OUTPUT output_mode = MESSAGE_OUTPUT.LISTENER;
    private static string _output_location;
    public static string output_location {
        get {
            return _output_location;
        }
        // The folder is created first; if creation throws, the exception is swallowed and the
        // previous location is kept, so the property only holds a folder that existed or was just
        // created.
        set {
            try {
                Directory.CreateDirectory(value);
                _output_location = value;
            } catch (Exception) {
            }
        }
    }

    /// <summary>
    /// Points file output at the application's startup folder so _append_FILE has a folder before
    /// any caller sets one.
    /// </summary>
    static ErrorLog() {
        output_location = System.Windows.Forms.Application.StartupPath;
    }

    #region output_generation
        /// <summary>
        /// Builds "[HH:mm:ss.ffff]: {LOC:id} text" with the id as five hex digits; a positive
        /// func_loc_id adds ":" and at least two hex digits. Example: id 2, func_loc_id 10 and text
        /// "x" give "[time]: {LOC:00002:0A} x".
        /// </summary>
        protected static string _gen_output_str(string str, ErrorLocation.LocationID id, int func_loc_id) {
            System.DateTime time = System.DateTime.Now;
            string timestr = time.ToString("HH:mm:ss.ffff");
            string locationstr = "LOC:" + ((int) id).ToString("X5");
            string func_locationstr = "";
            if (func_loc_id > 0)
                func_locationstr = ":" + func_loc_id.ToString("X2");
            string full_string = "[" + timestr + "]: {" + locationstr + func_locationstr + "} " + str;
            return full_string;
        }
        /// <summary>
        /// The three codes that report also skips yield an empty prefix; any other code yields
        /// "Err[" + its numeric value + "] " + its enum name + ": ".
        /// </summary>
        protected static string query_error_str(ERROR_CODES err) {
            if (err == ERROR_CODES.SUCCESS)
                return "";
            else if (err == ERROR_CODES.UNDEFINED)
                return "";
            else if (err == ERROR_CODES.INVISIBLE_ERROR)
                return "";
            string str = "Err[" + (int) err + "] " + err.ToString() + ": ";
            return str;
        }

        /// <summary>
        /// Frame 0 is this method, so call_depth counts frames above it; the result is "reflected
        /// type:method signature" of that frame.
        /// </summary>
        protected static string query_parent_frame_str(int call_depth) {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
            System.Diagnostics.StackFrame sf = st.GetFrame(call_depth);
            string ret_str = sf.GetMethod().ReflectedType.ToString();
            ret_str += ":" + sf.GetMethod().ToString();
            return ret_str;
        }
    #endregion

    #region public_reporting
        #region report()
            ////////////////////////////////////////
            public static int report(ERROR_CODES err) {
                // Public overloads pass call_depth 1 so the private report can locate the frame of
                // whoever called them.
                return report(err, ErrorLocation.LocationID.UNKNOWN, 
                    0, "", 1);
            }
            public static int report(ERROR_CODES err, string str) {
                return report(err, ErrorLocation.LocationID.UNKNOWN, 
                    0, str, 1);
            }
            public static int report(ERROR_CODES err, int func_loc_id, string str) {
                return report(err, ErrorLocation.LocationID.UNKNOWN, 
                    func_loc_id, str, 1);
            }
            public static int report(ERROR_CODES err, ErrorLocation.LocationID id, string str) {
                return report(err, id, 0, str, 1);
            }
            public static int report(ERROR_CODES err, ErrorLocation.LocationID id, int func_loc_id, string str) {
                return report(err, id, func_loc_id, str, 1);
            }
            /// <summary>
            /// SUCCESS, UNDEFINED and INVISIBLE_ERROR return their value without output; every path
            /// returns the code as int, so a caller can return the result of report directly.
            /// </summary>
            private static int report(ERROR_CODES err, ErrorLocation.LocationID id, 
                    int func_loc_id, string str, int call_depth) {
                if (err == ERROR_CODES.SUCCESS)
                    return (int) err;
                else if (err == ERROR_CODES.UNDEFINED)
                    return (int) err;
                else if (err == ERROR_CODES.INVISIBLE_ERROR)
                    return (int) err;
                ////

                string parent_fn;
                // With an unknown location, the caller's method stands in for it. Above
                // query_parent_frame_str sit private report (1), the public overload (2) and its
                // caller (3), hence call_depth + 2 with call_depth 1.
                if (id == ErrorLocation.LocationID.UNKNOWN)
                    parent_fn = query_parent_frame_str(call_depth + 2);
                else
                    parent_fn = "";
                string err_str = query_error_str(err);
                string full_str;
                // str must not be null because its Length is read. Non-empty text is joined as ":
                // " + str after the code prefix, so the message reads parent method, then
                // "Err[...] NAME: ", then ": text".
                if (str.Length > 0)
                    full_str = ": " + str;
                else
                    full_str = "";

                append(parent_fn + err_str + full_str, id, func_loc_id);

                return (int) err;
            }
        #endregion
        ////////////////////////////////////////
        public static int append(string str, ErrorLocation.LocationID id) {
            return append(str, id, 0);
        }
        /// <summary>
        /// Returns 1 when logging is off or the mode has no case here (NONE, INTERFACE). DEFAULT
        /// shares OUTPUT_STREAM's value and so goes to the file. Otherwise returns the sink's
        /// result, which is -1 on failure for the file and box sinks.
        /// </summary>
        public static int append(string str, ErrorLocation.LocationID id, int func_loc_id) {
            if (LOG_ERRORS) {
                switch (output_mode) {
                    case MESSAGE_OUTPUT.OUTPUT_STREAM:
                        return _append_FILE(str, id, func_loc_id);
                    case MESSAGE_OUTPUT.MSGBOX:
                        return _append_MSGBOX(str, id, func_loc_id);
                    case MESSAGE_OUTPUT.LISTENER:
                        return _append_LISTENER(str, id, func_loc_id);
                }
            }
            return 1;
        }
        public static int append(string str) {
            return append(str, ErrorLocation.LocationID.UNKNOWN);
        }

        ////////////////////////////////////////
        protected static int _append_MSGBOX(string str, ErrorLocation.LocationID id, 
             int func_loc_id) {
            try {
                // MessageBox.Show is modal, so the reporting thread waits until the user closes
                // the box.
                System.Windows.Forms.MessageBox.Show(_gen_output_str(str, id, func_loc_id),
                    System.Windows.Forms.Application.ProductName, 
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Warning);
            } catch (Exception) {
                return -1;
            }
            return 1;
        }
        ////////////////////////////////////////
        protected static int _append_FILE(string str, ErrorLocation.LocationID id, 
             int func_loc_id) {
            int ret_val = 1;
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // One file per day: folder, separator, ERROR_LOG_NAME, "__", the current date as
                // yyyy-MM-dd and ".txt". FileMode.Append creates the file if missing and writes at
                // its end.
                fs = new FileStream(output_location + System.IO.Path.DirectorySeparatorChar + ERROR_LOG_NAME
                    + "__" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                sw.WriteLine(_gen_output_str(str, id, func_loc_id));
            } catch (Exception)
            {
                ret_val = -1;
            }
            finally
            {
                // The file is opened and closed for each line. The writer is closed before the
                // stream so its buffer is flushed, and the finally block runs on success and
                // failure alike.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
            return ret_val;
        }
        ////////////////////////////////////////
        protected static int _append_LISTENER(string str, ErrorLocation.LocationID id, 
             int func_loc_id) {
            try {
                Utilities.MsgLog.report(_gen_output_str(str, id, func_loc_id));      // Write the log to listeners
            } catch (Exception) {
                _append_MSGBOX(str, id, func_loc_id);       // otherwise fall back to popups
            }
            // Returns 1 even when the listener call failed and the message box was used instead;
            // the box's own result is not passed on.
            return 1;
        }

    #endregion
    #region classes

        ////////////////////////////////////////////////////////////////////////////
        public class ErrorLocation {
            ////////////////////////////////////////////////////////////////////////////
            public enum LocationID {
                UNKNOWN                  = 0,
                FI_FTP_FTP_ONERROR_EVENT = 1,
                FI_FTP_OPEN              = 2,
                FI_FTP_OPEN_FTP          = 3,
                FI_FTP_OPEN_IPW          = 4,
                FI_FTP_OPEN_RETRIES      = 5,
            }

            ////////////////////////////////////////////////////////////////////////////
            public static string query_location(ErrorLocation.LocationID id) {
                // Maps an id to a readable description, and values not listed return "Unknown";
                // _gen_output_str prints the numeric id rather than this text.
                switch (id) {
                    case LocationID.UNKNOWN: return "Unknown";
                    case LocationID.FI_FTP_FTP_ONERROR_EVENT: return "fi_FTP._ftp_OnError_Event()";
                    case LocationID.FI_FTP_OPEN: return "fi_FTP.open() generic exception";
                    case LocationID.FI_FTP_OPEN_FTP: return "fi_FTP.open() FTP exception";
                    case LocationID.FI_FTP_OPEN_IPW: return "fi_FTP.open() IPW exception";
                    case LocationID.FI_FTP_OPEN_RETRIES: return "fi_FTP.open() Retries Exceeded";
                    default: return "Unknown";
                }
            }

        };

        ////////////////////////////////////////////////////////////////////////////
        public enum MESSAGE_OUTPUT { NONE = 0, OUTPUT_STREAM = 10, LISTENER = 20, INTERFACE = 30, MSGBOX = 40, DEFAULT = OUTPUT_STREAM };
    #endregion
} // class ErrorLog

} // end namespace RALDARA.Utilities
