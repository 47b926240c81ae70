/*
 * Wraps the Windows DDEML client API from User32 so a caller can open one DDE conversation, send
 * execute, request and poke transactions, and subscribe to advise updates for named items. The
 * expected order is construct, init (which registers the instance and the callback), connect, then
 * transactions, and finally disconnect and uninit, which the finalizer also runs. Instance, the
 * conversation handle and the server and topic string handles are shared fields that the
 * transaction methods read. Incoming DDEML callbacks enter _process_dde_event, which dispatches on
 * transaction type to per-type handlers that mostly log and acknowledge. Advise data is routed to
 * the handler that add_item stored for that name, and public operations return the code that
 * ErrorLog.report gives back.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using RALDARA;

namespace RALDARA.Utilities.IO
{
	// This class encapsulates Dynamic Data Exchange Management Library (DDEML) library
	// functionality.  Currently this class does not implement any monitoring functionality.

	public class DDEML
	{
		#region Types
		/// <summary>
		/// Declared as a class rather than a struct so DdeConnect can receive null through the
		/// LPStruct marshaling, which passes a null pointer and lets DDEML use its default context.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public class ConvContext
		{
			private UInt32 cb;
			private UInt32 wFlags;
			private UInt32 wCountryID;
			private int iCodePage;
			private UInt32 dwLangID;
			private UInt32 dwSecurity;
			private Security_Quality_Of_Service qos;
		}

		/// <summary>
		/// Laid out to match the native conversation-information record that DdeQueryConvInfo
		/// fills; the fields are private, so only marshaling writes them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			public struct ConvInfo
		{
			private UInt32 cb;
			private UInt32 hUser;
			private IntPtr hConvPartner;
			private IntPtr hszSvcPartner;
			private IntPtr hszServiceReq;
			private IntPtr hszTopic;
			private IntPtr hszItem;
			private UInt32 wFmt;
			private UInt32 wType;
			private UInt32 wStatus;
			private UInt32 wConvst;
			private UInt32 wLastError;
			private IntPtr hConvList;
			private ConvContext ConvCtxt;
			private IntPtr hwnd;
			private IntPtr hwndPartner;
		}

		/// <summary>
		/// Values for the afCmd argument of DdeInitialize; init passes 0, which is STANDARD with no
		/// APPCMD or CBF bits set.
		/// </summary>
		public enum APPCLASS : uint
		{
			STANDARD = 0x00000000,
			MONITOR = 0x00000001
		}
		public enum APPCMD : uint
		{
			CLIENTONLY = 0x00000010,
			FILTERINITS = 0x00000020
		}
		/// <summary>
		/// Filter bits for DdeInitialize. The ALL members are ORs of the bits above them, e.g.
		/// 0x1000+0x2000+0x4000+0x8000+0x10000+0x20000 = 0x3f000 for FAIL_ALLSVRXACTIONS.
		/// </summary>
		public enum CBF : uint
		{
			FAIL_SELFCONNECTIONS = 0x00001000,
			FAIL_CONNECTIONS = 0x00002000,
			FAIL_ADVISES = 0x00004000,
			FAIL_EXECUTES = 0x00008000,
			FAIL_POKES = 0x00010000,
			FAIL_REQUESTS = 0x00020000,
			FAIL_ALLSVRXACTIONS = 0x0003f000,
			SKIP_CONNECT_CONFIRMS = 0x00040000,
			SKIP_REGISTRATIONS = 0x00080000,
			SKIP_UNREGISTRATIONS = 0x00100000,
			SKIP_DISCONNECTS = 0x00200000,
			SKIP_ALLNOTIFICATIONS = 0x003c0000
		}
		public enum CF : uint
		{
			TEXT = 1,
			BITMAP = 2,
			METAFILEPICT = 3,
			SYLK = 4,
			DIF = 5,
			TIFF = 6,
			OEMTEXT = 7,
			DIB = 8,
			PALETTE = 9,
			PENDATA = 10,
			RIFF = 11,
			WAVE = 12,
			UNICODETEXT = 13,
			ENHMETAFILE = 14,
			HDROP = 15,
			LOCALE = 16,
			DIBV5 = 17
		}
		public enum CP : int
		{
			UNKNOWN = 0,		// Please make sure this scenario is handled correctly by callers.
			WINANSI = 1004,		// default codepage for windows & old DDE convs.
			WINUNICODE = 1200
		}
		/// <summary>
		/// ACK and ACKREQ share 0x8000, and BUSY and DEFERUPD share 0x4000, because they belong to
		/// different message contexts; ToString on such a value may print either name.
		/// </summary>
		public enum DDE_F : uint
		{
			ACK = 0x8000,
			BUSY = 0x4000,
			DEFERUPD = 0x4000,
			ACKREQ = 0x8000,
			RELEASE = 0x2000,
			REQUESTED = 0x1000,
			APPSTATUS = 0x00ff,
			NOTPROCESSED = 0x0000
		}

		/// <summary>
		/// Flag bits ORed into the XTYP codes below; NOBLOCK marks types whose callback cannot be
		/// blocked.
		/// </summary>
		public enum XTYPF : uint
		{
			NOBLOCK = 0x0002,
			NODATA = 0x0004,
			ACKREQ = 0x0008
		}

		/// <summary>
		/// Managed form of the DDEML callback. The returned IntPtr carries a data handle, a boolean
		/// or DDE_F flags depending on the transaction class.
		/// </summary>
		public delegate IntPtr DdeCallback(XTYP uType, CF uFmt, IntPtr hconv,
			IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2);

		/// <summary>
		/// FIRST and LAST bound the error range and share values with ADVACKTIMEOUT and
		/// UNFOUND_QUEUE_ID, so a switch can name only one member of each pair.
		/// </summary>
		public enum DMLERR : int
		{
			NO_ERROR = 0,	// No error.
			FIRST = 0x4000,	// Not used directly.
			ADVACKTIMEOUT = 0x4000,	// A client-initiated ADVISE request has timed out.
			BUSY = 0x4001,	// The response to the transaction caused the DDE_FBUSY bit to be set
			DATAACKTIMEOUT = 0x4002, // 3. A client-initiated data request has timed out.
			DLL_NOT_INITIALIZED = 0x4003, // 1. A DDEML function was called without first calling
			DLL_USAGE = 0x4004, // 1. An application initialized as APPCMD_CLIENTONLY attempted to 
			EXECACKTIMEOUT = 0x4005,
			INVALIDPARAMETER = 0x4006, // 2. A parameter failed to be validated by the DDEML. Invalid parame
			LOW_MEMORY = 0x4007,	// 0. A DDEML application has created a prolonged race condition (
			MEMORY_ERROR = 0x4008,	// 3. A memory allocation failed.
			NOTPROCESSED = 0x4009,
			NO_CONV_ESTABLISHED = 0x400a, // 3. A client's attempt to establish a conversation has failed.
			POKEACKTIMEOUT = 0x400b, // 3. A client-initiated POKE request has timed out.
			POSTMSG_FAILED = 0x400c, // 2. An internal call to the PostMessage function has failed.
			REENTRANCY = 0x400d,
			SERVER_DIED = 0x400e, // 2. A client-initiated transaction has failed because the server 
			SYS_ERROR = 0x400f,	// 3. An internal error has occurred in the DDEML.
			UNADVACKTIMEOUT = 0x4010, // 3. A client-initiated UNADVISE request has timed out.
			UNFOUND_QUEUE_ID = 0x4011,
			LAST = 0x4011	// Not used directly.
		}
		public enum MF : uint
		{
			HSZ_INFO = 0x01000000,
			SENDMSGS = 0x02000000,
			POSTMSGS = 0x04000000,
			CALLBACKS = 0x08000000,
			ERRORS = 0x10000000,
			LINKS = 0x20000000,
			CONV = 0x40000000
		}

		public enum SECURITY_IMPERSONATION_LEVEL : int
		{
			SecurityAnonymous = 0,
			SecurityIdentification = 1,
			SecurityImpersonation = 2,
			SecurityDelegation = 3
		}
		/// <summary>
		/// High bits that classify a transaction type, combined with a type index and XTYPF flags
		/// to build each XTYP value.
		/// </summary>
		public enum XCLASS : uint
		{
			BOOL = 0x1000,
			DATA = 0x2000,
			FLAGS = 0x4000,
			NOTIFICATION = 0x8000
		}
		public enum XTYP : uint
		{
			/// <summary>
			/// Each code is index | class | flags, e.g. ERROR = 0x0000 | 0x8000 | 0x0002 = 0x8002
			/// and CONNECT = 0x0060 | 0x1000 | 0x0002 = 0x1062.
			/// </summary>
			ERROR = (0x0000 | (uint)XCLASS.NOTIFICATION | (uint)XTYPF.NOBLOCK),
			ADVDATA = (0x0010 | (uint)XCLASS.FLAGS),
			ADVREQ = (0x0020 | (uint)XCLASS.DATA | (uint)XTYPF.NOBLOCK),
			ADVSTART = (0x0030 | (uint)XCLASS.BOOL),
			ADVSTOP = (0x0040 | (uint)XCLASS.NOTIFICATION),
			EXECUTE = (0x0050 | (uint)XCLASS.FLAGS),
			CONNECT = (0x0060 | (uint)XCLASS.BOOL | (uint)XTYPF.NOBLOCK),
			CONNECT_CONFIRM = (0x0070 | (uint)XCLASS.NOTIFICATION | (uint)XTYPF.NOBLOCK),
			XACT_COMPLETE = (0x0080 | (uint)XCLASS.NOTIFICATION),
			POKE = (0x0090 | (uint)XCLASS.FLAGS),
			REGISTER = (0x00A0 | (uint)XCLASS.NOTIFICATION | (uint)XTYPF.NOBLOCK),
			REQUEST = (0x00B0 | (uint)XCLASS.DATA),
			DISCONNECT = (0x00C0 | (uint)XCLASS.NOTIFICATION | (uint)XTYPF.NOBLOCK),
			UNREGISTER = (0x00D0 | (uint)XCLASS.NOTIFICATION | (uint)XTYPF.NOBLOCK),
			WILDCONNECT = (0x00E0 | (uint)XCLASS.DATA | (uint)XTYPF.NOBLOCK)
		}

		/// <summary>
		/// Nested by value inside ConvContext; its bool fields marshal as 4-byte Win32 BOOLs under
		/// the default rules.
		/// </summary>
		public struct Security_Quality_Of_Service
		{
			private UInt32 Length;
			private SECURITY_IMPERSONATION_LEVEL ImpersonationLevel;
			private bool ContextTrackingMode;
			private bool EffectiveOnly;
		}
		/// <summary>
		/// Handler signature that add_item stores and _process_XTYP_ADVDATA calls with the item
		/// name and the received text; the returned int is ignored.
		/// </summary>
		public delegate int ItemUpdateEvent(string item_name, string update_value);
		#endregion
		#region DdeML DLL Entry Functions
		/// <summary>
		/// Entry points from User32. None sets SetLastError; failures are read through
		/// DdeGetLastError with the instance id instead.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern DMLERR DdeInitialize(ref uint pidInst,
			DdeCallback pfnCallback, uint afCmd, uint ulRes);

		[DllImport("User32.dll")]
		private static extern bool DdeUninitialize(uint idInst);

		/// <summary>
		/// Returns IntPtr.Zero when no conversation could be established; connect retries on that
		/// result.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern IntPtr DdeConnect(uint idInst, IntPtr hszServer, IntPtr hszTopic,
			[MarshalAs(UnmanagedType.LPStruct)] ConvContext pCC);

		[DllImport("User32.dll")]
		private static extern bool DdeDisconnect(IntPtr hConv);

		[DllImport("User32.dll")]
		private static extern IntPtr DdeReconnect(IntPtr hConv);

		/// <summary>
		/// Synchronous when dwTimeout is a millisecond count. pData is null with cbData 0 for
		/// request and advise; a zero return means failure.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern IntPtr DdeClientTransaction(Byte[] pData,
			uint cbData, IntPtr hConv, IntPtr hszItem, uint wFmt, uint wType,
			uint dwTimeout, ref uint pdwResult);

		[DllImport("User32.dll")]
		private static extern bool DdePostAdvise(uint idInst, IntPtr hszTopic, IntPtr hszItem);

		[DllImport("User32.dll")]
		private static extern IntPtr DdeAddData(IntPtr hData, Byte[] pSrc,
			uint cb, uint cbOffset);

		/// <summary>
		/// Called with a null buffer and cbMax 0 it returns the size of the data in bytes, which
		/// the helpers below use to size their buffers.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern uint DdeGetData(IntPtr hData, Byte[] pDst,
			uint cbMax, uint cbOffset);

		[DllImport("User32.dll")]
		private static extern byte[] DdeAccessData(IntPtr hData, ref uint pcbDataSize);

		[DllImport("User32.dll")]
		private static extern bool DdeUnaccessData(IntPtr hData);

		[DllImport("User32.dll")]
		private static extern uint DdeQueryConvInfo(IntPtr hConv,
			uint idTransaction, ref ConvInfo pConvInfo);

		/// <summary>
		/// With a null buffer it returns the string length; cchMax counts the terminating null, so
		/// a 256-character buffer holds at most 255 characters.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern uint DdeQueryString(uint idInst, IntPtr hsz,
			StringBuilder psz, uint cchMax, int iCodePage);

		[DllImport("User32.dll")]
		private static extern DMLERR DdeGetLastError(uint idInst);

		[DllImport("User32.dll")]
		private static extern bool DdeEnableCallback(uint idInst, IntPtr hConv, uint wCmd);

		[DllImport("User32.dll")]
		private static extern IntPtr DdeCreateStringHandle(uint idInst, String psz, int iCodePage);

		[DllImport("User32.dll")]
		private static extern bool DdeFreeStringHandle(uint idInst, IntPtr hsz);

		[DllImport("User32.dll")]
		private static extern bool DdeKeepStringHandle(uint idInst, IntPtr hsz);

		[DllImport("User32.dll")]
		private static extern int DdeCmpStringHandles(IntPtr hsz1, IntPtr hsz2);

		[DllImport("User32.dll")]
		private static extern IntPtr DdeCreateDataHandle(uint idInst, Byte[] pSrc,
			uint cb, uint cbOffset, IntPtr hszItem, uint wFmt, uint afCmd);

		[DllImport("User32.dll")]
		private static extern bool DdeFreeDataHandle(IntPtr hData);
		#endregion
		#region Class Members
		/// <summary>
		/// Holds the delegate passed to DdeInitialize so the garbage collector keeps it alive while
		/// native code still holds its pointer.
		/// </summary>
		protected DdeCallback _callback;
		public String ServerName;
		public String TopicName;
		/// <summary>
		/// Both timeouts are in milliseconds; the constructor sets each to 1000.
		/// </summary>
		public uint ConnectTimeout;
		public uint RequestTimeout;
		/// <summary>
		/// Maps item name strings to ItemUpdateEvent handlers; add_item fills it and advise
		/// callbacks read it.
		/// </summary>
		protected Hashtable _item_event_dict;
		/// <summary>
		/// Filled by DdeInitialize through its ref argument; it stays 0 until init succeeds and
		/// every other DDEML call passes it.
		/// </summary>
		protected UInt32 Instance;
		/// <summary>
		/// IntPtr.Zero means no open conversation; connect sets it and disconnect clears it.
		/// </summary>
		protected IntPtr hConversation;
		protected IntPtr hszServerName;
		protected IntPtr hszTopicName;
		/// <summary>
		/// Default character capacity used when converting a string handle to text.
		/// </summary>
		private const int _DEFAULT_HSZ_SIZE = 256;
		#endregion

		/// <summary>
		/// Registers this object with DDEML and installs _callback, so the constructor must have
		/// run and init must precede connect. Any result other than NO_ERROR, listed in the switch
		/// or not, reaches the final error report with the code name appended.
		/// </summary>
		public int init()
		{
			DMLERR maj;

			maj = DdeInitialize(ref Instance, _callback, 0, 0);

			switch (maj) {
				case DMLERR.NO_ERROR:
					return ErrorLog.report(ERROR_CODES.SUCCESS);
				case DMLERR.DLL_USAGE:
				case DMLERR.EXECACKTIMEOUT:
				case DMLERR.INVALIDPARAMETER:
				case DMLERR.SYS_ERROR:
					break;
			}
			return ErrorLog.report(ERROR_CODES.UNDEFINED, 4, "Error in DdeInitialize(): " + maj.ToString());
		}

		/// <summary>
		/// The return value of DdeUninitialize is not checked, so this always reports SUCCESS.
		/// </summary>
		public int uninit()
		{
			DdeUninitialize(Instance);
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Uses the public ServerName and TopicName fields, which must be set beforehand.
		/// </summary>
		public int connect()
		{
			return connect(ServerName, TopicName);
		}

		/// <summary>
		/// Retries DdeConnect until it succeeds or ConnectTimeout milliseconds pass, sleeping 15 ms
		/// between attempts; with the default 1000 ms that is roughly 60 or more attempts. On
		/// success the two string handles stay in the fields until disconnect frees them.
		/// </summary>
		public int connect(string server_name, string topic_name)
		{
			int start_tick;

			hszServerName = DdeCreateStringHandle(Instance, server_name, 0);
			hszTopicName = DdeCreateStringHandle(Instance, topic_name, 0);

			start_tick = System.Environment.TickCount;
			// The elapsed time is an int subtraction in the default unchecked context, so it stays
			// correct when TickCount wraps. With ConnectTimeout 0 the body never runs and the
			// result depends only on hConversation's value from before the call.
			while (System.Environment.TickCount - start_tick < ConnectTimeout) {
				try {
				ConvContext hConvCtxt = null;
					hConversation = DdeConnect(Instance, hszServerName, hszTopicName, hConvCtxt);
				} catch (Exception e) {
					e.ToString();
				}

				// On each failure the string handles are freed before the error is read.
				// DLL_NOT_INITIALIZED and INVALIDPARAMETER end the attempt at once;
				// NO_CONV_ESTABLISHED and any other code fall through to a retry.
				if (hConversation == IntPtr.Zero) {
					DdeFreeStringHandle(Instance, hszServerName);
					DdeFreeStringHandle(Instance, hszTopicName);

					DMLERR err = DdeGetLastError(Instance);

					switch (err){
						case DMLERR.DLL_NOT_INITIALIZED:
							return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1, "DDEML DLL not initialized.");
						case DMLERR.INVALIDPARAMETER:
							return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 2, "Invalid parameter to DdeConnect().");
						case DMLERR.NO_CONV_ESTABLISHED:
							// so be it
							break;
					}

					// Fresh handles are made for the next attempt because the previous ones were
					// just freed.
					hszServerName = DdeCreateStringHandle(Instance, server_name, 0);
					hszTopicName = DdeCreateStringHandle(Instance, topic_name, 0);
				} else {
					break;
				}

				System.Threading.Thread.Sleep(15);
			}

			// Reached when the loop ran out of time; the handles of the last attempt are freed
			// before the timeout is reported.
			if (hConversation == IntPtr.Zero) {
				DdeFreeStringHandle(Instance, hszServerName);
				DdeFreeStringHandle(Instance, hszTopicName);

				DMLERR err = DdeGetLastError(Instance);

				return ErrorLog.report(ERROR_CODES.CONNECTION_TIMEOUT, 3, "DDE Connection timed out.");
			}
			
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Frees the string handles stored by connect and ends the conversation if one is open.
		/// Resetting hConversation lets connect run again later.
		/// </summary>
		public int disconnect()
		{
			DdeFreeStringHandle(Instance, hszServerName);
			DdeFreeStringHandle(Instance, hszTopicName);

			if (hConversation != IntPtr.Zero)
				DdeDisconnect(hConversation);

			hConversation = IntPtr.Zero;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Sends the command bytes as an EXECUTE transaction in CF.TEXT with no item handle,
		/// waiting up to RequestTimeout milliseconds.
		/// </summary>
		public int execute(string command)
		{
			byte[] buf = RALDARA.Utilities.util.toArr(command);
			UInt32 result;
			IntPtr hres;

			result = 0;
			hres = DdeClientTransaction(buf, (uint)buf.Length, hConversation, IntPtr.Zero, (uint)CF.TEXT, (uint)XTYP.EXECUTE, RequestTimeout, ref result);
			if (hres == IntPtr.Zero) {
				DMLERR err;
				err = DdeGetLastError(Instance);
				// Both branches report COMMAND_UNKNOWN and differ only in the second argument.
				// FIRST has the same value as ADVACKTIMEOUT, so that timeout lands in the first
				// branch, while DLL_USAGE, LOW_MEMORY, SYS_ERROR, UNFOUND_QUEUE_ID and unlisted
				// values reach the default.
				switch (err) {
					case DMLERR.NO_ERROR:
					case DMLERR.FIRST:
					case DMLERR.BUSY:
					case DMLERR.DATAACKTIMEOUT:
					case DMLERR.DLL_NOT_INITIALIZED:
					case DMLERR.EXECACKTIMEOUT:
					case DMLERR.INVALIDPARAMETER:
					case DMLERR.MEMORY_ERROR:
					case DMLERR.NOTPROCESSED:
					case DMLERR.NO_CONV_ESTABLISHED:
					case DMLERR.POKEACKTIMEOUT:
					case DMLERR.POSTMSG_FAILED:
					case DMLERR.REENTRANCY:
					case DMLERR.SERVER_DIED:
					case DMLERR.UNADVACKTIMEOUT:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 1, "Execute '" + command + "' failed: " + err.ToString());
					default:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 2, "Execute '" + command + "' failed: " + err.ToString());
				}
			}
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Requests one item as CF.TEXT and returns its text in ret_str. The item string handle is
		/// needed only during the transaction and is freed right after it, before the result is
		/// examined.
		/// </summary>
		public int request(string item_name, out string ret_str)
		{
			UInt32 result;
			IntPtr item;
			IntPtr hres;

			item = DdeCreateStringHandle(Instance, item_name, 0);

			result = 0;
			hres = DdeClientTransaction(null, 0, hConversation, item, (uint)CF.TEXT, (uint)XTYP.REQUEST, RequestTimeout, ref result);

			DdeFreeStringHandle(Instance, item);

			// Assigned before any return so the out parameter holds "{NULL}" on every failure
			// path.
			ret_str = "{NULL}";

			if (hres == IntPtr.Zero) {
				DMLERR err;
				err = DdeGetLastError(Instance);
				switch (err) {
					case DMLERR.NO_ERROR:
					case DMLERR.FIRST:
					case DMLERR.BUSY:
					case DMLERR.DATAACKTIMEOUT:
					case DMLERR.DLL_NOT_INITIALIZED:
					case DMLERR.EXECACKTIMEOUT:
					case DMLERR.INVALIDPARAMETER:
					case DMLERR.MEMORY_ERROR:
					case DMLERR.NOTPROCESSED:
					case DMLERR.NO_CONV_ESTABLISHED:
					case DMLERR.POKEACKTIMEOUT:
					case DMLERR.POSTMSG_FAILED:
					case DMLERR.REENTRANCY:
					case DMLERR.SERVER_DIED:
					case DMLERR.UNADVACKTIMEOUT:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 1, "Request '" + item_name + "' failed: " + err.ToString());
					default:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 2, "Request '" + item_name + "' failed: " + err.ToString());
				}
			} 

			// The data handle from a synchronous request belongs to the caller, so it is freed
			// once converted to a string.
			ret_str = _HDATA_to_string(hres);
			DdeFreeDataHandle(hres);

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Starts an ADVSTART link for the item; later value changes arrive through the callback as
		/// ADVDATA transactions. A nonzero return counts as success and is not freed.
		/// </summary>
		public int request_advise(string item_name)
		{
			UInt32 result;
			IntPtr item;
			IntPtr hres;

			item = DdeCreateStringHandle(Instance, item_name, 0);

			result = 0;
			hres = DdeClientTransaction(null, 0, hConversation, item, (uint)CF.TEXT, (uint)XTYP.ADVSTART, RequestTimeout, ref result);

			DdeFreeStringHandle(Instance, item);

			if (hres == IntPtr.Zero) {
				DMLERR err;
				err = DdeGetLastError(Instance);
				switch (err) {
					case DMLERR.NO_ERROR:
					case DMLERR.FIRST:
					case DMLERR.BUSY:
					case DMLERR.DATAACKTIMEOUT:
					case DMLERR.DLL_NOT_INITIALIZED:
					case DMLERR.EXECACKTIMEOUT:
					case DMLERR.INVALIDPARAMETER:
					case DMLERR.MEMORY_ERROR:
					case DMLERR.NOTPROCESSED:
					case DMLERR.NO_CONV_ESTABLISHED:
					case DMLERR.POKEACKTIMEOUT:
					case DMLERR.POSTMSG_FAILED:
					case DMLERR.REENTRANCY:
					case DMLERR.SERVER_DIED:
					case DMLERR.UNADVACKTIMEOUT:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 1, "Request Advise on '" + item_name + "' failed: " + err.ToString());
					default:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 2, "Request Advise on '" + item_name + "' failed: " + err.ToString());
				}
				
			}
				
		
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Sends the command bytes to the named item as a CF.TEXT POKE, using the same error
		/// mapping as execute.
		/// </summary>
		public int poke(string item_name, string command)
		{
			byte[] buf = RALDARA.Utilities.util.toArr(command);
			UInt32 result;
			IntPtr item;
			IntPtr hres;

			item = DdeCreateStringHandle(Instance, item_name, 0);

			result = 0;
			hres = DdeClientTransaction(buf, (uint)buf.Length, hConversation, item, (uint)CF.TEXT, (uint)XTYP.POKE, RequestTimeout, ref result);

			DdeFreeStringHandle(Instance, item);

			if (hres == IntPtr.Zero) {
				DMLERR err;
				err = DdeGetLastError(Instance);
				switch (err) {
					case DMLERR.NO_ERROR:
					case DMLERR.FIRST:
					case DMLERR.BUSY:
					case DMLERR.DATAACKTIMEOUT:
					case DMLERR.DLL_NOT_INITIALIZED:
					case DMLERR.EXECACKTIMEOUT:
					case DMLERR.INVALIDPARAMETER:
					case DMLERR.MEMORY_ERROR:
					case DMLERR.NOTPROCESSED:
					case DMLERR.NO_CONV_ESTABLISHED:
					case DMLERR.POKEACKTIMEOUT:
					case DMLERR.POSTMSG_FAILED:
					case DMLERR.REENTRANCY:
					case DMLERR.SERVER_DIED:
					case DMLERR.UNADVACKTIMEOUT:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 1, "Poke '" + command + "' failed: " + err.ToString());
					default:
						return ErrorLog.report(ERROR_CODES.COMMAND_UNKNOWN, 2, "Poke '" + command + "' failed: " + err.ToString());
				}
			}

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		/// <summary>
		/// Default handler for add_item when the caller gives none; it only logs the update.
		/// </summary>
		private int _dummy_ItemUpdateEvent(string item_name, string value_str)
		{
			MsgLog.report( "Item Update [" + item_name + ":" + value_str + "]" );
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		public int add_item(string item_name)
		{
			return add_item(item_name, new ItemUpdateEvent(_dummy_ItemUpdateEvent) );
		}

		/// <summary>
		/// The handler is stored before the advise link is requested. A duplicate name makes
		/// Hashtable.Add throw ArgumentException, so DUPLICATE_ENTRY is returned and no second
		/// ADVSTART is sent; a null name throws ArgumentNullException, a subclass, with the same
		/// result. If request_advise fails the handler stays registered and that failure code is
		/// returned.
		/// </summary>
		public int add_item(string item_name, ItemUpdateEvent item_event)
		{


			int ret;
			try {
				_item_event_dict.Add(item_name, item_event);
				ret = request_advise(item_name);
			} catch (ArgumentException){
				return ErrorLog.report(ERROR_CODES.DUPLICATE_ENTRY);
			} catch (Exception e) {
				throw e;
			}

			return ret;
		}

		/// <summary>
		/// Target of _callback, called by DDEML for each transaction on this instance. It matches
		/// uType against the XTYP values exactly; an unmatched type is logged and answered with 0.
		/// </summary>
		protected IntPtr _process_dde_event(XTYP uType, CF uFmt, IntPtr hconv,
			IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			uint res;

			switch (uType) {
				case XTYP.ERROR:
					res =_process_XTYP_ERROR(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.ADVDATA:
					res = _process_XTYP_ADVDATA(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.ADVREQ:
					res = _process_XTYP_ADVREQ(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.ADVSTART:
					res = _process_XTYP_ADVSTART(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.ADVSTOP:
					res = _process_XTYP_ADVSTOP(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.EXECUTE:
					res = _process_XTYP_EXECUTE(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.CONNECT:
					res = _process_XTYP_CONNECT(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.CONNECT_CONFIRM:
					res = _process_XTYP_CONNECT_CONFIRM(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.XACT_COMPLETE:
					res = _process_XTYP_XACT_COMPLETE(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.POKE:
					res = _process_XTYP_POKE(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.REGISTER:
					res = _process_XTYP_REGISTER(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.REQUEST:
					res = _process_XTYP_REQUEST(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.DISCONNECT:
					res = _process_XTYP_DISCONNECT(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.UNREGISTER:
					res = _process_XTYP_UNREGISTER(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				case XTYP.WILDCONNECT:
					res = _process_XTYP_WILDCONNECT(uFmt, hconv, hsz1, hsz2, hdata, dwData1, dwData2);
					break;
				default:
					res = 0;
					ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 1, "Invalid DDE Event Type: 0x" + RALDARA.Utilities.util.toHex((int)uType));
					break;
			}

			// The handlers return DDE_F.ACK (0x8000) or NOTPROCESSED (0), both fit in an int; for
			// boolean-class types such as CONNECT and ADVSTART the nonzero ACK reads as TRUE.
			IntPtr rptr = new System.IntPtr((int)res);
			return rptr;
		}

		/// <summary>
		/// Reads none of its arguments and always returns an empty string.
		/// </summary>
		protected String __XTYP_ToString(XTYP uType, CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String s = "";



			return s;
		}

		/// <summary>
		/// For this type dwData1 carries the DMLERR code; only LOW_MEMORY gets a readable text,
		/// other codes are shown in hex.
		/// </summary>
		protected uint _process_XTYP_ERROR(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String error_str = "";

			if (dwData1 == (uint)DMLERR.LOW_MEMORY)
				error_str = "Memory Low";
			else
				error_str = "Unknown Error [" + RALDARA.Utilities.util.toHex(dwData1) + "]";

			buf = "DdeCallback(Error): " + error_str + ".";

			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs the update and forwards it to the stored handler. CF.TEXT data becomes a string,
		/// any other format is reported only as a byte count such as "42 bytes", and that count
		/// string is also what the handler receives.
		/// </summary>
		protected uint _process_XTYP_ADVDATA(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String flags_str = "";
			String conv_str = "";
			String data_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			switch (uFmt) {
				case CF.TEXT:
					data_str = _HDATA_to_string(hdata);
					break;
				default:
					data_str = _HDATA_get_size(hdata).ToString() + " bytes";
					break;
			}

			buf = "DdeCallback(AdvData): " + fmt + ", " + server + ", " + topic + ", " + flags_str + ", " + conv_str + ", " + data_str + ".";
			MsgLog.report(buf);

			// The handler is looked up by the text of hsz2, so a name passed to add_item is found
			// when it equals that string. The Hashtable indexer gives null for an unknown key, so
			// unregistered updates are only logged.
			ItemUpdateEvent item_event = (ItemUpdateEvent)_item_event_dict[topic];

			if (item_event != null) {
				item_event(topic, data_str);
			}

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs the advise request with dwData1 in hex and acknowledges it; no data handle is
		/// produced.
		/// </summary>
		protected uint _process_XTYP_ADVREQ(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String extra_str = "";
			String data_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			transaction_id = RALDARA.Utilities.util.toHex(dwData1);

			buf = "DdeCallback(AdvReq): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs and returns ACK, which DDEML reads as TRUE and so accepts the advise link.
		/// </summary>
		protected uint _process_XTYP_ADVSTART(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String extra_str = "";
			String data_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			buf = "DdeCallback(AdvStart): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		protected uint _process_XTYP_ADVSTOP(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String extra_str = "";
			String data_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			buf = "DdeCallback(AdvStop): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs the execute data as a string; topic is left empty because hsz2 is not read here.
		/// </summary>
		protected uint _process_XTYP_EXECUTE(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			data_str = _HDATA_to_string(hdata);
			transaction_id = RALDARA.Utilities.util.toHex(dwData1);

			buf = "DdeCallback(Execute): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs the connect request with dwData1 in decimal and returns ACK, read as TRUE, which
		/// accepts the connection.
		/// </summary>
		protected uint _process_XTYP_CONNECT(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			extra_str = dwData1.ToString();

			buf = "DdeCallback(Connect): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		protected uint _process_XTYP_CONNECT_CONFIRM(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			extra_str = dwData1.ToString();

			buf = "DdeCallback(Connect_Confirm): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs an asynchronous completion with both data words in hex; non-text data is shown as a
		/// byte count.
		/// </summary>
		protected uint _process_XTYP_XACT_COMPLETE(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			switch (uFmt) {
				case CF.TEXT:
					data_str = _HDATA_to_string(hdata);
					break;
				default:
					data_str = _HDATA_get_size(hdata).ToString() + " bytes";
					break;
			}

			transaction_id = RALDARA.Utilities.util.toHex(dwData1);
			extra_str = RALDARA.Utilities.util.toHex(dwData2);

			buf = "DdeCallback(XAct_Complete): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		protected uint _process_XTYP_POKE(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			switch (uFmt) {
				case CF.TEXT:
					data_str = _HDATA_to_string(hdata);
					break;
				default:
					data_str = _HDATA_get_size(hdata).ToString() + " bytes";
					break;
			}

			buf = "DdeCallback(Poke): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		protected uint _process_XTYP_REGISTER(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";



			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			buf = "DdeCallback(Register): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Returns NOTPROCESSED (0), so no data handle is supplied and the request gets no data.
		/// </summary>
		protected uint _process_XTYP_REQUEST(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			fmt = uFmt.ToString();

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			buf = "DdeCallback(Request): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.NOTPROCESSED;
		}

		/// <summary>
		/// Only dwData2 is logged; the string handles are not converted for this type.
		/// </summary>
		protected uint _process_XTYP_DISCONNECT(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			extra_str = RALDARA.Utilities.util.toHex(dwData2);

			buf = "DdeCallback(Disconnect): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		protected uint _process_XTYP_UNREGISTER(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";



			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			buf = "DdeCallback(Unregister): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.ACK;
		}

		/// <summary>
		/// Logs and returns 0, so no service and topic pairs are offered for wildcard connects.
		/// </summary>
		protected uint _process_XTYP_WILDCONNECT(CF uFmt, IntPtr hconv, IntPtr hsz1, IntPtr hsz2, IntPtr hdata, uint dwData1, uint dwData2)
		{
			String buf = "";

			String server = "";
			String topic = "";
			String fmt = "";
			String transaction_id = "";
			String data_str = "";
			String extra_str = "";

			server = _HSZ_to_string(hsz1);
			topic = _HSZ_to_string(hsz2);

			extra_str = RALDARA.Utilities.util.toHex(dwData2);

			buf = "DdeCallback(XAct_Complete): " + fmt + ", " + server + ", " + topic + ", " + transaction_id + ", " + extra_str + ", " + data_str + ".";
			MsgLog.report(buf);

			return (uint)DDE_F.NOTPROCESSED;
		}

		protected String _HSZ_to_string(IntPtr hsz)
		{
			return _HSZ_to_string(hsz, _DEFAULT_HSZ_SIZE);
		}

		/// <summary>
		/// Turns a string handle into text. A zero handle gives "{NULL}", a size of -1 first asks
		/// DDEML for the length, and a zero copy count leaves an empty string.
		/// </summary>
		protected String _HSZ_to_string(IntPtr hsz, int size)
		{
			String str = "";

			if (hsz == IntPtr.Zero)
				str = "{NULL}";
			else {
				if (size == -1) {
					size = (int)DdeQueryString(Instance, hsz, null, 0, 0);
				}
				StringBuilder sb = new StringBuilder(size);
				size = (int)DdeQueryString(Instance, hsz, sb, (uint)size, 0);
				// The count returned excludes the terminator, so it is the exact number of
				// characters to take from the builder.
				if (size > 0)
					str = sb.ToString(0, size);
			}
			
			return str;
		}

		protected String _HDATA_to_string(IntPtr hdata)
		{
			return _HDATA_to_string(hdata, -1);
		}

		/// <summary>
		/// A zero handle gives "{NULL}", and data of zero bytes gives "{NOTHING}" because
		/// _HDATA_to_bytes then returns null.
		/// </summary>
		protected String _HDATA_to_string(IntPtr hdata, int size)
		{
			String str = "";

			if (hdata == IntPtr.Zero) {
				str = "{NULL}";
			} else {
				Byte[] buf;
		
				buf = _HDATA_to_bytes(hdata, size);
				if (buf != null) {
					str = RALDARA.Utilities.util.ToString(buf);
				} else {
					str = "{NOTHING}";
				}
			}
			return str;
		}

		/// <summary>
		/// With size -1 the byte count is queried first. Any size of zero or less leaves the result
		/// null instead of an empty array.
		/// </summary>
		protected Byte[] _HDATA_to_bytes(IntPtr hdata, int size)
		{
			Byte[] buf = null;

			if (size == -1) {
				size = (int)DdeGetData(hdata, null, 0, 0);
			}
			if (size > 0) {
				buf = new Byte[size];
				size = (int)DdeGetData(hdata, buf, (uint)size, 0);
			}

			return buf;
		}

		protected int _HDATA_get_size(IntPtr hdata)
		{
			int size;

			size = (int)DdeGetData(hdata, null, 0, 0);

			return size;
		}

		/// <summary>
		/// Binds the callback delegate before init can pass it to DdeInitialize and sets both
		/// timeouts to 1000 ms.
		/// </summary>
		public DDEML()
		{
			_callback = new DdeCallback(_process_dde_event);
			ConnectTimeout = 1000;
			RequestTimeout = 1000;
			_item_event_dict = new Hashtable();
		}

		/// <summary>
		/// Closes the conversation and its string handles before ending the DDEML instance, because
		/// those handles are freed through Instance.
		/// </summary>
		~DDEML()
		{
			this.disconnect();
			this.uninit();
		}
	}
}
