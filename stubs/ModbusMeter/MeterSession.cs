/*
 * MeterSession: one connection to the meter stand-in (a device; see ModbusMeter.cs), written from
 * the program's callers (ModbusTCP, ModbusRTU, ModbusASCII, ModbusLDAWrapper) and following the
 * protocol choices at the top of src/RALDARA_Utilities/src/Utilities/IO/Wrapper/ModbusLDAWrapper.cs:
 *
 *   function 3   holding registers from <folder>/modbusmap/4x/<start>/<count> (2 bytes a register,
 *                as stored); at most 125 a request (else exception 3), unknown registers exception 2
 *   0x45 LDA     11 SEND_USERNAME, 12 SEND_PASSWORD (0x109 or 0xFF); 37 READ_FILE with a name opens
 *                (OK + size, 4 bytes big-endian; 0x111 if missing), without one reads block <sub>
 *                (BLOCK_SIZE bytes, LastBlock on the last); 40 CLOSE_FILE, 5 ABORT_TRANSMISSION (OK),
 *                13 LOG_OFF (0x10A); others 0x101.  Files only when logged on (else 0xFF).
 *
 * Remote names (\I\METERID.BIN) map to the folder's sub-folders case-insensitively.
 * Checksums (CRC, LRC) of requests are not checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace RALDARA.Stubs.ModbusMeter
{
	public class MeterSession
	{
		public const int BLOCK_SIZE = 512;
		public const int MAX_REGISTERS = 125;

		const uint OK = 0xAA;
		const uint NOT_AUTHORIZED = 0xFF;
		const uint COMMAND_NOT_SUPPORTED = 0x101;
		const uint USER_LOGGED_ON = 0x109;
		const uint USER_LOGGED_OFF = 0x10A;
		const uint FILE_OR_DIR_DOES_NOT_EXIST = 0x111;
		const uint LAST_BLOCK = 0x40000000;

		TcpClient client;
		NetworkStream stream;
		string framing;
		string folder;
		string user;
		string password;

		string user_sent;
		bool logged_on;
		byte[] open_file;
		byte[] tid;

		public MeterSession(TcpClient client, string framing, string folder, string user, string password)
		{
			this.client = client;
			this.framing = framing;
			this.folder = folder;
			this.user = user;
			this.password = password;
			this.tid = new byte[2];
		}

		public void run()
		{
			try
			{
				stream = client.GetStream();
				while (true)
				{
					byte[] pdu = read_request();
					if (pdu == null) break;
					byte[] reply = answer(pdu);
					if (reply != null) write_reply(reply);
				}
			}
			catch (Exception e)
			{
				/* the connection ends; the meter goes on listening */
				if (!(e is IOException) && !(e is ObjectDisposedException)) Console.Error.WriteLine("ModbusMeter: " + e);
			}
			finally
			{
				client.Close();
			}
		}

		#region framing

		/* the request PDU (unit, function, ...) without its framing; null when the connection ends */
		byte[] read_request()
		{
			if (framing == "ASCII") return read_ascii();
			if (framing == "RTU") return read_rtu();

			byte[] mbap = read_bytes(6);
			if (mbap == null) return null;
			tid[0] = mbap[0];
			tid[1] = mbap[1];
			return read_bytes(mbap[4] * 256 + mbap[5]);
		}

		byte[] read_rtu()
		{
			byte[] head = read_bytes(4);
			if (head == null) return null;
			/* 0x45 carries its length; a register read is 6 bytes */
			int length = head[1] == 0x45 ? head[2] * 256 + head[3] : 6;
			byte[] rest = read_bytes(length - 4 + 2);
			if (rest == null) return null;
			byte[] pdu = new byte[length];
			Array.Copy(head, pdu, 4);
			Array.Copy(rest, 0, pdu, 4, length - 4);
			return pdu;
		}

		byte[] read_ascii()
		{
			StringBuilder line = new StringBuilder();
			while (true)
			{
				int c = stream.ReadByte();
				if (c < 0) return null;
				if (c == ':') line.Length = 0;
				else if (c == '\n') break;
				else if (c != '\r') line.Append((char)c);
			}
			/* hex pairs; the last byte is the LRC */
			int n = line.Length / 2 - 1;
			if (n < 2) return new byte[] { 0, 0 };
			byte[] pdu = new byte[n];
			for (int i = 0; i < n; i++) pdu[i] = Convert.ToByte(line.ToString(i * 2, 2), 16);
			return pdu;
		}

		void write_reply(byte[] pdu)
		{
			byte[] frame;
			if (framing == "ASCII")
			{
				StringBuilder str = new StringBuilder(":");
				foreach (byte b in pdu) str.Append(b.ToString("X2"));
				str.Append(lrc8(pdu).ToString("X2"));
				str.Append("\r\n");
				frame = Encoding.ASCII.GetBytes(str.ToString());
			}
			else if (framing == "RTU")
			{
				ushort crc = crc16(pdu);
				frame = new byte[pdu.Length + 2];
				pdu.CopyTo(frame, 0);
				frame[pdu.Length] = (byte)(crc & 0xFF);
				frame[pdu.Length + 1] = (byte)(crc >> 8);
			}
			else
			{
				frame = new byte[pdu.Length + 6];
				frame[0] = tid[0];
				frame[1] = tid[1];
				frame[4] = (byte)(pdu.Length / 256);
				frame[5] = (byte)(pdu.Length % 256);
				pdu.CopyTo(frame, 6);
			}
			stream.Write(frame, 0, frame.Length);
		}

		byte[] read_bytes(int length)
		{
			byte[] buf = new byte[length];
			int done = 0;
			while (done < length)
			{
				int n = stream.Read(buf, done, length - done);
				if (n <= 0) return null;
				done += n;
			}
			return buf;
		}

		static ushort crc16(byte[] data)
		{
			ushort crc = 0xFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int i = 0; i < 8; i++)
				{
					if ((crc & 1) != 0) crc = (ushort)((crc >> 1) ^ 0xA001);
					else crc = (ushort)(crc >> 1);
				}
			}
			return crc;
		}

		static byte lrc8(byte[] data)
		{
			byte sum = 0;
			foreach (byte b in data) sum = (byte)(sum + b);
			return (byte)(-sum);
		}

		#endregion

		#region requests

		/// <summary>
		/// With RTU and ASCII framing, a Modbus slave replies only to its own address and never to
		/// broadcast address 0. This stub answers whatever unit number arrives and echoes it in the
		/// reply.
		/// </summary>
		byte[] answer(byte[] pdu)
		{
			if (pdu.Length < 2) return null;
			if (pdu[1] == 3 && pdu.Length >= 6) return read_registers(pdu);
			if (pdu[1] == 0x45 && pdu.Length >= 24) return lda(pdu);
			return exception(pdu, 1);
		}

		static byte[] exception(byte[] pdu, byte code)
		{
			return new byte[] { pdu[0], (byte)(pdu[1] | 0x80), code };
		}

		byte[] read_registers(byte[] pdu)
		{
			int start = pdu[2] * 256 + pdu[3];
			int count = pdu[4] * 256 + pdu[5];
			if (count < 1 || count > MAX_REGISTERS) return exception(pdu, 3);

			Dictionary<int, byte[]> image = load_registers();
			byte[] reply = new byte[3 + count * 2];
			reply[0] = pdu[0];
			reply[1] = pdu[1];
			reply[2] = (byte)(count * 2);
			for (int i = 0; i < count; i++)
			{
				byte[] reg;
				if (!image.TryGetValue(start + i, out reg)) return exception(pdu, 2);
				reply[3 + i * 2] = reg[0];
				reply[4 + i * 2] = reg[1];
			}
			return reply;
		}

		/* register -> its 2 bytes, from modbusmap/4x/<start>/<count> */
		Dictionary<int, byte[]> load_registers()
		{
			Dictionary<int, byte[]> image = new Dictionary<int, byte[]>();
			string dir = find(folder, "modbusmap\\4x", true);
			if (dir == null) return image;
			foreach (string start_dir in Directory.GetDirectories(dir))
			{
				int start;
				if (!parse_number(Path.GetFileName(start_dir), out start)) continue;
				foreach (string file in Directory.GetFiles(start_dir))
				{
					int count;
					if (!parse_number(Path.GetFileName(file), out count)) continue;
					byte[] bytes = File.ReadAllBytes(file);
					for (int i = 0; i < count; i++)
					{
						byte[] reg = new byte[2];
						if (i * 2 < bytes.Length) reg[0] = bytes[i * 2];
						if (i * 2 + 1 < bytes.Length) reg[1] = bytes[i * 2 + 1];
						image[start + i] = reg;
					}
				}
			}
			return image;
		}

		byte[] lda(byte[] pdu)
		{
			uint command = be32(pdu, 8);
			uint sub = be32(pdu, 12);
			byte[] data = new byte[pdu.Length - 24];
			Array.Copy(pdu, 24, data, 0, data.Length);
			string text = Encoding.ASCII.GetString(data);

			switch (command)
			{
				case 11:	/* SEND_USERNAME */
					user_sent = text;
					logged_on = false;
					return lda_reply(pdu, OK, 0, null);

				case 12:	/* SEND_PASSWORD */
					logged_on = user_sent == user && text == password;
					return lda_reply(pdu, logged_on ? USER_LOGGED_ON : NOT_AUTHORIZED, 0, null);

				case 37:	/* READ_FILE: open by name, or read block <sub> */
					if (!logged_on) return lda_reply(pdu, NOT_AUTHORIZED, 0, null);
					if (data.Length > 0) return open(pdu, text);
					return read_block(pdu, sub);

				case 5:		/* ABORT_TRANSMISSION */
				case 40:	/* CLOSE_FILE */
					open_file = null;
					return lda_reply(pdu, OK, 0, null);

				case 13:	/* LOG_OFF */
					open_file = null;
					logged_on = false;
					return lda_reply(pdu, USER_LOGGED_OFF, 0, null);

				default:
					return lda_reply(pdu, COMMAND_NOT_SUPPORTED, 0, null);
			}
		}

		byte[] open(byte[] pdu, string name)
		{
			string path = find(folder, name, false);
			open_file = null;
			if (path == null) return lda_reply(pdu, FILE_OR_DIR_DOES_NOT_EXIST, 0, null);
			open_file = File.ReadAllBytes(path);
			byte[] size = new byte[4];
			put_be32(size, 0, (uint)open_file.Length);
			return lda_reply(pdu, OK, 0, size);
		}

		byte[] read_block(byte[] pdu, uint block)
		{
			long offset = (long)block * BLOCK_SIZE;
			int n = (int)Math.Min(BLOCK_SIZE, open_file.Length - offset);
			byte[] buf = new byte[n];
			Array.Copy(open_file, offset, buf, 0, n);
			return lda_reply(pdu, OK, offset + n == open_file.Length ? LAST_BLOCK : 0, buf);
		}

		/* [unit][45][frame length][flags][command][sub][status][user data length] + data */
		static byte[] lda_reply(byte[] pdu, uint status, uint flags, byte[] data)
		{
			int n = data == null ? 0 : data.Length;
			byte[] reply = new byte[24 + n];
			reply[0] = pdu[0];
			reply[1] = 0x45;
			reply[2] = (byte)((24 + n) / 256);
			reply[3] = (byte)((24 + n) % 256);
			put_be32(reply, 4, flags);
			Array.Copy(pdu, 8, reply, 8, 8);
			put_be32(reply, 16, status);
			put_be32(reply, 20, (uint)n);
			if (n > 0) data.CopyTo(reply, 24);
			return reply;
		}

		#endregion

		#region helpers

		/* the folder's file (or directory) of a remote name, each part matched case-insensitively */
		static string find(string root, string name, bool directory)
		{
			string path = root;
			string[] parts = name.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				string[] entries = (last && !directory) ? Directory.GetFiles(path) : Directory.GetDirectories(path);
				string match = null;
				foreach (string entry in entries)
				{
					string entry_name = Path.GetFileName(entry);
					if (entry_name == parts[i]) { match = entry; break; }
					if (match == null && string.Compare(entry_name, parts[i], StringComparison.OrdinalIgnoreCase) == 0) match = entry;
				}
				if (match == null) return null;
				path = match;
			}
			return parts.Length > 0 ? path : null;
		}

		static bool parse_number(string str, out int val)
		{
			if (str.StartsWith("0x") || str.StartsWith("0X"))
				return int.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out val);
			return int.TryParse(str, out val);
		}

		static uint be32(byte[] arr, int offset)
		{
			return (uint)(arr[offset] << 24 | arr[offset + 1] << 16 | arr[offset + 2] << 8 | arr[offset + 3]);
		}

		static void put_be32(byte[] arr, int offset, uint val)
		{
			arr[offset] = (byte)(val >> 24);
			arr[offset + 1] = (byte)(val >> 16);
			arr[offset + 2] = (byte)(val >> 8);
			arr[offset + 3] = (byte)val;
		}

		#endregion
	}
}
