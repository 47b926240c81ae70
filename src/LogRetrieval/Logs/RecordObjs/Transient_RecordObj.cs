/*
 * Parses transient log records read from a binary log file and exports them as CSV or NBL.
 * Transient_RecordObj is the record object the log code works with, and it forwards each call to a
 * Nex15_TransientRecord. That record reads a whole record from the file and decodes its fixed
 * 256-byte header through Nex15_TransientStruct. It then reorders the waveform sample blocks and,
 * for newer record versions, decodes six Transient_Details_Block items that follow them. The
 * header's record_version, taken as a big-endian 16-bit value, selects the timestamp resolution
 * and whether detail blocks exist; GLOBALS waveform settings supply channel count and sample rate
 * for import and CSV export.
 */
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
  /// <summary>
  /// This class parses and exports Transient Log Records.  
  /// </summary>
  [System.Serializable]
  public class Transient_RecordObj : base_RecordObj
  {
    public Nex15_TransientRecord record = null;

    /// <summary>
    /// Both properties read from the decoded header, so they are only meaningful after an import
    /// has filled record.fs.
    /// </summary>
    public override System.DateTime	timestamp { get { return record.fs.timestamp; } }
    public override long		record_num { get { return record.fs.record_number; } }

    public override int import(byte[] arr)                                                                         { return import(arr, true); }
    /// <summary>
    /// Import a transient record from the byte array.
    /// </summary>              
    /// <param name="arr"></param>
    /// <returns></returns>
    public override int import(byte[] arr, bool is_msb)                                                            { return record.import(arr, is_msb); }
    /// <summary>
    /// The record size must come from the record descriptor first, because the record reads exactly
    /// that many bytes. The raw bytes are then kept in record_arr so that the binary copy can be
    /// stored when the auto_store_binary setting is on.
    /// </summary>
    public override int import(FileInterface arr)
    {
      record.record_size = (int)_rec_desc.record_size;
      int rcode = record.import(arr);
      record_arr = record.record_arr;
      if (Utilities.Settings.auto_store_binary)
        _export_record_arr();
      return rcode;
    }
    public override int export(FileInterface arr, EXPORT_FORMAT format)                                            { return record.export(arr, format); }
    /// <summary>
    /// Returns only the 256-byte header image, not the waveform samples or detail blocks.
    /// </summary>
    public override byte[] ToArr()                                                                                 { return record.ToArr(); }
    public Transient_RecordObj()                                                                                   { record = new Nex15_TransientRecord();}

    /// <summary>
    /// Fixed 256-byte record header. It holds the record number at bytes 0-3, the contiguous and
    /// manual trigger flags at 4 and 5, the error status at 6-9 and a two-byte version at 10-11.
    /// Then come the DSP time counter at 12-15, a 10-byte timestamp at 16, the RMS block from 28
    /// and the high-speed digital input mask at 224-225. Reserved bytes fill 26-27 and 226-255.
    /// </summary>
    [System.Serializable]
    public class Nex15_TransientStruct
    {
      /// <summary>
      /// Lowest record version whose timestamps carry microseconds; see Micro_Second_TimeStamp.
      /// </summary>
      const int Micro_Second_TimeStamp_Transient_Rev = 5;
      public uint      record_number;
      public byte      contiguous;
      public byte      manual_trigger;
      public uint      error_status;
      public byte[]    record_version = new byte[2];
      public uint      dsp_time_counter;
      public System.DateTime       timestamp;
      public byte[]    reserved3 = new byte[2];

      public Wave_RecordObj.DSP_RMS_Block_Val	data = new Wave_RecordObj.DSP_RMS_Block_Val();

      public ushort	 high_speed_digital_input_mask;

      public byte[]    reserved2 = new byte[30];

      public int import(byte[] arr)        { return import(arr, true); }
      public int import(byte[] arr, bool is_msb)
      {
        if (arr == null)
          return -1;

        record_number			          = RALDARA.Utilities.util.ToUInt32(arr, 0, is_msb);
        contiguous			            = arr[4];
        manual_trigger			        = arr[5];

        error_status = RALDARA.Utilities.util.ToUInt32(arr, 6, is_msb);
        record_version[0] = arr[10];
        record_version[1] = arr[11];

        dsp_time_counter		        =	RALDARA.Utilities.util.ToUInt32(arr, 12, is_msb);

        // The version bytes must be read before this point, because the timestamp format depends
        // on them: version bytes 0,5 give microsecond parsing and 0,4 give millisecond parsing.
        if (Micro_Second_TimeStamp())
          timestamp = RALDARA.Utilities.util.toDateuS(arr, 16);
        else
          timestamp = RALDARA.Utilities.util.toDateMS(arr, 16);

        System.Array.Copy(arr, 26, reserved3, 0, 2);

        // The RMS block is handed everything from byte 28 onward and takes what it needs. The mask
        // is then read at the fixed offset 224, whatever the block consumed.
        data.import(RALDARA.Utilities.util.subarr(arr, 28), is_msb);
        high_speed_digital_input_mask = RALDARA.Utilities.util.ToUInt16(arr, 224, is_msb);
        System.Array.Copy(arr, 226, reserved2, 0, 30);	

        return 1;
      }
      public int _export_CSV(FileInterface _out) { return _export_CSV(_out, true); }
      /// <summary>
      /// Vertical mode writes one labelled line per field, followed by the RMS block's vertical
      /// form. Horizontal mode writes the same values as comma-separated cells with no line break
      /// of its own, so the RMS block's horizontal output follows on the same row.
      /// </summary>
      public int _export_CSV(FileInterface _out, bool horizontal)
      {
        if (!horizontal)
        {
          _out.write("--------------------------------------------\r\n");
          _out.write(string.Format("PQ Record, , {0:d}\r\n", record_number));
          string t = timestamp.ToString("yyyy/MM/dd HH:mm:ss.ffffff");
          _out.write(string.Format(" , Timestamp, {0}\r\n", t));
          _out.write(string.Format(" , Record Version, {0:d}.{1:d}\r\n", record_version[0], record_version[1]));
          _out.write(string.Format(" , Contiguous, {0:d}\r\n", contiguous));
          _out.write(string.Format(" , Manual Trigger, {0:d}\r\n", manual_trigger));
          _out.write(string.Format(" , Error Status, {0:d}\r\n", error_status));
          _out.write(string.Format(" , DSP Time Counter, {0:d}\r\n", dsp_time_counter));
          _out.write(string.Format(" , High Speed digital input mask, {0:d}\r\n", high_speed_digital_input_mask));

          data._export_CSV_vertical(_out);
        }
        else
        {
          _out.write(string.Format(" , {0:d}, ", record_number));
          string t = timestamp.ToString("yyyy/MM/dd HH:mm:ss.ffffff");
          _out.write(string.Format("{0}, ", t));
          _out.write(string.Format("{0:d}.{1:d}, ", record_version[0], record_version[1]));
          _out.write(string.Format("{0:d}, ", contiguous));
          _out.write(string.Format("{0:d}, ", manual_trigger));
          _out.write(string.Format("{0:d}, ", error_status));
          _out.write(string.Format("{0:d}, ", dsp_time_counter));
          _out.write(string.Format("{0:d}, ", high_speed_digital_input_mask));

          data._export_CSV_horizontal(_out);
        }
        return 1;
      }

      /// <summary>
      /// Rebuilds the 256-byte layout that import reads, using the same offsets. Reserved bytes are
      /// not copied back and stay zero in the new array.
      /// </summary>
      public virtual byte[]	ToArr()
      {
        byte[] arr = new byte[256];
        System.Array.Copy(RALDARA.Utilities.util.toArr(record_number), 0, arr, 0, 4);
        arr[4] = contiguous;
        arr[5]= manual_trigger;
        System.Array.Copy(RALDARA.Utilities.util.toArr(error_status), 0, arr, 6, 4);
        arr[10] = record_version[0];
        arr[11] = record_version[1];
        System.Array.Copy(RALDARA.Utilities.util.toArr(dsp_time_counter), 0, arr, 12, 4);
        System.Array.Copy(RALDARA.Utilities.util.toArr(timestamp, true), 0, arr, 16, 10);

        byte[] sub_arr = data.ToArr();
        System.Array.Copy(sub_arr, 0, arr, 28, sub_arr.Length);

        System.Array.Copy(RALDARA.Utilities.util.toArr(high_speed_digital_input_mask), 0, arr, 224, 2);
        return arr;
      }

      /// <summary>
      /// Combines the version bytes most significant first, so bytes 1,2 give 258 and bytes 0,4
      /// give 4. Values of 5 or more mean microsecond timestamps.
      /// </summary>
      public bool Micro_Second_TimeStamp()
      {
        ushort temp = (ushort)((record_version[0] * 256) + (record_version[1]));
        return temp >= Micro_Second_TimeStamp_Transient_Rev;
      }

    } //Nex15_TransientStruct

    /*!
      \arg      transient_record_details_block
      */
    [System.Serializable]
    public class Transient_Details_Block
    {
      /// <summary>
      /// Maps a channel ID to a display name. IDs with no case, such as 9, fall back to Channel 9,
      /// and 0xFFFF means no channel is assigned.
      /// </summary>
      static public string get_channel_name(int chan_id)
      {
        switch (chan_id)
        {
          case  0: return "Volts AN" ;         
          case  1: return "Volts BN" ;         
          case  2: return "Volts CN" ;         
          case  3: return "Volts AB" ;         
          case  4: return "Volts BC" ;         
          case  5: return "Volts CA" ;         
          case  6: return "Volts XN" ;         
          case  7: return "Volts RES" ;        
          case  8: return "Ires" ;             
          case 32: return "Volts AE" ;         
          case 33: return "Volts BE" ;         
          case 34: return "Volts CE" ;         
          case 36: return "Volts NE" ;         
          case 37: return "Ia" ;         
          case 38: return "Ib" ;         
          case 39: return "Ic" ;         
          case 40: return "In" ;     
          case 0xFFFF: return "Not Assigned"; 

        }
        return "Channel " + chan_id;
      }

      /// <summary>
      /// Record version passed in by the owning record. It decides how bytes 4-15 are read in
      /// import and which optional lines _export_CSV writes.
      /// </summary>
      int	transient_record_version;
      public Transient_Details_Block(int record_version) { transient_record_version = record_version; }

      public uint		dsp_transfer_time_counter;
      public byte[]	reserved_1 = new byte[12];

      public System.DateTime timestamp;
      public byte[]		reserved_0 = new byte[2];

      public RALDARA.Utilities.BitFlagMap	hspin_transition		= new RALDARA.Utilities.BitFlagMap(2);
      public RALDARA.Utilities.BitFlagMap	hspin_value_current		= new RALDARA.Utilities.BitFlagMap(2);
      public RALDARA.Utilities.BitFlagMap	hspin_value_previous	    = new RALDARA.Utilities.BitFlagMap(2);

      public RALDARA.Utilities.BitFlagMap	tran_pos_side_overrng_pt_flags = new RALDARA.Utilities.BitFlagMap(2);
      public RALDARA.Utilities.BitFlagMap	tran_neg_side_overrng_pt_flags = new RALDARA.Utilities.BitFlagMap(2);
      
      public ushort[] max_transient_pos_pk_sam_index = new ushort[3];
      public ushort[] max_transient_neg_pk_sam_index = new ushort[3];
      public short[] max_transient_pos_pk_sam_value = new short[3];
      public short[] max_transient_neg_pk_sam_value = new short[3];	
      public ushort[] max_transient_pos_pk_sam_durat = new ushort[3];
      public ushort[] max_transient_neg_pk_sam_durat = new ushort[3];	
      public ushort	frame_update_timestamp_word_4;

      public int import(byte[] arr)        { return import(arr, true); }
      /// <summary>
      /// Decodes one 64-byte details block. Bytes 4-15 are reserved before version 4. From version
      /// 4 they hold a 10-byte timestamp (millisecond at version 4, microsecond above it) and then
      /// two reserved bytes. Flag words follow at 16-25, then six groups of three per-channel
      /// 16-bit values starting at 26, 32, 38, 44, 50 and 56, and a last word at 62.
      /// </summary>
      public int import(byte[] arr, bool is_msb)
      {
        dsp_transfer_time_counter			      = RALDARA.Utilities.util.ToUInt32(arr, 0, is_msb);
        if (transient_record_version < 4)
          System.Array.Copy(arr, 4, reserved_1, 0, 12);
        else if (transient_record_version >= 4)
        {
          if (transient_record_version > 4)
            timestamp = RALDARA.Utilities.util.toDateuS(arr, 4);
          else
            timestamp = RALDARA.Utilities.util.toDateMS(arr, 4);
          System.Array.Copy(arr, 14, reserved_0, 0, 2);
        }

        hspin_transition._set(arr, 16);
        hspin_value_current._set(arr, 18);
        hspin_value_previous._set(arr, 20);

        tran_pos_side_overrng_pt_flags._set(arr, 22);
        tran_neg_side_overrng_pt_flags._set(arr, 24);

        for (int i = 0; i < 3; i++)
        {
          // Each group holds channels 1 to 3 in order, so channel index 2 of the positive peak
          // values is read at 38 + 4 = 42. Only the peak values are read as signed.
          int		word_offset = i*2;
          max_transient_pos_pk_sam_index[i]	    = RALDARA.Utilities.util.ToUInt16( arr, 26 + word_offset, is_msb);
          max_transient_neg_pk_sam_index[i]	    = RALDARA.Utilities.util.ToUInt16( arr, 32 + word_offset, is_msb);

          max_transient_pos_pk_sam_value[i]	    = RALDARA.Utilities.util.ToInt16( arr, 38 + word_offset, is_msb);
          max_transient_neg_pk_sam_value[i]	    = RALDARA.Utilities.util.ToInt16( arr, 44 + word_offset, is_msb);
          max_transient_pos_pk_sam_durat[i]	    = RALDARA.Utilities.util.ToUInt16( arr, 50 + word_offset, is_msb);
          max_transient_neg_pk_sam_durat[i]	    = RALDARA.Utilities.util.ToUInt16( arr, 56 + word_offset, is_msb);
        }

        frame_update_timestamp_word_4		      = RALDARA.Utilities.util.ToUInt16(arr, 62, is_msb);

        return 1;
      }

      /// <summary>
      /// Output follows import's version rules: the timestamp line appears only from version 4 and
      /// the frame update word only above 4, so a version 3 block shows neither.
      /// </summary>
      public int _export_CSV(FileInterface _out)
      {
        _out.write(string.Format(", DSP Transfer Time Counter, {0:d}\r\n", dsp_transfer_time_counter));

        if (transient_record_version >= 4)
        {
          string t;
          t = timestamp.ToString("yyyy/MM/dd HH:mm:ss.ffffff");
          _out.write(string.Format(" , Timestamp, {0}\r\n", t));
        }
        _out.write(string.Format(", HSI_TRANSITION, '" + hspin_transition.ToString() + "\r\n"));
        _out.write(string.Format(", HSI_VALUE_CURRENT, '" + hspin_value_current.ToString() + "\r\n"));
        _out.write(string.Format(", HSI_VALUE_PREVIOUS, '" + hspin_value_previous.ToString() + "\r\n"));
        _out.write(string.Format(", Trans Pos Side Overrange pt flag, '" + tran_pos_side_overrng_pt_flags.ToString() + "\r\n"));
        _out.write(string.Format(", Trans Neg Side Overrange pt flag, '" + tran_neg_side_overrng_pt_flags.ToString() + "\r\n"));

        _out.write(string.Format(", Item, Ch 1, Ch 2, Ch 3 \r\n"));

        _out.write(string.Format(", Max Tran +Pk Sample Index, {0:d}, {1:d}, {2:d} \r\n", max_transient_pos_pk_sam_index[0], max_transient_pos_pk_sam_index[1], max_transient_pos_pk_sam_index[2]));
        _out.write(string.Format(", Max Tran -Pk Sample Index, {0:d}, {1:d}, {2:d} \r\n", max_transient_neg_pk_sam_index[0], max_transient_neg_pk_sam_index[1], max_transient_neg_pk_sam_index[2]));
        _out.write(string.Format(", Max Tran +Pk Sample Value, {0:d}, {1:d}, {2:d} \r\n", max_transient_pos_pk_sam_value[0], max_transient_pos_pk_sam_value[1], max_transient_pos_pk_sam_value[2]));
        _out.write(string.Format(", Max Tran -Pk Sample Value, {0:d}, {1:d}, {2:d} \r\n", max_transient_neg_pk_sam_value[0], max_transient_neg_pk_sam_value[1], max_transient_neg_pk_sam_value[2]));
        _out.write(string.Format(", Max Tran +Pk Sample Duration, {0:d}, {1:d}, {2:d} \r\n", max_transient_pos_pk_sam_durat[0], max_transient_pos_pk_sam_durat[1], max_transient_pos_pk_sam_durat[2]));
        _out.write(string.Format(", Max Tran -Pk Sample Duration, {0:d}, {1:d}, {2:d} \r\n", max_transient_neg_pk_sam_durat[0], max_transient_neg_pk_sam_durat[1], max_transient_neg_pk_sam_durat[2]));
        if (transient_record_version > 4)
          _out.write(string.Format(", Frame Update Timestamp Word 4 (usec), '" + frame_update_timestamp_word_4.ToString() + "\r\n"));

        _out.write(string.Format("\r\n"));
        return 1;
      }
    }; //Transient_Details_Block

    /*!
      \Brief    This structure is a complete transient record including the waveform samples and the 
      transient detail blocks. 
      */
    [System.Serializable]
    public class Nex15_TransientRecord
    {
      public Nex15_TransientStruct                fs;
      public Wave_RecordObj.Nex15_WaveCapStruct_sample[]	sample_blocks;
      public Transient_Details_Block[]                    detail_blocks;

      /// <summary>
      /// The actual contents of the record.
      /// </summary>
      public byte[] record_arr;

      /// <summary>
      /// The required size for any record written.
      /// </summary>
      public int record_size;

      /// <summary>
      /// EXPORT the transient record in NBL format
      /// </summary>
      /// <param name="_out"></param>
      /// <returns></returns>
      int _export_nbl(FileInterface _out)
      {
        // Unlike the CSV path, this one opens the file itself in write-only mode when it is not
        // already open that way. It returns -1 if that open fails, and it leaves the file open
        // afterwards.
        if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
        {
          _out.mode = FI_OPEN_MODE.WRITE_ONLY;
          int rcode = _out.open();
          if (rcode <= 0)
          {
            return -1;
          }
        }

        NblDocument.NBL_Waveform_Trigger nwt = new NblDocument.NBL_Waveform_Trigger( this); // cast it to a WaveTrigger object
        // The writer sits on a MemoryStream over a fixed 1024-byte array, which cannot grow. The
        // whole buffer is written out even when the trigger wrote less, so any unused tail goes
        // out as zeros.
        byte[] buffer = new byte[1024]; // write up to 1024 bytes (1 nblRecord) at a time
        System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new System.IO.MemoryStream(buffer));
        nwt.WriteStreamMSB(bw);
        _out.write(buffer, buffer.Length);
        return 1;
      }
      public int _export_csv(FileInterface _out)
      {
        // The caller must already have opened the file write-only; otherwise this returns -1
        // without writing.
        if (_out.mode != FI_OPEN_MODE.WRITE_ONLY || _out.state != FI_STATE.OPEN)
          return -1;
        _out.write("Transient Log\r\n");

        //Record
        fs._export_CSV(_out, false);

        //DSP_RMS_Block_Transfer
        Wave_RecordObj.DSP_RMS_Block_Transfer rms_block = new Wave_RecordObj.DSP_RMS_Block_Transfer();
        // The channel count and channel numbers of the RMS block come from the device's current
        // waveform settings, not from the record itself.
        rms_block.num_channels = (ushort)GLOBALS.device.ps.waveform_settings.num_channels;
        for (int i = 0; i < rms_block.channel_num.Length; i++)
          rms_block.channel_num[i] = (ushort)GLOBALS.device.ps.waveform_settings.channels[i].channel_num;
        rms_block._export_CSV(_out);


        int num_blocks = 6;
        int num_samples = 512;
        int num_channels = GLOBALS.device.ps.waveform_settings.num_channels;
        //Samples
        _out.write("Waveform Samples Start");
        _out.write("\r\n");
        // Sample blocks are stored channel by channel, six per channel, so block bi of channel ch
        // sits at bi + ch * 6; with three channels, block 3 of channel 2 is index 15. Each block's
        // rows run from S  0 to S255. The first row shares its line with the time counter, and
        // later rows are padded with empty cells to line up.
        for (int bi = 0; bi < num_blocks; bi++)
        {
          _out.write(string.Format(" , Samples Transfer Time Counter, {0:d}, ", sample_blocks[bi].dsp_time_counter));
          for (int i = 0; i < num_samples / 2; i++)
          {
            if (i == 0)
              _out.write(string.Format("S{0,3:d}",  i  ));
            else
              _out.write(string.Format(" , , , S{0,3:d}", i));

            for (int ch = 0; ch < num_channels; ch++)
              _out.write(string.Format(", {0:d}", sample_blocks[bi + (ch * num_blocks)].samples[i]));

            _out.write(string.Format("\r\n"));
          }
        }
        // The version bytes are combined big-endian, as in Micro_Second_TimeStamp. Detail blocks
        // are written only above version 2, and only when import actually created them.
        ushort record_version = RALDARA.Utilities.util.ToUInt16( fs.record_version, 0, true);
        if (record_version > 2 && detail_blocks != null)
        {
          //transient_record_details blocks
          _out.write(string.Format("-----------------------------------------\r\n"));
          _out.write(string.Format("Transient Details Blocks\r\n"));
          for (int bi = 0; bi < num_blocks; bi++)
          {
            _out.write(string.Format("Block {0:d} \r\n", bi));
            detail_blocks[bi]._export_CSV(_out);
          }
        }

        return 1;
      }

      /// <summary>
      /// Import a Transient Record from the byte array. 
      /// </summary>              
      public int import(byte[] arr)        { return import(arr, true); }
      public int import(byte[] arr, bool is_msb) { return fs.import(arr, is_msb); }
      public int import(FileInterface file)
      {
        // Import needs a file that is already open read-only. Any other state is reported as an
        // invalid processing state instead of reading.
        if (file.mode != FI_OPEN_MODE.READ_ONLY || file.state != FI_STATE.OPEN)
        {
          return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.INVALID_PROCESSING_STATE, 1, "Invalid import state: " + file.mode.ToString() + ":" + file.state.ToString() + ".");
        }

        byte[] b;
        // Read the entire record from the file.
        int rcode = file.read(out b, record_size);
        record_arr = b;

        if ( rcode != record_size)
        {
          return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.INVALID_STRUCTURE, 2, "Transient file invalid size: " + rcode + " != " + record_size + ".");
        }

        // Only the first 256 bytes are header, and the sample section starts at byte 256. That is
        // why num_samples also serves as the section offset below.
        rcode = fs.import(b);

        int sample_rate = GLOBALS.device.ps.waveform_settings.sample_rate;
        int num_channels = GLOBALS.device.ps.waveform_settings.num_channels;
        int num_blocks = 6;
        int num_samples = 256;
        int record_len = b.Length;
        uint	offset_waveform_samples = 0;
        uint  size_waveform_samples = 512;
        // Integer step between stored positions, so sample_rate must be nonzero: 256 gives 4, 512
        // gives 2 and 1024 gives 1.
        int samp_delta = 1024 / sample_rate;
        // Despite its name, this is the size of the whole sample section. Each of the num_channels
        // * 6 blocks is a 16-byte block header plus 512 bytes of samples. Three channels therefore
        // give 3 * 6 * 528 = 9504 bytes, and the record must then hold at least 256 + 9504 = 9760
        // bytes.
        offset_waveform_samples	=	(uint)(num_channels * num_blocks * (16 + size_waveform_samples));
        // With the block size fixed at 512, this check fails when num_channels is zero.
        if (offset_waveform_samples > 0 && size_waveform_samples > 0)
        {
          if (record_len >= num_samples + offset_waveform_samples)
          {
            byte[] samples = RALDARA.Utilities.util.subarr (record_arr, num_samples, (int)offset_waveform_samples);
            int num_sample_blocks = num_channels * num_blocks;
            sample_blocks = new Wave_RecordObj.Nex15_WaveCapStruct_sample[num_sample_blocks];
            //Read in & resample the samples
            for (int x = 0; x < num_sample_blocks; x++)
            {
              sample_blocks[x] = new Wave_RecordObj.Nex15_WaveCapStruct_sample();
              Wave_RecordObj.Nex15_WaveCapStruct_sample temp_samples = new Wave_RecordObj.Nex15_WaveCapStruct_sample();
              // Block x starts at x * 528 within the sample section and is parsed as 256 samples.
              temp_samples.import(RALDARA.Utilities.util.subarr(samples, (int)(x * (16 + size_waveform_samples)), (int)size_waveform_samples + 16), (int)(size_waveform_samples/2));
              sample_blocks[x].dsp_time_counter = temp_samples.dsp_time_counter;
              sample_blocks[x].samples = new short[num_samples];
              for (int i = 0; i < num_samples; i++)
              {
                // Reorders the 256 samples: stored position i goes to (i * step) mod 256 plus (i *
                // step) / 256. With a step of 4, stored samples 0, 1 and 2 land at 0, 4 and 8, and
                // stored sample 64 lands at 1. Each run of 64 therefore fills every fourth slot,
                // and a step of 1 keeps the order unchanged.
                int j = i * samp_delta % num_samples + (i * samp_delta / num_samples);
                sample_blocks[x].samples[j] = temp_samples.samples[i];
              }
            }

            ushort record_version = RALDARA.Utilities.util.ToUInt16( fs.record_version, 0, true);
            // For versions 2 and below, and for records too small for the details, only a message
            // is logged. The import still ends in success, and detail_blocks is left unchanged.
            if (record_version > 2)
            {
              int num_detail_blocks = 64;
              // Details need six 64-byte blocks after the samples; with three channels that is
              // 9760 + 384 = 10144 bytes. Block bi starts at 256 + section size + bi * 64.
              if ( record_size >= (num_samples + offset_waveform_samples + (num_blocks * num_detail_blocks)))
              {
                detail_blocks = new Transient_Details_Block[num_blocks];
                for (int bi = 0; bi < num_blocks; bi++)
                {
                  byte[] detail = RALDARA.Utilities.util.subarr(record_arr, (int)(num_samples + offset_waveform_samples + (bi * num_detail_blocks)), num_detail_blocks);
                  detail_blocks[bi] = new Transient_Details_Block(record_version);
                  detail_blocks[bi].import(detail);
                }
              }
              else
                RALDARA.Utilities.MsgLog.report("Transient Record Version (" + record_version + ") Record Size (" + record_size + ") is too small to support the Transient Details Block", RALDARA.Utilities.MsgLog.InfoType.PLVL_WARNING) ;
            }
            else
                RALDARA.Utilities.MsgLog.report("Transient Record Version (" + record_version + ") does not support Transient Details Block ", RALDARA.Utilities.MsgLog.InfoType.PLVL_NOTE) ;
          }
          else
            return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.INVALID_STRUCTURE, 5, "Computed Sample section size does not fit in capture: " + record_len + " > " + num_samples + " + " + offset_waveform_samples + ".");
        }
        else
          return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 6, "Invalid Sample section size: " + offset_waveform_samples + " > 0 && " + size_waveform_samples + " > 0.");

        return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.SUCCESS);
      }

      /// <summary>
      /// Exports the object contents to a particular file format.
      /// </summary>
      /// <param name="filename">NOT assumed open.</param>
      /// <param name="format"></param>
      /// <returns></returns>
      public int export(FileInterface filename, EXPORT_FORMAT format)
      {
        // NBL export opens the file itself, while CSV export needs it already open write-only. Any
        // other format returns -1.
        switch (format)
        {
          case EXPORT_FORMAT.NBL_LOG_RECORD:	return _export_nbl(filename);
          case EXPORT_FORMAT.TEXT_FILE_CSV: return _export_csv(filename);
        }
        return -1;
      }
      public virtual byte[] ToArr()
      {
        return fs.ToArr();
      }
      public Nex15_TransientRecord()
      {
        fs = new Nex15_TransientStruct();
      }
      public Nex15_TransientRecord(FileInterface arr)
      {
        fs = new Nex15_TransientStruct();
        import(arr);
      }
    }

  }
}
