using System;
using System.Diagnostics;
using System.IO;

using RALDARA.Utilities.Diagnostic;
using RALDARA.Utilities.Collections;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.Output
{
    /// <summary>
    /// This class is used to write log messages to a text file.
    /// </summary>
    public class Output_TextFile : OutputLog
    {
        private const string CLASS_NAME = "Output_TextFile";

        /// <summary>
        /// the current StreamWriter being used to write log messages.
        /// </summary>
        StreamWriter  tw;

        /// <summary>
        /// the current FileStream being used to write log messages.
        /// </summary>
        FileStream fs;


        /// <summary>
        /// Initialize the log.
        /// </summary>
        /// <param name="settings">an initialization string used to configure the log file.
        /// <br>the paramters supported are:
        /// <br>
        /// <br>filename </li><i> string </i><li> the name of the file to write the log file to - the default is built from the current date and time
        /// <br>filemode </li><i> enum </i><li> the FileMode value used to configure whether the file is to be opened in append, create, or truncate modes etc.  Default is Create.</ul></li>
        /// </param>
        /// <returns> the number of parameters held, or a negative number for empty settings</returns>
        public override int Init(string settings)
        {
            int ret = parameters.FromString(settings);
            return ret;
            }


        /// <summary>
        /// Open the log for writing.
        /// </summary>
        /// <returns> 1 if successful - negative number otherwise.</returns>
        public override int Open()
        {
            string filename = parameters["filename"];
            FileMode fmode = FileMode.Create;
            if (parameters["filemode"] != null) {
                try {
                    // Parsing ignores case, so "append" and "Append" both select FileMode.Append.
                    fmode = (FileMode) Enum.Parse(typeof(FileMode), parameters["filemode"], true);
                    }
                catch (ArgumentException) {
                    // An unrecognised filemode falls back to Create instead of making Open fail.
                    fmode = FileMode.Create;
                    }
                }

            // A missing filename can arrive either as the StringBag marker or as null, so both get
            // the time-stamped default name.
            if (filename == StringBag.NOT_FOUND  ||  filename == null)
                filename = TimeConverter.ToFilenameDateTime(DateTime.Now) + ".log";

            try {
                // Write-only access is required for FileMode.Append to be accepted.
                this.fs = new FileStream(filename, fmode, FileAccess.Write);
                this.tw = new StreamWriter(fs);
                // Each line is flushed as it is written, so messages reach the file even if Close
                // never runs.
                this.tw.AutoFlush = true;
                return 1;
                }
            catch (System.Exception _e) {
                Trace.WriteLine("Failed to open file: " + _e.ToString(), CLASS_NAME+".Open.Exception");
                // Leaving both fields null on failure makes Print return -3000 and turns Close
                // into a no-op.
                this.fs = null;
                this.tw = null;
                return -100;
                }
            }
        

        /// <summary>
        /// Close the log.
        /// </summary>
        /// <returns> 1</returns>
        public override int Close()
        {
            // fs and tw are always set and cleared together, so testing fs covers both, and
            // calling Close twice is harmless.
            if (this.fs != null) {
                this.tw.Close();
                this.fs.Close();
                this.fs = null;
                this.tw = null;
                return 1;
                }
            else
                return 1;
            }
        

        /// <summary>
        /// Print a log message to the log file, prepending the time.
        /// </summary>
        /// <param name="msg">the log message</param>
        /// <returns> 1 if the log is open - negative if not</returns>
        public override int Print(string msg)
        {
            if (this.fs == null)
                return -3000;
            string newmsg="";
            string time = TimeConverter.ToTimeStr(HiResTime.Now);
            newmsg = time + " " + msg;
            try {
                tw.WriteLine(newmsg);
                }
            catch (System.Exception _e) {
                // Write failures are only traced, and Print still returns 1.
                Trace.WriteLine("Failed to write to file: " + _e.ToString(), CLASS_NAME+".Print.Exception");
                }
            return 1;
           }


        /// <summary>
        /// the Init parameters
        /// </summary>
        StringBag parameters = new StringBag();


        /// <summary>
        /// class destructor
        /// </summary>
        ~Output_TextFile()
        {
            // Exceptions are swallowed because one escaping a finalizer would end the process.
            try {
                this.Close();
                }
            catch (System.Exception) {
                }
            }
        }
    }
