using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace RALDARA.Utilities.IO.Wrapper
{
    public class RALDARADeviceUtilityWrapper
    {
        public enum RALDARA_Device_Type
        {
            UNSUPPORTED = -1,
            NONE = 0,
            NEXUS_1250,
        }
        public enum Comm_Operation_Status
        {
            ERRORREADINGMODE = -1,
            RUNMODENORMAL = 0,
        }
        public struct SequenceAndStatus
        {
            public Modbus.COMMERRORS ec;
            public byte sequence;
            public byte status;
            public string statusStr;
            
            public SequenceAndStatus(Modbus.COMMERRORS ec, byte sequence, byte status)
            {
                this.ec = ec;
                this.sequence = sequence;
                this.status = status;
                statusStr = "";
            }
        }

        public RALDARADeviceUtilityWrapper()
        {
            AbortAction = false;
        }

        public Modbus mb;
        public Utilities.IO.Status.StatusMonitor monitor;

        public Modbus.COMMERRORS lastModbusErrorCode;

        public bool AbortAction;

        public int updateProgrammableSettings(string filename)
        {
            int result = -1;
     
            MsgLog.report("Reading from " + filename); 
            byte[] progSettings;
           
            string statusStr; 
            if (readNPSFile(filename, out progSettings, out statusStr)) // Read from a file
            {
                MsgLog.report("Reading Device Name");
               
                string deviceName = null;
                Modbus.COMMERRORS ec = getNexusDeviceName(out deviceName); // Read the device to compare it to the file.
                if (ec == Modbus.COMMERRORS.OK)
                {
                    MsgLog.report("Device Name: " + deviceName); 
                    RALDARA_Device_Type e = getDeviceType(deviceName);

                    if ( e == RALDARA_Device_Type.NEXUS_1250) {

                        result = updateNexus12x0ProgrammableSettings(progSettings, out statusStr);
                        statusStr = "Update ended";
                        return result;    
                    }                    
                    statusStr = "Device Type not supported";
                    monitor.UpdateProgress(statusStr, 0);
                    MsgLog.report(statusStr); 
                    return result; 
                }
                else
                {
                    statusStr = "Unable to retrieve the device name.";
                    MsgLog.report(statusStr);
                }
            }
            else
            {
                statusStr = "Issue with file";
                MsgLog.report(statusStr); 
            }
            monitor.UpdateProgress(statusStr, 0);
            return result;
        }

        public bool readNPSFile(string filename, out byte[] data, out String results)
        {
            data = null;
            bool result = false;
            byte[] fileData;
            if (FiletoByteArray(filename, out fileData)) // Open File and read data
            {
                if (fileData.Length > 16384)
                {
                    byte[] header = new byte[] { 0x4E, 0x45, 0x58, 0x55, 0x53, 0x20, 0x50, 0x52, 0x47, 0x53, 0x45, 0x54, 0x20, 0x42, 0x4C, 0x4B };

                    if (areByteArraysEqual(fileData, 0, header, 0, 16)) 
                    {
                        data = new byte[32768]; // Settings data should only be 32K - the first 16 bytes are the FW header
                        Array.Copy(fileData, 16, data, 0, Math.Min(fileData.Length - 16, data.Length));
                        result = true;
                        results = "File has been read in";
                    }
                    else
                    {
                        results = "File Header Missing";
                    }
                }
                else
                {
                    results = "File too small";
                }
            }
            else
            {
                results = "Unable to read file";
            }

            MsgLog.report(results);
            return result; 
        }

        public bool areByteArraysEqual(byte[] arr1, int start1, byte[] arr2, int start2, int length)
        {
            bool result = false;
            int j = start2;
            for (int i = start1; i < length; i++)
            {
                if (arr1[i] != arr2[j])
                {
                    return result;
                }
                j++;
            }
            result = true;
            return result;
        }
        // This is highly dependent on the hardware as well as the operational state of the device.
        public int updateNexus12x0ProgrammableSettings(byte[] progSettings, out string resultStr)
        {
            int result = -1;
            resultStr = "Update Failed";
            #region Get into the Programmable Settings Upload Mode
            MsgLog.report("Requesting Operational Mode"); 
            int operationalMode = getNexusCommCurrentOperationalMode();

            if (operationalMode == (int)RALDARA.Utilities.IO.Wrapper.RALDARADeviceUtilityWrapper.Comm_Operation_Status.RUNMODENORMAL) // Unit is in normal mode, must request that the device enter flash mode.
            {
                monitor.UpdateProgress("Requesting device enter flash mode.  Please wait", 0);

                Modbus.COMMERRORS ec = ResetNexusToFlashMode();
                if (ec == Modbus.COMMERRORS.OK)
                {
                    MsgLog.report("Waiting for device to restart in flash mode"); 
                    for (int i = 0; i < 10; i++) // Try this 10 times or for 10 seconds.   unit reported back in 4 seconds sometimes when writing to the screen was skipped.
                    {
                        System.Windows.Forms.Application.DoEvents(); // Sometimes the window does not update and this is to allow it to update.
                        Thread.Sleep(1000); // Wait for device to reset before requesting state.
                    }

                    operationalMode = getNexusCommCurrentOperationalMode();
                    if (operationalMode == (int)RALDARA.Utilities.IO.Wrapper.RALDARADeviceUtilityWrapper.Comm_Operation_Status.RUNMODENORMAL) 
                    {
                        resultStr = "Unable to place device in flash mode";
                        MsgLog.report(resultStr); 
                        return result;
                    }
                }
                else
                {
                    resultStr = "Unable to place device in flash mode";
                    MsgLog.report(resultStr);
                    return result;
                }
            }
            else
            {
                resultStr = "Device already in Flash Mode, skip sending request";
                MsgLog.report(resultStr); 
            }
            #endregion
            #region Lock the Port and get a response
            int lockedToPortID, yourPortID;
            Modbus.COMMERRORS ec2 = lockNexusPortStatusForFlashing(out lockedToPortID, out yourPortID);
            if (ec2 == Modbus.COMMERRORS.OK)
            {
                if (lockedToPortID == 0xFF)
                {
                    resultStr = "Port is unlocked";
                    MsgLog.report(resultStr); 
                }
                else if (lockedToPortID == yourPortID)
                {
                    resultStr = "This port has the lock";
                    MsgLog.report(resultStr);
                }
                else
                {
                    resultStr = "Port is Flashing is locked by another port.";
                    MsgLog.report(resultStr); 
                    return result;
                }
            }
            else
            {
                resultStr = "Unable to determine lock status";
                MsgLog.report(resultStr); 
                return result;
            }
            #endregion

            SequenceAndStatus seqAndStatus = getNexusCommFlashSequenceAndStatus();
            if (seqAndStatus.ec == Modbus.COMMERRORS.OK)
            {
                int sequenceNumber = seqAndStatus.sequence; // Store the initial sequence number
                if (lockNexusPortForFlashing() == Modbus.COMMERRORS.OK) // We must have the flash lock way before we begin sending
                {
                    #region Wait for Buffer clear command to finish before moving on
               
                    do
                    {
                        System.Windows.Forms.Application.DoEvents(); // Sometimes the window does not update and this is to allow it to update.
                        Thread.Sleep(200);
                        seqAndStatus = getNexusCommFlashSequenceAndStatus();
                        if ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status == 0))
                        {
                            resultStr = "Sequence Error reported by device";
                            MsgLog.report(resultStr); 
                            goto reset_normal_mode;
                        }
                    } while ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status != 1)); // Exit the loop if we receive an error code or if the status reads complete.

                    if (seqAndStatus.ec != Modbus.COMMERRORS.OK)
                    {
                        resultStr = "Unable to obtain the sequence and status";
                        MsgLog.report(resultStr); 
                        goto reset_normal_mode;
                    }
                    sequenceNumber++;
                    if (sequenceNumber != seqAndStatus.sequence) 
                    {
                        resultStr = "Sequence Number did not increment";
                        MsgLog.report(resultStr); 
                        goto reset_normal_mode;
                    }
                    #endregion

                    #region Check to make sure port is locked
                    ec2 = lockNexusPortStatusForFlashing(out lockedToPortID, out yourPortID);
                    if (ec2 == Modbus.COMMERRORS.OK)
                    {
                        if (lockedToPortID != yourPortID)
                        {
                            resultStr = "Unable to lock port for use";
                            MsgLog.report(resultStr); 
                            goto reset_normal_mode;
                        }
                        resultStr = "Port is locked and ready for flash update";
                        MsgLog.report(resultStr); 
                    }
                    else
                    {
                        resultStr = "Unable to determine if port is locked";
                        MsgLog.report(resultStr);
                        goto reset_normal_mode;
                    }
                    #endregion

                    #region Request the device to erase the programmable settings
                    monitor.UpdateProgress("Requesting device erase programmable settings block.  Please wait", 0);
                    if (eraseProgrammableSettings())    // Probably doesn't matter here if we are waiting for a complete at this point.
                    {
                        resultStr = "Requesting Sequence and Status";
                        MsgLog.report(resultStr); 
                        seqAndStatus = getNexusCommFlashSequenceAndStatus();
                        if (seqAndStatus.ec == Modbus.COMMERRORS.OK)
                        {
                            sequenceNumber++;
                            if (sequenceNumber != seqAndStatus.sequence) 
                            {
                                resultStr = "Sequence Number did not increment";
                                MsgLog.report(resultStr); 
                                goto reset_normal_mode;
                            }

                            resultStr = "Sending Programmable Settings to the Device";
                            MsgLog.report(resultStr); 

                            #region Send the programmable settings one hex line at a time
                            for (int i = 0; i < 1024; i++) // 16 bytes per line times 1024 lines
                            {
                                System.Windows.Forms.Application.DoEvents(); // This allows the screen to update.
                                result = sendHexLine(progSettings, i, ref sequenceNumber, out resultStr);
                                monitor.UpdateProgress(resultStr, i * 100 / 1024.0); // Allow the GUI to show us how far along the send process we are.

                                if (result == -1) goto reset_normal_mode;
                                if (AbortAction) // User requested an abort
                                {
                                    result = -5;
                                    goto reset_normal_mode;
                                }
                            }

                            #endregion

                            result = -1;
                            resultStr = "Programmable Settings sent";
                            MsgLog.report(resultStr); 

                            resultStr = "Request the device to calculate the checksum";
                            MsgLog.report(resultStr); 

                            if (requestDeviceComputeChecksum() != Modbus.COMMERRORS.OK)
                            {
                                resultStr = "Unable to request device to compute checksum";
                                MsgLog.report(resultStr); 
                                goto reset_normal_mode;
                            }
                            do
                            {
                                resultStr = "Requesting Sequence and Status";
                                MsgLog.report(resultStr); 

                                System.Windows.Forms.Application.DoEvents(); // Sometimes the window does not update and this is to allow it to update.
                                Thread.Sleep(200);
                                seqAndStatus = getNexusCommFlashSequenceAndStatus();
                                if ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status == 0))
                                {
                                    resultStr = "Sequence Error reported by device";
                                    MsgLog.report(resultStr); 
                                    goto reset_normal_mode;
                                }

                            } while ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status != 1)); // Exit the loop if we receive an error code or if the status reads complete.

                            if (seqAndStatus.ec != Modbus.COMMERRORS.OK)
                            {
                                resultStr = "Unable to read the sequence and status";
                                MsgLog.report(resultStr); 
                                goto reset_normal_mode;
                            }
                            sequenceNumber++;
                            sequenceNumber %= 256;
                            if (sequenceNumber != seqAndStatus.sequence) // Check to see if sequence number incremented
                            {
                                resultStr = "Sequence Number did not increment";
                                MsgLog.report(resultStr);
                                goto reset_normal_mode;
                            }
               
                            resultStr = "Read the Checksum from the device";
                            MsgLog.report(resultStr); 

                            #region Read the Checksum from the hardware and make sure it matches against what software computes
                            UInt16 deviceCRC = 0;
                            if (getProgrammableSettingsChecksum(out deviceCRC) == Modbus.COMMERRORS.OK)
                            {
                                UInt16 checkCRC = CommUtilities.calcCRC16(progSettings, 16382); // Does not include reserved bytes
                                resultStr = "Device Computed CRC: 0x" + deviceCRC.ToString("X4");
                                MsgLog.report(resultStr); 
                                checkCRC = swapBytes(checkCRC);
                                resultStr = "Software Computed CRC: 0x" + checkCRC.ToString("X4");
                                MsgLog.report(resultStr); 
                                if (deviceCRC == checkCRC)
                                {
                                    resultStr = "Checksums Match";
                                    MsgLog.report(resultStr); 
                                    monitor.UpdateProgress(resultStr, 100); // Allow the GUI to show us how far along the send process we are.
                                    if (writeProgrammableSettingsChecksum(deviceCRC))
                                    {
                                        resultStr = "Checksum written";
                                        MsgLog.report(resultStr);
                                        resultStr = "Programmable Settings are written";
                                        MsgLog.report(resultStr); 
                                        result = 0; // Should have success at this point.
                                    }
                                    else
                                    {
                                        resultStr = "Unable to write the checksum";
                                        MsgLog.report(resultStr); 
                                    }
                                }
                                else
                                {
                                    resultStr = "The Checksums do not match";
                                    MsgLog.report(resultStr); 
                                }
                            }
                            else
                            {
                                resultStr = "Unable to read the checksum from the device";
                                MsgLog.report(resultStr);
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        resultStr = "Unable to erase programmable settings";
                        MsgLog.report(resultStr); 
                    }
                    #endregion
                }
                else
                {
                    resultStr = "Unable to request port lock";
                    MsgLog.report(resultStr);
                }
            }
            else
            {
                resultStr = "Unable to Read the initial Sequence Number";
                MsgLog.report(resultStr); 
            }

            #region Put the device back in normal mode
            reset_normal_mode: // a failure or an abort once the port is locked for flashing also ends here
            resultStr = "Sending command to reset device to normal mode";
            MsgLog.report(resultStr); 
            ResetNexusNormalMode();		// Instruct device to begin normal operation.

            resultStr = "Please wait while unit is reset to normal mode";
            MsgLog.report(resultStr); 
            for(int i = 0; i < 10; i++) // Try this 10 times or for 10 seconds.   device reported back in 4 seconds sometimes writing to screen is skipped.
            {
                System.Windows.Forms.Application.DoEvents(); // Sometimes the window does not update and this is to allow it to update.
                Thread.Sleep(1000); // Wait for device to reset before checking state.
            }

            MsgLog.report("Requesting Operational Mode"); 
            operationalMode = getNexusCommCurrentOperationalMode();	// Check comm status register
            if (operationalMode == (int)RALDARA.Utilities.IO.Wrapper.RALDARADeviceUtilityWrapper.Comm_Operation_Status.RUNMODENORMAL) // Unit is in normal mode
            {
                resultStr = "Device is in normal mode";
            }
            else
            {
                resultStr = "Device is in flash mode";
            }
            MsgLog.report(resultStr); 
            #endregion
            return result;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.getNexusDeviceName
        // Returns: COM_ERRORS
        // Purpose: Attempts to read the Device Name from the device (registers 8, 9,10)
        //-----------------------------------------------------------------------------
        public Modbus.COMMERRORS getNexusDeviceName(out String deviceName)
        {
            byte[] data;
            Modbus.COMMERRORS ec;

            ec = mb.ReadHoldingRegisters(0, 8, out data);
            if (ec == Modbus.COMMERRORS.OK)
            {
                deviceName = util.ToString(data, 3, 16);
            }
            else
            {
                deviceName = "Unable to Retrieve";
            }
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.getNexusCommCurrentOperationalMode
        // Returns: int
        // Purpose: Obtains the Operational Mode - Normal Run or Flash (Programming) Mode
        //-----------------------------------------------------------------------------
        public int getNexusCommCurrentOperationalMode()
        {
            byte[] data;
            Modbus.COMMERRORS ec = mb.ReadHoldingRegisters(0xFF80, 1, out data);
            int commStatus;
            if (ec == Modbus.COMMERRORS.OK)
            {
                commStatus = (int)util.ToUInt16(data, 3, true);
            }
            else
            {
                commStatus = -1;
            }
            return commStatus;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.getNexusCommFlashSequenceAndStatus
        // Returns: SequenceAndStatus
        // Purpose: Gets the current module sequence number and device status
        //          Note: this sequence and status may be in conjunction with the Module Index
        //          Depends upon the device in question.  For RALDARA devices, unless otherwise
        //          noted, this value is used along with the Module Index.  Unless otherwise 
        //          noted, certain components of the register specific to certain Index 
        //          selections here have no meaning.
        //-----------------------------------------------------------------------------
        public SequenceAndStatus getNexusCommFlashSequenceAndStatus()
        {
            byte[] data;
            Modbus.COMMERRORS ec = mb.ReadHoldingRegisters(0xFF81, 1, out data);
            SequenceAndStatus seqAndStatus;
            if (ec == Modbus.COMMERRORS.OK)
            {
                seqAndStatus = new SequenceAndStatus(ec, data[3], data[4]);
            }
            else
            {
                seqAndStatus = new SequenceAndStatus(ec, 0, 0);
            }
            return seqAndStatus;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.ResetNexusToFlashMode
        // Returns: COM_ERRORS
        // Purpose: Sends Nexus device into flash mode
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS ResetNexusToFlashMode()
        {
            byte[] commands = new byte[2];
            commands[0] = 0x01; // Sequence and Command 0x01 Reset to Flash Mode
            commands[1] = 0x01;

            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF81, commands);
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.ResetNexusNormalMode
        // Returns: COM_ERRORS
        // Purpose: Sends Nexus device to normal mode
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS ResetNexusNormalMode()
        {
            byte[] commands = new byte[2];
            commands[0] = 0x01; // Sequence and Command 0x01 Reset to Normal Mode
            commands[1] = 0x00;

            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF81, commands);
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.FiletoByteArray
        // Returns: Bool - Value confirming read operation status - True if readable - False if any error occurred reading the file
        // Parameters: filename - Filename of the file to be read
        //              fileData - File Data contents on output, byte array containing the file data contained on output.
        // Purpose: Opens a file containg firmware and reads the contents of the file, placing the contents in a byte array for further processing.
        //-----------------------------------------------------------------------------
        public bool FiletoByteArray(string filename, out byte[] fileData)
        {
            bool result = false;
            fileData = null;
            try
            {
                FileStream fs = new FileStream(filename, FileMode.Open);
                fileData = new byte[fs.Length];
                fs.Read(fileData, 0, (int)fs.Length);
                fs.Close();
                result = true;
            }
            catch { }
            return result;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.lockNexusPortForFlashing
        // Returns: COM_ERRORS
        // Purpose: Obtains the lock for the specific serial port (uses the "MY PORT ID" in modbus protocol to obtain the lock).
        //          This essentially locks the flashing operation to the port that this program is communicating on as well as locking
        //          other programs out of the flash programming operations.
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS lockNexusPortForFlashing()
        {
            byte[] commands = new byte[2];
            commands[0] = 0x00; // Sequence and Command 0x00 Lock Port
            commands[1] = 0x00;

            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF81, commands);
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.lockNexusPortStatusForFlashing
        // Returns: COM_ERRORS
        // Parameter: out int lockedToPortID - the port that the flash operation is locked to
        //            out int yourPortID - the port that you are communicating with
        // Purpose: Determines if the port is locked (and if so, which port is it locked)
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS lockNexusPortStatusForFlashing(out int lockedToPortID, out int yourPortID)
        {
            lockedToPortID = -1;
            yourPortID = -1;
            Modbus.COMMERRORS ec = Modbus.COMMERRORS.ERROR; // Just init results to something, to handle compile warnings
            byte[] data;
            ec = mb.ReadHoldingRegisters(0xFF82, 1, out data);
            if (ec == Modbus.COMMERRORS.OK)
            {
                yourPortID = data[3];
                lockedToPortID = data[4];
            }
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.eraseProgrammableSettings
        // Returns: Bool indicating whether device erase operation was sent without error.
        // Purpose: Requests the device to erase the user programmable settings (NPS) - does not issue an error if device is NOT locked to your port.
        //-----------------------------------------------------------------------------
        bool eraseProgrammableSettings()
        {
            bool result = false;

            byte[] commands = new byte[2];
            commands[0] = 0x00; // Sequence and Command 0x03 is to erase NPS firmware
            commands[1] = 0x03; // Erase programmable settings

            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF81, commands);
            if (ec == Modbus.COMMERRORS.OK)
            {
                result = true;
            }
            return result;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.getDeviceType
        // Returns: RALDARA_Device_Type
        // Parameter: deviceName - name of the device as read from the device or 
        //              referenced within the firmware file
        // Purpose: Determines the device type given the device name.   Device name is retrieved from register 
        //              maps that belong to the hardware or from the firmware update file.
        //-----------------------------------------------------------------------------
        public RALDARA_Device_Type getDeviceType(string deviceName)
        {
            RALDARA_Device_Type dt = RALDARA_Device_Type.NONE;
            if (deviceName.Equals("0107 Nexus 1250\0")) // Hardcoded device type
            {
                dt = RALDARA_Device_Type.NEXUS_1250;
            }
            else
            {
                dt = RALDARA_Device_Type.UNSUPPORTED;
            }
            return dt;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.getProgrammableSettingsChecksum
        // Returns: COMM_ERRORS
        // Parameter: crc - the checksum that is read from the device
        // Purpose: Obtains the checksum for the programmable settings from the device
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS getProgrammableSettingsChecksum(out UInt16 crc)
        {
            byte[] data;
            Modbus.COMMERRORS ec = mb.ReadHoldingRegisters(0xFF84, 1, out data);
            if (ec == Modbus.COMMERRORS.OK)
            {
                crc = util.ToUInt16(data, 3, true);
            }
            else
            {
                crc = 0;
            }
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    RALDARADeviceUtilityWrapper.writeProgrammableSettingsChecksum
        // Returns: bool - success or not
        // Parameter: crc - the checksum to write to the device.
        // Purpose: Writes the checksum to the Device.
        //-----------------------------------------------------------------------------
        bool writeProgrammableSettingsChecksum(UInt16 crc)
        {
            bool result = false;

            byte[] data = util.toArr(crc, true);
            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF84, data);
            if (ec == Modbus.COMMERRORS.OK)
            {
                result = true;
            }
            return result;

        }
        //-----------------------------------------------------------------------------
        // Name:    sendHexLine
        // Returns:  int - The "result code" or whether we intend to send again, terminate here with or without error,
        //		    continue or what not.
        // Purpose: Sends a single hex line to the device
        //-----------------------------------------------------------------------------
        int sendHexLine(byte[] data, int linenum, ref int sequenceNumber, out string resultStr)
        {
            byte[] body = new byte[20];
            int result = -1; //Init to bad result to avoid compiler warnings - overwritten later.
            resultStr = "Failed";
            UInt16 offset = (UInt16)(16 * linenum);
            body[1] = (byte)(offset / 256);
            body[2] = (byte)(offset % 256);
            body[3] = 00; // PC code command for impact checksum command, Modbus command only checksum.  

            if (linenum == 1023)
            { // The final line contains only 14 bytes, 'header' 0xFFFF checksum and 0xFFFF
                body[0] = 14; // copies 14 bytes of data this line - insufficient clock cycles to write 16 and checksum
                Array.Copy(data, linenum * 16, body, 4, 14); // Data starts at body[4] goes to body[17]

                body[18] = 0xFF;
                body[19] = 0xFF;
            }
            else
            {
                // The body[0] field is used by the communication program to 
                // determine how much data to send in a given line.  Lines 0-1022 have 16 bytes of data.  Line 1023 has 14.
                body[0] = 16; // copies 16 bytes of new data this line
                Array.Copy(data, linenum * 16, body, 4, 16); // Data starts at body[4] goes to body[19]
            }
            string s = "Length: " + body[0].ToString();
            s = s + " Offset: " + offset.ToString("X4");
            s = s + " Type: " + body[3].ToString();
            MsgLog.report(s);

            SequenceAndStatus seqAndStatus;
            Modbus.COMMERRORS ec = mb.PresetMultipleRegisters(0xFFC0, 10, body);
            if (ec == Modbus.COMMERRORS.OK)
            {
                // Wait for completion
                do
                {
                    resultStr = "Request Sequence and Status";
                    MsgLog.report(resultStr);
                    Thread.Sleep(1);
                    seqAndStatus = getNexusCommFlashSequenceAndStatus();
                    if ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status == 0))
                    {
                        resultStr = "Sequence Error reported by device";
                        return result;
                    }
                }
                while ((seqAndStatus.ec == Modbus.COMMERRORS.OK) && (seqAndStatus.status != 1)); // Exit the loop if we receive an error code or if the status reads complete.

                if (seqAndStatus.ec == Modbus.COMMERRORS.OK)
                {
                    resultStr = "Line " + linenum.ToString() + " of 1024 sent";
                }
                else
                {
                    resultStr = "Line " + linenum.ToString() + " of 1024 failed";
                }
            }
            else
            {
                resultStr = "Unable to send a hex line";
                return result;
            }
            sequenceNumber++;
            sequenceNumber = sequenceNumber % 256; // Checking for overflow below.
            if (sequenceNumber != seqAndStatus.sequence) // Check to see if sequence number incremented
            {
                resultStr = "Sequence Number did not increment";
                return result;
            }
            else
            {
                resultStr += " Sequence Numbers: Expected " + sequenceNumber.ToString() + " Actual " + seqAndStatus.sequence.ToString();
            }
            result = 0;
            return result;
        }
        //-----------------------------------------------------------------------------
        // Name:    requestDeviceComputeChecksum
        // Purpose: Issues the additional command useful to ask the device to compute the checksum for the NPS data stored
        //-----------------------------------------------------------------------------
        Modbus.COMMERRORS requestDeviceComputeChecksum()
        {
            byte[] commands = new byte[2];
            commands[0] = 0x00; // Sequence and Command 0x04 is to compute the NPS checksum
            commands[1] = 0x04; // Compute checksum

            Modbus.COMMERRORS ec = mb.PresetSingleRegister(0xFF81, commands);
            return ec;
        }
        //-----------------------------------------------------------------------------
        // Name:    swapBytes
        // Returns:  Swaps the high and low byte of an unsigned 16-bit value.
        // Parameter: val - the value to be swapped
        //-----------------------------------------------------------------------------
        UInt16 swapBytes(UInt16 val)
        {
            byte[] data = util.toArr(val, true);
            UInt16 result = util.ToUInt16(data, 0, false);
            return result;
        }
    }
}
