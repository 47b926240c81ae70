/*
 * Checks what happens at startup and how commands are run. Most tests start the program through
 * ProgramRun and read its error log and return log. The last test instead runs Main inside the
 * test process on an STA thread, while a second thread clicks the window's button once the form
 * has a handle and bytes have been transferred. The test project disables parallel tests, which
 * matters here because that test changes environment variables for the whole process.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALDARA.LogRetrieval;
using RALDARA.LogRetrieval.Utilities;
using Xunit;

namespace LogRetrieval.Tests
{
    public class StartupTests
    {
        [Fact]
        public void WithoutArgumentsTheWindowOpensRunsNothingAndEndsOk()
        {
            using (ProgramRun run = new ProgramRun())
            {
                /* a folder in the error log's place: the log cannot be opened, and the run goes on */
                Directory.CreateDirectory(Path.Combine(run.home, "Meter Data", "LogRetrieval_error_log__" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
                // run_plain with no arguments adds no -retlog, so the return log has to land under
                // HOME's "Meter Data" folder, exactly once.
                Assert.Equal(0, run.run_plain());
                string[] rets = Directory.GetFiles(Path.Combine(run.home, "Meter Data"), "*.ret");
                Assert.Single(rets);
                Assert.StartsWith("MASTER\r\n , Success, OK\r\n", File.ReadAllText(rets[0]));
            }
        }

        [Fact]
        public void ScriptCommandsRunInOrderWithQuotedTokensWhole()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string first = run.path("out dir");
                string second = run.path("second");
                Directory.CreateDirectory(first);
                // The first path is quoted and contains a space. The second is unquoted and
                // follows a tab and several spaces. The script mixes CRLF and LF line endings.
                File.WriteAllText(run.path("script.txt"), "-l \"" + first + "\"\r\n\t-l   " + second + "\n");
                // The first -f names a file that does not exist. The run must still exit with 0
                // and go on to the second script.
                Assert.Equal(0, run.run("-f", run.path("missing.txt"), "-f", run.path("script.txt")));
                string log = run.log;
                int a = log.IndexOf("Local path set to '" + first + "'.");
                // a > 0 both proves the first line was logged and gives a position for the order
                // check below.
                Assert.True(a > 0, log);
                Assert.True(log.IndexOf("Local path set to '" + second + "'.") > a, log);
                Assert.Contains(" , CmdLine, CMD_LOCAL_PATH " + first + "\r\n , CmdLine, CMD_LOCAL_PATH " + second + "\r\n", run.ret);
            }
        }

        [Fact]
        public void ValidatedLocalPathThatIsMissingStopsTheRun()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // With path validation on, a missing local path stops the run before any connect
                // is tried.
                run.setting("Settings", "default_validate_paths", "true");
                Assert.NotEqual(0, run.run("-l", run.path("missing"), "-c", run.path("meter")));
                Assert.Contains("Invalid Local path: '" + run.path("missing") + "'.", run.log);
                Assert.DoesNotContain("Connecting to", run.log);
                Assert.Contains("MASTER\r\n , Success, FAILED_UNKNOWN", run.ret);
            }
        }

        [Fact]
        public void InterfaceOptionsAreAcceptedAndTheRunGoesOn()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // -pr takes two values and -inter takes one. SILENT and FULL log "Not Implemented"
                // failures, yet the later -l still runs and the exit code stays 0.
                Assert.Equal(0, run.run("-minimal", "-silent", "-full", "-pr", "1", "2", "-inter", "?", "-graphical", "-l", run.dir));
                string log = run.log;
                Assert.Contains("Command 'SILENT' Execute failed on step 'Not Implemented': 0", log);
                Assert.Contains("Command 'FULL' Execute failed on step 'Not Implemented': 0", log);
                Assert.Contains("Local path set to '" + run.dir + "'.", log);
                Assert.Contains("MASTER\r\n , Success, OK", run.ret);
            }
        }

        [Fact]
        public void ConnectingToAMissingPathFailsAndStopsTheRun()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // -c comes before -l. The failed connect (-1) keeps -l from running, so the run
                // stops at its first failed command.
                Assert.NotEqual(0, run.run("-c", run.path("no meter"), "-l", run.dir));
                Assert.Contains("Command 'CONNECT' Execute failed on step 'CONNECT': -1", run.log);
                Assert.DoesNotContain("Local path set to", run.log);
                Assert.Contains("MASTER\r\n , Success, FAILED_UNKNOWN", run.ret);
            }
        }

        [Fact]
        public void DoNothingRunsUntilCancelThenEndsAborted()
        {
            // Creates the in-process folder and sets the environment variables only on the first
            // call, before the program's classes are used here.
            string dir = ProgramRun.in_process();
            string ret = Path.Combine(dir, "run.ret");
            string[] args = new string[] { "LogRetrieval.exe", "-do_nothing", "-retlog", ret };

            int result = 0;
            Thread ui = new Thread(delegate()
            {
                GLOBALS.frm_graphical_retrieval = new RALDARA.LogRetrieval.Forms.frmGraphicalRetrieval();
                // Main is not public, so it is found and called through reflection.
                MethodInfo main = typeof(LogParser).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                Thread press = new Thread(delegate()
                {
                    Form form = GLOBALS.frm_graphical_retrieval;
                    // Polls every 50 ms. Clicking before the form has a handle would fail, and
                    // clicking before any bytes move would cancel too early.
                    while (!form.IsHandleCreated || LogRetrievalManager.total_bytes_transferred == 0)
                        Thread.Sleep(50);
                    Button cancel = null;
                    // The last Button among the form's top-level controls is taken to be the
                    // cancel button.
                    foreach (Control c in form.Controls)
                        if (c is Button) cancel = (Button)c;
                    // Invoke runs the click on the form's UI thread.
                    form.Invoke(new MethodInvoker(cancel.PerformClick));
                });
                // As a background thread, it cannot keep the test process alive if it never
                // finishes.
                press.IsBackground = true;
                // Arguments are parsed before Main runs. The first element stands where the
                // program name goes.
                GLOBALS.cmd_line.Parse(args);
                press.Start();
                result = (int)main.Invoke(null, null);
            });
            // The thread runs in a single-threaded apartment, which Windows Forms needs.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Fails if Main has not returned within 60 seconds.
            Assert.True(ui.Join(60000));
            // Runs after the join so the test process's exit code and LogRetrievalManager are put
            // back for later tests in the same process.
            Environment.ExitCode = 0;
            LogRetrievalManager.Resume();
            Assert.Equal((int)ReturnStatus.CODES.ABORTED, result);
            Assert.StartsWith("MASTER\r\n , Success, ABORTED\r\n", File.ReadAllText(ret));
        }
    }
}
