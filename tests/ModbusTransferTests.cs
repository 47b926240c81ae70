/*
 * StandIn starts stubs/ModbusMeter.exe as a child process on port 0 and reads the chosen port from
 * its first output line. It serves either a temporary folder of seeded random files it writes
 * itself, or a folder handed to it. ModbusTransferTests joins NetworkInterfaceTCP, ModbusTCP and
 * ModbusLDAWrapper through StandIn.connect, logs on, and compares downloaded bytes with the arrays
 * StandIn kept. Dispose closes the connection, kills the child and deletes the folder only if
 * StandIn created it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RALDARA.Utilities.IO;
using RALDARA.Utilities.IO.Status;
using RALDARA.Utilities.IO.Wrapper;
using Xunit;

namespace LogRetrieval.Tests
{
    /// <summary>
    /// A meter stand-in on a free loopback port, serving a folder of small files written here.
    /// </summary>
    public class StandIn : IDisposable
    {
        public string folder;
        public int port;
        public byte[] meter_id;
        public byte[] log;
        public byte[] en50160_regs;
        Process process;
        NetworkInterfaceTCP ci;

        /// <summary>
        /// Only the one-argument constructor sets this, so Dispose never deletes a folder that was
        /// handed in.
        /// </summary>
        bool own_folder;

        public StandIn(string framing)
        {
            folder = Path.Combine(Path.GetTempPath(), "ModbusMeter_" + Guid.NewGuid().ToString("N"));
            own_folder = true;
            // Fixed seeds give repeatable contents, and the arrays are kept for byte comparison.
            // The 3000-byte log needs several blocks. For the register files the size is count ×
            // 2, so 0xB1 = 177 registers gives 354 bytes and 0x40 gives 128.
            meter_id = write("I/METERID.BIN", 144, 7);
            log = write("c/logs/00000001.bin", 3000, 11);
            en50160_regs = write("modbusmap/4x/0x2325/0xB1", 0xB1 * 2, 13);
            write("modbusmap/4x/0x0008/0x40", 0x40 * 2, 17);
            start(framing);
        }

        /// <summary>
        /// A stand-in serving a meter folder of its own (e.g. one stubs/MeterFolder wrote).
        /// </summary>
        public StandIn(string framing, string folder)
        {
            this.folder = folder;
            start(framing);
        }

        void start(string framing)
        {
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs four levels from root/tests/bin/<config>/<target> to the root, then builds
            // stubs/ModbusMeter/bin/<config>/<target>/ModbusMeter.exe with the same two folder
            // names.
            string root = bin.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, "stubs/ModbusMeter/bin/" + bin.Parent.Name + "/" + bin.Name + "/ModbusMeter.exe");
            string args = "0 \"" + folder + "\" " + ModbusTransferTests.USER + " " + ModbusTransferTests.PASSWORD + " " + framing + " -parent " + Process.GetCurrentProcess().Id;
            ProcessStartInfo psi = new ProcessStartInfo();
            // Under Mono the executable is started through the mono command, with its path as the
            // first argument.
            if (Type.GetType("Mono.Runtime") != null)
            {
                psi.FileName = "mono";
                psi.Arguments = "\"" + exe + "\" " + args;
            }
            else
            {
                psi.FileName = exe;
                psi.Arguments = args;
            }
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            try
            {
                process = Process.Start(psi);
                string line = process.StandardOutput.ReadLine();
                Assert.True(line != null && line.StartsWith("listening on 127.0.0.1:"), "stand-in did not start: " + line);
                port = int.Parse(line.Substring(23).Split(' ')[0]);
            }
            catch (Exception)
            {
                // If the start fails, Dispose kills any started child and removes an owned folder
                // before the exception goes on.
                Dispose();
                throw;
            }
        }

        byte[] write(string name, int size, int seed)
        {
            byte[] data = new byte[size];
            new Random(seed).NextBytes(data);
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return data;
        }

        /// <summary>
        /// Connects over Modbus TCP as di_Modbus.open does, without logging on.
        /// </summary>
        public ModbusLDAWrapper connect()
        {
            ci = new NetworkInterfaceTCP();
            Assert.Equal(1, ci.Open("127.0.0.1:" + port));
            // Device address 1 is the same address the mftn locations name.
            Modbus mb = new ModbusTCP(ci);
            mb.deviceAddress = 1;
            ModbusLDAWrapper mfw = new ModbusLDAWrapper();
            mfw.User = ModbusTransferTests.USER;
            mfw.Password = ModbusTransferTests.PASSWORD;
            mfw.mb = mb;
            mfw.monitor = new StatusMonitor();
            return mfw;
        }

        public string local(string name)
        {
            return Path.Combine(folder, "local_" + name);
        }

        public void Dispose()
        {
            if (ci != null) ci.Close();
            if (process != null)
            {
                try
                {
                    // The process can exit between the check and Kill. The
                    // InvalidOperationException that Kill or WaitForExit then throws is ignored.
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                }
            }
            if (own_folder) Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// File transfer over Modbus LDA through the program's classes, joined as di_Modbus.open joins
    /// them (NetworkInterfaceTCP + ModbusTCP + ModbusLDAWrapper), against the meter
    /// stand-in (stubs/ModbusMeter) on loopback.
    /// </summary>
    public class ModbusTransferTests
    {
        public const string USER = "tech";
        public const string PASSWORD = "pq-1500";

        static byte[] download(ModbusLDAWrapper mfw, string remote, string local)
        {
            mfw.RemoteFile = remote;
            mfw.LocalFile = local;
            Assert.Equal(1, mfw.Download());
            return File.ReadAllBytes(local);
        }

        [Fact]
        public void LogsOnAndDownloadsFilesOfDifferentSizesByteForByte()
        {
            using (StandIn meter = new StandIn("TCP"))
            {
                ModbusLDAWrapper mfw = meter.connect();
                Assert.Equal(1, mfw.Logon());
                // A successful logon leaves LDA_StatusCode at 0x109; a missing file leaves 0x111
                // below.
                Assert.Equal(0x109u, mfw.mb.LDA_StatusCode);

                Assert.Equal(meter.meter_id, download(mfw, "\\I\\METERID.BIN", meter.local("METERID.BIN")));

                List<int> received = new List<int>();
                // The count passed to DataArrived is cumulative. Each call reports more bytes than
                // the last, and the final call equals the 3000-byte file size.
                mfw.DataArrived += delegate(byte[] buf, int offset, int count, int total) { received.Add(count); };
                Assert.Equal(meter.log, download(mfw, "\\C\\LOGS\\00000001.bin", meter.local("00000001.bin")));
                Assert.True(received.Count > 1, "one block only");
                for (int i = 1; i < received.Count; i++) Assert.True(received[i] > received[i - 1]);
                Assert.Equal(3000, received[received.Count - 1]);

                int err;
                // AbortTransmission and Close report success by setting err to 1, and Logoff
                // returns 1.
                mfw.AbortTransmission(out err);
                Assert.Equal(1, err);
                mfw.Close(out err);
                Assert.Equal(1, err);
                Assert.Equal(1, mfw.Logoff());
            }
        }

        [Fact]
        public void HoldingRegisterNamesComeBackWholeBeyond125Registers()
        {
            using (StandIn meter = new StandIn("TCP"))
            {
                ModbusLDAWrapper mfw = meter.connect();
                Assert.Equal(1, mfw.Logon());
                // 177 registers is more than 125, yet all 354 bytes must come back in one file.
                Assert.Equal(meter.en50160_regs, download(mfw, "\\\\modbusmap\\4x\\0x2325\\0xB1", meter.local("modbusmap_4x_0x2325_0xB1.bin")));
                Assert.Equal(128, download(mfw, "\\\\modbusmap\\4x\\0x0008\\0x40", meter.local("modbusmap_4x_0x0008_0x40.bin")).Length);
            }
        }

        [Fact]
        public void AMissingFileFailsAndTheNextDownloadWorks()
        {
            using (StandIn meter = new StandIn("TCP"))
            {
                ModbusLDAWrapper mfw = meter.connect();
                Assert.Equal(1, mfw.Logon());
                mfw.RemoteFile = "\\I\\PAUSED\\PQ.DMY";
                mfw.LocalFile = meter.local("PQ.DMY");
                Assert.NotEqual(1, mfw.Download());
                Assert.Equal(0x111u, mfw.mb.LDA_StatusCode);
                Assert.False(File.Exists(mfw.LocalFile));

                /* a download after a failed one works (fi_Modbus retries) */
                Assert.Equal(meter.meter_id, download(mfw, "\\I\\METERID.BIN", meter.local("METERID.BIN")));
            }
        }
    }
}
