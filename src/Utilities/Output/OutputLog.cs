namespace RALDARA.Utilities.Output
{
    /// <summary>
    /// Base class of the log outputs (text file, ...).
    /// </summary>
    public abstract class OutputLog
    {
        /// <summary>
        /// Initialize the log from a settings string.
        /// </summary>
        public abstract int Init(string settings);

        /// <summary>
        /// Open the log for writing.
        /// </summary>
        public abstract int Open();

        /// <summary>
        /// Close the log.
        /// </summary>
        public abstract int Close();

        /// <summary>
        /// Print a log message.
        /// </summary>
        public abstract int Print(string msg);
    }
}
