using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using RALDARA.Utilities.IO;

namespace RALDARA.Utilities.IO {
	//------------------------------------------------------------------
	//	NETWORK INTERFACE OBJECT
	//------------------------------------------------------------------
	//a object to contain TCP connection information
	//holds current connection information when 
	//connections are closed.
	public class NetworkInterfaceTCP : CommInterface {

		public TcpClient client;
		public NetworkStream stream;

		public string remoteHost;
		public int remotePort;

		public override int Open() {
			return Open(remoteHost, remotePort);
		}

		public override int Open(string connectstr) {
			// Check connection string for valid input
			TCP_ConnInfo connInfo = new TCP_ConnInfo();
			int parseRC = connInfo.Parse(connectstr);
			if (parseRC > 0) {
				parseRC = this.Open(connInfo.remoteHost, connInfo.remotePort);
			}
			return parseRC;
		}

		private int Open(string server, int port) {
			// Set the CommInterface connection info
			remoteHost = server;
			remotePort = port;
			try {
				// Try to parse IP address from server input
				IPAddress ipaddr = null;
				try {
					ipaddr = IPAddress.Parse(server);
				}
				catch (FormatException e) {
					e.ToString();
					// Could not parse an IP address from server input. Assume it is a hostname instead.
				}

				// Create new connection
				connection_state = ConnectionState.CONNECTING;
				client = new TcpClient();
				if (ipaddr != null) client.Connect(ipaddr, port);
				else client.Connect(server, port);
				connection_state = ConnectionState.CONNECTED;
				stream = client.GetStream();
			}
			catch (ArgumentNullException e) {
				e.ToString();
				return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 1, "Server name is null.");
			}
			catch (SocketException e) {
				WinsockWrapper.WS_CODE code = (WinsockWrapper.WS_CODE)e.ErrorCode;
				switch (code) {
					case WinsockWrapper.WS_CODE.WSAEADDRNOTAVAIL: {
						return ErrorLog.report(ERROR_CODES.CONNECTION_NOT_KNOWN, 3, "TCP.Connect failed, remote host is not a valid address.");
					}
					case WinsockWrapper.WS_CODE.WSAECONNREFUSED: {
						return ErrorLog.report(ERROR_CODES.CONNECTION_REJECTED, 4, "TCP.Connect failed, connect rejected by remote host.");
					}
					case WinsockWrapper.WS_CODE.WSAEISCONN: {
						return ErrorLog.report(ERROR_CODES.CONNECTION_ALREADY_CONNECTED, 5, "TCP.Connect failed, already connected.");
					}
					case WinsockWrapper.WS_CODE.WSAENETUNREACH: {
						return ErrorLog.report(ERROR_CODES.CONNECTION_NOT_KNOWN, 6, "TCP.Connect failed, network is unreachable.  Check your ethernet connection.");
					}
					case WinsockWrapper.WS_CODE.WSAETIMEDOUT: {
						return ErrorLog.report(ERROR_CODES.CONNECTION_TIMEOUT, 7, "TCP.Connect failed, connection timed out.");
					}
					default: {
						return ErrorLog.report(
							(ERROR_CODES)(-4001),
							2,
							"TCP.Connect failed, Winsock error: [" + 
							code.ToString() + 
							", " + 
							(int)code  +
							"] " +
							(e.Message == "" ? WinsockWrapper.GetWSAString(code) : e.Message) );
					}
				}
			}
			catch (ObjectDisposedException e) {
				e.ToString();
				// TcpClient.client has been closed.
				return ErrorLog.report(ERROR_CODES.CONNECTION_INVALID, 9, "Unable to bind to connection, connection to remote host has been closed.");
			}
			catch (InvalidOperationException e) {
				e.ToString();
				// TcpClient.client is not connected to a remote host.
				return ErrorLog.report(ERROR_CODES.CONNECTION_INVALID, 8, "Unable to bind to connection, not connected to remote host.");
			}
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int Close() {
			connection_state = ConnectionState.CLOSING;
			try {
				if(client != null)
					client.Close();
				client = null;

				if(stream != null)
					stream.Close();
				stream = null;
			}
			catch(SocketException e) {
				WinsockWrapper.WS_CODE code = (WinsockWrapper.WS_CODE)e.ErrorCode;
				return ErrorLog.report(
					(ERROR_CODES)(-100),
					1,
					"TCP.Disconnect failed, Winsock error: [" +
					code.ToString() +
					", " +
					(int)code +
					"] " +
					(e.Message == "" ? WinsockWrapper.GetWSAString(code) : e.Message));
			}
			connection_state = ConnectionState.NOTCONNECTED;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int Write(byte[] data, int length) {
			if (length > data.Length) {
				return ErrorLog.report((ERROR_CODES)(-5002), 2, "Requested length [" + length + "] is greater then available data [" + data.Length + "].  Unable to write data.");
			}
			OnWriteStart(data, 0, length);
			try {
				stream.Write(data, 0, length);
			}
			catch (ArgumentNullException e) {
				e.ToString();
				return ErrorLog.report(ERROR_CODES.PARAMETER_NULL, 1, "Data buffer is null, unable to write data.");
			}
			catch (IOException e) {
				// Casting to subtype of inner exception. Make sure inner exception is correct subtype.
				SocketException innerE = new SocketException();
				if (e.InnerException.GetType() == innerE.GetType())
					innerE = (SocketException)e.InnerException;
				else innerE = null;

				if (innerE != null) {
					WinsockWrapper.WS_CODE code = (WinsockWrapper.WS_CODE)innerE.ErrorCode;
					return ErrorLog.report(
						(ERROR_CODES)(-4101),
						4,
						"TCP.Write failed, Winsock error: [" +
						code.ToString() +
						", " +
						(int)code +
						"] " +
						(innerE.Message == "" ? WinsockWrapper.GetWSAString(code) : innerE.Message));
				}
				return ErrorLog.report(ERROR_CODES.COMMUNICATION_WRITE_FAILED, 3, "A failure occured while writing to the interface.");
			}
			catch (ObjectDisposedException e) {
				e.ToString();
				// NetworkStream.Write has 'System.Net.Sockets.Socket m_Socket == null'
				// Socket connection has been closed.
				return ErrorLog.report(ERROR_CODES.NULL_OBJECT, 5, "Unable to write to network.");
			}
			OnWriteDone(data, 0, length);
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public override int Write(byte[] data) {
			return Write(data, data.Length);
		}

		public override int Read(out byte[] buffer, int length, int wait) {
			// warning: this is a blocking call.
			int j = 0;
			int read = 0;
			int total_read = 0;
			int remaining = length;
			client.ReceiveTimeout = wait;
			buffer = new byte[length];

			OnReadStart(null, 0, length);
			try {
				while (total_read < length) {		//read loop
					read = stream.Read(buffer, j, remaining);
					if (read == 0) break;		// connection closed by remote host
					total_read = total_read + read;
					j = j + read;
					remaining = remaining - read;
				}		//end while
			}
			catch (ArgumentNullException e) {
				e.ToString();
				return ErrorLog.report(ERROR_CODES.PARAMETER_NULL, 1, "Data buffer is null, unable to read data.");
			}
			catch (IOException e) {
				// Casting to subtype of inner exception. Make sure inner exception is correct subtype.
				SocketException innerE = new SocketException();
				if (e.InnerException.GetType() == innerE.GetType())
					innerE = (SocketException)e.InnerException;
				else innerE = null;

				if (innerE != null) {
					WinsockWrapper.WS_CODE code = (WinsockWrapper.WS_CODE)innerE.ErrorCode;
					return ErrorLog.report(
						(ERROR_CODES)(-4102),
						4,
						"TCP.Read failed, Winsock error: [" +
						code.ToString() +
						", " +
						(int)code +
						"] " +
						(innerE.Message == "" ? WinsockWrapper.GetWSAString(code) : innerE.Message));
				}
				return ErrorLog.report(ERROR_CODES.COMMUNICATION_READ_FAILED, 3, "A failure occured while reading from the interface.");
			}
			catch (ObjectDisposedException e) {
				e.ToString();
				// Socket connection has been closed.
				return ErrorLog.report(ERROR_CODES.NULL_OBJECT, 5, "Unable to read from network.");
			}
			OnReadDone(buffer, 0, total_read);
			return total_read;
		}

		public override int ClearInput() {
			client.ReceiveTimeout = 1;

			while (stream.DataAvailable) {			//read loop
				byte[] trash = new byte[100];
				try {
					stream.Read(trash, 0, 100);
				} catch (Exception ex) {
					ex.ToString();
					System.Diagnostics.Debug.WriteLine("ClearInput() exception caught. Time out probably.");
				}
			}		//end while
			return 1;
		}

		//object constructs
		public NetworkInterfaceTCP() {
			remoteHost = "127.0.0.1";
			remotePort = 502;
		}

		public NetworkInterfaceTCP(string host, int hport) {
			remoteHost = host;
			remotePort = hport;
		}

		//object destructor
		~NetworkInterfaceTCP() {
			if (connection_state == ConnectionState.CONNECTED) {
				//if we havent sent off our disconnect request
				//this should remove the connection so nobody
				//gets hurt.
				Close();
			}
		}
		//End of connection class



		//TCP connection information class
		public class TCP_ConnInfo {
			public string remoteHost;
			public int remotePort;

			public int Parse(string connstr) {
				//split string at colon in port number
				string[] strings = connstr.Split(new Char[] { ':' }, 2);
				if (strings.Length > 0) {
					remoteHost = strings[0];
					if (strings.Length > 1) remotePort = Int32.Parse(strings[1]);
				} else {	//invalid string format
					return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 1, "Invalid tcp connection string: " + connstr);
				}
				return ErrorLog.report(ERROR_CODES.SUCCESS);
			}

			public void init() {
				//default values
				remoteHost = "127.0.0.1";
				remotePort = 502;
			}

			public TCP_ConnInfo() {
				init();
			}

			public TCP_ConnInfo(string connstr) {
				init();
				Parse(connstr);
			}
		}

	}
}
