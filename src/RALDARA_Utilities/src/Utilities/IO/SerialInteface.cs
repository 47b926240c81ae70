/*
 * Wraps a System.IO.Ports.SerialPort behind the CommInterface contract. Open(string) parses a
 * comma-separated settings string, applies it to the port and opens it, and Write, Read,
 * ClearInput and Close then act on that same port object. The private mportOpen flag and the
 * inherited connection_state are set together on a successful open and cleared together on Close,
 * and mportOpen blocks a second Open until Close runs. Write empties the input buffer before
 * sending, so a Read that follows sees only bytes received after that write. Results come back as
 * ErrorLog.report codes rather than exceptions, except for parse failures in Open.
 */
using System;
using System.IO.Ports;

namespace RALDARA.Utilities.IO
{
    /// <summary>
    /// Abstract CommInterface to handle serial connections.
    /// </summary>
    public class SerialInteface : CommInterface
    {
        private int port;
        private int baudRate;
        private int dataBits;
        private int bufferSize;
        private Parity parityA;
        private StopBits stopBitsA;
        /// <summary>
        /// Created once in the constructor and reused across every open/close cycle; it is
        /// protected, so derived classes can reach the port directly.
        /// </summary>
        protected SerialPort serialPortA;
        /// <summary>
        /// True only between a successful Open(string) and Close; it is exposed read-only through
        /// portOpen.
        /// </summary>
        private bool mportOpen;

        public SerialInteface()
        {
            // The defaults here are 9600 baud, 8 data bits, no parity and one stop bit, but
            // Open(string) overwrites all of them, and its fallback for an empty baud field is
            // 57600, not 9600.
            serialPortA = new SerialPort();
            serialPortA.BaudRate = 9600;
            serialPortA.DataBits = 8;
            serialPortA.Parity = Parity.None;
            serialPortA.StopBits = StopBits.One;
            connection_state = ConnectionState.NOTCONNECTED;
            bufferSize = 2048;
            mportOpen = false;
        }

        public bool portOpen
        {
            get { return mportOpen; }
        }

        public override int Open()
        {
            // With no port or settings given, this overload opens nothing and only reports
            // UNDEFINED.
            return ErrorLog.report(ERROR_CODES.UNDEFINED);
        }

        /// <summary>
        /// Opens the serial connection.
        /// </summary>
        /// <param name="connectstr">The connection string
        /// format:
        /// port (number or com name), baud rate, data bits, parity (N, E, O), stop bits (1, 1.5, 2)</param>
        /// <returns>The ERROR_CODES value indicating success.</returns>
        public override int Open(string connectstr)
        {
            string param_string = ",";
            char[] srtsplit = param_string.ToCharArray();
            string[] string_params = null;

            // Opening again before Close is refused with UNABLE_TO_OPEN_FILE, so the settings of a
            // live port are not changed while it is connected.
            if (mportOpen == true)
            {
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 1,
                                       "Unable to open port, port is already open.");
            }

            // The count of 5 keeps any extra commas in the last piece, e.g. "COM1,9600,8,N,1,X"
            // yields "1,X" as the stop-bits field. Fewer than five pieces fall through to the
            // INVALID_PARAMETER branch at the end.
            string_params = connectstr.Split(srtsplit, 5);

            if (string_params.Length == 5)
            {
                for (int i = 0; i < string_params.Length; i++)
                {
                    // Upper-casing lets "com3" or "e" match the "COM" and parity tests below.
                    string_params[i] = string_params[i].ToUpper();
                    string_params[i] = string_params[i].Trim();
                }

                // Example: "COM3" becomes "3", giving port 3, and a bare "COM" or an empty field
                // gives port 1. This Parse and the others below run outside the try block, so a
                // non-numeric field throws to the caller instead of being reported.
                if (string_params[0].StartsWith("COM"))
                {
                    string_params[0] = string_params[0].Substring(3);
                    if (string_params[0].Length > 0)
                        port = Int32.Parse(string_params[0]);
                    else
                        port = 1;
                }
                else
                {
                    if (string_params[0].Length > 0)
                        port = Int32.Parse(string_params[0]);
                    else
                        port = 1;
                }


                if (string_params[1].Length > 0)
                {
                    baudRate = Int32.Parse(string_params[1]);
                    // A zero or negative baud rate falls back to 57600, as an empty field does.
                    if (baudRate <= 0)
                        baudRate = 57600;
                }
                else
                {
                    baudRate = 57600;
                }

                if (string_params[2].Length > 0)
                {
                    dataBits = Convert.ToInt32(string_params[2], 10);
                    if (dataBits <= 0)
                        dataBits = 8;
                }
                else
                {
                    dataBits = 8;
                }

                if (string_params[3].Length > 0)
                {
                    // Only the first character is tested, so "EVEN" gives Even and "ODD" gives
                    // Odd; any other letter falls back to None.
                    if (string_params[3].Substring(0, 1).Equals("N"))
                    {
                        parityA = Parity.None;
                    }
                    else if (string_params[3].Substring(0, 1).Equals("E"))
                    {
                        parityA = Parity.Even;
                    }
                    else if (string_params[3].Substring(0, 1).Equals("O"))
                    {
                        parityA = Parity.Odd;
                    }
                    else
                    {
                        parityA = Parity.None;
                    }
                }
                else
                {
                    parityA = Parity.None;
                }

                if (string_params[4].Length > 0)
                {
                    float stopBits = 1;
                    stopBits = float.Parse(string_params[4]);
                    // The exact float comparisons work because 1, 1.5 and 2 are represented
                    // exactly. Any other value, such as "3", falls back to One.
                    if (stopBits == 1)
                    {
                        stopBitsA = StopBits.One;
                    }
                    else if (stopBits == (float) 1.5)
                    {
                        stopBitsA = StopBits.OnePointFive;
                    }
                    else if (stopBits == 2)
                    {
                        stopBitsA = StopBits.Two;
                    }
                    else
                    {
                        stopBitsA = StopBits.One;
                    }
                }
                else
                {
                    stopBitsA = StopBits.One;
                }

                // define the port
                if (port == 0) port = 1;


                // Setting the properties and calling Open can throw, and each case maps to an
                // ErrorLog code and returns before mportOpen is set, so a failed open leaves the
                // object not connected. ArgumentOutOfRangeException must be caught before
                // ArgumentException because it derives from it.
                try
                {
                    // open our port
                    serialPortA.PortName = "Com" + port;
                    serialPortA.BaudRate = baudRate;
                    serialPortA.DataBits = dataBits;
                    serialPortA.Parity = parityA;
                    serialPortA.StopBits = stopBitsA;

                    serialPortA.Open();
                    }
                catch (System.IO.IOException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 4,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }
                catch (System.InvalidOperationException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 4,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }
                catch (System.ArgumentOutOfRangeException e)
                {
                    return ErrorLog.report(ERROR_CODES.PARAMETER_OUT_OF_RANGE, 2,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }
                catch (System.UnauthorizedAccessException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 2,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }
                catch (System.ArgumentException e)
                {
                    return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 2,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }
                catch (System.ApplicationException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 5,
                         "Open('" + connectstr + "') failed: " + e.Message);
                }

                // Both flags change only after serialPortA.Open has returned without throwing.
                mportOpen = true;
                connection_state = ConnectionState.CONNECTED;
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            }
            else
            {
                return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 3,
                                       "Invalid serial connection string: " + connectstr);
            }
        }


        /// <summary>
        /// Writes data to serial line
        /// </summary>
        /// <param name="data">Data to write to serial line</param>
        /// <returns>Success or failure</returns>
        public override int Write(byte[] data)
        {
            // Discarding unread input first ties the next Read to replies to this write rather
            // than to earlier traffic.
            serialPortA.DiscardInBuffer();
            OnWriteStart(data, 0, data.Length);
            try
            {
                serialPortA.Write(data, 0, data.Length);
                
            }
            catch (Exception e)
            {
                // OnWriteDone is raised on both the failure and the success path, so a started
                // write gets a done notification whether the port write succeeds or throws.
                OnWriteDone(data, 0, data.Length);
                return ErrorLog.report(ERROR_CODES.CONNECTION_TERMINATED, e.ToString());
            }
            OnWriteDone(data, 0, data.Length);
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }

        /// <summary>
        /// Writes to the serial lines
        /// </summary>
        /// <param name="data">Data to write to the serial lines</param>
        /// <param name="length">Amount of data to write</param>
        /// <returns>Success or failure</returns>
        public override int Write(byte[] data, int length)
        {
            if (length > 0)
            {
                // Only the first length bytes are copied, so the one-argument Write sends exactly
                // that many; e.g. a 10-byte array with length 4 sends bytes 0 to 3. A length of 0
                // or less is rejected below without touching the port.
                byte[] writeData = new byte[length];
                Array.Copy(data, writeData, length);
                try
                {
                    return Write(writeData);
                }
                catch (InvalidOperationException e)
                {
                    return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1,
                                           e.Message.ToString());
                }
                catch (System.IO.IOException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, 2,
                                           e.Message.ToString());
                }
                catch (System.ApplicationException e)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, 3,
                                           e.Message.ToString());
                }
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            }
            else
            {
                return
                    ErrorLog.report(ERROR_CODES.PARAMETER_OUT_OF_RANGE, 2,
                                    "Length of write must be greater then 0: " +
                                    length);
            }
        }

        /// <summary>
        /// Reads data from the serial lines
        /// </summary>
        /// <param name="buffer">Data read from the serial lines</param>
        /// <param name="length">Amount of data to read</param>
        /// <param name="wait">Amount of time to wait for the data</param>
        /// <returns>Amount of data read, or failure</returns>
        public override int Read(out byte[] buffer, int length, int wait)
        {
            int bytesRead = 0;
            buffer = null;
            // milliseconds
            serialPortA.ReadTimeout = wait;
            // At 9600 baud or below, the caller's wait is replaced by one second plus a term that
            // grows with length and shrinks with baud rate; e.g. length 100 at 4800 baud gives
            // 1000 + 100*9600/4800 = 1200. Above 9600 baud the caller's wait is used as given.
            if (baudRate <= 9600)
            {
                serialPortA.ReadTimeout = 1000 + (int) (length*9600.0/(float) baudRate);
            }
            OnReadStart(null, 0, length);
            try
            {
                RALDARA.Utilities.Diagnostic.StopWatch sw = new RALDARA.Utilities.Diagnostic.StopWatch();
                sw.Start();
                // Spins, yielding the thread on each pass, until the full requested length is
                // buffered or the StopWatch passes ReadTimeout, so the read below never starts
                // with fewer bytes than were asked for.
                while (serialPortA.BytesToRead < length && sw.Elapsed() < serialPortA.ReadTimeout)
                { System.Threading.Thread.Sleep(0); }
                // A short buffer becomes a TimeoutException, so it takes the same
                // COMMUNICATION_TIMEOUT path, and buffer stays null.
                if (serialPortA.BytesToRead < length)
                {
                    throw new TimeoutException("Not enough Data to Receive: Read only " + 
                                               serialPortA.BytesToRead + 
                                               " of " + 
                                               length);
                }
                buffer = new byte[length];
                bytesRead = serialPortA.Read(buffer, 0, length);
            }

            catch (TimeoutException e)
            {
                return ErrorLog.report(ERROR_CODES.COMMUNICATION_TIMEOUT, 4,
                                      e.Message.ToString());
            }
            catch (InvalidOperationException e)
            {
                return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1,
                                       e.Message.ToString());
            }
            catch (System.IO.IOException e)
            {
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, 2,
                                       e.Message.ToString());
            }
            catch (System.ApplicationException e)
            {
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, 3,
                                       e.Message.ToString());
            }
            // Reached only on success, so OnReadDone fires only for completed reads and the return
            // value is the byte count. On failure the caller gets the ErrorLog code instead, and
            // buffer may be null.
            OnReadDone(buffer, 0, bytesRead);
            return bytesRead;
        }

        /// <summary>
        /// Clears the serial input buffer
        /// </summary>
        /// <returns>1</returns>
        public override int ClearInput()
        {
            // Returns 1 whether or not the port is open.
            serialPortA.DiscardInBuffer();
            return 1;
        }

        /// <summary>
        /// Closes the serial lines
        /// </summary>
        /// <returns>0</returns>
        public override int Close()
        {
            // Closing when the port is not open does nothing, so Close can be called repeatedly;
            // it returns 0 in every case.
            if (mportOpen == true)
            {
                serialPortA.Close();
                mportOpen = false;
                connection_state = ConnectionState.NOTCONNECTED;
            }
            return 0;
        }
    }
}
