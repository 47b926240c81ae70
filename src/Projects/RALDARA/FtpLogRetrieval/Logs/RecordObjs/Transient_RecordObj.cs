/*
 * Parses and exports one transient capture record: a PQ summary followed by waveform sample
 * blocks. The outer Transient_RecordObj owns one Nex15_TransientRecord and forwards timestamp,
 * record number, imports, exports and serialization to it. A file import reads a fixed-size record
 * and hands the whole buffer to the PQ struct. It then slices the waveform section, starting at
 * byte 256, into per-channel sample blocks and restores their sample order. Channel count and
 * sample rate come from the shared GLOBALS.device waveform settings on both import and CSV export,
 * so those settings must describe the capture being read or written.
 */
using System;
using System.IO;

using RALDARA.Utilities;
using RALDARA.Utilities.IO;

using RALDARA.FtpLogRetrieval.Logs;


namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// Transient contains the following:
    /// 1 - PQ Record
    /// 1x - Samples / waveform data (view datasheet)
    /// 
    /// PQ + Waveform structures are defined in each top level transient record structure
    /// </summary>
    [Serializable]
    public class Transient_RecordObj : base_RecordObj
    {
        [Serializable]
        public class Nex15_TransientRecord
        {
            /// <summary>
            /// PQ summary parsed from the start of the record; both constructors create it.
            /// </summary>
            public PQ_RecordObj.Nex15_PQStruct fs;
            /// <summary>
            /// Filled only by a successful file import; holds num_channels * 6 blocks, with the six
            /// blocks of channel b at indices b*6 through b*6+5.
            /// </summary>
            public Wave_RecordObj.Nex15_WaveCapStruct_sample[] sample_blocks;
            public byte[] record_arr;
            /// <summary>
            /// Exact number of bytes a file import reads; the outer import sets it from the record
            /// descriptor before reading.
            /// </summary>
            public int record_size;

            #region Exports
            private int _export_nbl(FileInterface _out)
            {
                int err = 0;

                // When the output is not already open write-only, it is switched to write-only and
                // reopened, and -1 is returned if open() reports zero or less.
                if ((_out.state != FI_STATE.OPEN) || (_out.mode != FI_OPEN_MODE.WRITE_ONLY))
                {
                    _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                    err = _out.open();
                    if (err <= 0)
                        return -1;
                }

                NblDocument.NBL_Waveform_Trigger wave_trigger = new NblDocument.NBL_Waveform_Trigger(this);
                int NBL_WAVEFORM_TRIGGER_SIZE = 1024;
                // The trigger is built from this record and written through WriteStreamMSB into a
                // fixed 1024-byte buffer; all 1024 bytes are written whatever the trigger filled,
                // so unused bytes stay zero.
                byte[] tmp = new byte[NBL_WAVEFORM_TRIGGER_SIZE];

                var ms = new MemoryStream(tmp);
                var bw = new BinaryWriter(ms);
                wave_trigger.WriteStreamMSB(bw);

                _out.write(tmp, tmp.Length);
                return 1;
            }


            public int _export_csv( FileInterface _out )
            {
                // Unlike the NBL export, this does not open the output itself and returns -1
                // unless it is already open write-only.
                if ((_out.mode != FI_OPEN_MODE.WRITE_ONLY) || (_out.state != FI_STATE.OPEN))
                    return -1;

                _out.write("Transient Log\r\n");

                fs._export_CSV( _out, false );

                Wave_RecordObj.DSP_RMS_Block_Transfer rms = new Wave_RecordObj.DSP_RMS_Block_Transfer();


                // Channel numbers are copied from the settings, one for each entry of
                // rms.channel_num rather than one for each of num_channels.
                rms.num_channels = (ushort)GLOBALS.device.ps.waveform_settings.num_channels;
                for( int i = 0; i < rms.channel_num.Length; i++ )
                    rms.channel_num[i] = (ushort)GLOBALS.device.ps.waveform_settings.channels[i].channel_num;

                rms._export_CSV( _out);

                int NUM_SAMPLES = 256;
                int SAMPLES_SIZE = (NUM_SAMPLES * 2);
                int NUM_SAMPLE_BLOCKS = 6;
                int NUM_CHANNELS_PER_BLOCK = GLOBALS.device.ps.waveform_settings.num_channels;

                _out.write("Waveform Samples Start" );
                _out.write("\r\n");
                // Each of the six blocks gets one row per sample index 0..255; the block's first
                // row carries its transfer time counter, and later rows start with three empty
                // cells so the sample columns line up.
                for (int c = 0; c < NUM_SAMPLE_BLOCKS; c++)
                {
                    _out.write(string.Format(" , Samples Transfer Time Counter, {0:d}, ", sample_blocks[c].dsp_time_counter));
                    for (int bin = 0; bin < SAMPLES_SIZE / 2; bin++)
                    {
                        if (bin == 0)
                            _out.write(string.Format("S{0,3:d}", bin));
                        else
                            _out.write(" , , , " + string.Format( "S{0,3:d}", bin));
                        for (int b = 0; b < NUM_CHANNELS_PER_BLOCK; b++)
                        {
                            // Channel b's copy of block c sits at c + b*6; with 3 channels, block
                            // 2 of channel 1 is sample_blocks[8].
                            _out.write(string.Format(", {0:d}", sample_blocks[c + (b * NUM_SAMPLE_BLOCKS)].samples[bin]));
                        }
                        _out.write(string.Format("\r\n", 0));
                    }
                }

                return 1;
            }
            #endregion Exports


            #region COMMON_ATTRIBUTES
            #region Imports
            // Many more layers acceptable, but not necessary for file transfers, can/will add later
            public int import(byte[] arr)
            {
                return import(arr, true);
            }


            /// <summary>
            /// Byte-array imports fill only the PQ struct; the waveform section is parsed only by
            /// the file import.
            /// </summary>
            public int import(byte[] arr, bool is_msb)
            {
                return fs.import(arr, is_msb);
            }


            public int import(FileInterface file)
            {
                // The file must already be open read-only; nothing is read otherwise.
                if ((file.mode != FI_OPEN_MODE.READ_ONLY) || (file.state != FI_STATE.OPEN))
                    return ErrorLog.report(ERROR_CODES.INPUT_READER_ERR, 1, "Invalid import state: " + file.mode.ToString() + ":" + file.state.ToString() + ".");

                byte[] tmp;
                int err = file.read(out tmp, record_size);
                record_arr = tmp;
                // A short read has already placed its partial bytes in record_arr before this
                // error is returned.
                if (err != record_size)
                    return ErrorLog.report(ERROR_CODES.PAYLOAD_FILE_CORRUPT, 2, "Transient file invalid size: " + err + " != " + record_size + ".");

                // The PQ struct parses from the start of the whole record buffer.
                err = fs.import(tmp);

                // Read waveform data
                int sample_rate = GLOBALS.device.ps.waveform_settings.sample_rate;  // 256, 512, 1024
                int num_channels = GLOBALS.device.ps.waveform_settings.num_channels;
                int NUM_SAMPLE_BLOCKS = 6;
                // Waveform data begins 256 bytes into the record.
                int wave_offset = 256;
                
                /// NOTE: to match more closely with unit functionality with different sample rates,
                ///     the captured data (records and snapshots) use a low-speed + blanking (incomplete) bus capture
                ///     resulting in 256 samples in 1024 cycles, N^1/2 frequency domains, etc.
                int wave_block_size = record_arr.Length;
                uint waveform_report_size = 0;
                uint SAMPLE_SIZE = 512;
                int NUM_CYCLES = 1024 / sample_rate;

                // Each block is a 16-byte header plus 512 bytes holding 256 Int16 samples; with 3
                // channels the section is 3*6*528 = 9504 bytes, so the record must be at least
                // 9760 bytes long. A num_channels of zero makes the size zero and takes the
                // warning branch.
                waveform_report_size = (uint)(num_channels * NUM_SAMPLE_BLOCKS * (16 + SAMPLE_SIZE));
                if ((waveform_report_size > 0) && (SAMPLE_SIZE > 0))
                {
                    if (wave_block_size >= wave_offset + waveform_report_size)
                    {
                        byte[] waveform_report = util.subarr(record_arr, wave_offset, (int)waveform_report_size);

                        uint total_blocks = (uint)(num_channels * NUM_SAMPLE_BLOCKS);
                        sample_blocks = new Wave_RecordObj.Nex15_WaveCapStruct_sample[total_blocks];
                        for (uint i = 0; i < total_blocks; i++)
                        {
                            sample_blocks[i] = new Wave_RecordObj.Nex15_WaveCapStruct_sample();
                            // Each block is parsed into a temporary, and only its time counter and
                            // reordered samples are kept in the stored block.
                            Wave_RecordObj.Nex15_WaveCapStruct_sample block = new Wave_RecordObj.Nex15_WaveCapStruct_sample();
                            block.import(util.subarr(waveform_report, (int)(i * (16 + SAMPLE_SIZE)), (int)SAMPLE_SIZE + 16), (int)(SAMPLE_SIZE / 2));
                            sample_blocks[i].dsp_time_counter = block.dsp_time_counter;
                            sample_blocks[i].samples = new Int16[256];

                            for (int k = 0; k < 256; k++) // put data back in samples order
                            {
                                // Samples arrive interleaved by N = NUM_CYCLES, and sample k moves
                                // to (k*N mod 256) + k*N/256. At rate 256, N is 4: k = 1 lands at
                                // 4, k = 63 at 252 and k = 64 wraps to 1. At rate 1024, N is 1 and
                                // the order is unchanged.
                                int j = k * NUM_CYCLES % 256 + k*NUM_CYCLES / 256;
                                sample_blocks[i].samples[j] = block.samples[k];
                            }
                        }
                    }
                    else
                        return ErrorLog.report(ERROR_CODES.PAYLOAD_FILE_CORRUPT, 5, "Computed Sample section size does not fit in capture: " + wave_block_size + " > " + wave_offset + " + " + waveform_report_size + ".");
                }
                else
                    return ErrorLog.report(ERROR_CODES.INTERNAL_WARN, 6, "Invalid Sample section size: " + waveform_report_size + " > 0 && " + SAMPLE_SIZE + " > 0.");

                return ErrorLog.report(ERROR_CODES.SUCCESS);
            }
            #endregion Imports


            #region Exports
            public int export(FileInterface filename, EXPORT_FORMAT format)
            {
                switch (format)
                {
                    case EXPORT_FORMAT.NBL_LOG_RECORD:
                        return _export_nbl(filename);

                    case EXPORT_FORMAT.TEXT_FILE_CSV:
                        return _export_csv(filename);
                }

                // Any format other than the two handled above returns -1 without writing.
                return -1;
            }
            #endregion Exports


            /// <summary>
            /// Serializes only the PQ struct; the sample blocks are not part of the returned bytes.
            /// </summary>
            public virtual byte[] ToArr()
            {
                byte[] tmp = fs.ToArr();

                return tmp;
            }


            public Nex15_TransientRecord()
            {
                fs = new PQ_RecordObj.Nex15_PQStruct();
            }

            
            public Nex15_TransientRecord(FileInterface arr)
            {
                fs = new PQ_RecordObj.Nex15_PQStruct();
                import(arr);
            }
            #endregion COMMON_ATTRIBUTES
        }
        public Nex15_TransientRecord record;

        #region COMMON_ATTRIBUTES
        /// <summary>
        /// Timestamp and record number are read straight from the nested PQ struct, so they reflect
        /// its last import.
        /// </summary>
        public override DateTime timestamp
        {
            get { return record.fs.timestamp; }
        }

        override public long record_num
        {
            get { return (long)record.fs.record_number; }
        }


        public override int import( byte[] arr )
        {
            // Byte arrays default to is_msb true.
            return import(arr, true);
        }


        public override int import( byte[] arr, bool is_msb )
        {
            return record.import(arr, is_msb);
        }


        public override int import( FileInterface arr )
        {
            // record_size must be set from the descriptor first, because the nested import reads
            // exactly that many bytes.
            record.record_size = (int)_rec_desc.record_size;
            int ret = record.import(arr);
            // This object's record_arr is pointed at the nested record's buffer.
            record_arr = record.record_arr;

            // This runs regardless of the import's return value.
            if (Utilities.Settings.auto_store_binary)
                _export_record_arr();

            return ret;
        }
        #endregion COMMON_ATTRIBUTES
        


        #region EXPORT
        public override int export(FileInterface _out, EXPORT_FORMAT format)
        {
            return record.export(_out, format);
        }


        public override byte[] ToArr()
        {
            byte[] arr = record.ToArr();

            return arr;
        }

        
        public Transient_RecordObj()
        {
            // Creating the nested record here lets every delegating member use it right away.
            record = new Nex15_TransientRecord();
        }


        
        #endregion EXPORT
    }
}
