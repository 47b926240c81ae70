namespace RALDARA.LogRetrieval
{
    #region Namespace Using(s)
    using System;
    using System.Diagnostics;
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.LogRetrieval.Logs.RecordObjs;
    #endregion //Namespace Using(s)

    /// <summary>
    /// This class describes the layout of the METER_ID.BIN file output by the Nexus firmware.
    /// </summary>
    public class MeterId_File : TypeSerializer
    {
        #region Public Enum(s)
        /// <summary>
        /// Since the hardware_options take form of a date type this enumeration
        /// eases the interaction with that field.
        /// </summary>
        public enum HARDWARE_OPTIONS_BYTE_OFFSET : int
        {
            /// <summary>
            /// These are byte offsets into the 128-byte hardware_options array, not bit positions.
            /// The TBD and UNDEFINED members cover the gaps between the named bytes.
            /// OEM_MODEL_STRING starts a 16-byte text field at 32-47.
            /// </summary>
            TBD_1 = 0,
            CURRENT_RANGE = 6,
            TBD_2 = 7,
            SEALING_SWITCH = 8,
            TBD_3 = 9,
            OEM_MODEL = 10,
            TBD_4 = 11,
            TEMPERATURE_SENSOR_TYPE = 12,
            UNDEFINED_1 = 13,
            TBD_5 = 16,
            UNDEFINED_2 = 24,
            OEM_MODEL_STRING = 32,
            UNDEFINED_3 = 48
        }//end enum HARDWARE_OPTIONS_ARRAY_INDEX

        /// <summary>
        /// Because the Run Pause file needs to be located in a known location (on the Nexus device)
        /// it provides a point of synchronization for both interfaces.  This enumeration corresponds
        /// to those choices.
        /// </summary>
        public enum RUN_PAUSE_PATH : int
        {
            /// <summary>
            /// These values match the rp_file_path_id cases handled in RunPausePath.
            /// </summary>
            C_SYSTEM_LOGS = 0x00,
            I = 0x01,
            VF = 0x02
        }//end enum RUN_PAUSE_PATH
        #endregion //Public Enum(s)

        #region Constants
        /// <summary>
        /// This constant describes the path to the METERID.BIN file 
        /// that resides on the transient Nexus filesystem.
        /// </summary>
        public const string METERID_FILE_NAME = "\\I\\METERID.BIN";

        /// <summary>
        /// This constant dictates what the file must have at the start of
        /// the file.  
        /// </summary>
        public const string METERID_FILE_TAG = "METER ID FILE   ";

        /// <summary>
        /// The footer occupies the four bytes at offset 16380, the last field of the 16384-byte
        /// file.
        /// </summary>
        public const string METERID_FILE_FOOTER = "**ID";
        #endregion //Constants

        #region TypeSerializer Variables
        /// <summary>
        /// Order values are byte offsets into the file. The header is a 16-byte tag followed by one
        /// byte each for the major and minor version, so the body starts at offset 18.
        /// </summary>
        [SerializeAttribute( array_size = 16, order = 0 )]
        public string file_tag;

        [SerializeAttribute( order = 16 )]
        public byte file_ver_major;

        [SerializeAttribute( order = 17 )]
        public byte file_ver_minor;

        [SerializeAttribute( order = 18 )]
        public uint log_status;

        [SerializeAttribute( order = 22 )]
        public uint log_drop;

        [SerializeAttribute( order = 26 )]
        public byte rp_file_path_id;

        [SerializeAttribute( array_size = 5, order = 27 )]
        public byte[] resv_a;
        #endregion //TypeSerializer Variables

        #region TypeSerializer Variables
        /// <summary>
        /// The fields from log_status through logs_resetting, bytes 18 to 139, are exactly what
        /// import_v1_1 reads, in this order.
        /// </summary>
        [SerializeAttribute( array_size = 16, order = 32 )]
        public string meter_id;

        [SerializeAttribute( array_size = 8, order = 48, read_func = "BCDString",
            write_func = "BCDString" )]
        public string serial_number;

        [SerializeAttribute( array_size = 4, order = 56 )]
        public string comm_boot_ver;

        [SerializeAttribute( order = 60 )]
        public ulong compact_flash_size;

        [SerializeAttribute( array_size = 20, order = 68 )]
        public string compact_flash_serial;

        [SerializeAttribute( array_size = 8, order = 88 )]
        public string compact_flash_FAT_type;

        [SerializeAttribute( array_size = 4, order = 96 )]
        public string comm_run_ver;

        [SerializeAttribute( array_size = 4, order = 100 )]
        public string comm_run_build_ver;

        [SerializeAttribute( array_size = 2, order = 104 )]
        public BitFlagMap comm_state;

        [SerializeAttribute( array_size = 4, order = 106 )]
        public string dsp1_boot_ver;

        [SerializeAttribute( array_size = 4, order = 110 )]
        public string dsp1_run_ver;

        [SerializeAttribute( array_size = 2, order = 114 )]
        public BitFlagMap dsp1_state;

        [SerializeAttribute( array_size = 2, order = 116 )]
        public byte[] dsp2_run_type;

        [SerializeAttribute( array_size = 4, order = 118 )]
        public string dsp2_run_ver;

        [SerializeAttribute( array_size = 4, order = 122 )]
        public string dsp2_id;

        [SerializeAttribute( array_size = 2, order = 126, read_func = "BCDString",
            write_func = "BCDString" )]
        public string fpga_ver;

        [SerializeAttribute( order = 128 )]
        public DateTime current_time;

        [SerializeAttribute( array_size = 4, order = 136 )]
        public BitFlagMap logs_resetting = new BitFlagMap( 4 );
        #endregion //TypeSerializer Variables

        #region TypeSerializer Variables
        /// <summary>
        /// This is the version 1.6 block: 128 + 2 + 16110 bytes, covering offsets 140 to 16379,
        /// read by import_v1_6.
        /// </summary>
        [SerializeAttribute( array_size = 128, order = 140 )]
        public byte[] hardware_options;

        [SerializeAttribute( order = 268 )]
        public ushort vswitch;

        /// <summary>
        /// The value 16110 fills the span from 270 to 16380, which puts the footer in the file's
        /// last four bytes.
        /// </summary>
        [SerializeAttribute( array_size = 16110, order = 270 )]
        public byte[] reserved;

        [SerializeAttribute( array_size = 4, order = 16380 )]
        public string footer;
        #endregion //TypeSerializer Variables

        #region Calculated Properties

        /// <summary>
        /// Calculated comm run version
        /// </summary>
        public float CommRunVersion
        {
            get
            {
                // For example, comm_run_ver "10" with comm_run_build_ver "5" gives 10 + 5/1000 =
                // 10.005. float.Parse follows the current culture's number format. If only the
                // build string fails to parse, the run version alone is returned; if the first
                // string fails, the result is 0.0.
                float ver = 0.0f;
                try
                {
                    ver = float.Parse( comm_run_ver );
                    ver += float.Parse( comm_run_build_ver ) / 1000.0f;
                }
                catch( Exception )
                {
                    // comm_run_ver and comm_run_build_ver strings can not be parsed to 
                    // numbers if they are empty.  We ignore that and set the return
                    // value to 0.0.
                }

                return ver;
            }//end get
        }//end CommRunVersion

        /// <summary>
        /// This property aids in locating the Run Pause file
        /// </summary>
        public string RunPausePath
        {
            get
            {
                // Unknown ids fall back to the same path as 0x00.
                switch( rp_file_path_id )
                {
                    case 0x00: return "\\C\\SYSTEM\\LOGS";
                    case 0x01: return "\\I";
                    case 0x02: return "\\VF";
                    default:
                        return "\\C\\SYSTEM\\LOGS";
                }//end switch
            }//end get
        }//end RunPausePath
        #endregion //Calculated Properties

        #region Public Method(s)
        /// <summary>
        /// This function provides interpreter functionality to deduce wether
        /// the time bases hardware options data is available to be used.
        /// </summary>
        /// <returns>Wether the file format version number is new enough to
        /// support hardware options.</returns>
        public bool HardwareOptionsAvailable()
        {
            // This is the same threshold import uses to decide whether to call import_v1_6:
            // version 1.6 or above, or any major version above 1.
            return ( ( file_ver_major > 1 ) ||
                ( ( file_ver_major == 1 ) &&
                ( file_ver_minor >= 6 ) ) );
        }//end HardwareOptionsAvailable()
        #endregion //Public Method(s)

        #region Protected Method(s)
        /// <summary>
        /// This method executes the reading phase for version 1.0, up to but not
        /// including version 1.6.
        /// </summary>
        /// <param name="arr">Interface to read from.</param>
        /// <returns>Data is assigned to variables and 1 is returned on no failure, -1 
        /// on failure.</returns>
        private int import_v1_1( FileInterface arr )
        {
            // Fields are read in file order from offset 18, so this must run right after the tag
            // and version are read in import. Because err collects results with bitwise OR, a
            // negative read result sets the sign bit for good. Every later field is then left as
            // it was, and the method returns a negative value.
            int err = 0; //No errors
            byte[] tmp; //Temporary byte container

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                log_status = util.ToUInt32( tmp, 0, true );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                log_drop = util.ToUInt32( tmp, 0, true );

            err |= arr.read( out tmp, 1 );
            if( err > 0 )
                rp_file_path_id = tmp[0];

            // resv_a and dsp2_run_type are assigned directly by read, whatever err holds.
            err |= arr.read( out resv_a, 5 );

            err |= arr.read( out tmp, 16 );
            if( err > 0 )
                meter_id = util.ToString( tmp, 0, 16 );

            err |= arr.read( out tmp, 8 );
            if( err > 0 )
                serial_number = util.toHex( tmp );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                comm_boot_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 8 );
            if( err > 0 )
                compact_flash_size = util.ToUInt64( tmp, 0, true );

            err |= arr.read( out tmp, 20 );
            if( err > 0 )
                compact_flash_serial = util.ToString( tmp, 0, 20 );

            err |= arr.read( out tmp, 8 );
            if( err > 0 )
                compact_flash_FAT_type = util.ToString( tmp, 0, 8 );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                comm_run_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                comm_run_build_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 2 );
            if( err > 0 )
            {
                // comm_state and dsp1_state are created fresh on each import. logs_resetting,
                // further down, relies on its field initializer instead.
                comm_state = new BitFlagMap( 2 );
                comm_state._set( tmp );
            }//end if(...)

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                dsp1_boot_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                dsp1_run_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 2 );
            if( err > 0 )
            {
                dsp1_state = new BitFlagMap( 2 );
                dsp1_state._set( tmp );
            }//end if(...)

            err |= arr.read( out dsp2_run_type, 2 );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                dsp2_run_ver = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                dsp2_id = util.ToString( tmp, 0, 4 );

            err |= arr.read( out tmp, 2 );
            if( err > 0 )
                fpga_ver = util.toHex( tmp );

            err |= arr.read( out tmp, 8 );
            if( err > 0 )
                current_time = util.toDate( tmp );

            err |= arr.read( out tmp, 4 );
            if( err > 0 )
                logs_resetting._set( tmp );

            return err;
        }//end import_v1_1(FileInterface arr)

        /// <summary>
        /// This method executes the reading phase for version 1.6.
        /// </summary>
        /// <param name="arr">Interface to read from.</param>
        /// <returns>Data is assigned to variables and 1 is returned on no failure, -1 
        /// on failure.</returns>
        private int import_v1_6( FileInterface arr )
        {
            // This starts with its own err of 0, so it still reads after a failed import_v1_1.
            // import ORs the two results, so the earlier failure still shows as negative.
            int err = 0; //No errors
            byte[] tmp;  //Temporary byte container
            int count;

            count = 128;
            hardware_options = new byte[count];
            byte[] tmp_ho_arr;
            err |= arr.read( out tmp_ho_arr, count );
            if( err > 0 )
            {
                for( int i = 0; i < count; i++ )
                    hardware_options[i] = tmp_ho_arr[i];
            }//end if(...)

            err |= arr.read( out tmp, 2 );
            if( err > 0 )
                vswitch = util.ToUInt16( tmp, 0, true );

            count = 16110;
            reserved = new byte[count];
            byte[] tmp_res_arr;
            err |= arr.read( out tmp_res_arr, count );
            if( err > 0 )
            {
                for( int i = 0; i < count; i++ )
                    reserved[i] = tmp_res_arr[i];
            }//end if(...)

            // Reading stops at offset 16380, before the four-byte footer.
            return err;
        }//end import_v1_6(FileInterface arr)

        /// <summary>
        /// This method handles the deciding of which import version to carry out.
        /// </summary>
        /// <param name="arr">Interface to read from.</param>
        /// <returns>Data is assigned to variables and 1 is returned on no failure, a 
        /// negative value on failure.</returns>
        public int import( FileInterface arr )
        {
            int err;

            #region Open the File in Read-Only Mode
            // Only an interface that is not yet open is switched to read-only. One that is already
            // open in another mode is rejected with -3 below.
            if( arr.state != FI_STATE.OPEN )
            {
                arr.mode = FI_OPEN_MODE.READ_ONLY;
                err = arr.open();

                // The return codes overlap. -2 means either the open failed or the tag did not
                // match. -3 means a wrong mode, a failed version read, or a failed body read.
                if( err <= 0 )
                    return -2;
            }//end if(...)

            if( arr.state == FI_STATE.OPEN &&
               arr.mode != FI_OPEN_MODE.READ_ONLY )
                return -3;
            #endregion //Open the File in Read-Only Mode

            #region Read The Meter_ID File Tag and Version number
            byte[] tmp;

            //Check the file tag, abort on failure.
            if( arr.read( out tmp, 16 ) <= 0 ) return -1;
            file_tag = util.ToString( tmp, 0, 16 );
            // The tag must match all 16 characters, including the three trailing spaces.
            if( file_tag != METERID_FILE_TAG ) return -2;

            //Check the read version number, abort on failure.
            if( arr.read( out tmp, 2 ) <= 0 ) return -3;
            file_ver_major = tmp[0];
            file_ver_minor = tmp[1];
            #endregion //Read The Meter_ID File Tag

            //Assume input had failures
            err = 0;

            #region Import Version 1.0 to 1.6 (not including)
            // Version 1.0 and major version 0 read nothing past the version bytes, so err stays 0
            // and the result is -3. Versions 1.1-1.5 read only the v1.1 block. Version 1.6 and any
            // major above 1 read both blocks.
            if( file_ver_major == 1 )
            {
                if( file_ver_minor >= 1 )
                {
                    err |= import_v1_1( arr );//Import method for version

                    #region Import Version 1.6
                    if( file_ver_minor >= 6 )
                    {
                        err |= import_v1_6( arr );//Import method for version
                    }//end if(...)
                    #endregion //Import Version 1.6
                }//end if(...)
            }//end if(...)
            #endregion //Import Version 1.0 to 1.6 (not including)
            #region Import Versions 1.6 and greater
            else if( file_ver_major > 1 )
            {
                err |= import_v1_1( arr );//Import method for version
                err |= import_v1_6( arr );//Import method for version
            }//end if(...)
            #endregion //Import Versions 1.6 and greater

            // If any read returned a negative value, err stays negative even when other reads
            // succeeded, because OR keeps the sign bit.
            if( err > 0 )
                return 1;
            else
                return -3;
        }//end import(FileInterface arr)

        /// <summary>
        /// This function dumps the read data in a formatted or comma delimeted text file.
        /// </summary>
        /// <param name="format">Format to attempt export.</param>
        /// <param name="arr">Interface to write to.</param>
        /// <returns>1 on success -1 on failure.</returns>
        public int export( EXPORT_FORMAT format, FileInterface arr )
        {
            // Only CSV is supported. Any other format returns -1 without touching arr.
            switch( format )
            {
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return _export_CSV( arr );

                default:
                    return -1;

            }//end switch
        }//end export(EXPORT_FORMAT format, FileInterface arr)

        /// <summary>
        /// This function is the comma separated values text file export method.
        /// It is called by export if the format was set to it.
        /// </summary>
        /// <param name="arr">Interface to write to.</param>
        protected int _export_CSV( FileInterface arr )
        {
            int err = 1;
            #region Acquire FileInterface if one
            // The mode is set before open so that open uses write-only. It is also changed on an
            // interface that is already open.
            if( arr.mode != FI_OPEN_MODE.WRITE_ONLY )
                arr.mode = FI_OPEN_MODE.WRITE_ONLY;

            if( arr.state != FI_STATE.OPEN )
            {
                err = arr.open();
            }//end if(...)

            if( arr.state != FI_STATE.OPEN || err <= 0 )
                return -1;
            #endregion //Acquire FileInterface if one

            arr.write( "File Tag, " + file_tag + "\n" );
            arr.write( "File Version, " + file_ver_major + "." +
                file_ver_minor + "\n" );

            arr.write( "Meter ID, " + meter_id + "\n" );
            arr.write( "Serial #, " + serial_number + "\n" );
            arr.write( "Comm Boot Ver, " + comm_boot_ver + "\n" );
            arr.write( "Comm Run Ver, " + comm_run_ver + "." +
                comm_run_build_ver + "\n" );
            arr.write( "Comm State, " + comm_state + "\n" );

            arr.write( "DSP1 Boot Ver, " + dsp1_boot_ver + "\n" );
            arr.write( "DSP1 Run Ver, " + dsp1_run_ver + "\n" );
            arr.write( "DSP1 State, " + dsp1_state + "\n" );

            arr.write( "DSP2 Run Type, " + dsp2_run_type + "\n" );
            arr.write( "DSP2 Run Ver, " + dsp2_run_ver + "\n" );
            arr.write( "DSP2 ID, " + dsp2_id + "\n" );

            arr.write( "FPGA Ver, " + fpga_ver + "\n" );

            arr.write( "Compact Flash Size, " + compact_flash_size + "\n" );
            arr.write( "Compact Flash Serial #, " + compact_flash_serial + "\n" );
            arr.write( "Compact Flash FAT Type, " + compact_flash_FAT_type + "\n" );

            arr.write( "File Update Time, " + current_time + "\n" );
            arr.write( "Log Reset Flags, " + logs_resetting + "\n" );

            string tmp;
            // This needs hardware_options to be filled, which import does only for version 1.6 or
            // later (see HardwareOptionsAvailable). In each switch below, an unknown byte value
            // reads the same as 0x00.
            switch( hardware_options[(int)HARDWARE_OPTIONS_BYTE_OFFSET.CURRENT_RANGE] )
            {
                case 0x00:
                    tmp = "Standard";
                    break;
                case 0x01:
                    tmp = "1 Amp";
                    break;
                default:
                    tmp = "Standard";
                    break;
            }//end switch
            arr.write( "Current Range, " + tmp + "\n" );

            switch( hardware_options[(int)HARDWARE_OPTIONS_BYTE_OFFSET.SEALING_SWITCH] )
            {
                case 0x00:
                    tmp = "Not Installed";
                    break;
                case 0x01:
                    tmp = "Installed";
                    break;
                default:
                    tmp = "Not Installed";
                    break;
            }//end switch

            arr.write( "Sealing Switch, " + tmp + "\n" );

            switch( hardware_options[(int)HARDWARE_OPTIONS_BYTE_OFFSET.OEM_MODEL] )
            {
                case 0x00:
                    tmp = "No";
                    break;
                case 0x01:
                    tmp = "Yes";
                    break;
                default:
                    tmp = "No";
                    break;
            }//end switch

            arr.write( "OEM Model, " + tmp + "\n" );

            switch( hardware_options[(int)HARDWARE_OPTIONS_BYTE_OFFSET.TEMPERATURE_SENSOR_TYPE] )
            {
                case 0x00:
                    tmp = "0.5 C";
                    break;
                case 0x01:
                    tmp = "0.0625 C";
                    break;
                default:
                    tmp = "0.5 C";
                    break;
            }//end switch

            arr.write( "Temperature Sensor Resolution, " + tmp + "\n" );

            // Bytes 32-47 of hardware_options are written as a 16-character string.
            tmp = util.ToString( hardware_options, (int)HARDWARE_OPTIONS_BYTE_OFFSET.OEM_MODEL_STRING, 16 );
            arr.write( "OEM Model String, " + tmp + "\n" );

            arr.write( "V-Switch, " + vswitch + "\n" );

            // The method returns 1 whatever the write calls returned.
            return 1;
        }//end _export_CSV(FileInterface arr)
        #endregion //Protected Method(s)
    }//end class MeterId_File
}//end RALDARA.LogRetrieval
