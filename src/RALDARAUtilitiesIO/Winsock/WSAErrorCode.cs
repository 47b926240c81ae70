/*
 * Turns Winsock error codes into text for messages and logs. WS_CODE holds the numeric error
 * values, and WS_CONTEXT numbers the socket calls an error can come from. GetWSAString gives a
 * readable sentence for a code. The two GetWSAStringExt overloads give the enum name with its
 * number, and the second puts the call context in front. The helpers are static and keep no state
 * between calls.
 */
namespace RALDARA.Utilities.IO
{
	/// <summary>
	/// Winsock error codes, call contexts and their descriptions.
	/// </summary>
	public class WinsockWrapper
	{
		#region Helper functions
		/// <summary>
		/// Each listed code returns its own sentence at once. Codes without a case here, such as
		/// WSAEBADF, WSAELOOP or WSAEHOSTDOWN, drop out of the switch to the fallback below.
		/// </summary>
		public static string GetWSAString(WinsockWrapper.WS_CODE code) 
		{
			switch (code) {
				case WinsockWrapper.WS_CODE.WSAEACCES:
					return "Permission denied.";
				case WinsockWrapper.WS_CODE.WSAEADDRINUSE:
					return "Address already in use.";
				case WinsockWrapper.WS_CODE.WSAEADDRNOTAVAIL:
					return "Connot assign requested address.";
				case WinsockWrapper.WS_CODE.WSAEAFNOSUPPORT:
					return "Address family not supported by protocol family.";
				case WinsockWrapper.WS_CODE.WSAEALREADY:
					return "Operation already in progress.";
				case WinsockWrapper.WS_CODE.WSAECONNABORTED:
					return "Connection aborted by local machine.";
				case WinsockWrapper.WS_CODE.WSAECONNREFUSED:
					return "Connection refused by remote host.";
				case WinsockWrapper.WS_CODE.WSAECONNRESET:
					return "Connection reset by peer.";
				case WinsockWrapper.WS_CODE.WSAEDESTADDRREQ:
					return "Destination address required.";
				case WinsockWrapper.WS_CODE.WSAEFAULT:
					return "Bad address.";
				case WinsockWrapper.WS_CODE.WSAEHOSTUNREACH:
					return "No route to host.";
				case WinsockWrapper.WS_CODE.WSAEINPROGRESS:
					return "Operation now in progress.";
				case WinsockWrapper.WS_CODE.WSAEINTR:
					return "Interrupted function call.";
				case WinsockWrapper.WS_CODE.WSAEINVAL:
					return "Invalid arguement.";
				case WinsockWrapper.WS_CODE.WSAEISCONN:
					return "Socket is already connected.";
				case WinsockWrapper.WS_CODE.WSAEMFILE:
					return "Too many open sockets.";
				case WinsockWrapper.WS_CODE.WSAEMSGSIZE:
					return "Message too long.";
				case WinsockWrapper.WS_CODE.WSAENETDOWN:
					return "Network is down.";
				case WinsockWrapper.WS_CODE.WSAENETRESET:
					return "Network dropped connection on reset.";
				case WinsockWrapper.WS_CODE.WSAENETUNREACH:
					return "Network is unreachable.";
				case WinsockWrapper.WS_CODE.WSAENOBUFS:
					return "No buffer space available.";
				case WinsockWrapper.WS_CODE.WSAENOPROTOOPT:
					return "Bad protocol option.";
				case WinsockWrapper.WS_CODE.WSAENOTCONN:
					return "Socket is not connected.";
				case WinsockWrapper.WS_CODE.WSAENOTSOCK:
					return "Socket operation on non-socket.";
				case WinsockWrapper.WS_CODE.WSAEOPNOTSUPP:
					return "Operation not supported.";
				case WinsockWrapper.WS_CODE.WSAEPFNOSUPPORT:
					return "Protocol family not supported.";
				case WinsockWrapper.WS_CODE.WSAEPROTONOSUPPORT:
					return "Protocol not supported.";
				case WinsockWrapper.WS_CODE.WSAEPROTOTYPE:
					return "Protocol wrong type for socket.";
				case WinsockWrapper.WS_CODE.WSAESHUTDOWN:
					return "Cannot send after socket has been shutdown.";
				case WinsockWrapper.WS_CODE.WSAESOCKTNOSUPPORT:
					return "Socket type not supported.";
				case WinsockWrapper.WS_CODE.WSAETIMEDOUT:
					return "Connection timed out.";
				// On a non-blocking socket this means the call could not finish yet, not that the
				// connection failed.
				case WinsockWrapper.WS_CODE.WSAEWOULDBLOCK:
					return "Resource temporarily unavailable.";
				case WinsockWrapper.WS_CODE.WSAHOST_NOT_FOUND:
					return "Host not found.";
				// Winsock reports this when a socket call is made before WSAStartup has succeeded.
				case WinsockWrapper.WS_CODE.WSANOTINITIALISED:
					return "Winsock has not yet been initialized.";
				case WinsockWrapper.WS_CODE.WSANO_DATA:
					return "Name found, but has invalid data.";
				case WinsockWrapper.WS_CODE.WSANO_RECOVERY:
					return "Unrecoverable error.";
				case WinsockWrapper.WS_CODE.WSASYSNOTREADY:
					return "Network subsystem is unavailable.";
				case WinsockWrapper.WS_CODE.WSATRY_AGAIN:
					return "No response on host request, try again later.";
				case WinsockWrapper.WS_CODE.WSAVERNOTSUPPORTED:
					return "WINSOCK.DLL version not supported.";
				case WinsockWrapper.WS_CODE.WSAEDISCON:
					return "Graceful shutdown in progress.";
			}
			// The fallback keeps the method from returning null. A defined member gives its name,
			// for example "WSAELOOP". An int cast to the enum that matches no member gives its
			// decimal digits, because Enum.ToString does that for undefined values.
			return code.ToString();
		}

		/// <summary>
		/// Name first, then the number in parentheses: WSAECONNRESET becomes
		/// "WSAECONNRESET(10054)". An undefined value such as 12345 gives "12345(12345)".
		/// </summary>
		public static string GetWSAStringExt(WinsockWrapper.WS_CODE code)
		{
			return code.ToString() + "(" + (int) code + ")";
		}

		/// <summary>
		/// Context comes first, then a comma and space, then the code: connect with WSAETIMEDOUT
		/// gives "connect(3), WSAETIMEDOUT(10060)". The code part reuses the one-argument overload,
		/// so both formats stay the same.
		/// </summary>
		public static string GetWSAStringExt(WinsockWrapper.WS_CODE code, WinsockWrapper.WS_CONTEXT context)
		{
			return context.ToString() + "(" + (int) context + "), " +
				GetWSAStringExt(code);
		}
		#endregion


		#region Enums
		#region WS_CODE enum
		/// <summary>
		/// Values are the numeric error codes Winsock defines, so an int error number from a socket
		/// call can be cast straight to this enum. The 10000-range entries are socket errors, and
		/// 11001 to 11004 are host-name lookup errors.
		/// </summary>
		public enum WS_CODE
		{
			WSAEINTR = 10004,
			WSAEBADF = 10009,
			WSAEACCES = 10013,
			WSAEFAULT = 10014,
			WSAEINVAL = 10022,
			WSAEMFILE = 10024,
			WSAEWOULDBLOCK = 10035,
			WSAEINPROGRESS = 10036,
			WSAEALREADY = 10037,
			WSAENOTSOCK = 10038,
			WSAEDESTADDRREQ = 10039,
			WSAEMSGSIZE = 10040,
			WSAEPROTOTYPE = 10041,
			WSAENOPROTOOPT = 10042,
			WSAEPROTONOSUPPORT = 10043,
			WSAESOCKTNOSUPPORT = 10044,
			WSAEOPNOTSUPP = 10045,
			WSAEPFNOSUPPORT = 10046,
			WSAEAFNOSUPPORT = 10047,
			WSAEADDRINUSE = 10048,
			WSAEADDRNOTAVAIL = 10049,
			WSAENETDOWN = 10050,
			WSAENETUNREACH = 10051,
			WSAENETRESET = 10052,
			WSAECONNABORTED = 10053,
			WSAECONNRESET = 10054,
			WSAENOBUFS = 10055,
			WSAEISCONN = 10056,
			WSAENOTCONN = 10057,
			WSAESHUTDOWN = 10058,
			WSAETOOMANYREFS = 10059,
			WSAETIMEDOUT = 10060,
			WSAECONNREFUSED = 10061,
			WSAELOOP = 10062,
			WSAENAMETOOLONG = 10063,
			WSAEHOSTDOWN = 10064,
			WSAEHOSTUNREACH = 10065,
			WSASYSNOTREADY = 10091,
			WSAVERNOTSUPPORTED = 10092,
			WSANOTINITIALISED = 10093,
			WSAEDISCON = 10101,
			WSAHOST_NOT_FOUND = 11001,
			WSATRY_AGAIN = 11002,
			WSANO_RECOVERY = 11003,
			WSANO_DATA = 11004
		}
		#endregion

		#region WS_CONTEXT enum
		/// <summary>
		/// Values run from 0 to 56 in order. GetWSAStringExt prints the number next to the name, so
		/// renumbering entries would change the text of existing messages.
		/// </summary>
		public enum WS_CONTEXT
		{
			accept = 0,
			bind = 1,
			closesocket = 2,
			connect = 3,
			getpeername = 4,
			getsockname = 5,
			getsockopt = 6,
			htonl = 7,
			htons = 8,
			ioctlsocket = 9,
			listen = 10,
			ntohl = 11,
			ntohs = 12,
			recv = 13,
			recvfrom = 14,
			select = 15,
			send = 16,
			sendto = 17,
			setsockopt = 18,
			shutdown = 19,
			socket = 20,
			WSAAccept = 21,
			WSAAsyncSelect = 22,
			WSACancelBlockingCall = 23,
			WSACleanup = 24,
			WSACloseEvent = 25,
			WSAConnect = 26,
			WSACreateEvent = 27,
			WSADuplicateSocket = 28,
			WSAEnumNetworkEvents = 29,
			WSAEnumProtocols = 30,
			WSAEventSelect = 31,
			WSAGetLastError = 32,
			WSAGetOverlappedResult = 33,
			WSAGetQOSByName = 34,
			WSAHtonl = 35,
			WSAHtons = 36,
			WSAIoctl = 37,
			WSAIsBlocking = 38,
			WSAJoinLeaf = 39,
			WSANtohl = 40,
			WSANtohs = 41,
			WSARecv = 42,
			WSARecvDisconnect = 43,
			WSARecvFrom = 44,
			WSAResetEvent = 45,
			WSASend = 46,
			WSASendDisconnect = 47,
			WSASendTo = 48,
			WSASetBlockingHook = 49,
			WSASetEvent = 50,
			WSASetLastError = 51,
			WSASocket = 52,
			WSAStartup = 53,
			WSAUnhookBlockingHook = 54,
			WSAWaitForMultipleEvents = 55,
			WSAProviderConfigChange = 56
		}
		#endregion

		#endregion
	}
}
