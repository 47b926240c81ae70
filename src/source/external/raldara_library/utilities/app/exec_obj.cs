using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;

using RALDARA.Utilities;
using RALDARA.Utilities.Collections;
using RALDARA.Utilities.Diagnostic;

namespace RALDARA.Utilities.App
{
    public class ExecObj
    {
        #region Members
        Process _proc;
        #endregion

        #region Accessors
        public string ExeName
        {
            get
            {
                return _proc.StartInfo.FileName;
            }
            set
            {
                _proc.StartInfo.FileName = value;
            }
        }
        public string CmdLine
        {
            get
            {
                return _proc.StartInfo.Arguments;
            }
            set
            {
                _proc.StartInfo.Arguments = value;
            }
        }
        public StreamReader Output
        {
            get
            {
                return _proc.StandardOutput;
            }
        }
        public int ExitCode
        {
            get
            {
                if (_proc.HasExited)
                    return _proc.ExitCode;
                else
                    return 0;
            }
        }
        public bool IsRunning
        {
            get
            {
                return !_proc.HasExited;
            }
        }
        #endregion

        #region Constructors
        public ExecObj(string exe, string cmd)
        {
            _proc = new Process();

            ExeName = exe;
            CmdLine = cmd;
        }
        #endregion

        #region Methods
        public void Kill()
        {
            _proc.Kill();
        }

        public bool AllowStdIORedirect = true;
        public bool RequestElevatedPriviledges = false;

        // Execute using default parameters
        public int Execute()
        {// Hide by default
            return Execute(true);
        }

        // Execute with exe hide/no-hide option
        public int Execute(bool hide)
        {
            _proc.StartInfo.CreateNoWindow = hide;
            _proc.StartInfo.WindowStyle = hide ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;

            if (RequestElevatedPriviledges)
            {
                //make sure UAC flows down to child process

                //UAC will automatically start process directly as root if manifest setup to allow it
                //     else UAC will take over and prompt user for elevation
                _proc.StartInfo.Verb = "runas";
                _proc.StartInfo.UseShellExecute = true;
            }

            if (AllowStdIORedirect && !RequestElevatedPriviledges)
            {
                //disable default UI
                _proc.StartInfo.UseShellExecute = false;

                //redirect all output to IO stream to enable this central trapping
                _proc.StartInfo.RedirectStandardOutput = true;
            }

            bool success = false;

            try
            {
                success = _proc.Start();
            }
            catch (Win32Exception ex)
            {
                Console.WriteLine("Failed to start process: " + ex.ToString());

                if (ex.Message.Contains("The system cannot find the file specified"))
                {
                    return ErrorLog.report(ERROR_CODES.FILE_NOT_FOUND, ex.ToString());
                }
                return ErrorLog.report(ERROR_CODES.GENERAL_EXCEPTION, ex.ToString());
            }

            if (success)
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            else
                return ErrorLog.report(ERROR_CODES.FAILED);
        }

        // hide/no-hide option + Environment Variables
        public int Execute(bool hide, RALDARA.Utilities.Collections.StringBag env_vars)
        {
            _proc.StartInfo.CreateNoWindow = hide;
            _proc.StartInfo.WindowStyle = hide ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;

            if (RequestElevatedPriviledges)
            {
                //make sure UAC flows down to child process

                //UAC will automatically start process directly as root if manifest setup to allow it
                //     else UAC will take over and prompt user for elevation
                _proc.StartInfo.Verb = "runas";
                _proc.StartInfo.UseShellExecute = true;
            }

            if (AllowStdIORedirect && !RequestElevatedPriviledges)
            {
                //disable default UI
                _proc.StartInfo.UseShellExecute = false;

                //redirect all output to IO stream to enable this central trapping
                _proc.StartInfo.RedirectStandardOutput = true;
            }

            if (env_vars != null)
            {
                TagValuePair[] tvps = env_vars.ToArray();
                for (int i = 0; i < tvps.Length; i++)
                {
                    _proc.StartInfo.EnvironmentVariables[tvps[i].Tag] = tvps[i].Value;
                }
            }

            bool success = false;

            try
            {
                success = _proc.Start();
            }
            catch (Win32Exception ex)
            {
                Console.WriteLine("Failed to start process: " + ex.ToString());

                if (ex.Message.Contains("The system cannot find the file specified"))
                {
                    return ErrorLog.report(ERROR_CODES.FILE_NOT_FOUND, ex.ToString());
                }
                return ErrorLog.report(ERROR_CODES.GENERAL_EXCEPTION, ex.ToString());
            }

            if (success)
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            else
                return ErrorLog.report(ERROR_CODES.FAILED);
        }
        #endregion
    }

    public class ExecManager
    {
        public const int TIMEOUT_INFINITE = int.MaxValue;

        Hashtable _exec_list;

        // Non-blocking; assumed to want status later; stored in run table
        public ExecObj Execute(string exe, string cmdline)
        {
            ExecObj obj = new ExecObj(exe, cmdline);
            int ret_val = obj.Execute();

            if (ret_val == 1) return obj; // success; return exec handle
            else return null; // error; return null
        }

        // Blocking; no later info needed
        public ExecObj Execute_Blocking(string exe, string cmdline, int wait_time)
        {
            ExecObj obj = new ExecObj(exe, cmdline);
            int ret_val = ExecAndWait(obj, wait_time);

            return obj;
        }

        public int ExecAndWait(ExecObj obj, int wait_time)
        {
            // Blocking; Return when complete
            StopWatch sw = new StopWatch();

            int ret_val = obj.Execute();
            if (ret_val == 1)
            {
                if (obj.AllowStdIORedirect && !obj.RequestElevatedPriviledges)
                    obj.Output.ReadToEndAsync(); // nothing reads the output while waiting; drain it so a full pipe cannot stall the child
                sw.Start();
                while (sw.Elapsed() < (double)wait_time && obj.IsRunning)
                {
                    AppUtil.Wait(1);
                }
                if (obj.IsRunning)
                {
                    obj.Kill();
                    ret_val = -101; // timed out
                }
                else
                {
                    ret_val = obj.ExitCode;
                }
            }// Start worked; wait for to complete
            return ret_val;
        }

        /**
         * Blocking; Blocking; Return when complete
         * 
         * @return = exit code if successful
         *           ERROR_CODES if unsuccessul
         */
        static public int ExecAndWait(string exe, string args, int wait_time, bool kill_on_timeout, bool hide, RALDARA.Utilities.Collections.StringBag env_vars)
        {
            StopWatch sw = new StopWatch();

            ExecObj obj = new ExecObj(exe, args);
            int ret_val = obj.Execute(hide, env_vars);

            if (ret_val == 1)
            {
                obj.Output.ReadToEndAsync(); // nothing reads the output while waiting; drain it so a full pipe cannot stall the child
                sw.Start();
                while (sw.Elapsed() < (double)wait_time && obj.IsRunning)
                {
                    AppUtil.Wait(1);
                }
                if (obj.IsRunning)
                {
                    if (kill_on_timeout) obj.Kill();
                    ret_val = -101; // timed out
                }
                else
                {
                    ret_val = obj.ExitCode;
                }
            }// Start worked; wait for to complete
            return ret_val;
        }

        // Starts the process and returns a reference to it
        static public Process Start(string exe, string args)
        {
            int ret_val = 0;
            Process proc = new Process();

            ProcessStartInfo si = new ProcessStartInfo(exe, args);
            proc.StartInfo = si;

            proc.Start();

            return proc;
        }
    }
}
