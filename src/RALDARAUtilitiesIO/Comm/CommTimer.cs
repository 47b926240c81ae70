/*
 * Collects timing for a message exchange in six TimerList objects, driven by four calls the caller
 * makes around each send and receive. Each Update*Start / Update*End pair brackets one transfer.
 * Each End call starts the gap timers that the next Start call stores. Two flags let a
 * send-to-receive or receive-to-send gap be stored only when the opposite direction has finished
 * in between.
 */
using RALDARA.Utilities.Diagnostic;

namespace RALDARA.Utilities.IO
{
	public class CommTimer
	{
		#region Data Members
		// the sequence is as the data is expected to arrive
		protected TimerList _time_send;
		protected TimerList _time_recv;

		protected TimerList _time_inter_send;
		protected TimerList _time_inter_recv;

		protected TimerList _time_send_recv;
		protected TimerList _time_recv_send;

		/// <summary>
		/// Set by an End call and cleared by the opposite direction's Start call, so each flag
		/// stays true only until the reply begins.
		/// </summary>
		protected bool _data_sent;
		protected bool _data_recv;
		#endregion

		#region Public Properties

		public TimerList Send
		{
			get
			{
				return _time_send;
			}
		}

		public TimerList Recv
		{
			get
			{
				return _time_recv;		
			}
		}

		public TimerList InterSend
		{
			get
			{
				return _time_inter_send;
			}
		}

		public TimerList InterRecv
		{
			get
			{
				return _time_inter_recv;
			}
		}

		public TimerList Send_Recv
		{
			get
			{
				return _time_send_recv;
			}
		}

		public TimerList Recv_Send
		{
			get
			{
				return _time_recv_send;
			}
		}

		#endregion

		#region Public functions
		public void UpdateSendStart()
		{
			_time_send.Start();
			_time_inter_send.Store();

			// The receive-to-send gap is stored only when a receive ended since the last send
			// started. Clearing the flag below keeps a run of back-to-back sends from storing it
			// again.
			if (_data_recv)
				_time_recv_send.Store();

			_data_recv = false;
		}

		public void UpdateSendEnd()
		{
			_time_send.Store();
			_time_inter_send.Start();
			_time_send_recv.Start();
			_data_sent = true;
		}

		public void UpdateRecvStart()
		{
			_time_recv.Start();
			_time_inter_recv.Store();

			if (_data_sent)
				_time_send_recv.Store();

			_data_sent = false;
		}

		public void UpdateRecvEnd()
		{
			_time_recv.Store();
			_time_inter_recv.Start();
			_time_recv_send.Start();
			_data_recv = true;
		}
		#endregion

		#region Constructor(s)
		public CommTimer()
		{
			_time_send = new TimerList();
			_time_recv = new TimerList();

			_time_inter_send = new TimerList();
			_time_inter_recv = new TimerList();

			_time_send_recv = new TimerList();
			_time_recv_send = new TimerList();
		}
		#endregion
	}
}
