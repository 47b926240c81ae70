using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using RALDARA.LogRetrieval;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogRetrieval.Tests
{
    /// <summary>
    /// Starts the built program as a user does (mono LogRetrieval.exe ...) in a folder of its own:
    /// its own HOME, TEMP and registry (MONO_REGISTRY_PATH).
    /// </summary>
    public class ProgramRun : IDisposable
    {
        public readonly string dir;
        public int exit_code;

        public ProgramRun()
        {
            // One folder per run, holding HOME, TEMP, the registry and all output. Dispose removes
            // it.
            dir = Path.Combine(Path.GetTempPath(), "lr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Directory.CreateDirectory(Path.Combine(dir, "reg"));
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
        }

        public string home { get { return Path.Combine(dir, "home"); } }
        public string ret_file { get { return Path.Combine(dir, "run.ret"); } }
        public string path(string name) { return Path.Combine(dir, name); }

        /// <summary>
        /// Sets a registry value, e.g. setting("Settings", "default_validate_paths", "true").
        /// </summary>
        public void setting(string key, string name, string value)
        {
            // Follows the folder layout of Mono's file-backed registry under MONO_REGISTRY_PATH:
            // one folder per lower-cased key, its values in values.xml.
            string folder = Path.Combine(dir, "reg/LocalMachine/software/ei_software/logretrieval/" + key.ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "values.xml");
            // Appends by removing the closing tag, adding the value and closing again.
            string values = File.Exists(file) ? File.ReadAllText(file).Replace("</values>", "") : "<values>\n";
            File.WriteAllText(file, values + "<value name=\"" + name + "\" type=\"string\">" + value + "</value>\n</values>\n");
        }

        /// <summary>
        /// Runs the program with the arguments and -retlog run.ret; returns its exit code.
        /// </summary>
        public int run(params string[] args)
        {
            // With no arguments -retlog is left off as well, so the program writes its default
            // .ret under HOME.
            return run_plain(args.Length == 0 ? args : concat(args, new string[] { "-retlog", ret_file }));
        }

        public int run_plain(params string[] args)
        {
            // The program is the assembly holding GLOBALS, run under mono with each argument
            // quoted.
            StringBuilder cmd = new StringBuilder("--debug \"" + typeof(GLOBALS).Assembly.Location + "\"");
            foreach (string a in args)
                cmd.Append(" \"" + a + "\"");
            ProcessStartInfo psi = new ProcessStartInfo("mono", cmd.ToString());
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            // Each run gets its own HOME, TEMP and registry, so settings and logs never carry over
            // between runs.
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["TEMP"] = Path.Combine(dir, "tmp");
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            using (Process p = Process.Start(psi))
            {
                // 180000 ms is three minutes. A hung program is killed and the test fails.
                if (!p.WaitForExit(180000))
                {
                    p.Kill();
                    throw new TimeoutException("LogRetrieval did not end: " + cmd);
                }
                exit_code = p.ExitCode;
            }
            return exit_code;
        }

        public string ret
        {
            // Empty when the program wrote no ret file.
            get { return File.Exists(ret_file) ? File.ReadAllText(ret_file) : ""; }
        }

        /// <summary>
        /// The error log, which gets a copy of every line the window shows.
        /// </summary>
        public string log
        {
            get
            {
                StringBuilder all = new StringBuilder();
                // Searched in all subfolders, since the log may land under HOME's Meter Data. A
                // run across midnight writes two dated files, and both are joined.
                foreach (string f in Directory.GetFiles(dir, "LogRetrieval_error_log__*.txt", SearchOption.AllDirectories))
                    all.Append(File.ReadAllText(f));
                return all.ToString();
            }
        }

        static string in_process_dir;

        /// <summary>
        /// Points the test process's own settings (registry, HOME, TEMP) at a folder of its own, once,
        /// before the program's classes are first used in this process.
        /// </summary>
        public static string in_process()
        {
            // Set only once per process, and never reset. Later calls return the same folder.
            if (in_process_dir == null)
            {
                in_process_dir = Path.Combine(Path.GetTempPath(), "lr_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(in_process_dir);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(in_process_dir, "reg"));
                Environment.SetEnvironmentVariable("HOME", in_process_dir);
                Environment.SetEnvironmentVariable("TEMP", in_process_dir);
            }
            return in_process_dir;
        }

        static string[] concat(string[] a, string[] b)
        {
            string[] r = new string[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        public void Dispose()
        {
            try
            {
                // A folder that cannot be removed does not fail the test.
                Directory.Delete(dir, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
