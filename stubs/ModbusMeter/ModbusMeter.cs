/*
 * ModbusMeter: a stand-in for a Nex15 meter (a device, not rebuilt here) that answers the program's
 * Modbus file transfer (di_Modbus, fi_Modbus, ModbusLDAWrapper) on 127.0.0.1, serving a local folder
 * laid out as the meter's files (I\METERID.BIN, C\LOGS\00000001.bin, modbusmap\4x\0x0008\0x40, ...).
 *
 *   ModbusMeter.exe <port> <folder> <user> <password> [TCP|RTU|ASCII] [-parent <pid>]
 *
 * port 0 takes a free port; the first line written is "listening on 127.0.0.1:<port>".
 * TCP is Modbus TCP (MBAP); RTU and ASCII are those framings over the TCP connection, as
 * mftn://127.0.0.1:<port>,1,RTU and ,ASCII use them.  With -parent it ends when that process ends.
 * What it answers, and how: MeterSession.cs.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RALDARA.Stubs.ModbusMeter
{
	public class ModbusMeter
	{
		public static int Main(string[] args)
		{
			int port;
			int parent = 0;
			string framing = "TCP";
			if (args.Length < 4 || !int.TryParse(args[0], out port))
				return usage();
			for (int i = 4; i < args.Length; i++)
			{
				string arg = args[i].ToUpper();
				if (arg == "-PARENT" && i + 1 < args.Length && int.TryParse(args[i + 1], out parent)) i++;
				else if (arg == "TCP" || arg == "RTU" || arg == "ASCII") framing = arg;
				else return usage();
			}
			if (!System.IO.Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("ModbusMeter: no folder '" + args[1] + "'");
				return 2;
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + " (" + framing + ")");
			Console.Out.Flush();

			if (parent > 0)
			{
				Thread watch = new Thread(delegate() { watch_parent(parent); });
				watch.IsBackground = true;
				watch.Start();
			}

			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				MeterSession session = new MeterSession(client, framing, args[1], args[2], args[3]);
				Thread thread = new Thread(session.run);
				thread.IsBackground = true;
				thread.Start();
			}
		}

		static int usage()
		{
			Console.Error.WriteLine("usage: ModbusMeter.exe <port> <folder> <user> <password> [TCP|RTU|ASCII] [-parent <pid>]");
			return 2;
		}

		/* the meter lives no longer than the process that started it */
		static void watch_parent(int pid)
		{
			while (true)
			{
				try
				{
					if (Process.GetProcessById(pid).HasExited) break;
				}
				catch (Exception)
				{
					break;
				}
				Thread.Sleep(500);
			}
			Environment.Exit(0);
		}
	}
}
