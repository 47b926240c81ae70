using System;
using RALDARA.Utilities.Diagnostic;

namespace RALDARA.Utilities.IO {
    /// <summary>
    /// Base for a byte pipe. Subclasses supply the transport. This class keeps the connection
    /// state, the timing statistics and the four message events.
    /// </summary>
    public abstract class CommInterface {

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommInterface() {
            // Every instance starts NOTCONNECTED. Nothing in this class changes the state
            // afterwards, so subclasses or callers must move it themselves.
            this.connection_state = ConnectionState.NOTCONNECTED;
            // The timer and status object are created once and never replaced here, so references
            // from Comm_Timer and Msg_Status stay current.
            this._comm_timer = new CommTimer();
            this._msg_status = new MsgStatus();
        }

        #region abstract interface

        /// <summary>
        /// Open the pipe to communicate.
        /// </summary>
        /// <returns></returns>
        public abstract int Open(); // add open to interface to get rid of any commport dependencies.
        
        /// <summary>
        /// Open the pipe to communicate.
        /// </summary>
        /// <param name="connectstr"></param>
        /// <returns></returns>
        public abstract int Open(string connectstr);

        /// <summary>
        /// Write data to the pipe.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public abstract int Write(byte[] data);

        /// <summary>
        /// Write data to the pipe.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns>number of bytes sent</returns>
        public abstract int Write(byte[] data, int length);

        /// <summary>
        /// Read data from the pipe.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <param name="wait"></param>
        /// <returns></returns>
        public abstract int Read(out byte[] buffer, int length, int wait);

        /// <summary>
        /// Close the pipe
        /// </summary>
        /// <returns></returns>
        public abstract int Close();

        /// <summary>
        /// Clear the input pipe.
        /// </summary>
        /// <returns></returns>
        public abstract int ClearInput();

        #endregion

        #region data

        /// <summary>
        /// Timing statistics implementation.
        /// </summary>
        protected CommTimer _comm_timer;
        public CommTimer Comm_Timer {
            get { return this._comm_timer; }
        }

        /// <summary>
        /// The various connection states.
        /// </summary>
        public enum ConnectionState {
            /// <summary>
            /// NOTCONNECTED is value 0, the enum default, so a field that was never assigned also
            /// reads as not connected.
            /// </summary>
            NOTCONNECTED,
            CONNECTING,
            CONNECTED,
            CLOSING
        } // end ConnectionState

        /// <summary>
        /// Connection State
        /// </summary>
        public ConnectionState connection_state;

        #endregion

        #region event management and interface

        /// <summary>
        /// message status
        /// </summary>
        public class MsgStatus {

            /// <summary>
            /// Constructor.
            /// </summary>
            public MsgStatus() {
                // Both ids start at 0, so the first OnWriteStart or OnReadStart reports id 1. The
                // times start at construction so they are never DateTime's default before the
                // first message.
                this.write_id = 0;
                this.write_time = HiResTime.Now;
                this.read_id = 0;
                this.read_time = HiResTime.Now;
            } // end constructor

            /// <summary>
            /// write id and time updated
            /// </summary>
            protected int write_id;
            public int WriteId {
                get { return this.write_id; }
                // Setting the id also stamps the time, so WriteTime always marks the last id
                // change. The time cannot be set on its own.
                set {
                    this.write_id = value;
                    this.write_time = HiResTime.Now;
                }
            }

            /// <summary>
            /// read id and time updated
            /// </summary>
            protected int read_id;
            public int ReadId {
                get { return this.read_id; }
                // Same rule as WriteId: each change of ReadId restamps ReadTime.
                set {
                    this.read_id = value;
                    this.read_time = HiResTime.Now;
                }
            }

            /// <summary>
            /// write msg time
            /// </summary>
            protected DateTime write_time;
            public DateTime WriteTime {
                get { return this.write_time; }
            }

            /// <summary>
            /// read msg time
            /// </summary>
            protected DateTime read_time;
            public DateTime ReadTime {
                get { return this.read_time; }
            }

        } // end MsgStatus

        /// <summary>
        /// Message Status data for clients of this class
        /// </summary>
        protected MsgStatus _msg_status;
        /// <summary>
        /// One status object is shared by all four events and updated in place. A handler that
        /// keeps it will see later ids and times, so it should copy the values it needs.
        /// </summary>
        public MsgStatus Msg_Status {
            get { return this._msg_status; }
        }

        /// <summary>
        /// Message handler interface
        /// </summary>
        /// <param name="status"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public delegate void MsgHandler(MsgStatus status, byte[] buffer, int offset, int length);

        /// <summary>
        /// Event management
        /// </summary>
        private MsgHandler writeStartHandlers;
        private MsgHandler writeDoneHandlers;
        private MsgHandler readStartHandlers;
        private MsgHandler readDoneHandlers;

        /// <summary>
        /// Events available to clients of this class.
        /// </summary>
        public event MsgHandler WriteStart {
            add {
                writeStartHandlers += value;
            }
            remove {
                writeStartHandlers -= value;
            }
        }

        public event MsgHandler WriteDone {
            add {
                writeDoneHandlers += value;
            }
            remove {
                writeDoneHandlers -= value;
            }
        }

        public event MsgHandler ReadStart {
            add {
                readStartHandlers += value;
            }
            remove {
                readStartHandlers -= value;
            }
        }

        public event MsgHandler ReadDone {
            add {
                readDoneHandlers += value;
            }
            remove {
                readDoneHandlers -= value;
            }
        }

        #endregion

        #region protected methods

        protected virtual void OnWriteStart(byte [] buffer, int offset, int length) {
            // The id is bumped and the send start recorded before handlers run. WriteStart
            // handlers therefore already see the new id, for example 2 on the second write.
            this._msg_status.WriteId = this._msg_status.WriteId+1;
            this._comm_timer.UpdateSendStart();
            // A null delegate means no subscribers, and invoking null would throw.
            if (writeStartHandlers != null) {
                writeStartHandlers(this._msg_status, buffer, offset, length);
            }
        }

        protected virtual void OnWriteDone(byte[] buffer, int offset, int length) {
            // The id is not touched on completion, so WriteDone carries the same WriteId as its
            // WriteStart.
            this._comm_timer.UpdateSendEnd();
            if (writeDoneHandlers != null) {
                writeDoneHandlers(this._msg_status, buffer, offset, length);
            }
        }

        protected virtual void OnReadStart(byte[] buffer, int offset, int length) {
            // Same order as writing: ReadStart handlers see the incremented ReadId and the fresh
            // ReadTime.
            this._msg_status.ReadId = this._msg_status.ReadId+1;
            this._comm_timer.UpdateRecvStart();
            if (readStartHandlers != null) {
                readStartHandlers(this._msg_status, buffer, offset, length);
            }
        }

        protected virtual void OnReadDone(byte[] buffer, int offset, int length) {
            // ReadDone reports the ReadId of the matching ReadStart.
            this._comm_timer.UpdateRecvEnd();
            if (readDoneHandlers != null) {
                readDoneHandlers(this._msg_status, buffer, offset, length);
            }
        }

        #endregion

    } // end CommInterface

}
