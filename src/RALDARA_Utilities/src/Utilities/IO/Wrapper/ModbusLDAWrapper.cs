using System;
using System.IO;

namespace RALDARA.Utilities.IO.Wrapper
{
	/// <summary>
	/// The file interface of a meter over Modbus "Large Data Access" (function 0x45), as di_Modbus
	/// and fi_Modbus use it.  It speaks only through the Modbus object it is given, so the same code
	/// runs over ModbusTCP, ModbusRTU and ModbusASCII.
	///
	/// Protocol choices (the Modbus classes leave them open):
	///  - Logon: SEND_USERNAME (11), then SEND_PASSWORD (12), each an LDAWrite of the plain ASCII
	///    bytes (no terminator, no XOR); the password is answered User_Logged_On (0x109), or
	///    Not_Authorized (0xFF) when the user or the password is wrong.
	///  - Open: READ_FILE (37) by LDAWrite with the remote name as given (ASCII, backslashes); the
	///    reply is OK (0xAA) with the file size as user data (4 bytes, big-endian), or
	///    File_Or_Dir_Does_Not_Exi (0x111).
	///  - Blocks: READ_FILE (37) by LDARead, sub-command = block index from 0, Continuation from the
	///    second block on.  Each reply is OK with one block (UDL = its length); the meter chooses the
	///    block size and sets LastBlock (0x40000000) on the last one.  The wrapper reads until it has
	///    the size announced at open.  Any other status (In_Process included) or an empty block fails
	///    the download; fi_Modbus then runs it again from the open.
	///  - CLOSE_FILE (40) after every download, complete or not.  CLOSE_FILE and ABORT_TRANSMISSION (5)
	///    are answered OK even with nothing open; LOG_OFF (13) is answered User_Logged_Off (0x10A).
	///  - \\modbusmap\4x\start\count names are holding registers (count in registers, 2 bytes each,
	///    start and count hex with 0x or decimal), read with function 3 in requests of at most 125.
	/// </summary>
	public class ModbusLDAWrapper : FileInterfaceWrapper
	{
		public const int MAX_REGISTERS_PER_READ = 125;

		public Modbus mb;
		public RALDARA.Utilities.IO.Status.StatusMonitor monitor;

		#region called by di_Modbus and fi_Modbus

		public override int Logon()
		{
			int ret = _write((int)Modbus.LDACOMMANDS.SEND_USERNAME, util.toArr(User));
			if (ret != 1) return ret;
			ret = _write((int)Modbus.LDACOMMANDS.SEND_PASSWORD, util.toArr(Password));
			if (ret != 1) return ret;
			// The transport can succeed while the meter refuses the logon; a wrong user or
			// password answers Not_Authorized.
			if (mb.LDA_StatusCode != (uint)Modbus.LDASTATUS.User_Logged_On)
				return ErrorLog.report(ERROR_CODES.CONNECTION_LOGIN_FAILED, "Logon refused, LDA status " + _status_str());
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int Logoff()
		{
			int ret = _write((int)Modbus.LDACOMMANDS.LOG_OFF, null);
			if (ret != 1) return ret;
			// OK is accepted as well as User_Logged_Off.
			if (mb.LDA_StatusCode != (uint)Modbus.LDASTATUS.User_Logged_Off && mb.LDA_StatusCode != (uint)Modbus.LDASTATUS.OK)
				return ErrorLog.report(ERROR_CODES.COMMAND_REJECTED, "Logoff refused, LDA status " + _status_str());
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Reads RemoteFile from the meter and writes it whole to LocalFile (closed on return).
		/// </summary>
		/// <returns>1 on success.</returns>
		public override int Download()
		{
			byte[] data;
			int ret;
			// The prefix match is case-sensitive; every other name goes to the LDA file read.
			if (RemoteFile.StartsWith("\\\\modbusmap")) ret = _read_registers(RemoteFile, out data);
			else ret = _read_file(RemoteFile, out data);
			if (ret != 1) return ret;

			try
			{
				// Reached only after all the data has arrived, so a failed download never writes
				// LocalFile.
				File.WriteAllBytes(LocalFile, data);
			}
			catch (Exception e)
			{
				return ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, "'" + LocalFile + "': " + e.Message);
			}
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int Close()
		{
			return _write((int)Modbus.LDACOMMANDS.CLOSE_FILE, null);
		}

		public override string Close(out int err)
		{
			err = Close();
			// The status comes from the CLOSE_FILE reply, so it is read after the write.
			return _status_str();
		}

		public override int AbortTransmission()
		{
			return _write((int)Modbus.LDACOMMANDS.ABORT_TRANSMISSION, null);
		}

		public override string AbortTransmission(out int err)
		{
			err = AbortTransmission();
			return _status_str();
		}

		#endregion

		#region not used by the program

		public override int ChangeDirectory(string dirName) { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int DeleteFile() { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int Download(int sequenceNumber, Modbus.LDA_Flags flags, out byte[] rxData) { rxData = null; return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int GetFileDetails(out string strDetails) { strDetails = null; return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int GetFileChecksum(out string strDetails, out uint checksum) { strDetails = null; checksum = 0; return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override string[] ListDirectory() { ErrorLog.report(ERROR_CODES.UNDEFINED); return null; }
		public override string[] GetFiles() { ErrorLog.report(ERROR_CODES.UNDEFINED); return null; }
		public override int GetFilenamesAndSizes(out string[] filenames, out uint[] fileSizes) { filenames = null; fileSizes = null; return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int MakeDirectory(string newDir) { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int RemoveDirectory(string dirName) { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int RenameFile(string newName, bool directory) { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int Upload() { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int Upload(int sequenceNumber, Modbus.LDA_Flags flags, int fileSize, byte[] uData, out byte[] rxData) { rxData = null; return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int GetSecurityStatus() { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override string GetSecurityStatus(out int err) { err = ErrorLog.report(ERROR_CODES.UNDEFINED); return null; }
		public override int WriteDataFile(string fileName, byte[] Data) { return ErrorLog.report(ERROR_CODES.UNDEFINED); }
		public override int ReadFile(string fileName, out byte[] Data) { Data = null; return ErrorLog.report(ERROR_CODES.UNDEFINED); }

		#endregion

		#region internals

		/// <summary>
		/// Opens the file on the meter, reads it block by block and closes it.
		/// </summary>
		protected int _read_file(string name, out byte[] data)
		{
			data = null;
			int ret = _write((int)Modbus.LDACOMMANDS.READ_FILE, util.toArr(name));
			if (ret != 1) return ret;
			if (mb.LDA_StatusCode == (uint)Modbus.LDASTATUS.File_Or_Dir_Does_Not_Exi)
				return ErrorLog.report(ERROR_CODES.FILE_NOT_FOUND, "'" + name + "' is not on the meter.");
			// Both the reply buffer and the user data length must hold the 4 size bytes before
			// they are read.
			if (mb.LDA_StatusCode != (uint)Modbus.LDASTATUS.OK || _rx == null || _rx.Length < 4 || mb.LDA_UserDataLength < 4)
			{
				// The meter answers CLOSE_FILE OK even with nothing open, so closing here is
				// harmless when the open failed.
				Close();
				return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, "'" + name + "', LDA status " + _status_str());
			}

			// The size is the first four bytes of the open reply, big-endian: 00 00 10 00 gives
			// 4096.
			int total = (int)util.ToUInt32(_rx, 0, true);
			byte[] buf = new byte[total];
			int received = 0;
			// The loop ends exactly at received == total, so a size of 0 reads no blocks and
			// writes an empty local file.
			for (int block = 0; received < total; block++)
			{
				byte[] rx;
				// The sub-command is the block index, and Continuation is set only from the second
				// block on.
				Modbus.COMMERRORS ce = mb.LDARead((int)Modbus.LDACOMMANDS.READ_FILE, block, block > 0, false, out rx);
				int n = (int)mb.LDA_UserDataLength;
				// n <= 0 stops a block that would never advance the loop, and received + n > total
				// keeps Array.Copy inside buf when the meter sends more than it announced.
				if (ce != Modbus.COMMERRORS.OK || mb.LDA_StatusCode != (uint)Modbus.LDASTATUS.OK
					|| rx == null || n <= 0 || n > rx.Length || received + n > total)
				{
					// Close first so the meter's file is not left open before fi_Modbus retries
					// from the open.
					Close();
					if (ce != Modbus.COMMERRORS.OK) return ErrorLog.report(Modbus.COMMERRORS_to_ERROR_CODES(ce), "'" + name + "' block " + block + ": " + ce);
					return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, "'" + name + "' block " + block + ", LDA status " + _status_str());
				}
				Array.Copy(rx, 0, buf, received, n);
				received += n;
				_post_DataArrived(buf, received - n, received, total);
				_update_progress(name, received, total);
			}

			Close();
			data = buf;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Reads the holding registers of a \\modbusmap\4x\start\count name.
		/// </summary>
		protected int _read_registers(string name, out byte[] data)
		{
			data = null;
			string[] arr = name.Split('\\');
			int start;
			int count;
			// "\\modbusmap\4x\0x10\8" splits into "", "", "modbusmap", "4x", "0x10", "8", hence
			// exactly 6 parts; start and count must each parse as a non-negative number.
			if (arr.Length != 6 || arr[3].ToLower() != "4x" || !_parse_number(arr[4], out start) || !_parse_number(arr[5], out count))
				return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, "Not a holding register range: '" + name + "'.");

			// Two bytes per register; for count 300 the loop sends requests of 125, 125 and 50
			// registers into 600 bytes.
			byte[] buf = new byte[count * 2];
			int done = 0;
			while (done < count)
			{
				int n = Math.Min(count - done, MAX_REGISTERS_PER_READ);
				byte[] rx;
				Modbus.COMMERRORS ce = mb.ReadHoldingRegisters(start + done, n, out rx);
				// A reply needs 3 header bytes plus 2 per register requested; n = 125 needs 253
				// bytes.
				if (ce != Modbus.COMMERRORS.OK || rx == null || rx.Length < 3 + n * 2)
				{
					ERROR_CODES err = Modbus.COMMERRORS_to_ERROR_CODES(ce);
					// A reply that is too short comes with ce OK, whose mapping would otherwise
					// report success.
					if (err == ERROR_CODES.SUCCESS) err = ERROR_CODES.UNABLE_TO_READ_FILE;
					return ErrorLog.report(err, "'" + name + "' registers " + (start + done) + "+" + n + ": " + ce);
				}
				/* the reply: address, function, byte count, then the registers */
				Array.Copy(rx, 3, buf, done * 2, n * 2);
				done += n;
				_post_DataArrived(buf, (done - n) * 2, done * 2, buf.Length);
				_update_progress(name, done * 2, buf.Length);
			}
			data = buf;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// LDAWrite of a command with data (or none); the reply is kept in _rx, its status in mb.LDA_StatusCode.
		/// </summary>
		protected int _write(int command, byte[] data)
		{
			// Cleared first so a failed or skipped write never leaves the previous command's reply
			// in _rx.
			_rx = null;
			if (mb == null) return ErrorLog.report(ERROR_CODES.NULL_OBJECT);
			Modbus.COMMERRORS ce = mb.LDAWrite(command, 0, 0, new Modbus.LDA_Flags(), data, out _rx);
			if (ce != Modbus.COMMERRORS.OK)
				return ErrorLog.report(Modbus.COMMERRORS_to_ERROR_CODES(ce), "LDA command " + command + ": " + ce);
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		protected string _status_str()
		{
			if (mb == null) return "";
			return ((Modbus.LDASTATUS)mb.LDA_StatusCode).ToString();
		}

		protected void _update_progress(string name, int received, int total)
		{
			if (monitor == null || monitor.UpdateProgress == null) return;
			// A total of 0 counts as 100 percent instead of dividing by zero.
			monitor.UpdateProgress("Reading '" + name + "'", total > 0 ? received * 100.0 / total : 100.0);
		}

		protected static bool _parse_number(string str, out int val)
		{
			val = 0;
			try
			{
				// Overflow and bad digits throw and are caught, so the name is rejected instead of
				// the download failing with an exception.
				if (str.StartsWith("0x") || str.StartsWith("0X")) val = Convert.ToInt32(str.Substring(2), 16);
				else val = int.Parse(str);
			}
			catch (Exception)
			{
				return false;
			}
			// Negative values are rejected, since int.Parse accepts a leading minus sign.
			return val >= 0;
		}

		protected byte[] _rx;

		#endregion
	}
}
