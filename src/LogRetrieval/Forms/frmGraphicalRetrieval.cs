/*
 * Shows a retrieval run. When the window is first shown, it starts a background thread that runs
 * the global command list, while a 250 ms UI timer copies shared progress values into the labels
 * and progress bar. The constructor points Log output at the list and the manager's status reports
 * at this form. Cancel and closing both abort the manager and the command list. A close during a
 * run is cancelled and retried by the timer once the manager reports it aborted, and the worker
 * may also close the window itself through BeginInvoke.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RALDARA.Controls;
using RALDARA.Utilities;
using RALDARA.LogRetrieval.Utilities;

namespace RALDARA.LogRetrieval.Forms
{
    /// <summary>
    /// The retrieval window: runs the queued commands on a worker thread and shows their progress.
    /// </summary>
    public class frmGraphicalRetrieval : Form
    {
        protected delegate void SetTextDelegate(string str);

        protected RichListBox list;
        protected Label lblStatus;
        protected Label lblDetails;
        protected ProgressBar progress;
        protected Button btnCancel;
        protected System.Windows.Forms.Timer timer;
        /// <summary>
        /// This is volatile because the worker clears it while the UI thread reads it in
        /// OnFormClosing.
        /// </summary>
        protected volatile bool running = false;
        /// <summary>
        /// It is set when the user closes during a run: run() then skips close_wait_time, and the
        /// timer closes the window once the abort has taken effect.
        /// </summary>
        protected bool close_requested = false;

        public frmGraphicalRetrieval()
        {
            this.Text = Settings.app_title_bar;
            this.Size = new Size(Settings.default_window_width, Settings.default_window_height);

            list = new RichListBox();
            list.Dock = DockStyle.Fill;
            lblStatus = new Label();
            lblStatus.Dock = DockStyle.Bottom;
            progress = new ProgressBar();
            progress.Dock = DockStyle.Bottom;
            lblDetails = new Label();
            lblDetails.Dock = DockStyle.Bottom;
            btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Dock = DockStyle.Bottom;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            this.Controls.Add(list);
            this.Controls.Add(lblStatus);
            this.Controls.Add(progress);
            this.Controls.Add(lblDetails);
            this.Controls.Add(btnCancel);

            timer = new System.Windows.Forms.Timer();
            timer.Interval = 250;
            timer.Tick += new EventHandler(timer_Tick);

            Log.list = list;
            LogRetrievalManager.report_status_form = this;
            LogRetrievalManager.ReportStatusFn = new LogRetrievalManager.REPORT_STATUS_FUNC(ReportStatus);
        }

        public void SetTitleBar(string title)
        {
            // This can be called from any thread: off the UI thread it queues itself through
            // BeginInvoke and returns without waiting.
            if (this.InvokeRequired)
                this.BeginInvoke(new SetTextDelegate(SetTitleBar), new object[] { title });
            else
                this.Text = title;
        }

        protected void ReportStatus(string str)
        {
            lblStatus.Text = str;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
            // running is set before the thread starts, so the worker's own running = false can
            // never be overwritten by this line after a very short run.
            running = true;
            Thread worker = new Thread(new ThreadStart(run));
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs the queued commands, sets the return code, then closes the window if it is to close.
        /// </summary>
        protected void run()
        {
            int ret;
            try
            {
                // An exception from any command is logged and counted as a failure (-1).
                ret = GLOBALS.cmd_line.Run();
            }
            catch (Exception e)
            {
                ErrorLog.append("Command failed: " + e.ToString());
                ret = -1;
            }
            // Abort wins over error, so a cancelled run that also failed reports ABORTED; a
            // non-negative result leaves the return code untouched.
            if (LogRetrievalManager._abort)
                ReturnStatus.SetReturnCode(ReturnStatus.CODES.ABORTED);
            else if (ret < 0)
                ReturnStatus.SetReturnCode(ReturnStatus.CODES.ERROR);
            // This is cleared before closing, so OnFormClosing lets the close through instead of
            // cancelling it again.
            running = false;

            if (Settings.close_on_completion || close_requested)
            {
                // On normal completion the finished state stays visible for close_wait_time; a
                // close the user asked for skips the wait.
                if (!close_requested)
                    Thread.Sleep(Settings.close_wait_time);
                try
                {
                    this.BeginInvoke(new MethodInvoker(this.Close));
                }
                catch (InvalidOperationException)
                {
                    // the window is already gone
                }
            }
        }

        protected void abort()
        {
            LogRetrievalManager.Abort();
            // The command list only stops later commands from starting; the one already running
            // ends on its own.
            GLOBALS.cmd_line.Abort();
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            abort();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // the worker may be waiting on this window (Log.print): let it end first
            if (running && !LogRetrievalManager.aborted)
            {
                // Only a close during a run that is not yet aborted is deferred. A repeated close
                // while the abort is pending aborts again and is cancelled again.
                close_requested = true;
                abort();
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        protected void timer_Tick(object sender, EventArgs e)
        {
            InterfaceStatus status = GLOBALS.status;
            // An empty current_status keeps the previous label text, such as one set through
            // ReportStatus.
            if (status.current_status != null && status.current_status.Length > 0)
                lblStatus.Text = status.current_status;
            int total = LogRetrievalManager.current_total_records;
            int cur = LogRetrievalManager.current_record;
            // ProgressBar throws ArgumentOutOfRangeException for a Value outside Minimum..Maximum,
            // hence the clamp: total 0 and cur 3 give Maximum 1 and Value 1.
            progress.Maximum = Math.Max(total, 1);
            progress.Value = Math.Max(0, Math.Min(cur, progress.Maximum));
            lblDetails.Text = "Log " + status.current_log_num + " of " + status.num_logs
                + ", files " + status.num_files_retrieved + "/" + status.num_files_total
                + ", " + LogRetrievalManager.current_bytes_transferred + " B, "
                + status.transfer_speed.ToString("0.0") + " kB/s, "
                + status.seconds_remaining.ToString("0") + " s remaining";
            // This completes a deferred close: aborted is now true, so OnFormClosing lets this
            // Close through.
            if (close_requested && LogRetrievalManager.aborted)
                this.Close();
        }
    }
}
