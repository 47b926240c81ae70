using System.IO;
using Xunit;

namespace LogRetrieval.Tests
{
    /// <summary>
    /// The program, started as a user does, retrieving over Modbus from the meter stand-in
    /// (stubs/ModbusMeter) that serves a folder written by stubs/MeterFolder.
    /// </summary>
    public class ModbusRetrievalTests
    {
        static string location(StandIn meter, string framing)
        {
            return "mftn://127.0.0.1:" + meter.port + ",1," + framing + "/";
        }

        static string csv(string out_dir, string log)
        {
            return File.ReadAllText(Meter.files(out_dir, log, "csv")[0]);
        }

        [Fact]
        public void TcpRetrievalGivesTheRecordsOfTheFolderAndLogsEachFrame()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string folder = Meter.make(run.dir);
                Directory.CreateDirectory(run.path("direct"));
                // The direct run reads the folder with -c and gives the reference output. Its
                // run.ret is kept before ret_file is deleted, so the Modbus run starts a fresh
                // result file.
                Assert.Equal(0, run.run("-l", run.path("direct"), "-c", folder, "-r", "ALL_LOGS"));
                string direct = run.ret;

                // Setting comm_logging_dir makes the Modbus run write its frames into the comm
                // folder, which is read at the end.
                run.setting("Settings", "comm_logging_dir", run.path("comm"));
                Directory.CreateDirectory(run.path("comm"));
                Directory.CreateDirectory(run.path("modbus"));
                File.Delete(run.ret_file);
                using (StandIn meter = new StandIn("TCP", folder))
                {
                    Assert.Equal(0, run.run("-user", ModbusTransferTests.USER, ModbusTransferTests.PASSWORD,
                        "-l", run.path("modbus"), "-c", location(meter, "TCP"), "-r", "ALL_LOGS"));
                }
                foreach (string log in new string[] { "PQ_LOG", "INTERVAL_1", "SYSTEM_EVENT", "LIMIT_LOG", "DIGITAL_INPUT", "DIGITAL_OUTPUT", "EN50160" })
                    Assert.Equal(csv(run.path("direct"), log), csv(run.path("modbus"), log));
                foreach (string log in new string[] { "PQ_LOG", "WAVEFORM", "TRANSIENT", "FLICKER" })
                    Assert.Equal(File.ReadAllBytes(Meter.files(run.path("direct"), log, "dump")[0]), File.ReadAllBytes(Meter.files(run.path("modbus"), log, "dump")[0]));
                // Both runs must report the same number of result lines.
                Assert.Equal(direct.Split('\n').Length, run.ret.Split('\n').Length);

                string[] frames = File.ReadAllLines(Directory.GetFiles(run.path("comm"))[0]);
                // Each pattern must match part of one logged line: the two bracketed numbers and
                // the exact hex of a frame.
                Assert.Contains(frames, l => l.Contains(" <00001> <00000>: 00010000001C0145"));
                Assert.Contains(frames, l => l.Contains(" <00001> <00002>: 01450018"));
            }
        }

        [Theory]
        [InlineData("RTU")]
        [InlineData("ASCII")]
        public void RtuAndAsciiFramingsRetrieveALog(string framing)
        {
            using (ProgramRun run = new ProgramRun())
            using (StandIn meter = new StandIn(framing, Meter.make(run.dir)))
            {
                Assert.Equal(0, run.run("-user", ModbusTransferTests.USER, ModbusTransferTests.PASSWORD,
                    "-l", run.dir, "-c", location(meter, framing), "-r", "PQ_LOG"));
                // The third PQ_LOG record must come through under both RTU and ASCII framing, and
                // the result must report success.
                Assert.Contains(" , 2, 2026/01/02 03:04:07.000000, ", csv(run.dir, "PQ_LOG"));
                Assert.Contains("PQ_LOG\r\n , Success, OK\r\n", run.ret);
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            using (ProgramRun run = new ProgramRun())
            using (StandIn meter = new StandIn("TCP", Meter.make(run.dir)))
            {
                // A wrong password fails the run at login, before any query. The result still
                // lists MASTER with FAILED_UNKNOWN.
                Assert.NotEqual(0, run.run("-user", ModbusTransferTests.USER, "wrong", "-l", run.dir, "-c", location(meter, "TCP"), "-r"));
                Assert.Contains("CONNECTION_LOGIN_FAILED", run.log);
                Assert.DoesNotContain("Querying", run.log);
                Assert.Contains("MASTER\r\n , Success, FAILED_UNKNOWN", run.ret);
            }
        }

        [Fact]
        public void ASerialLocationOpensThePortWithTheSettingsItNames()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // The COM3 location names 9600 baud, 7 data bits, even parity and 2 stop bits, and
                // the log shows them in the lowercase open string. Because that open fails, the
                // run stops and COM4 is never tried.
                Assert.NotEqual(0, run.run("-c", "mfts://COM3:9600,7,e,2,5,ASCII/", "-c", "mfts://COM4/"));
                Assert.Contains("Open('com3,9600,7,e,2') failed", run.log);
                Assert.DoesNotContain("com4", run.log);
            }
        }
    }
}
