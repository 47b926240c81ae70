namespace RALDARA.Utilities.IO.Status
{
    /// <summary>
    /// Passes the progress of a communication operation on to whoever displays it.
    /// </summary>
    public class StatusMonitor
    {
        public delegate void UpdateProgressDelegate(string text, double progress);

        /// <summary>
        /// called with a status text and the progress (0..100)
        /// </summary>
        public UpdateProgressDelegate UpdateProgress;
    }
}
