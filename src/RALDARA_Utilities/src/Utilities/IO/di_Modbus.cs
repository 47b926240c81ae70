using System;

namespace RALDARA.Utilities.IO
{
	public class di_Modbus : DirectoryInterface
	{
		public enum CONNECTION_TYPE { UNKNOWN, NETWORK, SERIAL };
		public enum MODBUS_PROTOCOL { UNKNOWN, ASCII, RTU, TCP };
		public const int MODBUS_DEFAULT_PORT = 502;
		public const int MODBUS_DEFAULT_DEV_ADDRESS = 0x01;
		public const string MODBUS_DEFAULT_USER = "anonymous";
		public const string MODBUS_DEFAULT_PASS = "anonymous";

		protected CommInterface _ci;
		protected Modbus _mb;
		protected RALDARA.Utilities.IO.Wrapper.FileInterfaceWrapper _fw;
		protected RALDARA.Utilities.IO.Wrapper.ModbusLDAWrapper _mfw;
		protected RALDARA.Utilities.IO.Status.StatusMonitor monitor;
		
		public di_Modbus.UpdateInterfaceDelegate UpdateProgress;
		public string username;
		public string password;
		private string _remote_host;
		private string _remote_dir;
		private int _remote_port;
		private int _deviceAddress;
		private CONNECTION_TYPE _connType;
		private MODBUS_PROTOCOL _modbusProtocol;
		private string _serialPortSettings;
		
		private DI_STATE _state;
		private DI_MODE _mode;

		private string _comm_logging_file;
		private System.IO.FileStream fs;
		private System.IO.StreamWriter sw;
		

		
		public string location
		{
			get {
				string proto = this._modbusProtocol.ToString();
				if( this._connType == CONNECTION_TYPE.NETWORK )
				{
					string hostport = this._remote_host + ":" + this._remote_port;
					return "mftn://" + hostport + "," + this._deviceAddress + "," + proto + this._remote_dir;  
				}
				else {
					string settings = this._serialPortSettings ?? "";
					int sep = settings.IndexOf(',');
					string hostport = (sep < 0 ? settings : settings.Substring(0, sep) + ":" + settings.Substring(sep + 1)) + "," + this._deviceAddress + "," + proto;
					return "mfts://" + hostport + this._remote_dir;  
				}
			}
			set {
				/* Syntax:
				 *	mftn://192.168.0.6:502,1,[TCP]/folder/folder/folder/folder
				 * 
				 *	mftn		Modbus File Transfer Network
				 *				Uses either the host's IP address or the name of the host.
				 *				The port of the remote host, which is typically 502,
				 *				followed by the device address.
				 *	
				 *	mfts		Modbus File Transfer Serial
				 *				in the format COMn:10600,8,n,1,address,[ASCII or RTU]
				 *	
				 *	[TCP]		This is the protocol to use.
				 *				This protocol is optional, and will default to TCP
				 *				(RTU for serial) if not specified.
				 *				
				 */
				string _location = value;
				if (_location.StartsWith("mftn://"))
				{
					/* Importing a Networked URL */
					this._connType = CONNECTION_TYPE.NETWORK;
					_location = _location.Substring(7);
					// The text before the first slash is the address part, and the rest becomes
					// the remote directory; the code takes the remaining address text to begin
					// with the separator, hence Substring(1).
					string remote = util.substr(_location, "/", out _location);
					this._remote_host = util.substr(remote, ":", out remote);
					// Without a port section, the port, device address and protocol keep their
					// earlier values.
					if (remote != "")
					{
						string[] tokens = remote.Substring(1).Split(',');
						if (tokens.Length > 0)
							this._remote_port = int.Parse(tokens[0]);
						else
							this._remote_port = MODBUS_DEFAULT_PORT;
						if (tokens.Length > 1)
							this._deviceAddress = int.Parse(tokens[1]);
						else
							this._deviceAddress = MODBUS_DEFAULT_DEV_ADDRESS;
						if (tokens.Length > 2)
						{
							tokens[2] = tokens[2].ToUpper();
							// The protocol text is upper-cased first, and anything not recognised
							// falls back to TCP.
							if (tokens[2].Equals(MODBUS_PROTOCOL.TCP.ToString()))
								this._modbusProtocol = MODBUS_PROTOCOL.TCP;
							else if (tokens[2].Equals(MODBUS_PROTOCOL.RTU.ToString()))
								this._modbusProtocol = MODBUS_PROTOCOL.RTU;
							else if (tokens[2].Equals(MODBUS_PROTOCOL.ASCII.ToString()))
								this._modbusProtocol = MODBUS_PROTOCOL.ASCII;
							else
								this._modbusProtocol = MODBUS_PROTOCOL.TCP;
						}
						else
							this._modbusProtocol = MODBUS_PROTOCOL.TCP; /* Default Protocol */
					}
					
					this._remote_dir = _location;
					return;
				}
				if (_location.StartsWith("mfts://"))
				{
					/* Importing a Serial URL */
					this._connType = CONNECTION_TYPE.SERIAL;
					_location = _location.Substring(7);
					string remote = util.substr(_location, "/", out _location);
					string _remote_netaddr = util.substr(remote, ":", out remote);
					if (_remote_netaddr != "")
					{
						if (_remote_netaddr.ToLower().Trim().StartsWith("com"))
						{
							_serialPortSettings = _remote_netaddr.ToLower().Trim(); _serialPortSettings += ",";
							string[] tokens = remote.Substring(1).Split(',');
							if (tokens.Length > 0) _serialPortSettings += tokens[0].Trim(); else _serialPortSettings += "115200"; _serialPortSettings += ",";
							if (tokens.Length > 1) _serialPortSettings += tokens[1].Trim(); else _serialPortSettings += "8"; _serialPortSettings += ",";
							if (tokens.Length > 2) _serialPortSettings += tokens[2].ToLower().Trim(); else _serialPortSettings += "n"; _serialPortSettings += ",";
							if (tokens.Length > 3) _serialPortSettings += tokens[3].Trim(); else _serialPortSettings += "1";
							if (tokens.Length > 4) this._deviceAddress = int.Parse(tokens[4]);
							else this._deviceAddress = 1;
							if (tokens.Length > 5){
								if (tokens[5].ToUpper() == "RTU")
									this._modbusProtocol = MODBUS_PROTOCOL.RTU;
								else if (tokens[5].ToUpper() == "ASCII")
									this._modbusProtocol = MODBUS_PROTOCOL.ASCII;
								else
									this._modbusProtocol = MODBUS_PROTOCOL.RTU;
							} else this._modbusProtocol = MODBUS_PROTOCOL.RTU;
						}
						
						// The directory is stored whenever a port name was present, even one not
						// starting with "com".
						this._remote_dir = _location;
					}
					return;
				}
			}
		}

		public DI_STATE state
		{
			get { return _state; }
			set { _state = value; }
		}

		public DI_MODE mode {
			get { return _mode; }
			set { _mode = value; }
		}

		public int open()
		{
			/* Step 1: Open a connection to the remote host */
			int ec;
			// Each step runs only if the previous one returned 1. A failure after connecting
			// closes what was opened, and the final code passes through ErrorLog.report.
			this._ci = this.Connect(this._connType, out ec);
			ERROR_CODES err;
			if (ec == 1)
			{
				/* Step 2: Set the Transport Mode */
				_mb = this.SetProtocol(this._modbusProtocol, this._ci, out ec);
				if (ec == 1)
				{
					/* Step 3: configure the LDA Wrapper */
					this._mb.deviceAddress = (byte)this._deviceAddress;
					this._mfw = new RALDARA.Utilities.IO.Wrapper.ModbusLDAWrapper();
					this._mfw.User = this.username;
					this._mfw.Password = this.password;
					this._mfw.mb = this._mb;
					this._mfw.monitor = this.monitor;

					/* Step 4: Attempt to Login */
					err = (ERROR_CODES) this._mfw.Logon();
					// Logon counts as successful only when it reports SUCCESS and the Modbus
					// status code equals the value checked here; only then does the state become
					// OPEN.
					if (err == ERROR_CODES.SUCCESS && _mb.LDA_StatusCode == 265u)
						this._state = DI_STATE.OPEN;
					else
					{
						/* Step 5: Fail, perform cleanup */
						this._mfw.Close();
						this._ci.Close();
						err = ERROR_CODES.CONNECTION_LOGIN_FAILED;
					}
				}
				else
				{
					/* Step 3: Protocol mishap */
					this._ci.Close();
					err = ERROR_CODES.CONNECTION_FAILED;
				  }
			}
			else
				err = ERROR_CODES.CONNECTION_FAILED;
			return ErrorLog.report(err);
		}
		public int close()
		{
			// Call only after a successful open, since this uses the wrapper and comm interface
			// that open creates. It aborts any transfer, closes the remote file, logs off and
			// closes the link, and returns 1 whatever the individual results.
			int ec;
			this._mfw.AbortTransmission(out ec);
			this._mfw.Close(out ec);
			ec = this._mfw.Logoff();
			this._ci.Close();
			this._state = DI_STATE.CLOSED;
			return 1;
		}

		public int move_up()
		{
			return 0;
		}

		public int move_down(string sub_folder)
		{
			return 0;
		}

		public int move_to(string folder)
		{
			return 0;
		}

		public int get_dir(out string[] dir_list)
		{
			dir_list = null;
			return 0;
		}

		public int get_dirf(out string[] dir_list)
		{
			dir_list = null;
			return 0;
		}
		
		public int get_dird(out string[] dir_list)
		{
			dir_list = null;
			return 0;
		}

		public FileInterface query_fi()
		{
			/* This is the only important thing of this object */
			FileInterface fi = new fi_Modbus(_mfw);
			fi.dir = this;
			return fi;
		}



		/* Internals */
		public class UpdateProgressData
		{
			public string text;
			public double progress;
			public UpdateProgressData(string txt, double prog) { this.progress = prog; this.text = txt; }
		}

		public delegate void UpdateInterfaceDelegate(object data);

		private void _update_progress(object data)
		{
			di_Modbus.UpdateProgressData upd = (UpdateProgressData)data;
		}

		public void invUpdateProgress(string text, double progress) { }

		private CommInterface Connect(CONNECTION_TYPE mode, out int ec)
		{
			CommInterface ci = null;
			// ec stays -99 for an UNKNOWN connection type, and the logging handlers are attached
			// only when Open returns a positive code.
			ec = -99;
			switch (mode)
			{
				case CONNECTION_TYPE.SERIAL:
					ci = new SerialInteface();
					ec = ci.Open(_serialPortSettings);
					break;
				case CONNECTION_TYPE.NETWORK:
					ci = new NetworkInterfaceTCP();
					string hostport = this._remote_host + ":" + this._remote_port;
					ec = ci.Open(hostport);
					break;
			}
			if (ec <= 0)
				return ci;
			else
			{
				bind_ci_handlers(ci);
				return ci;
			}
		}

		private Modbus SetProtocol(MODBUS_PROTOCOL protocol, CommInterface ci, out int ec)
		{
			Modbus mb = null;
			// An unsupported protocol, such as UNKNOWN, yields a null Modbus and -99.
			ec = 1;
			switch (protocol)
			{
				case MODBUS_PROTOCOL.ASCII:
					mb = new ModbusASCII(ci);
					break;
				case MODBUS_PROTOCOL.RTU:
					mb = new ModbusRTU(ci);
					break;
				case MODBUS_PROTOCOL.TCP:
					mb = new ModbusTCP(ci);
					break;
				default:
					ec = -99;
					break;
			}
			return mb;
		}

		private void bind_ci_handlers(CommInterface ci)
		{
			// Logging turns on only when the configured directory string is longer than one
			// character. The file name is the connection's start time, so each connection writes
			// its own file.
			if (LogRetrieval.Utilities.Settings.comm_logging_dir.Length > 1)
			{
				this._comm_logging_file = util.make_filename(LogRetrieval.Utilities.Settings.comm_logging_dir, RALDARA.Utilities.Diagnostic.HiResTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
				ci.WriteStart += new CommInterface.MsgHandler(event_WriteStart);
				ci.ReadDone += new CommInterface.MsgHandler(event_ReadDone);
			}
		}

		private void event_WriteStart(CommInterface.MsgStatus msg, byte[] buffer, int offset, int length)
		{
			// WriteId and ReadId are shown as five decimal digits, followed by a hex dump of the
			// whole buffer.
			string str = String.Format("<{0:00000}> <{1:00000}>: {2}", msg.WriteId, msg.ReadId, util.toHex(buffer));
			this._append_FILE(this._comm_logging_file, str, msg.WriteId);
			if (sw != null) sw.Flush();
		}

		private void event_ReadDone(CommInterface.MsgStatus msg, byte[] buffer, int offset, int length)
		{
			string str = String.Format("<{0:00000}> <{1:00000}>: {2}", msg.WriteId, msg.ReadId, util.toHex(buffer));
			this._append_FILE(this._comm_logging_file, str, msg.WriteId);
			if (sw != null) sw.Flush();
		}

		protected int _append_FILE(string filename, string str, int id)
		{
			/* Recycle the file handles */
			try {
			// The stream and writer are created on first use, with the file opened in append mode,
			// and are kept for later messages; any I/O error is swallowed and reported as -1.
			if (this.fs == null) this.fs = new System.IO.FileStream(filename, System.IO.FileMode.Append, System.IO.FileAccess.Write);
			if (this.sw == null) this.sw = new System.IO.StreamWriter(this.fs);

			this.sw.WriteLine(_gen_output_str(str, id));
			}
			catch (System.Exception)
			{
				return -1;
			}
			
			return 1;
		}
		
		protected string _gen_output_str(string str, int id)
		{
			DateTime now = RALDARA.Utilities.Diagnostic.HiResTime.Now;
			string time = now.ToString("HH:mm:ss.ffff");
			// The id appears as five hex digits, so id 26 gives a prefix like "[14:03:07.1234]:
			// {0001A} ".
			string _id = id.ToString("X5");
			return "[" + time + "]: {" + _id +"} " + str;
		}

		public di_Modbus()
		{
			this.username = MODBUS_DEFAULT_USER;
			this.password = MODBUS_DEFAULT_PASS;
			this._remote_host="";
			this._remote_dir = "/";
			this._remote_port = MODBUS_DEFAULT_PORT;
			// The credentials default to the anonymous constants and the directory to "/". The
			// monitor built below is handed to the wrapper in open, and its progress events go to
			// invUpdateProgress.
			this.UpdateProgress = new UpdateInterfaceDelegate(_update_progress);

			this.monitor = new RALDARA.Utilities.IO.Status.StatusMonitor();
			this.monitor.UpdateProgress += new RALDARA.Utilities.IO.Status.StatusMonitor.UpdateProgressDelegate(invUpdateProgress);
			
		}

		~di_Modbus()
		{
			try{
			// Closes the writer before its underlying stream and ignores errors, so the finalizer
			// does not throw.
			if (sw != null) sw.Close();
			if (fs != null) fs.Close();
			}catch(System.Exception){}
			finally
			{
				sw = null;
				fs = null;
			}
		}

	}
}
