/*
 * Runs the log retrieval program. It initialises settings, stamps the error log with a time
 * separator and runs a file check. It then parses the command line into GLOBALS.cmd_line and
 * records the command line, process ID and start time in the master log's return status. It shows
 * the graphical retrieval form unless the interface level is NONE; on an exception it aborts the
 * command line and the retrieval manager and shows the exception text. Finally it times the run,
 * releases settings and exits with the code from ReturnStatus.ControlledExit.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

namespace RALDARA.LogRetrieval
{
  /// <summary>
  /// Entry point of the log retrieval program.
  /// </summary>
  public class LogParser
  {
    /// <summary>
    /// Returns true when SysUtil finds the named assembly. Otherwise it appends the name to the
    /// caller's list and returns false, so one list can collect every missing name across several
    /// checks.
    /// </summary>
    private static bool	check_assembly(string str, ArrayList list)
    	{
    		if ( RALDARA.Utilities.SysUtil.check_for_assembly(str) )
    			return true;
    		list.Add(str);
    		return false;
    	}
    private static bool check_files()
    	{
    		bool status = true;
    		ArrayList list = new ArrayList();

        // When the check fails, every name collected in the list is joined into one error-log
        // message, one quoted name per line.
        if ( status == false)
        	{
        		string msg = "The following files were not found:\n";
        		for ( int c=0; c<list.Count; c++)
        			msg += "'" + (string)list[c] + "'\n";
        		RALDARA.Utilities.ErrorLog.append(msg);
        	}
        return status;
      
    	}

    [STAThread]
    static int Main()
    {
      Utilities.Settings.Init();

      RALDARA.Utilities.ErrorLog.append("-----------------------------------[" + System.DateTime.Now.ToString("HH:mm:ss") + "]-----------------------------------");

      //	Check for the proper DLL's 
      if ( check_files() == false)
      {
        RALDARA.Utilities.ErrorLog.append("File Check failed.  Exiting program.");
        System.Windows.Forms.MessageBox.Show("File Check failed.  Exiting program.");
        return -1;
      }
      int	default_window_height = Utilities.Settings.default_window_height;

      string[] cmdline = System.Environment.GetCommandLineArgs();

      RALDARA.Utilities.MsgLog.report("Command line arguments:  " + RALDARA.Utilities.StringUtils.Concatinate(cmdline, " "), RALDARA.Utilities.MsgLog.InfoType.CHAN_INFO);
      GLOBALS.cmd_line.Parse(cmdline);

      Utilities.ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.CmdLine = GLOBALS.cmd_line;
      Utilities.ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.ProcessID   = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
      Utilities.ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.StartTime   = System.DateTime.Now;

      try 
      { 
        switch(Utilities.Settings.interface_level) 
        { 
          case Utilities.Settings.INTERFACE_LEVEL.NONE:              break; 
          case Utilities.Settings.INTERFACE_LEVEL.MINIMAL_GRAPHICAL:  System.Windows.Forms.Application.Run(GLOBALS.frm_graphical_retrieval);  break;
          default:                        System.Windows.Forms.Application.Run(GLOBALS.frm_graphical_retrieval);   break; 
        } 
      } 
      catch (System.Exception e) 
      { 
        GLOBALS.cmd_line.Abort();
        Utilities.LogRetrievalManager.Abort();
        string strTemp = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion;
        System.Windows.Forms.MessageBox.Show(e.ToString(), strTemp);
      } 

      // Elapsed time since StartTime was set before the interface ran; for example, a start at
      // 10:00:00 and an end at 10:02:30 gives 2 minutes 30 seconds.
      Utilities.ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.RetrievalTime	= System.DateTime.Now - Utilities.ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.StartTime;

      Utilities.Settings.uninit();
      System.GC.Collect();

      return Utilities.ReturnStatus.ControlledExit();
    }
  }
}
