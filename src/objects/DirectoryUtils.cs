/*
 * Creates the directory for a path, first splitting off the file part when includes_filename is
 * set, and returns the directory path.
 */
using System;
using System.IO;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.IO
{
	public class DirectoryUtils
	{
		static public string EnsurePathExists(string filename, bool includes_filename)
		{
			String base_dir_path;
			if(includes_filename)
			{
				String file;
				util.split_filename(filename, out base_dir_path, out file);
			}
			else
			{
				base_dir_path = filename;
			}
			System.IO.Directory.CreateDirectory(base_dir_path);
			return base_dir_path;
		}
	}
}
