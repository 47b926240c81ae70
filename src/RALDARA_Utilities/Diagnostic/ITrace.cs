namespace RALDARA.Utilities.Diagnostic
{
	/// <summary>
	/// Writes an indented trace of function entries and exits to a text log.
	/// </summary>
	public class TraceLog
	{
		/// <summary>
		/// Trace log level, determine how deep 
		/// Does not output indentation unless implied by
		/// function calls entering and exiting
		/// </summary>
		static int _trace_level = 0;
		static int _trace_count = 0;
		static RALDARA.Utilities.Output.OutputLog log = null;
		
		public static int Open()
		{
			log = new RALDARA.Utilities.Output.Output_TextFile( );
			int result = log.Open(  );

			return result;
		}

		public static int Close()
		{
			if( log != null )
			{
				log.Close(  );
				log = null;
			}
			return 1;
		}


		public static int Enter( string fn_name )
		{
			// The level rises before printing, so a top-level call is indented one step. The count
			// only grows, so each Enter gets a distinct id.
			_trace_level++;
			_trace_count++;
			// Requires Open first, because log is null until then.
			string str = "{" + util.toHex( _trace_count ) + "} " + StringUtils.RepeatStr( "  ", _trace_level ) + fn_name;
			log.Print( str );
			return _trace_count;
		}

		public static int Exit( int call_id, string result )
		{
			string str = "{" + util.toHex( call_id ) + "} " + StringUtils.RepeatStr( "  ", _trace_level ) + "/ " + result;
			log.Print( str );
			// Printing before the decrement gives the exit line the same indent as its matching
			// Enter.
			_trace_level--;
			return _trace_count;
		}

	}
}
