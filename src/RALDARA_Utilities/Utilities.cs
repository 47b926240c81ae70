using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;


using RALDARA.Utilities.Conversion;


namespace RALDARA.Utilities
{
	//---------------------------------------------------------------------
	/// <summary>
	/// RegistryLocation is meant to look somewhat like a path, but it is a wrapper around
	/// the microsoft registry routines to make them easier to use.
	/// </summary>
	public class RegistryLocation
	{
		protected Microsoft.Win32.RegistryKey _root_node;
		/// <summary>
		/// Because the .NET registry classes don't like there being
		/// a leading forward slash contained in the path provided,
		/// we must store that differently
		/// </summary>
		protected Microsoft.Win32.RegistryKey _loc_node;
		public const string ROOT_LOCAL_MACHINE = "[HKLM]";
		public const string ROOT_CURRENT_USER = "[HKCU]";

		/// <summary>
		/// Location as a string
		/// Not including a leading slash was the result of a constraint
		/// placed displeased .NET library on the matter when this practice
		/// wasn't followed previously.  Note the use of an accessor method
		/// is to strip off the leading root node identification
		/// </summary>
		public string location
		{
			get
			{
				if( _loc_node != null )
				{
					// Name is the full path including the hive, e.g.
					// "HKEY_LOCAL_MACHINE\Software\App". Dropping the root name and its backslash
					// leaves "Software\App". A name no longer than that keeps its full form.
					string result = _loc_node.Name;
					string root = _root_node.Name;

					if( root.Length+1 < result.Length )
						result = result.Substring( root.Length + 1 );
					return result;
				}
				else
					return "";
			}
			set
			{
				// Opens the key read-only. A missing key leaves _loc_node null, which the
				// operations treat as no location.
				_loc_node = _root_node.OpenSubKey( value );
			}
		}

		
		protected string _app_root;
		protected bool _require_write_access;
		public string app_root
		{
			get
			{
				return _app_root;
			}
			set
			{
				_app_root = value;

				// An empty name keeps the previous _loc_node. A failed open is logged and also
				// keeps it.
				if( _app_root != "" )
				{
					try
					{
						// Uses the write flag as it stands at this moment. The constructors set
						// app_root before _require_write_access, so this open runs with the flag
						// still false. SetValue, DeleteValue and DeleteNode reopen subkeys with
						// write access themselves.
						_loc_node = _root_node.OpenSubKey( @"Software\"+_app_root, _require_write_access );
					}
					catch( Exception e )
					{
						RALDARA.Utilities.ErrorLog.append( "Failed to open app root '"+_app_root+"': "+e.ToString() );
					}
				}
			}
		}

		public string Root
		{
			get
			{
				if( _root_node == Microsoft.Win32.Registry.LocalMachine )
				{
					return RegistryLocation.ROOT_LOCAL_MACHINE;
				}
				else if( _root_node == Microsoft.Win32.Registry.CurrentUser )
				{
					return RegistryLocation.ROOT_CURRENT_USER;
				}
				return "";
			}
			set
			{
				// Any other string leaves the root unchanged.
				switch( value )
				{
					case ROOT_LOCAL_MACHINE:
						_root_node = Microsoft.Win32.Registry.LocalMachine;
						break;
					case ROOT_CURRENT_USER:
						_root_node = Microsoft.Win32.Registry.CurrentUser;
						break;
				}
			}
		}

		public RegistryLocation()
		{
			_root_node = Microsoft.Win32.Registry.LocalMachine;
			app_root = System.Windows.Forms.Application.ProductName;
			_require_write_access = true;
		}

		public RegistryLocation( bool writeable ) : this(  )
		{
			_require_write_access = writeable;
		}
		
		// CREATION_ROUTINES
		//------------------

		protected Microsoft.Win32.RegistryKey _create_node( string subkey )
		{
			try
			{
				// CreateSubKey opens an existing key or creates it. Any exception becomes null.
				Microsoft.Win32.RegistryKey result = _root_node.CreateSubKey( subkey );
				return result;
			}
			catch( Exception )
			{
				return null;
			}
		}


		protected Microsoft.Win32.RegistryKey _create_sub_node( string subkey )
		{
			return _create_node( this.location+'\\'+subkey );
		}
		
		protected int _create_app_root()
		{
			// Returns 1 on success, -1 when no app root is set, and -2 when creation fails.
			if( _app_root == "" )
				return -1;		//bad parameter

			_loc_node = _create_node( @"Software\"+_app_root );
 			if( _loc_node != null )
				return 1;		//success

			return -2;			//could not create
		}

		//  OPERATIONS
		//------------

		/// <summary>
		/// Get the value from a certain key name as a string
		/// </summary>
		/// <param name="key">Registry key name as a string</param>
		/// <param name="default_str">default string value to be returned if no key is found</param>
		public string GetValue( string node, string key, string default_str )
		{
			if( _loc_node == null )
			{
				return default_str;
			}

			Microsoft.Win32.RegistryKey node_reg = _loc_node.OpenSubKey( node );

			if( node_reg == null )
			{
				return default_str;
			}

			// Non-string values come back in their ToString form.
			string result = node_reg.GetValue( key, default_str ).ToString();
			return result;
		}

		/// <summary>
		/// Sets a key name to a string value
		/// </summary>
		public int SetValue( string node, string key, string val )
		{
			if( _loc_node == null )
			{
				// Writing creates the app root on demand, whereas reads fall back to the default.
				if( _create_app_root(  ) > 0 )
				{
				}
				else
				{
					return ErrorLog.report( ERROR_CODES.NULL_OBJECT, 1, "Unable to create root location: '"+_app_root+"'." );
				}
			}

			Microsoft.Win32.RegistryKey node_reg = _loc_node.OpenSubKey( node, true );

			if( node_reg == null )
			{
				node_reg = _create_sub_node( node );
				if( node_reg == null )
				{
					return ErrorLog.report( ERROR_CODES.CREATE_OBJECT_FAILED, 2, "Unable to create node: '"+node+"'." );
				}
			}

			try
			{
				node_reg.SetValue( key, val );
				return ErrorLog.report( ERROR_CODES.SUCCESS );
			}
			catch( Exception )
			{
				return ErrorLog.report( ERROR_CODES.COMMAND_FAILED, 3, "Unable to set key: '"+key+"'." );
			}
		}

		public int SetValue( string nodekey, string val )
		{
			string node = "";
			string key = nodekey;
			int last_slash = nodekey.LastIndexOf( '\\' );

			// Splits at the last backslash, so "Display\Width" gives node "Display" and key
			// "Width". A name with no backslash, or whose only backslash is first, stays whole as
			// the key under node "".
			if( last_slash > 0 )
			{
				node = nodekey.Substring( 0, last_slash );
				key = nodekey.Substring( last_slash+1 );
			}

			int result = this.SetValue( node, key, val );

			return result;
		}


		public int DeleteValue( string node, string key )
		{
			ERROR_CODES result = ERROR_CODES.INCOMPLETE;

			if( _loc_node == null )
			{
				result = ERROR_CODES.INTERNAL_OBJECT_NULL;
			}
			else
			{
				Microsoft.Win32.RegistryKey node_reg = _loc_node.OpenSubKey( node, true );

				if( node_reg == null )
				{
					result = ERROR_CODES.NOT_FOUND;
				}
				else
				{
					node_reg.DeleteValue( key );
					result = ERROR_CODES.SUCCESS;
				}
			}

			return (int)result;
		}

		public int DeleteNode( string node, string key )
		{
			ERROR_CODES result = ERROR_CODES.INCOMPLETE;

			if( _loc_node == null )
			{
				result = ERROR_CODES.INTERNAL_OBJECT_NULL;
			}
			else
			{
				// This read-only open only tests that the node exists. The deletion needs a
				// second, writable handle.
				Microsoft.Win32.RegistryKey node_reg = _loc_node.OpenSubKey( node );

				if( node_reg == null )
				{
					result = ERROR_CODES.NOT_FOUND;
				}
				else
				{
					try
					{
						// Removes the subkey key and everything below it from inside node.
						_loc_node.OpenSubKey( node, true ).DeleteSubKeyTree( key );
						result = ERROR_CODES.SUCCESS;
					}
					catch( System.UnauthorizedAccessException )
					{
						result = ERROR_CODES.SECURITY_NOT_ALLOWED;
					}
					catch( System.Security.SecurityException )
					{
						result = ERROR_CODES.SECURITY_NOT_ALLOWED;
					}
					catch( ArgumentException )
					{
						result = ERROR_CODES.INVALID_PARAMETER;
					}
				}
			}

			return (int)result;
		}

		/// <summary>
		/// Look in a registry location, get all the values in that location and its sub-locations
		/// Provide the node as the location starting with the application root
		/// </summary>
		public SortedList<string, string> GetValues( string node )
		{
			SortedList<string, string> sl = new SortedList<string, string>();
			string[] sub_values = this.GetSubValues( node );
			if( sub_values != null )
			{
				for( int i = 0; i < sub_values.Length; i++ )
				{
					//create the node with a preceeding backslash, if there is a node requested
					string str_nd = (node != null && node != "" ) ? node+@"\"+sub_values[i] : sub_values[i];
					string str_val = this.GetValue( node, sub_values[i], "" );
					sl.Add( str_nd, str_val );
				}
			}

			string[] sub_nodes = this.GetSubNodes( node );
			if( sub_nodes != null )
			{
				for( int i = 0; i < sub_nodes.Length; i++ )
				{
					//create the node with a preceeding backslash, if there is a node requested
					string str_nd = (node != null && node != "" ) ? node+@"\"+sub_nodes[i] : sub_nodes[i];
					// Recurses depth-first through every subnode with no depth limit.
					SortedList<string, string> sub_sl = this.GetValues( str_nd );
					for( int j = 0; j < sub_sl.Count; j++ )
						sl.Add( sub_sl.Keys[j], sub_sl.Values[j] );
				}
			}

			return sl;
		}


		public int SetValues( string node, SortedList<string, string> values )
		{
			int result = 0;
			int last_result = 0;

			for( int i = 0; i < values.Count; i++ )
			{
				//create the node with a preceeding backslash, if there is a node requested
				string str_nd = (node != null && node != "" ) ? node+@"\"+values.Keys[i] : values.Keys[i];
				last_result = this.SetValue( str_nd, values.Values[i] );
				// The return is the bitwise OR of every SetValue code, so it does not say which
				// entry failed.
				result |= last_result;
			}
			return result;
		}

		public string[] GetSubNodes( string node )
		{
			string[] result = null;

			if( _loc_node == null )
			{
			}
			else
			{
				Microsoft.Win32.RegistryKey node_reg;
				// A null or empty node means the app-root key itself. The result is null when
				// there is no app root or the node is missing.
				if( node == null || node == "" )
					node_reg = _loc_node;
				else
					node_reg = _loc_node.OpenSubKey( node );

				if( node_reg != null )
				{
					result = node_reg.GetSubKeyNames(  );
				}
			}

			return result;
		}

		public string[] GetSubValues( string node )
		{
			string[] result = null;

			if( _loc_node == null )
			{
			}
			else
			{
				Microsoft.Win32.RegistryKey node_reg;

				// Follows the same rule as GetSubNodes.
				if( node == null || node == "" )
					node_reg = _loc_node;
				else
					node_reg = _loc_node.OpenSubKey( node );

				if( node_reg != null )
				{
					result = node_reg.GetValueNames(  );
				}
			}

			return result;
		}
	}
}
