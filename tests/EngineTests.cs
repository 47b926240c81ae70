/*
 * Drives LogRetrievalManager calls directly in the test process against a folder written by
 * Meter.make. connect sets up the static state the manager uses: the form, a RichListBox log, and
 * Settings.cur_local_path. It then connects and queries the programmable and meter settings, each
 * expected to return 1. Each test then makes one more manager call and checks the files written or
 * the device's log headers. The title test puts title_bar_type back in finally because Settings is
 * static and shared by later tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RALDARA.Controls;
using RALDARA.LogRetrieval;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using RALDARA.LogRetrieval.Utilities;
using Xunit;

namespace LogRetrieval.Tests
{
    /// <summary>
    /// The engine's public calls that no command reaches, called in this process after a connect.
    /// </summary>
    public class EngineTests
    {
        static string connect(string name)
        {
            string dir = Path.Combine(ProgramRun.in_process(), name);
            Directory.CreateDirectory(dir);
            Form window = GLOBALS.frm_graphical_retrieval;
            Log.list = new RichListBox();
            // Reading Handle forces the list box's window handle to be created before the manager
            // writes to it.
            IntPtr handle = Log.list.Handle;
            LogRetrievalManager.Resume();
            Settings.cur_local_path = dir;
            string meter = Meter.make(dir);
            Assert.Equal(1, LogRetrievalManager.connect(meter));
            Assert.Equal(1, LogRetrievalManager.query_ps());
            Assert.Equal(1, LogRetrievalManager.query_meter_settings());
            return dir;
        }

        [Fact]
        public void ConnectNamesTheWindowAfterTheMeter()
        {
            GLOBALS.frm_graphical_retrieval = new RALDARA.LogRetrieval.Forms.frmGraphicalRetrieval();
            Settings.title_bar_type = Settings.TITLE_BAR_TYPE.DEVICE_NAME;
            try
            {
                connect("title");
            }
            finally
            {
                Settings.title_bar_type = Settings.TITLE_BAR_TYPE.LOG_RETRIEVAL;
            }
            // With DEVICE_NAME, the title is Meter.ROOT, the designation FEEDER_7 joined to the
            // serial 00000A1B2C3D4E5F.
            Assert.Equal(Meter.ROOT, GLOBALS.frm_graphical_retrieval.Text);
        }

        [Fact]
        public void ExportPsWritesTheProgrammableSettings()
        {
            string dir = connect("ps");
            Assert.True(LogRetrievalManager.export_ps(dir, EXPORT_FORMAT.FLAT_FILE) > 0);
            string[] nps = Directory.GetFiles(Path.Combine(dir, Meter.ROOT + "/prog_settings"), "*.nps");
            Assert.Single(nps);
            // The exported .nps must be byte-identical to the meter folder's C/SYSTEM/NX1500.nps.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "meter/C/SYSTEM/NX1500.nps")), File.ReadAllBytes(nps[0]));
        }

        [Fact]
        public void RetrieveExportLogWritesOneCsv()
        {
            string dir = connect("csv");
            Assert.Equal(1, LogRetrievalManager.query_log_settings(LOG_TYPES.PQ_LOG));
            // Records 0 to 2 are the three PQ_LOG lines of Meter.VALUES, so 3 are exported into
            // one CSV. Times appear with six fractional digits, e.g. .120 becomes 05.120000.
            Assert.Equal(3, LogRetrievalManager.retrieve_export_log(dir, LOG_TYPES.PQ_LOG, EXPORT_FORMAT.TEXT_FILE_CSV, 0, 2));
            string[] csv = Directory.GetFiles(Path.Combine(dir, Meter.ROOT + "/logs/PQ_LOG/csv"));
            Assert.Single(csv);
            string text = File.ReadAllText(csv[0]);
            Assert.Contains(" , 0, 2026/01/02 03:04:05.120000, ", text);
            Assert.Contains(" , 2, 2026/01/02 03:04:07.000000, ", text);
        }

        [Fact]
        public void QueryAllLogSettingsReadsEveryLogHeader()
        {
            connect("headers");
            // One header is read per entry of device.logs. PQ_LOG counts three records, and
            // INTERVAL_2 counts none because VALUES gives it no lines.
            Assert.Equal(GLOBALS.device.logs.Length, LogRetrievalManager.query_all_log_settings());
            Assert.Equal(3u, GLOBALS.device.logs[LOG_TYPES.PQ_LOG].header.record_count);
            Assert.Equal(0u, GLOBALS.device.logs[LOG_TYPES.INTERVAL_2].header.record_count);
        }

        [Fact]
        public void DisconnectClosesTheMeter()
        {
            connect("disconnect");
            Assert.Equal(1, LogRetrievalManager.disconnect());
        }
    }
}
