/*
 * Runs the log retrieval program end to end against meter folders built on disk, then checks its
 * exit code, its log text and the result text (run.ret), the CSV, .nbl and master files it writes.
 * Each test creates a ProgramRun, which the using block disposes. Most tests fill it through
 * Meter.make, and some edit that meter's files or the run's settings before calling run.run with
 * command-line flags. Result sections are matched as exact "\r\n"-joined lines, so line endings
 * and the leading " , " of each row matter.
 */
using System;
using System.IO;
using Xunit;

namespace LogRetrieval.Tests
{
    public class RetrievalTests
    {
        /// <summary>
        /// Byte length of each .nbl file ahead of its records; tests add record sizes to it, so 624
        /// + 32784 = 33408 is the base of every expected length.
        /// </summary>
        const long NBL_START = 624 + 32784;

        [Fact]
        public void ConnectReadsTheMeterAndWritesTheMasterLog()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string meter = Meter.make(run.dir);
                // Connecting with no retrieval command must still succeed and write the master
                // .dml file at the fixed length checked next.
                Assert.Equal(0, run.run("-l", run.dir, "-c", meter));
                Assert.Equal(16412, new FileInfo(run.path(Meter.ROOT + "/" + Meter.ROOT + ".dml")).Length);
            }
        }

        [Fact]
        public void AnEmptyFolderIsRefused()
        {
            using (ProgramRun run = new ProgramRun())
            {
                Directory.CreateDirectory(run.path("empty"));
                // A bare "-r" against a folder with no meter files must give a nonzero exit code.
                // The absent "Querying log" line shows the run stopped before any log was queried.
                Assert.NotEqual(0, run.run("-l", run.dir, "-c", run.path("empty"), "-r"));
                Assert.Contains("Unable to retrieve MeterID.bin.", run.log);
                Assert.DoesNotContain("Querying log", run.log);
                Assert.Contains("MASTER\r\n , Success, FAILED_UNKNOWN", run.ret);
            }
        }

        [Fact]
        public void RetrieveAllLogsExportsTheMetersValues()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string meter = Meter.make(run.dir);
                Assert.Equal(0, run.run("-l", run.dir, "-c", meter, "-r", "ALL_LOGS", "-r", "SYSTEM_EVENT"));

                string pq = File.ReadAllText(Meter.files(run.dir, "PQ_LOG", "csv")[0]);
                Assert.Contains(" , 1, 2026/01/02 03:04:06.240000, ", pq);
                Assert.Contains("121.25", pq);
                /* each value of a PQ row stands under its own heading */
                string[] rows = pq.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // The heading row's fields keep their leading space, so the lookup needs "
                // RMS[0]". The same column index is then read from the first data row and trimmed.
                Assert.Equal("120.50", rows[1].Split(',')[Array.IndexOf(rows[0].Split(','), " RMS[0]")].Trim());
                string interval = File.ReadAllText(Meter.files(run.dir, "INTERVAL_1", "csv")[0]);
                Assert.Contains("2026/01/02 03:15:00.000, 44, 55, 66", interval);
                string events = File.ReadAllText(Meter.files(run.dir, "SYSTEM_EVENT", "csv")[0]);
                Assert.Contains("2026/01/02 03:01:00.000, '06010F0000000000, Log Download Event, ", events);
                /* the second query of a log's header finds its folder and adds a row to LogHeader.csv */
                string[] header = File.ReadAllLines(run.path(Meter.ROOT + "/logs/SYSTEM_EVENT/LogHeader.csv"));
                Assert.Single(header);
                Assert.Contains(", 2026/01/02 02:59:00.000, 0, '00000000, 2026/01/02 03:01:00.000, 1, '00000001, 2, 1048576, ", header[0]);

                string[] nbl = Meter.files(run.dir, "PQ_LOG", "nbl");
                // Three records of 128 bytes each: 33408 + 64 + 384 + 16 = 33872 bytes.
                Assert.Equal(NBL_START + 64 + 3 * 128 + 16, new FileInfo(nbl[0]).Length);
                Assert.Equal(File.ReadAllBytes(nbl[0]), File.ReadAllBytes(run.path(Meter.ROOT + "/logs/PQ_LOG/PQ_LOG.nbl")));
                // Both paths get backslashes before the search, so the check passes whichever
                // separator each path uses.
                Assert.Contains(nbl[0].Replace('/', '\\').Substring(1), File.ReadAllText(run.path(Meter.ROOT + "/logs/PQ_LOG/PQ_LOG.mfnbl")).Replace('/', '\\'));

                string ret = run.ret;
                Assert.StartsWith("MASTER\r\n , Success, OK\r\n", ret);
                Assert.Contains(" , CmdLine, CMD_RETRIEVE ALL_LOGS", ret);
                Assert.Contains("PQ_LOG\r\n , Success, OK\r\n", ret);
                Assert.Contains(" , NumRecords, 3\r\n , NumRecords_Success, 3\r\n", ret);
                // A log with nothing in it still reports OK, with a message instead of record
                // counts.
                Assert.Contains("INTERVAL_2\r\n , Success, OK\r\n , Message, No records to retrieve.\r\n", ret);
                Assert.Contains("EN50160\r\n , Success, OK\r\n", ret);
            }
        }

        [Fact]
        public void AnUnknownLogNameFailsItsCommand()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string meter = Meter.make(run.dir);
                Assert.NotEqual(0, run.run("-l", run.dir, "-c", meter, "-r", "NO_SUCH_LOG"));
                Assert.Contains("Command 'RETRIEVE' Execute failed on step 'QUERY_LOG_SETTINGS:UNKNOWN'", run.log);
            }
        }

        [Fact]
        public void PartialRetrievalTakesOnlyTheRecordsAskedFor()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string meter = Meter.make(run.dir);
                // Each "-r" is followed by a log name and two values. The asserted
                // StartRecord/EndRecord pairs show one request continuing from where it asked and
                // another falling back to a full read from record 0.
                Assert.Equal(0, run.run("-l", run.dir, "-c", meter, "-r", "PQ_LOG", "1", "1",
                    "-r", "INTERVAL_1", "2", "2026-01-02T03:15:00", "-r", "SYSTEM_EVENT", "1", "2026-01-02T03:00:00"));
                string ret = run.ret;
                Assert.Contains("PQ_LOG\r\n , Success, OK\r\n , RetrievalTime", ret);
                Assert.Contains(" , StartRecord, 1\r\n , EndRecord, 2\r\n , NumRecords, 1\r\n", ret);
                Assert.Contains("Records Match. Continuing Partial Retrieval", run.log);
                Assert.Contains(" , StartRecord, 2\r\n , EndRecord, 3\r\n , NumRecords, 1\r\n", ret);
                Assert.Contains("Records Don't Match. Retrieving all records", run.log);
                Assert.Contains(" , StartRecord, 0\r\n , EndRecord, 2\r\n , NumRecords, 2\r\n", ret);
            }
        }

        [Fact]
        public void ExportWritesTheRecordsKeptInMemory()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // The setting is written before the run so that records are kept in memory, which
                // the "-e" export then writes out.
                run.setting("Settings", "max_records_stored", "100");
                string meter = Meter.make(run.dir);
                Assert.Equal(0, run.run("-l", run.dir, "-c", meter, "-re", "PQ_LOG", "-e", "PQ_LOG", "CSV", "-re", "LIMIT_LOG", "-re", "DIGITAL_OUTPUT"));

                long size = NBL_START + 64 + 3 * 128 + 16;
                Assert.Equal(size, new FileInfo(run.path(Meter.ROOT + "/logs/PQ_LOG/PQ_LOG.nbl")).Length);
                foreach (string nbl in Meter.files(run.dir, "PQ_LOG", "nbl"))
                    Assert.Equal(size, new FileInfo(nbl).Length);
                // Two timestamped .nbl files must exist for PQ_LOG, each as large as the one in
                // the logs folder.
                Assert.Equal(2, Meter.files(run.dir, "PQ_LOG", "nbl").Length);
                string[] csv = Meter.files(run.dir, "PQ_LOG", "csv");
                Assert.Equal(2, csv.Length);
                string retrieved = File.ReadAllText(csv[0]);
                string exported = File.ReadAllText(csv[1]);
                // The files' order is not fixed, so the texts are swapped when needed: afterwards
                // retrieved holds the CSV that begins with the "PQ Log" heading, and the EndsWith
                // check requires the exported rows to be its tail.
                if (exported.StartsWith("PQ Log"))
                {
                    exported = retrieved;
                    retrieved = File.ReadAllText(csv[1]);
                }
                Assert.Contains(" , 2, 2026/01/02 03:04:07.000000, ", exported);
                Assert.EndsWith(exported, retrieved);

                byte[] limit = File.ReadAllBytes(run.path(Meter.ROOT + "/logs/LIMIT_LOG/LIMIT_LOG.nbl"));
                string text = System.Text.Encoding.ASCII.GetString(limit);
                Assert.Contains("SEQ EVT DE BLOCK", text);
                Assert.Contains("SEQ EVT SS BLOCK", text);
                /* the detail block holds one 64-byte record, the status-summary block one of 16 bytes */
                Assert.Equal(NBL_START + 64 + 64 + 16 + 64 + 16 + 16, new FileInfo(run.path(Meter.ROOT + "/logs/DIGITAL_OUTPUT/DIGITAL_OUTPUT.nbl")).Length);
            }
        }

        [Fact]
        public void RecordErrorsAreCountedAndAMissingDataFileEndsItsLog()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string meter = Meter.make(run.dir);
                // Deleting this data file and cutting four bytes off the next one set up the two
                // failures asserted below.
                File.Delete(Path.Combine(meter, "C/LOGS/00000015.bin"));
                string interval = Path.Combine(meter, "C/LOGS/00000001.bin");
                byte[] data = File.ReadAllBytes(interval);
                Array.Resize(ref data, data.Length - 4);
                File.WriteAllBytes(interval, data);
                /* a one-channel transient record, too small for detail blocks */
                string trans = Path.Combine(meter, "I/trans.bin");
                byte[] head = File.ReadAllBytes(trans);
                head[2] = 0x0D;
                head[3] = 0x60;
                File.WriteAllBytes(trans, head);

                // The exit code is not checked, because failed logs are expected. Every assertion
                // reads the result text.
                run.run("-l", run.dir, "-c", meter, "-r", "ALL_LOGS");
                string ret = run.ret;
                // The truncated file fails its log with one counted record error and no other
                // errors.
                Assert.Contains("INTERVAL_1\r\n , Success, FAILED_ERROR_IN_DATA\r\n , Message, Records found with errors: 1\r\n", ret);
                Assert.Contains("PQ_LOG\r\n , Success, FAILED_UNKNOWN\r\n", ret);
                // The row counts only one retrieved record, which is then counted as an error.
                Assert.Contains(" , NumRecords, 1\r\n , NumRecords_Error, 1\r\n", ret);
                // The patched one-channel transient header must still retrieve as OK.
                Assert.Contains("TRANSIENT\r\n , Success, OK\r\n", ret);
            }
        }
    }
}
