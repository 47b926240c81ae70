/*
 * Builds Modbus ASCII request frames, sends them over a CommInterface, and parses the hex-encoded
 * replies back into binary arrays. Each public request method packs a binary PDU with the device
 * address and appends the LRC8 of those bytes. It turns both into hex text framed by ':' and CR
 * LF, then calls SendMessage and a matching receive method inside a retry loop. ReceiveMessage
 * handles register functions 3, 4, 6 and 16 and their exception replies. LDARead and LDAWrite use
 * function 0x45 frames with a 24-byte header, which LDAReceiveMessage parses into the LDA_ fields.
 * The receivers read the port in fixed-size chunks, so the character counts they request must
 * match the frame layout exactly.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using RALDARA.Utilities.IO;

namespace RALDARA.Utilities.IO {
    /// <summary>
    /// Uses deviceAddress, headerWaitTime, bodyWaitTime, the retry settings and the LDA_ fields,
    /// none of which are declared in this class. Every request built here is addressed to
    /// deviceAddress, and every reply is checked against it.
    /// </summary>
    public class ModbusASCII : Modbus {

        /// <summary>
        /// Port used by SendMessage and both receive methods. It stays null after the parameterless
        /// constructor, and then SendMessage returns PORTCLOSED, so the receive methods are never
        /// reached with a null port.
        /// </summary>
        private CommInterface comm_interface;

        /// <summary>
        /// Reports ASCII framing for this class.
        /// </summary>
        public override PROTOCOLTYPE protocol {
            get { return PROTOCOLTYPE.ASCII; }
        }

        public ModbusASCII()
            : base() {
            // Only this constructor raises bodyWaitTime, which bounds the reads of reply bodies in
            // the receive methods. The constructor that takes a CommInterface keeps whatever the
            // base constructor set.
            this.bodyWaitTime = 2000; //override base class
        }

        // constructor with a comm interface
        public ModbusASCII(CommInterface rcomm_interface)
            : base() {
            // No null check is made here; a null argument leaves the object like the parameterless
            // constructor but without the 2000 ms body wait.
            comm_interface = rcomm_interface;
        }

        //This function sends a Holding Register Read Request to the Modbus slave.
        public override COMMERRORS ReadHoldingRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata) {

            // Binary PDU of address, function, start register and count, with each 16-bit value
            // split high byte first; register 1000 gives 0x03 then 0xE8. Values above 65535 lose
            // their upper bits in the byte casts.
            byte[] outdata = new byte[6];					//setup boolean array to accept results
            rxdata = null;
            outdata[0] = deviceAddress;						//slave address
            outdata[1] = 3;									//Function 3
            outdata[2] = (byte)(StartingRegister / 256);	//Hi byte of Register to read
            outdata[3] = (byte)(StartingRegister % 256);	//Lo byte
            outdata[4] = (byte)(NumRegisters / 256);		//Hi byte of number of registers
            outdata[5] = (byte)(NumRegisters % 256);		//Lo byte

            // The LRC covers all six binary bytes, address included, before hex conversion.
            byte checksum = CommUtilities.LRC8(outdata, 6);			//Calc LRS
            string hexstring = util.toHex(outdata);					//Convert the whole thing to a hex string
            string hexchecksum = util.toHex(checksum);

            // The text sent is ':' followed by the hex of the PDU, the hex of the LRC, then CR LF.
            string outstring = ":";
            outstring += hexstring;							//append the hex string
            outstring += hexchecksum;						//append the checksum
            outstring += "\r\n";							//append end of ASCII message

            // From here outdata holds the ASCII text, not the binary PDU, and this same buffer is
            // resent unchanged on every attempt.
            outdata = util.toArr(outstring, 1);				//Convert to ASCII byte array

            // With retries off the loop runs exactly once. With them on it runs
            // retryCountReadHoldingRegisters times, and a count of zero or less still gives one
            // attempt because the test comes after the body.
            int attempt = 0;
            int maxAttempts = 1;
            if (EnableRetries)
                maxAttempts = retryCountReadHoldingRegisters;
            COMMERRORS err;
            do {
                // A send failure skips the receive but still sleeps and counts as an attempt, so
                // port errors are retried just like bad replies.
                err = SendMessage(outdata);							//Send it
                if (err == COMMERRORS.OK) {
                    // rxdata is replaced on each attempt. After a failed final attempt it is null
                    // unless the frame was decoded before a BADCRC or exception result.
                    err = ReceiveMessage(Function_Code.READHOLDINGREGISTERS, out rxdata, StartingRegister, NumRegisters);	//Fill the bytearray for return
                    if (err == COMMERRORS.OK)
                        return err;
                }
                // The sleep also runs after the last failed attempt, so a failing call takes at
                // least maxAttempts times waitBeforeRetryMs.
                Thread.Sleep(waitBeforeRetryMs);
                attempt++;
            } while (attempt < maxAttempts);

            // Only the error from the final attempt is returned; earlier errors are discarded.
            return err;
        }

        public override COMMERRORS ReadInputRegisters(int StartingRegister, int NumRegisters, out byte[] rxdata) {

            // Same frame layout and text framing as ReadHoldingRegisters, with function code 4.
            byte[] outdata = new byte[6];					//setup boolean array to accept results
            rxdata = null;
            outdata[0] = deviceAddress;						//slave address
            outdata[1] = 4;									//Function 4
            outdata[2] = (byte)(StartingRegister / 256);	//Hi byte of Register to read
            outdata[3] = (byte)(StartingRegister % 256);	//Lo byte
            outdata[4] = (byte)(NumRegisters / 256);		//Hi byte of number of registers
            outdata[5] = (byte)(NumRegisters % 256);		//Lo byte

            byte checksum = CommUtilities.LRC8(outdata, 6);	//Calc LRS
            string hexstring = util.toHex(outdata);			//Convert the whole thing to a hex string
            string hexchecksum = util.toHex(checksum);

            string outstring = ":";
            outstring += hexstring;							//append the hex string
            outstring += hexchecksum;						//append the checksum
            outstring += "\r\n";							//append end of ASCII message

            outdata = util.toArr(outstring, 1);				//Convert to ASCII byte array

            int attempt = 0;
            int maxAttempts = 1;
            if (EnableRetries)
                maxAttempts = retryCountReadHoldingRegisters;
            COMMERRORS err;
            do {
                err = SendMessage(outdata);							//Send it
                if (err == COMMERRORS.OK) {
                    // ReceiveMessage treats function 4 the same as function 3, expecting a byte
                    // count equal to twice NumRegisters.
                    err = ReceiveMessage(Function_Code.READINPUTREGISTERS, out rxdata, StartingRegister, NumRegisters);		//Fill the bytearray for return
                    if (err == COMMERRORS.OK)
                        return err;
                }
                Thread.Sleep(waitBeforeRetryMs);
                attempt++;
            } while (attempt < maxAttempts);

            return err;
        }

        /// <summary>
        /// Writes one register with function 6. Data must hold at least two bytes: Data[0] goes out
        /// as the high byte and Data[1] as the low byte. A null or shorter array throws before
        /// anything is sent.
        /// </summary>
        public override COMMERRORS PresetSingleRegister(int Register, byte[] Data) {

            // Receives the decoded echo from ReceiveMessage, but the method never returns it, so
            // callers see only the status.
            byte[] rxdata = null;
            byte[] outdata = new byte[6];
            outdata[0] = deviceAddress;										//slave address
            outdata[1] = 6;													//Function 6
            outdata[2] = (byte)(Register / 256);							//register to write
            outdata[3] = (byte)(Register % 256);
            outdata[4] = Data[0];
            outdata[5] = Data[1];

            byte checksum = CommUtilities.LRC8(outdata, 6);					//Calc LRS
            string hexstring = util.toHex(outdata);							//Convert the whole thing to a hex string
            string hexchecksum = util.toHex(checksum);

            string outstring = ":";
            outstring += hexstring;											//append the hex string
            outstring += hexchecksum;										//append the checksum
            outstring += "\r\n";											//append end of ASCII message

            outdata = util.toArr(outstring, 1);								//Convert to ASCII byte array

            int attempt = 0;
            int maxAttempts = 1;
            if (EnableRetries)
                maxAttempts = retryCountPresetSingleRegister;
            COMMERRORS err;
            do {
                err = SendMessage(outdata);											//Send it
                if (err == COMMERRORS.OK) {
                    // Passes 1 as the count, but ReceiveMessage ignores the count for functions 6
                    // and 16 and reads a fixed 10 characters instead.
                    err = ReceiveMessage(Function_Code.PRESETSINGLEREGISTER, out rxdata, Register, 1);		//Fill the bytearray for return
                    if (err == COMMERRORS.OK)
                        return err;
                }
                Thread.Sleep(waitBeforeRetryMs);
                attempt++;
            } while (attempt < maxAttempts);

            return err;
        }

        /// <summary>
        /// Writes NumRegisters registers with function 16. Data holds the register values as raw
        /// bytes in order and must be exactly two bytes per register.
        /// </summary>
        public override COMMERRORS PresetMultipleRegisters(int StartingAddress, int NumRegisters, byte[] Data) {
            byte[] rxdata = null;
            int datalen = Data.Length;
            // The byte-count field is one byte, so at most 127 registers fit; 128 would need 256.
            // Both checks return ERROR without touching the port, while a null Data has already
            // thrown at the Length read above.
            if( ((NumRegisters*2)>255)) {
                return COMMERRORS.ERROR;
            } else if((NumRegisters * 2) != datalen) {
                return COMMERRORS.ERROR;
            }

            // Seven header bytes (address, function, start, count, byte count) followed by the
            // data. For 3 registers the binary frame is 13 bytes, and with two hex characters per
            // byte the text is 1 + 26 + 2 + 2 = 31 characters.
            byte[] outdata = new byte[7 + datalen];
            outdata[0] = deviceAddress;											//slave address
            outdata[1] = 16;													//Function 16
            outdata[2] = (byte)(StartingAddress / 256);							//register to write
            outdata[3] = (byte)(StartingAddress % 256);
            outdata[4] = (byte)(NumRegisters / 256);
            outdata[5] = (byte)(NumRegisters % 256);
            outdata[6] = (byte)(NumRegisters*2);
            Array.Copy(Data, 0, outdata, 7, datalen);

            // The LRC covers the whole binary frame, including the copied data.
            byte checksum = CommUtilities.LRC8(outdata, 7+datalen);				//Calc LRS
            string hexstring = util.toHex(outdata);								//Convert the whole thing to a hex string
            string hexchecksum = util.toHex(checksum);

            string outstring = ":";
            outstring += hexstring;												//append the hex string
            outstring += hexchecksum;											//append the checksum
            outstring += "\r\n";												//append end of ASCII message

            outdata = util.toArr(outstring, 1);									//Convert to ASCII byte array

            int attempt = 0;
            int maxAttempts = 1;
            if (EnableRetries)
                maxAttempts = retryCountPresetMultipleRegisters;
            COMMERRORS err;
            do {
                err = SendMessage(outdata);												//Send it
                if (err == COMMERRORS.OK) {
                    // The reply echoes start address and register count, which ReceiveMessage
                    // decodes without comparing them against these arguments.
                    err = ReceiveMessage(Function_Code.PRESETMULTIPLEREGISTERS, out rxdata, StartingAddress, NumRegisters);			//Fill the bytearray for return
                    if (err == COMMERRORS.OK)
                        return err;
                }
                Thread.Sleep(waitBeforeRetryMs);
                attempt++;
            } while (attempt < maxAttempts);

            return err;
        }


        //Local functions------------------------------------------------------------------

        private COMMERRORS SendMessage(byte[] outdata) {
            // Only SendMessage checks for a missing port. The receive methods use comm_interface
            // directly and rely on being called after a successful send.
            if (comm_interface == null) return COMMERRORS.PORTCLOSED; // built without a comm interface
            int retval = comm_interface.Write(outdata);
            // Write's integer result is read as an ERROR_CODES value, and anything but SUCCESS
            // becomes a generic ERROR, so the specific code is not passed on.
            ERROR_CODES write_status = (ERROR_CODES)retval;
            if (write_status != ERROR_CODES.SUCCESS) {
                return COMMERRORS.ERROR;
            }
            return COMMERRORS.OK;
        }

        /// <summary>
        /// Parses one Modbus ASCII reply for functions 3, 4, 6 or 16, or the exception reply to
        /// them, reading the port piece by piece. It reads one character at a time until ':', then
        /// two hex characters each for address and function, then a body whose size depends on the
        /// function. Each Read must return exactly the count asked for, or the method stops. A
        /// short header read returns TIMEOUT and a short body read returns BADLEN. On success, data
        /// holds the binary frame without its LRC.
        /// </summary>
        private COMMERRORS ReceiveMessage(Function_Code fc, out byte[] data, int startingRegister, int numRegisters) {
            byte[] rxdata = null;
            int rxcount = 0;
            bool messageStart = false;
            bool abortReceive = false;
            data = null;
            int count = 1;
            // Header pieces use headerWaitTime, and the preset replies do too. bodyWaitTime is
            // used only for register data and exception bodies.
            int timeout = headerWaitTime;

            //wait for startup character
            while (!messageStart && !abortReceive) {
                // Bytes other than ':' are logged and skipped, so noise before the frame is
                // tolerated. Only a read that returns fewer than one byte ends the wait.
                rxcount  = comm_interface.Read(out rxdata, count, timeout);
                if (rxcount == count) {
                    if (rxdata[0] == ':')
                        messageStart = true;
                    else
                        MsgLog.report("<color=FFFF0000> waiting for ':', got " + util.toHex(rxdata[0]));
                } else {
                    // A short read here means nothing arrived within headerWaitTime, which the
                    // code below reports as TIMEOUT.
                    abortReceive = true;
                }
            }

            if (messageStart) {
                count = 2;
                timeout = headerWaitTime;
                rxcount = comm_interface.Read(out rxdata, count, timeout);
                if (rxcount == count) {
                    // Two hex characters give the address byte, so "11" is 17. A reply carrying
                    // any other address returns WRONGTOKEN.
                    int val = (int)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                    if (val == deviceAddress) {
                        rxcount = comm_interface.Read(out rxdata, count, timeout);
                        if (rxcount == count) {
                            val = (int)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                            // A matching function code takes the normal path. The same code with
                            // bit 0x80 set takes the exception path further down.
                            if (val == (int)fc) {   
                                if (fc == Modbus.Function_Code.READHOLDINGREGISTERS || fc == Modbus.Function_Code.READINPUTREGISTERS) {
                                    // Two more characters give the byte count, which sets the
                                    // length of the data read that follows.
                                    rxcount = comm_interface.Read(out rxdata, count, timeout);
                                    if (rxcount == count) {
                                        int numbytes = (int)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                                        // The byte count must be exactly twice the requested
                                        // register count, otherwise BADLEN is returned.
                                        if (numbytes != numRegisters * 2)
                                            return COMMERRORS.BADLEN;
                                        // Two characters per data byte plus two for the LRC; for 2
                                        // registers, numbytes is 4 and 10 characters are read.
                                        count = (numbytes * 2) + 2;		//add 2 for the checksum
                                        timeout = this.bodyWaitTime;
                                        rxcount = comm_interface.Read(out rxdata, count, timeout);
                                        if (rxcount == count) {
                                            // Rebuilds the binary response as address, function,
                                            // byte count and data, so the LRC can be recomputed
                                            // over exactly the bytes the device summed.
                                            data = new byte[3 + numbytes];	//unpack message in form that Modbus Library expects
                                            data[0] = deviceAddress;
                                            data[1] = (byte)fc;
                                            data[2] = (byte)numbytes;
                                            int j = 3;
                                            // i advances twice per pass, once in the header and
                                            // once in the body, so each pair of hex characters
                                            // becomes one byte.
                                            for (int i = 0; i < numbytes * 2; i++) {
                                                data[j] = (byte)CommUtilities.HexASCIItoUint(rxdata, i, 2);
                                                j++;
                                                i++;
                                            }
                                            // The received LRC sits right after the data
                                            // characters, at offset numbytes*2. The comparison
                                            // comes after the CR LF read, so the trailer is
                                            // consumed even when the checksum fails.
                                            byte chkill = (byte)CommUtilities.HexASCIItoUint(rxdata, numbytes * 2, 2);
                                            byte cchkill = CommUtilities.LRC8(data, 3 + numbytes);
                                        
                                            //get the CR LF
                                            count = 2;
                                            // The trailer read has a fixed 30 ms limit. Missing or
                                            // wrong CR LF characters are only logged and never
                                            // change the result.
                                            rxcount = comm_interface.Read(out rxdata, count, 30);
                                            if (rxcount > 0) {
                                                if (rxdata[0] != 0x0D)
                                                    MsgLog.report("CR Expected.  Got " + util.toHex(rxdata[0]));
                                                if (rxcount > 1){
                                                    if( rxdata[1] != 0x0A)
                                                        MsgLog.report("LF Expected.  Got "+ util.toHex(rxdata[1]));
                                                } else {
                                                    MsgLog.report("LF Expected. ");
                                                }
                                            } else {
                                                MsgLog.report("<color=FFFF0000>CR LF Time Out");
                                            }

                                            // A bad LRC returns BADCRC with data already filled,
                                            // so callers must check the status before using data.
                                            if (chkill != cchkill)
                                                return COMMERRORS.BADCRC;
                                            return COMMERRORS.OK;

                                        } else {
                                            return COMMERRORS.BADLEN;
                                        }

                                    } else {
                                        return COMMERRORS.BADLEN;
                                    }

                                } else if (fc == Modbus.Function_Code.PRESETSINGLEREGISTER || fc == Modbus.Function_Code.PRESETMULTIPLEREGISTERS) {
                                    // Function 6 and 16 replies carry four binary bytes (register
                                    // or start address, then value or count) as 8 hex characters,
                                    // plus 2 for the LRC.
                                    count = 10;
                                    rxcount = comm_interface.Read(out rxdata, count, timeout);
                                    if (rxcount == count) {
                                        //unpack message in form that Modbus Library expects
                                        data = new byte[6];
                                        data[0] = deviceAddress;
                                        data[1] = (byte)fc;
                                        int j = 2;
                                        for (int i = 0; i < 8; i++) {
                                            data[j] = (byte)CommUtilities.HexASCIItoUint(rxdata, i, 2);
                                            j++;
                                            i++;
                                        }
                                        // The LRC follows the 8 data characters at offset 8 and is
                                        // checked against the six-byte rebuilt frame.
                                        byte chkill = (byte)CommUtilities.HexASCIItoUint(rxdata, 8, 2);
                                        byte cchkill = CommUtilities.LRC8(data, 6);

                                        //get the CR LF
                                        count = 2;
                                        rxcount = comm_interface.Read(out rxdata, count, 30);
                                        if (rxcount > 0) {
                                            if (rxdata[0] != 0x0D)
                                                MsgLog.report("CR Expected.  Got " + util.toHex(rxdata[0]));
                                            if (rxcount > 1) {
                                                if (rxdata[1] != 0x0A)
                                                    MsgLog.report("LF Expected.  Got " + util.toHex(rxdata[1]));
                                            } else {
                                                MsgLog.report("LF Expected. ");
                                            }

                                        } else {
                                            MsgLog.report("<color=FFFF0000>CR LF Time Out");
                                        }

                                        if (chkill != cchkill)
                                            return COMMERRORS.BADCRC;
                                        return COMMERRORS.OK;

                                    } else {
                                        return COMMERRORS.BADLEN;
                                    }

                                } else {
                                    // Function codes other than 3, 4, 6 and 16 are rejected here,
                                    // even when the device echoed them correctly.
                                    return COMMERRORS.WRONGTOKEN;
                                }

                            } else if (val == ((int)fc | 0x80)) //Exception Errors only have 1 byte
                            {
                                // Two characters for the exception code and two for the LRC, read
                                // within bodyWaitTime.
                                count = 4;
                                timeout = this.bodyWaitTime;
                                rxcount = comm_interface.Read(out rxdata, count, timeout);
                                if (rxcount == count) {
                                    //unpack message in form that Modbus Library expects
                                    data = new byte[3];
                                    data[0] = deviceAddress;
                                    // Stores the echoed exception function code, so the LRC is
                                    // computed over the same three bytes the device sent.
                                    data[1] = (byte)((byte)fc | 0x80);
                                    int j = 2;
                                    // The loop runs once and decodes characters 0 and 1 into
                                    // data[2].
                                    for (int i = 0; i < 1; i++) {
                                        data[j] = (byte)CommUtilities.HexASCIItoUint(rxdata, i, 2);
                                        j++;
                                        i++;
                                    }
                                    byte chkill = (byte)CommUtilities.HexASCIItoUint(rxdata, 2, 2);
                                    byte cchkill = CommUtilities.LRC8(data, 3);
                                    //get the CR LF
                                    count = 2;
                                    rxcount = comm_interface.Read(out rxdata, count, 30);
                                    if (rxcount > 0) {
                                        if (rxdata[0] != 0x0D)
                                            MsgLog.report("CR Expected.  Got " + util.toHex(rxdata[0]));
                                        if (rxcount > 1) {
                                            if (rxdata[1] != 0x0A)
                                                MsgLog.report("LF Expected.  Got " + util.toHex(rxdata[1]));
                                        } else {
                                            MsgLog.report("LF Expected. ");
                                        }

                                    } else {
                                        MsgLog.report("<color=FFFF0000>CR LF Time Out");
                                    }

                                    if (chkill != cchkill)
                                        return COMMERRORS.BADCRC;
                                    // A valid exception reply becomes a COMMERRORS value taken
                                    // from its exception code, and data holds the three-byte
                                    // frame.
                                    return MODBUSERR_to_COMMERRORS(data[2]);

                                } else {
                                    return COMMERRORS.BADLEN;
                                }

                            } else {
                                return COMMERRORS.WRONGTOKEN;
                            }

                        } else {
                            // This branch and the ones below are reached when a header read comes
                            // back short or the address or function does not match; none of them
                            // set data.
                            return COMMERRORS.TIMEOUT;
                        }

                    } else {
                        return COMMERRORS.WRONGTOKEN;
                    }

                } else {
                    return COMMERRORS.TIMEOUT;
                }

            } else {
                return COMMERRORS.TIMEOUT;
            }

        }


        //This function reads a block of data from the LDA device
        public override COMMERRORS LDARead(int CommandCode, int SubCmdCode, bool Continuation, bool LastBlock, out byte[] rxdata) {

            // The request for function 0x45 is a fixed 24-byte header with no user data. It holds
            // address, function, frame length 24 in bytes 2 and 3, flags, two unused bytes, then
            // command code, subcommand, status and data length at four bytes each.
            byte[] outdata = new byte[24];				//setup boolean array to accept results
            rxdata = null;
            // Clears any status from an earlier call, so it reads 0 if this call fails before a
            // reply header is parsed.
            LDA_StatusCode = 0;
            outdata[0] = deviceAddress;					//slave address
            outdata[1] = 0x45;							//Function 69 (0x45)

            //Length of the RTU Frame (hi byte)
            outdata[2] = 0x00;

            //Length of the RTU Frame (lo byte)
            outdata[3] = (byte)24;							//Header length is 24 bytes

            //Flags (hi byte)
            outdata[4] = 0x00;

            //Flags (lo byte)
            outdata[5] = 0x00;

            //Unused (2 bytes)
            outdata[6] = 0x00;
            outdata[7] = 0x00;

            //Command Code
            byte[] cmd = util.toArr(CommandCode, true);
            outdata[8] = cmd[0];
            outdata[9] = cmd[1];
            outdata[10] = cmd[2];
            outdata[11] = cmd[3];

            //Subcommand code
            outdata[12] = 0;
            outdata[13] = 0;
            outdata[14] = 0;
            outdata[15] = 0;

            //Status code
            outdata[16] = 0;
            outdata[17] = 0;
            outdata[18] = 0;
            outdata[19] = 0;

            //Data length
            outdata[20] = 0;
            outdata[21] = 0;
            outdata[22] = 0;
            outdata[23] = 0;

            // Only commands 0x20 and 0x25 set flags and a subcommand. For every other code the
            // subcommand goes out as zero, and SubCmdCode only reaches LDAReceiveMessage.
            switch (CommandCode) {

                case 0x20:		//READ FILE BLOCK
                case 0x25:		//READ FILE FORMAT

                    //flags
                    if (Continuation)
                        outdata[4] = (byte)(outdata[4] | 0x80);

                    if (LastBlock)
                        outdata[4] = (byte)(outdata[4] | 0x40);

                    //subcommand code
                    cmd = util.toArr(SubCmdCode, true);
                    outdata[12] = cmd[0];
                    outdata[13] = cmd[1];
                    outdata[14] = cmd[2];
                    outdata[15] = cmd[3];
                    break;
            }

            //Calc LRS
            byte checksum = CommUtilities.LRC8(outdata, 16);

            //Convert the whole thing to a hex string
            string hexstring = util.toHex(outdata);
            string hexchecksum = util.toHex(checksum);

            string outstring = ":";
            outstring += hexstring;						//append the hex string
            outstring += hexchecksum;					//append the checksum
            outstring += "\r\n";						//append end of ASCII message

            outdata = util.toArr(outstring, 1);			//Convert to ASCII byte array
            COMMERRORS err;
            int i = 0;
            // Up to three attempts, with no delay and without checking EnableRetries. A send
            // failure returns at once, while any receive error resends the request.
            do {
                err = SendMessage(outdata);		//Send it
                if (err == COMMERRORS.OK) {
                    // rxdata ends up holding whatever the last receive attempt produced.
                    err = LDAReceiveMessage(out rxdata, CommandCode, SubCmdCode);	//Fill the bytearray for return
                } else {
                    return err;
                }
                i++;
            } while (err != COMMERRORS.OK && i < 3);

            return err;

        }

        //This function writes data to the LDA device
        public override COMMERRORS LDAWrite(int CommandCode, int SubCmdCode, int TotalLength, LDA_Flags Flags, byte[] Data, out byte[] rxdata) {

            // The out value stays null until a reply is decoded.
            rxdata = null;
            LDA_StatusCode = 0;
            int outdatasize;

            // Rejects unknown command codes before anything is built, and picks the frame size.
            // Header-only commands get 24 bytes and the rest get 24 plus Data.Length, so Data may
            // be null only for the header-only group.
            switch (CommandCode) {

                case 0x02:	//READ_FILE MATCHING
                case 0x03:	//READ_FILE LOCKING
                case 0x05:	//CLEAR_COUNTERS
                case 0x07:	//GET_CONFIG
                case 0x0d:	//WRITE_FILE_ATTRIBUTE
                case 0x28:	//WRITE_TIMEP_AND_DATE
                    outdatasize = 24;
                    break;
                case 0x04:	//READ_FILE CONTINUATION
                case 0x0b:	//FILE_CODE_CTL FIND
                case 0x0c:	//FILE_CODE_CTL ALTERNATIVE
                case 0x1E:	//WRITE_FILE BLOCK
                case 0x21:	//WriteFormDescription
                case 0x22:	//WRITE_CMDLOG ENTRY
                case 0x23:	//VERIFY_PASSWORD
                case 0x24:	//WRITE_PASSWORD
                case 0x25:	//READ_FILE FORMAT
                case 0x26:	//WRITE_FILE CONTINUATION
                case 0x27:	//WRITE_FILE HEADER
                case 0x29:	//WRITE_ENGINEERING CONSTANT Write Data Values
                    outdatasize = 24 + Data.Length;
                    break;
                default:
                    return COMMERRORS.UNSUPPORTED_COMMAND;

            }

            // The frame length written into bytes 2 and 3 is the full binary size; for 100 data
            // bytes it is 124, sent as 0x00 then 0x7C.
            int msgsize = outdatasize;
            byte[] outdata = new byte[outdatasize];				//setup array to accept results

            //Unpack the whole damn thing
            outdata[0] = deviceAddress;					//slave address
            outdata[1] = 0x45;							//Function 69 (0x45)

            //Length of the RTU Frame (hi byte)
            outdata[2] = (byte)(msgsize / 256);

            //Length of the RTU Frame (lo byte)
            outdata[3] = (byte)(msgsize % 256);

            //Flags (hi byte)
            outdata[4] = 0x00;

            //Flags (lo byte)
            outdata[5] = 0x00;

            //Unused (2 bytes)
            outdata[6] = 0x00;
            outdata[7] = 0x00;

            // LastBlock is applied for every command, before the per-command switch adds its own
            // flag bits.
            if (Flags.LastBlock)
                outdata[4] = (byte)(outdata[4] | 0x40);

            //Command Code
            byte[] cmd = util.toArr(CommandCode, true);
            outdata[8] = cmd[0];
            outdata[9] = cmd[1];
            outdata[10] = cmd[2];
            outdata[11] = cmd[3];

            //Subcommand code
            outdata[12] = 0;
            outdata[13] = 0;
            outdata[14] = 0;
            outdata[15] = 0;

            //Status code
            outdata[16] = 0;
            outdata[17] = 0;
            outdata[18] = 0;
            outdata[19] = 0;

            //Data length
            outdata[20] = 0;
            outdata[21] = 0;
            outdata[22] = 0;
            outdata[23] = 0;

            int i;
			
			// Fills the command-specific fields. Each branch sets i to the full frame size, so the
			// LRC always covers every byte built.
			switch (CommandCode) {

				case 0x02://Read File Matching
				case 0x03://Read File Locking
				case 0x05://CLEAR COUNTERS
				case 0x0d:	//WRITE_FILE_ATTRIBUTE
				case 0x28:	//WRITE TIMEP AND DATE
					i=msgsize;
					break;
					
				// Get Config is the only header-only command that sends a subcommand.
				case 0x07://Get Config
					i=msgsize;
					//Subcommand code
					cmd = util.toArr(SubCmdCode, true);
					outdata[12]=cmd[0];
					outdata[13]=cmd[1];
					outdata[14]=cmd[2];
					outdata[15]=cmd[3];
					break;

                // Continuation commands carry the subcommand, and put TotalLength rather than
                // Data.Length into the data-length field, before copying Data in after the header.
                case 0x04://Read File Continuation
				case 0x26://Write File Continuation
					
					//Flags - continuation is the only flag supported for this function
					if (Flags.Continuation)
						outdata[4] = (byte) (outdata[4] | 0x80);
					
					//Total Length
					int total=TotalLength;
					cmd = util.toArr(SubCmdCode, true);
					outdata[12]=cmd[0];
					outdata[13]=cmd[1];
					outdata[14]=cmd[2];
					outdata[15]=cmd[3];
					cmd = util.toArr(total, true);
					outdata[20] = cmd[0];
					outdata[21] = cmd[1];
					outdata[22] = cmd[2];
					outdata[23] = cmd[3];
					
					//Copy into the transmit buffer
					Array.Copy(Data,0,outdata,24,Data.Length);
					i=msgsize;
					break;


				// These commands support only the Directory flag, bit 0x20. They send Data.Length
				// in bytes 20 to 23, followed by the data itself.
				case 0x0b://FileCode Control Search
				case 0x0c://FileCode Control Search Alternate
                case 0x1e://write file block
                case 0x21://write form description
                case 0x22://write cmd log entry
                case 0x23://verify password
                case 0x24://write password
                case 0x25://read file format
                case 0x27://write file header
                case 0x29://write data values
                    //flags - directory is the only flag supported for these commands
					if (Flags.Directory)
						outdata[4] = (byte) (outdata[4] | 0x20);
			
					//limit is only sent with command 0x29
					if (CommandCode == 0x29){
                        int lim = (1 * 4096);
						cmd = util.toArr(lim, true);
						outdata[18]=cmd[0];
						outdata[19]=cmd[1];
						outdata[20]=cmd[2];
						outdata[21]=cmd[3];
					}
						
					//All these other commands require a user data length and data. (Because those are normal.)
					int len=Data.Length;
					cmd = util.toArr(len, true);
					outdata[20] = cmd[0];
					outdata[21] = cmd[1];
					outdata[22] = cmd[2];
					outdata[23] = cmd[3];
					
					//Copy into the transmit buffer
					Array.Copy(Data,0,outdata,24,Data.Length);
					i=msgsize;
					break;

				default:						
					return COMMERRORS.UNSUPPORTED_COMMAND;
				
			}

            byte checksum = CommUtilities.LRC8(outdata, i);

            //Convert the whole thing to a hex string
            string hexstring = util.toHex(outdata);
            string hexchecksum = util.toHex(checksum);

            string outstring = ":";
            outstring += hexstring;						//append the hex string
            outstring += hexchecksum;					//append the checksum
            outstring += "\r\n";						//append end of ASCII message

            outdata = util.toArr(outstring, 1);			//Convert to ASCII byte array
            COMMERRORS err;
            int j = 0;
            // Same three-attempt loop as LDARead: no delay, and an immediate return on send
            // failure.
            do {
                err = SendMessage(outdata);		//Send it
                if (err == COMMERRORS.OK) {
                    err = LDAReceiveMessage(out rxdata, CommandCode, SubCmdCode);	//Fill the bytearray for return
                } else {
                    return err;
                }
                j++;
            } while (err != COMMERRORS.OK && j < 3);

            return err;

        }


        /// <summary>
        /// Reads one function 0x45 reply. It waits for ':', checks address and function, then reads
        /// the remaining 22 header bytes as 44 hex characters into the LDA_ members. Those members
        /// therefore reflect the last header parsed, even when a later step fails. It then reads
        /// any user data, checks the LRC, and copies out the part of the frame that the command
        /// code calls for.
        /// </summary>
        private COMMERRORS LDAReceiveMessage(out byte[] Data, int CommandCode, int SubCmdCode) {

            byte[] rxdata = null;
            byte[] crlf = null;
            byte[] data_out = null;
            int rxcount = 0;
            bool messageStart = false;
            bool abortReceive = false;
            Data = null;
            int count = 1;
            // Header reads here allow 3000 ms more than headerWaitTime.
            int timeout = headerWaitTime + 3000;

            //wait for startup character
            while (!messageStart && !abortReceive) {
                rxcount = comm_interface.Read(out rxdata, count, timeout);
                if (rxcount == count) {
                    if (rxdata[0] == ':')
                        messageStart = true;
                    else
                        MsgLog.report("<color=FFFF0000> waiting for ':', got " + util.toHex(rxdata[0]));
                } else {
                    abortReceive = true;
                }
            }

            if (messageStart) {
                count = 2;
                timeout = headerWaitTime + 3000;

                //get the slave ID
                rxcount = comm_interface.Read(out rxdata, count, timeout);
                if (rxcount == count) {
                    int val = (int)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                    if (val == deviceAddress) {
                        //get the Function Code
                        rxcount = comm_interface.Read(out rxdata, count, timeout);
                        if (rxcount == count) {
                            val = (int)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                            // Any function code other than 0x45 is handled at the bottom: 0xC5
                            // gives ERROR and anything else gives WRONGTOKEN.
                            if (val == 0x45) {
                                //get up to the beginning of the user data block
                                count = 44;
                                timeout = this.bodyWaitTime;
                                rxcount = comm_interface.Read(out rxdata, count, timeout);
                                if (rxcount == count) {
                                    // Offsets count hex characters, not bytes. Status starts at
                                    // character 28, which is binary byte 16 once the address and
                                    // function bytes are counted.
                                    LDA_FrameLength = CommUtilities.HexASCIItoUint(rxdata, 0, 4);
                                    LDA_UserFlags = CommUtilities.HexASCIItoUint(rxdata, 4, 8);
                                    LDA_UserCommandCode = CommUtilities.HexASCIItoUint(rxdata, 12, 8);
                                    LDA_UserSubCmdCode = CommUtilities.HexASCIItoUint(rxdata, 20, 8);
                                    LDA_StatusCode = CommUtilities.HexASCIItoUint(rxdata, 28, 8);
                                    LDA_UserDataLength = CommUtilities.HexASCIItoUint(rxdata, 36, 8);

                                    //unpack message in form that Modbus Library expects
                                    data_out = new byte[LDA_FrameLength];
                                    data_out[0] = deviceAddress;
                                    data_out[1] = (byte)0x45;
                                    int j = 2;
                                    // Copies the 22 header bytes into data_out[2..23], leaving j
                                    // at 24 for any user data.
                                    for (int i = 0; i < count; i++) {
                                        data_out[j] = (byte)CommUtilities.HexASCIItoUint(rxdata, i, 2);
                                        j++;
                                        i++;
                                    }

                                    //if there is user data, get it
                                    if (LDA_UserDataLength != 0) {
                                        count = ((int)LDA_FrameLength - 24) * 2;
                                        timeout = this.bodyWaitTime;
                                        rxcount = comm_interface.Read(out rxdata, count, timeout);
                                        if (rxcount == count) {
                                            for (int i = 0; i < count; i++) {
                                                data_out[j] = (byte)CommUtilities.HexASCIItoUint(rxdata, i, 2);
                                                j++;
                                                i++;
                                            }

                                        } else {
                                            return COMMERRORS.TIMEOUT;
                                        }
                                    }

                                    //get the checksum and carriage return
                                    count = 2;
                                    rxcount = comm_interface.Read(out rxdata, count, 30);
                                    if (rxcount > 0) {
                                        byte chkill = (byte)CommUtilities.HexASCIItoUint(rxdata, 0, 2);
                                        // The LRC is computed over the whole rebuilt frame, from
                                        // the address through the user data.
                                        byte cchkill = CommUtilities.LRC8(data_out, data_out.Length);

                                        //get the CR LF
                                        count = 2;
                                        rxcount = comm_interface.Read(out crlf, count, 30);
                                        if (rxcount > 0) {
                                            if (crlf[0] != 0x0D)
                                                MsgLog.report("CR Expected.  Got " + util.toHex(crlf[0]));
                                            if (rxcount > 1) {
                                                if (crlf[1] != 0x0A)
                                                    MsgLog.report("LF Expected.  Got " + util.toHex(crlf[1]));
                                            } else {
                                                MsgLog.report("LF Expected. ");
                                            }

                                        } else {
                                            MsgLog.report("<color=FFFF0000>CR LF Time Out");
                                        }

                                        // As in ReceiveMessage, the checksum result is applied
                                        // only after the CR LF trailer has been read.
                                        if (chkill != cchkill)
                                            return COMMERRORS.BADCRC;

                                        //Load up the userdata
                                        switch (CommandCode) {

                                            case 0x01:	//NOP
                                            case 0x02:	//READ_FILE_MATCHING
                                            case 0x03:	//READ_FILE_LOCKING
                                            case 0x05:	//CLEARCOUNTERS
                                            case 0x06:	//LOCK_REPORT
                                            case 0x07:	//GET CONFIG
                                            case 0x0a:	//FILECONTROLREAD
                                            case 0x0d:	//FileAttrRead
                                            case 0x14:	//Reset
                                            case 0x15:	//ForceEvent
                                            case 0x1e:	//WRITE_FILE_BLOCK
                                            case 0x1f:	//WRITE_FILE_ABORT
                                            case 0x21:	//CMDLOG_READ_FILE
                                            case 0x22:	//CMDLOG_WRITE_FILE
                                            case 0x23:	//VERIFY_PASSWORD
                                            case 0x24:	//WRITE_PASSWORD
                                            case 0x27:	//WRITE_FILE_HEADER
                                            case 0x28:	//WRITE_TIME_DATE
                                            case 0x29:
                                                // Copies LDA_UserDataLength bytes from offset 24, so
                                                // that length must not exceed frame length minus 24.
                                                if (LDA_UserDataLength != 0) {
                                                    Data = new byte[LDA_UserDataLength];
                                                    Array.Copy(data_out, 24, Data, 0, LDA_UserDataLength);
                                                } else
                                                    Data = null;
                                                return COMMERRORS.OK;

                                            case 0x20:	//READ_FILE_BLOCK
                                            case 0x25:	//READ_FILE_FORMAT
                                                // A frame length of 124 gives 100 bytes, and a frame
                                                // of exactly 24 bytes returns null data with OK.
                                                int FrameLen = (int)LDA_FrameLength - 24;
                                                if (FrameLen > 0) {
                                                    Data = new byte[FrameLen];
                                                    Array.Copy(data_out, 24, Data, 0, FrameLen);
                                                } else
                                                    Data = null;
                                                return COMMERRORS.OK;

                                            default:	//this means return "the data"
                                                if (data_out.Length > 0) {
                                                    // Returns a copy of the full rebuilt frame, header
                                                    // included, so these callers must skip the first 24
                                                    // bytes themselves.
                                                    Data = new byte[data_out.Length];
                                                    data_out.CopyTo(Data, 0);
                                                } else
                                                    Data = null;
                                                return COMMERRORS.OK;
                                        }

                                    } else {
                                        return COMMERRORS.BADLEN;
                                    }

                                } else {
                                    return COMMERRORS.BADLEN;
                                }

                            } else {
                                // 0xC5 is 0x45 with the exception bit set; it returns ERROR
                                // without decoding the exception code.
                                if (val == 0xc5) {
                                    return COMMERRORS.ERROR;
                                } else
                                    return COMMERRORS.WRONGTOKEN;
                            }

                        } else {
                            return COMMERRORS.TIMEOUT;
                        }

                    } else {
                        return COMMERRORS.WRONGTOKEN;
                    }

                } else {
                    return COMMERRORS.TIMEOUT;
                }

            } else {
                return COMMERRORS.TIMEOUT;
            }

        }
    }
}
