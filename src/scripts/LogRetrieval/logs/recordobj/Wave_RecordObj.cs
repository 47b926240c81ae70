/*
 * Parses binary waveform-capture log records into typed structures and writes them out as CSV, an
 * NBL record or a validity report. Wave_RecordObj wraps a Nex15_WaveCapFile. Its import sets the
 * record size and reads the raw bytes, and Nex15_WaveCapFile.import then decodes a header of at
 * least 1024 bytes, a tagged sample section and a tagged RMS section located by header offsets,
 * and finally a 16-byte footer. The decoded data lives in one Nex15_WaveCapStruct that the
 * exporters, the validator and the timestamp property all read, so those depend on a successful
 * import. Most multi-byte fields are read most-significant-byte first. Whether file_version is
 * below 7 changes both the header layout and the resolution of the timestamps.
 */
using System;
using System.IO;

using RALDARA;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval.Utilities;

namespace RALDARA.LogRetrieval.Logs.RecordObjs {
	/// <summary>
	/// Log-record adapter for waveform captures: it forwards import and export to the
	/// Nex15_WaveCapFile in record and exposes its timestamp and record number through the
	/// base_RecordObj interface.
	/// </summary>
	[Serializable]
	public class Wave_RecordObj : base_RecordObj {

		/// <summary>
		/// Written into the "Version:" line of every CSV export.
		/// </summary>
		public const float NEX15_WAVECAPFILE_VER = 0.5f;

		/// <summary>
		/// Each of these 16-character tags is compared for exact equality with the first 16 bytes
		/// of its section, or with the 16 bytes after the RMS section for the footer; a mismatch
		/// makes import fail with INVALID_TAG.
		/// </summary>
		public const string NEX15_WAVE_SAMP_HEADER   = "**WaveSample****"; //size 16
		public const string NEX15_WAVE_RMS_HEADER    = "**WaveRMS*******"; //size 16
		public const string NEX15_WAVE_FOOTER        = "**GOODWAVEFILE**"; //size 16

		public const string NEX15_WAVE_TOCTAR_TAG    = "NEX15_WAVCAP";  //does not include the nullbyte in size

		public const string NEX15_WAVE_TAG_HEADER    = "CAP_HEADER  ";  //size 12
		public const string NEX15_WAVE_TAG_BLKREF    = "BLK_REF_LST ";  //size 12
		public const string NEX15_WAVE_TAG_CHSAMP    = "CH###_SAMP  ";  //size 12
		public const string NEX15_WAVE_TAG_RMSLST    = "RMS_LST     ";  //size 12
		public const string NEX15_WAVE_TAG_ERRLST    = "ERROR_LST   ";  //size 12
		public const string NEX15_WAVE_TAG_ANLLST    = "ANLYZ_LST   ";  //size 12

		//This is the CSV file start of waveform samples
		public const string CSV_SAMPLES_TAG          = "Waveform Samples Start";

		// Error of the timestamps of RMS block
		public const float NEX15_WAVE_VALID_TIME_LOCALITY_ERR = 0.010f;   // .010 seconds = 10 ms
		/// <summary>
		/// validate flags an RMS transfer time counter more than this amount above the previous
		/// one, unless the pair looks like a wrap past uint.MaxValue.
		/// </summary>
		public const int NEX15_WAVE_VALID_RMS_TTC_LOCALITY  = 3;  // RMS_TTC next one's should not differ more than 3
		public const int NEX15_WAVE_VALID_TIMESTAMP_DRIFT = 20;

		/// <summary>
		/// Created in the constructor and filled by import; every property and export below reads
		/// through it.
		/// </summary>
		public Nex15_WaveCapFile record;

		/// <summary>
		/// The time of the first sample. Falls back to the 'trigger_cycle_end_time' if the RMS blocks can't be accessed.
		/// </summary>
		public override DateTime timestamp {
			// starttime needs both sample_blocks[0] and rms_blocks[0]. If import failed before
			// those arrays were built, the indexing throws, this catch reports the problem and the
			// header's trigger_cycle_end_time is returned instead, which may itself be default if
			// the header was never parsed.
			get { 
				try {
					return record.fs.starttime();

				} catch(Exception ){
					ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_PROCESSING_STATE, 1, "Error accessing RMS blocks while generating timestamp." );
					return record.fs.header.trigger_cycle_end_time;
				}
			}
		}

		/// <summary>
		/// The record number from the capture header.
		/// </summary>
		public override long record_num {
			get {return (long)record.fs.header.record_number;}
		}
	
		/// <summary>
		/// record_size must be set before record.import, because it is the number of bytes that
		/// import reads from the file interface.
		/// </summary>
		public override int import( FileInterface arr ) { 
			record.record_size = (int)_rec_desc.record_size;
			int ret = record.import(arr);

			// Shares the raw byte array with the base class, so _export_record_arr and other
			// base-class code see the same bytes that were decoded.
			record_arr = record.record_arr;
			// Auto store files for manual inspection
			if ( Settings.auto_store_binary ) _export_record_arr();
			return ret;
		}
		 /// <summary>
		 /// Passes the format straight to Nex15_WaveCapFile.export, which returns -1 for a format
		 /// it has no case for.
		 /// </summary>
		 public override int export( FileInterface arr , EXPORT_FORMAT format ) { return record.export( arr, format ); }

		public Wave_RecordObj() {
			// The wrapped file object starts with an empty structure; nothing is read until import
			// is called.
			record = new Nex15_WaveCapFile();
		}


		/// <summary>
		/// Four raw bytes of a fixed-point DSP value, kept as bytes so they can be byte-swapped
		/// before being interpreted.
		/// </summary>
		[Serializable]
		public class DSP_FractionInteger {
			public byte[] val08;

			public DSP_FractionInteger(){
				val08 = new byte[4];
			}

			public void swap_byte(){
				byte[] t = new byte[] {val08[3], val08[2], val08[1], val08[0]};
				val08 = t;
			}
			public void swap_word(){
				byte[] t = new byte[] {val08[2], val08[3], val08[0], val08[1]};
				val08 = t;
			}
			/// <summary>
			/// The two swaps together exchange the bytes inside each 16-bit half while leaving the
			/// halves in place: [a,b,c,d] becomes [c,d,a,b] after swap_word and then [b,a,d,c]
			/// after swap_byte.
			/// </summary>
			public void swap() {
				swap_word();
				swap_byte();
			}
			// Most of the time, the data needs to be accessed as a floating point. It doesn't actually work
			// that way, but that's a decent emulation
			public Double ToDouble() {
				// On a little-endian host the swapped bytes form a signed 32-bit integer with 16
				// fractional bits, so dividing by 0x10000 gives the real value. Example: file
				// bytes 00 00 00 01 swap to 00 00 01 00, the integer is 65536 and the result is
				// 1.0; file bytes 80 00 00 00 give 32768 and 0.5.
				int i32 = BitConverter.ToInt32(val08, 0);
				return (Double) i32 / (Double) 0x10000;
			}

			/// <summary>
			/// Copies exactly four bytes starting at offset, with no swapping; callers decide
			/// whether to call swap afterwards.
			/// </summary>
			public void import( byte[] arr, int offset ){
				//bitConverter doesn't work well here.
				Array.Copy( arr, offset, val08, 0 , 4 );
			}
		}


		/// <summary>
		/// One 196-byte DSP RMS frame. It appears once in the capture header, at byte 94, and once
		/// inside every 212-byte RMS block, after that block's 16-byte prefix.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_Val {
			public DSP_FractionInteger[] one_cycle_rms = new DSP_FractionInteger[18];
			public UInt16[] one_cycle_mean = new UInt16[18];
			public UInt16 period_count;
			public UInt16 cycle_completed_count;
			public UInt16 reserved_1;
			public UInt16 ref_sample_index;
			public UInt16 abs_sample_index;
			public BitFlagMap hsi_transitions = new BitFlagMap(2);
			public BitFlagMap hsi_states = new BitFlagMap(2);
			public byte[] dsp_runtime_type= new byte[2];
			public byte[] dsp_runtime_ver= new byte[4];
			public byte[] dsp_runtime_id= new byte[4];
			public BitFlagMap  voltage_rms_sag_flags = new BitFlagMap(2);
			public BitFlagMap  voltage_rms_surge_flags  = new BitFlagMap(2);
			public BitFlagMap voltage_waveshape_flags  = new BitFlagMap(2);
			public BitFlagMap transient_pos_overrange_flags  = new BitFlagMap(2);
			public BitFlagMap transient_neg_overrange_flags = new BitFlagMap(2);
			public UInt16[] transient_pos_max_sample_index = new UInt16[3];
			public UInt16[] transient_neg_max_sample_index = new UInt16[3];
			public Int16[] transient_pos_max_sample_value = new Int16[3];
			public Int16[] transient_neg_max_sample_value = new Int16[3];
			public UInt16[] transient_pos_max_sample_duration = new UInt16[3];
			public UInt16[] transient_neg_max_sample_duration = new UInt16[3];
			public BitFlagMap current_rms_sag_flags = new BitFlagMap(2);
			public BitFlagMap current_rms_surge_flags = new BitFlagMap(2);
			public BitFlagMap current_cor_flags = new BitFlagMap(2);
			public BitFlagMap  voltage_rms_sag_transition = new BitFlagMap(2);
			public BitFlagMap  voltage_rms_surge_transition = new BitFlagMap(2);
			public BitFlagMap  current_rms_sag_transition = new BitFlagMap(2);
			public BitFlagMap  current_rms_surge_transition = new BitFlagMap(2);
			public UInt16 frame_update_timestamp_L;
			public UInt16 frame_update_timestamp_H;
			public int import( byte[] arr ) { return import(arr,true); }
			/// <summary>
			/// Reads each field at a fixed offset from the start of arr. is_msb selects the byte
			/// order for the 16-bit fields and whether the fractional values are swapped; the
			/// BitFlagMap fields and byte arrays are taken without regard to is_msb.
			/// </summary>
			public int import( byte[] arr, bool is_msb ) {

				// 18 four-byte values occupy bytes 0 to 71. A fresh DSP_FractionInteger is created
				// for each, because the array is allocated with null entries.
				for( int i = 0; i < 18; i++ ) {
					one_cycle_rms[i] = new DSP_FractionInteger();
					one_cycle_rms[i].import( arr, i * 4 );
					if ( is_msb )one_cycle_rms[i].swap();
				}

				// The 18 two-byte means follow at 72 to 107, so the scalar fields begin at 108 and
				// the last field ends at byte 196.
				for( int i = 0; i < 18; i++ ) one_cycle_mean[i] = util.ToUInt16( arr, 72 + i * 2, is_msb );
				period_count = util.ToUInt16(  arr, 108, is_msb );
				cycle_completed_count = util.ToUInt16(  arr, 110, is_msb );
				reserved_1 = util.ToUInt16(  arr, 112, is_msb );
				ref_sample_index = util.ToUInt16(  arr, 114, is_msb );
				abs_sample_index = util.ToUInt16(  arr, 116, is_msb );

				hsi_transitions._set( arr, 118 );
				hsi_states._set( arr, 120 );

				Array.Copy( arr, 122, dsp_runtime_type, 0, 2 );
				Array.Copy( arr, 124, dsp_runtime_ver, 0, 4 );
				Array.Copy( arr, 128, dsp_runtime_id, 0, 4 );

				voltage_rms_sag_flags._set( arr, 132 );
				voltage_rms_surge_flags._set( arr, 134 );
				voltage_waveshape_flags._set( arr, 136 );
				transient_pos_overrange_flags._set( arr, 138 );
				transient_neg_overrange_flags._set( arr, 140 );

				for( int i = 0; i < 3; i++ ) transient_pos_max_sample_index[i] = util.ToUInt16( arr, 142 + i * 2, is_msb );
				for( int i = 0; i < 3; i++ ) transient_neg_max_sample_index[i] = util.ToUInt16( arr, 148 + i * 2, is_msb );
				for( int i = 0; i < 3; i++ ) transient_pos_max_sample_value[i] = util.ToInt16( arr, 154 + i * 2, is_msb );
				for( int i = 0; i < 3; i++ ) transient_neg_max_sample_value[i] = util.ToInt16( arr, 160 + i * 2, is_msb );
				for( int i = 0; i < 3; i++ ) transient_pos_max_sample_duration[i] = util.ToUInt16( arr, 166 + i * 2, is_msb );
				for( int i = 0; i < 3; i++ ) transient_neg_max_sample_duration[i] = util.ToUInt16( arr, 172 + i * 2, is_msb );

				current_rms_sag_flags._set( arr, 178 );
				current_rms_surge_flags._set( arr, 180 );
				current_cor_flags._set( arr, 182 );

				voltage_rms_sag_transition._set( arr, 184 );
				voltage_rms_surge_transition._set( arr, 186 );
				current_rms_sag_transition._set( arr, 188 );
				current_rms_surge_transition._set( arr, 190 );

				frame_update_timestamp_L = util.ToUInt16(  arr, 192, is_msb );
				frame_update_timestamp_H = util.ToUInt16(  arr, 194, is_msb );

				return 1;
			}
			/// <summary>
			/// Always uses the vertical layout, with one "name, value" row per field.
			/// </summary>
			public int _export_CSV( FileInterface _out ) {
				return _export_CSV_vertical(_out);
			}
			/// <summary>
			/// Each line starts with " , " so the values sit in the second and third CSV columns,
			/// under the section label written by the caller. Flag maps are prefixed with an
			/// apostrophe, apparently so spreadsheets keep them as text.
			/// </summary>
			public int _export_CSV_vertical( FileInterface _out ) {

				for( int i = 0; i < 18; i++ ) _out.write( string.Format(" , One Cycle RMS [{0}], {1,3:f}\r\n", i, one_cycle_rms[i].ToDouble() ) ); 
				for( int i = 0; i < 18; i++ ) _out.write( string.Format(" , One Cycle Mean [{0:d}], {1:d}\r\n", i, one_cycle_mean[i] ) ); 
				_out.write( string.Format(" , Period Count, {0:d}\r\n", period_count ) );
				_out.write( string.Format(" , Cycle Completed Count, {0:d}\r\n", cycle_completed_count ) );
				_out.write( string.Format(" , Reserved 1, {0:d}\r\n", reserved_1 ) );
				_out.write( string.Format(" , Ref Sample Index, {0:d}\r\n", ref_sample_index ) );
				_out.write( string.Format(" , Abs Sample Index, {0:d}\r\n", abs_sample_index ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "HSI Transitions", hsi_transitions ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "HSI States", hsi_states ) );
				_out.write( string.Format(" , DSP Runtime Type, {0,2:d}\r\n", util.ToString( dsp_runtime_type , 0, 2) ) );
				_out.write( string.Format(" , DSP Runtime Version, {0,4:d}\r\n", util.ToString( dsp_runtime_ver , 0, 4) ) );
				_out.write( string.Format(" , DSP Runtime ID, {0,4:d}\r\n", util.ToString( dsp_runtime_id , 0, 4) ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Voltage RMS Sag Flags", voltage_rms_sag_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Voltage RMS Surge Flags", voltage_rms_surge_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Voltage Waveshape Flags", voltage_waveshape_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Transient Pos Overrange Flags", transient_pos_overrange_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Transient Neg Overrange Flags", transient_neg_overrange_flags ) );
				for( int i = 0; i < 3; i++ ) {
					_out.write( string.Format(" , Transient Pos Max Sample Index [{0:d}], {1:d}\r\n",i, transient_pos_max_sample_index[i] ) );
					_out.write( string.Format(" , Transient Neg Max Sample Index [{0:d}], {1:d}\r\n",i, transient_neg_max_sample_index[i] ) );
					_out.write( string.Format(" , Transient Pos Max Sample Value [{0:d}], {1:d}\r\n",i, transient_pos_max_sample_value[i] ) );
					_out.write( string.Format(" , Transient Neg Max Sample Value [{0:d}], {1:d}\r\n",i, transient_neg_max_sample_value[i] ) );
					_out.write( string.Format(" , Transient Pos Max Sample Duration [{0:d}], {1:d}\r\n",i, transient_pos_max_sample_duration[i] ) );
					_out.write( string.Format(" , Transient Neg Max Sample Duration [{0:d}], {1:d}\r\n",i, transient_neg_max_sample_duration[i] ) );
				}
				_out.write( string.Format(" , {0}, '{1}\r\n", "Current RMS Sag Flags", current_rms_sag_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Current RMS Surge Flags", current_rms_surge_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Current COR Flags", current_cor_flags ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Voltage RMS Sag Transitions", voltage_rms_sag_transition ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Voltage RMS Surge Transitions", voltage_rms_surge_transition ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Current RMS Sag Transitions", current_rms_sag_transition ) );
				_out.write( string.Format(" , {0}, '{1}\r\n", "Current RMS Surge Transitions", current_rms_surge_transition ) );
				_out.write( string.Format(" , frame_update_timestamp_L, {0:d}\r\n", frame_update_timestamp_L ) );
				_out.write( string.Format(" , frame_update_timestamp_H, {0:d}\r\n", frame_update_timestamp_H ) );
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}

			/// <summary>
			/// Writes the same fields as the vertical export, in the same order, on one
			/// comma-separated line ending in CRLF; the three transient arrays are interleaved per
			/// index rather than written array by array.
			/// </summary>
			public int _export_CSV_horizontal( FileInterface _out ) {

				for( int i = 0; i < 18; i++ ) _out.write( string.Format("{0,3:f}, ", one_cycle_rms[i].ToDouble() ) ); 
				for( int i = 0; i < 18; i++ ) _out.write( string.Format("{0:d}, ", one_cycle_mean[i] ) ); 
				_out.write( string.Format("{0:d}, ", period_count ) );
				_out.write( string.Format("{0:d}, ", cycle_completed_count ) );
				_out.write( string.Format("{0:d}, ", reserved_1 ) );
				_out.write( string.Format("{0:d}, ", ref_sample_index ) );
				_out.write( string.Format("{0:d}, ", abs_sample_index ) );
				_out.write( string.Format("'{0}, ",  hsi_transitions ) );
				_out.write( string.Format("'{0}, ",  hsi_states ) );
				_out.write( string.Format("{0,2:d}, ", util.ToString( dsp_runtime_type , 0, 2) ) );
				_out.write( string.Format("{0,4:d}, ", util.ToString( dsp_runtime_ver , 0, 4) ) );
				_out.write( string.Format("{0,4:d}, ", util.ToString( dsp_runtime_id , 0, 4) ) );
				_out.write( string.Format("'{0}, ",  voltage_rms_sag_flags  ) );
				_out.write( string.Format("'{0}, ",  voltage_rms_surge_flags   ) );
				_out.write( string.Format("'{0}, ",  voltage_waveshape_flags ) );
				_out.write( string.Format("'{0}, ",  transient_pos_overrange_flags ) );
				_out.write( string.Format("'{0}, ", transient_neg_overrange_flags ) );
				for( int i = 0; i < 3; i++ ) {
					_out.write( string.Format("{0:d}, " ,transient_pos_max_sample_index[i] ) );
					_out.write( string.Format("{0:d}, " ,transient_neg_max_sample_index[i] ) );
					_out.write( string.Format("{0:d}, " ,transient_pos_max_sample_value[i] ) );
					_out.write( string.Format("{0:d}, " ,transient_neg_max_sample_value[i] ) );
					_out.write( string.Format("{0:d}, " ,transient_pos_max_sample_duration[i] ) );
					_out.write( string.Format("{0:d}, ", transient_neg_max_sample_duration[i] ) );
				}
				_out.write( string.Format("'{0}, ", current_rms_sag_flags ) );
				_out.write( string.Format("'{0}, ",  current_rms_surge_flags ) );
				_out.write( string.Format("'{0}, ",  current_cor_flags ) );
				_out.write( string.Format("'{0}, ", voltage_rms_sag_transition  ) );
				_out.write( string.Format("'{0}, ",  voltage_rms_surge_transition ) );
				_out.write( string.Format("'{0}, ",  current_rms_sag_transition ) );
				_out.write( string.Format("'{0}, ",  current_rms_surge_transition   ) );
				_out.write( string.Format("{0:d}, ", frame_update_timestamp_L ) );
				_out.write( string.Format("{0:d}, ", frame_update_timestamp_H ) );
				 _out.write( string.Format("\r\n"  ) );
				return 1;
			}
			/// <summary>
			/// Serialises the frame back into a 196-byte buffer in the import field order.
			/// BinaryWriter writes the 16-bit fields little-endian, and the fractional values are
			/// written as their stored, already-swapped bytes.
			/// </summary>
			public Byte[] ToArr() {
				Byte[] arr = new byte[196];
				MemoryStream ms = new MemoryStream(arr);
				BinaryWriter writer = new BinaryWriter(ms);
				// val08 holds the swapped bytes when import ran with is_msb, so these four bytes
				// are not the original file bytes.
				for( int i = 0; i < 18; i++ ) writer.Write( one_cycle_rms[i].val08 , 0, 4 );
				for( int i = 0; i < 18; i++ ) writer.Write( one_cycle_mean[i] ); 
				writer.Write( period_count );
				writer.Write( cycle_completed_count );
				writer.Write( reserved_1 );
				writer.Write( ref_sample_index );
				writer.Write( abs_sample_index );
				writer.Write( hsi_transitions.toArr() );
				writer.Write( hsi_states.toArr() );
				writer.Write( dsp_runtime_type );
				writer.Write( dsp_runtime_ver );
				writer.Write( dsp_runtime_id );
				writer.Write( voltage_rms_sag_flags.toArr() );
				writer.Write( voltage_rms_surge_flags.toArr() );
				writer.Write( voltage_waveshape_flags.toArr() );
				writer.Write( transient_pos_overrange_flags.toArr() );
				writer.Write( transient_neg_overrange_flags.toArr() );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_pos_max_sample_index[i] );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_neg_max_sample_index[i] );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_pos_max_sample_value[i] );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_neg_max_sample_value[i] );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_pos_max_sample_duration[i] );
				for( int i = 0; i < 3; i++ ) writer.Write( transient_neg_max_sample_duration[i] );
				writer.Write( current_rms_sag_flags.toArr() );
				writer.Write( current_rms_surge_flags.toArr() );
				writer.Write( current_cor_flags.toArr() );
				writer.Write( voltage_rms_sag_transition.toArr() );
				writer.Write( voltage_rms_surge_transition.toArr() );
				writer.Write( current_rms_sag_transition.toArr() );
				writer.Write( current_rms_surge_transition.toArr() );
				writer.Write( frame_update_timestamp_L);
				writer.Write( frame_update_timestamp_H);
				writer.Close();
				return arr;
			}
		}

		/// <summary>
		/// 12-byte block at header offset 290: a fractional reference frequency followed by four
		/// 16-bit fields at 4, 6, 8 and 10.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_Basic {
			public DSP_FractionInteger reference_freq = new DSP_FractionInteger();
			public UInt16 meter_hookup_type;
			public UInt16 transient_type;
			public UInt16 meter_freq_type;
			public UInt16 reserved_1;

			public int import( byte[] arr ) {
				return import( arr, true);
			}
			public int import( byte[] arr, bool is_msb ) {
				reference_freq.import( arr, 0 );
				// Unlike the other blocks, the frequency is swapped whatever is_msb says. validate
				// reads this value and substitutes 60 when it is zero.
				reference_freq.swap();
				meter_hookup_type = util.ToUInt16( arr, 4, is_msb );
				transient_type = util.ToUInt16( arr, 6, is_msb );
				meter_freq_type = util.ToUInt16( arr, 8, is_msb );
				reserved_1 = util.ToUInt16( arr, 10, is_msb);

				return 1;
			}

			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block Basic\r\n"  ) );
				_out.write( string.Format(" , Reference Frequency, {0,3:f}\r\n", reference_freq.ToDouble() ) );
				_out.write( string.Format(" , Meter Hookup Type, {0:d}\r\n", meter_hookup_type ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Transient Type", util.toHex( transient_type ) ) );
				_out.write( string.Format(" , Meter Frequency Type, {0:d}\r\n", meter_freq_type ) );
				_out.write( string.Format(" , Reserved 1, {0:d}\r\n", reserved_1 ) );
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}
		}


		/// <summary>
		/// 56-byte calibration block at header offset 302: nine fractional gains at bytes 0 to 35,
		/// nine 16-bit offsets at 36 to 53, and a checksum at 54.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_Cal {
			public DSP_FractionInteger[] gains = new DSP_FractionInteger[9];
			public UInt16[] offsets = new UInt16[9];
			public UInt16 checksum;

			public int import( byte[] arr ) {
				return import( arr, true);
			}

			public int import( byte[] arr, bool is_msb ) {

				for( int i = 0; i < 9; i++ ) {
					gains[i] = new DSP_FractionInteger();
					gains[i].import( arr, i * 4 );
					if ( is_msb )gains[i].swap();
				}

				// Offsets start right after the nine 4-byte gains (9 × 4 = 36).
				for( int i = 0; i < 9; i++ ) offsets[i] = util.ToUInt16( arr, 36 + i * 2, is_msb );

				checksum  = util.ToUInt16( arr, 54, is_msb );
				return 1;
			}

			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block Cal\r\n"  ) );

				for( int i = 0; i < 9; i++ ) _out.write( string.Format(" , Gain [{0:d}], {1,3:f}\r\n", i, gains[i].ToDouble() ) ); 
				for( int i = 0; i < 9; i++ ) _out.write( string.Format(" , Offsets [{0:d}], {1:d}\r\n", i, offsets[i] ) ); 
				_out.write( string.Format(" , Checksum, {0,04:d}\r\n", checksum ) );
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}
		}

		/// <summary>
		/// Pair of 16-bit waveshape limits; as a struct it is stored inline in the array, so no
		/// per-element allocation is needed.
		/// </summary>
		[Serializable]
		public struct DSP_Waveshape_Bounds {
			public UInt16 above;
			public UInt16 below;
		}
		/// <summary>
		/// 204-byte waveform settings block at header offset 358: four validity words, 12 voltage
		/// sag and 12 surge bounds, 12 waveshape pairs, then four current sag, surge and COR values
		/// each, and two reserved words at 200 and 202.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_WaveSet {
			public UInt16 voltage_rms_valid;
			public UInt16 voltage_pretrigger_valid;
			public UInt16 current_rms_valid;
			public UInt16 current_cor_valid;
			public DSP_FractionInteger[] voltage_sag_bound = new DSP_FractionInteger[12];
			public DSP_FractionInteger[] voltage_surge_bound = new DSP_FractionInteger[12];
			public DSP_Waveshape_Bounds[] voltage_waveshape = new DSP_Waveshape_Bounds[12];
			public DSP_FractionInteger[] current_sag_bound = new DSP_FractionInteger[4];
			public DSP_FractionInteger[] current_surge_bound = new DSP_FractionInteger[4];
			public DSP_FractionInteger[] current_cor_threshold = new DSP_FractionInteger[4];
			public UInt16 reserved_1;
			public UInt16 reserved_2;

			public int import( byte[] arr ) {
				return import( arr, true);
			}

			public int import( byte[] arr, bool is_msb ) {
				voltage_rms_valid = util.ToUInt16( arr, 0, is_msb );
				voltage_pretrigger_valid = util.ToUInt16( arr, 2, is_msb );
				current_rms_valid = util.ToUInt16( arr, 4, is_msb );
				current_cor_valid = util.ToUInt16( arr, 6, is_msb );
				for( int i = 0; i < 12; i++ ) {
					voltage_sag_bound[i] = new DSP_FractionInteger();
					voltage_sag_bound[i].import( arr, 8 + 4 * i);
					if ( is_msb )voltage_sag_bound[i].swap();

					voltage_surge_bound[i] = new DSP_FractionInteger();
					voltage_surge_bound[i].import( arr,  56 + 4 * i );
					if ( is_msb )voltage_surge_bound[i].swap();
				}
				for( int i = 0; i < 12; i++ ) {
					// The struct elements already exist in the array, so their fields are assigned
					// in place. Pair i occupies 4 bytes at 104 + 4i, with above first; for i = 11
					// these are bytes 148 to 151, just before the current bounds at 152.
					voltage_waveshape[i].above = util.ToUInt16( arr,  104 + ( i * 4) , is_msb );
					voltage_waveshape[i].below = util.ToUInt16( arr,  104 + ( i * 4) + 2, is_msb );
				}
				for( int i = 0; i <4; i++ ) {
					current_sag_bound[i] = new DSP_FractionInteger();
					current_sag_bound[i].import( arr,  152 +  ( 4 * i)  );
					if ( is_msb )current_sag_bound[i].swap();

					current_surge_bound[i] = new DSP_FractionInteger();
					current_surge_bound[i].import( arr,  168 + ( 4 * i)  );
					if ( is_msb )current_surge_bound[i].swap();

					current_cor_threshold[i] = new DSP_FractionInteger();
					current_cor_threshold[i].import( arr,  184 + ( 4 * i)  );
					if ( is_msb )current_cor_threshold[i].swap();
				}
				reserved_1 = util.ToUInt16( arr, 200, is_msb );
				reserved_2 = util.ToUInt16( arr, 202, is_msb );


				return 1;
			}

			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block WaveSet\r\n"  ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Voltage RMS Valid", util.toHex( voltage_rms_valid ) ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Voltage PreTrigger Valid", util.toHex( voltage_pretrigger_valid ) ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Current RMS Valid", util.toHex( current_rms_valid ) ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Current COR Valid", util.toHex( current_cor_valid ) ) );

				for( int i = 0; i < 12; i++ ) {
					_out.write( string.Format(" , Voltage Sag Bound [{0:d}], {1,3:f}\r\n", i, voltage_sag_bound[i].ToDouble() ) ); 
					_out.write( string.Format(" , Voltage Surge Bound [{0:d}], {1,3:f}\r\n", i, voltage_surge_bound[i].ToDouble() ) ); 
					_out.write( string.Format(" , Voltage Waveshape Above [{0:d}], {1:d}\r\n", i, voltage_waveshape[i].above ) ); 
					_out.write( string.Format(" , Voltage Waveshape Below [{0:d}], {1:d}\r\n", i, voltage_waveshape[i].below ) ); 
				}
				for( int i = 0; i < 4; i++ ) {
					_out.write( string.Format(" , Current Sag Bound [{0:d}], {1,3:f}\r\n", i, current_sag_bound[i].ToDouble() ) ); 
					_out.write( string.Format(" , Current Surge Bound [{0:d}], {1,3:f}\r\n", i, current_surge_bound[i].ToDouble() ) ); 
					_out.write( string.Format(" , Current COR Threshold [{0:d}], {1,3:f}\r\n", i, current_cor_threshold[i].ToDouble() ) ); 
				}

				_out.write( string.Format(" , Reserved 1, {0:d}\r\n", reserved_1 ) );
				_out.write( string.Format(" , Reserved 2, {0:d}\r\n", reserved_2 ) );
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}
		}

		/// <summary>
		/// 36-byte block at header offset 562: a channel count, 16 channel ids in slots 2 to 33,
		/// and a reserved word at 34. num_channels decides how many sample blocks the capture
		/// holds, and import rejects counts above 16.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_Transfer {
			public UInt16 num_channels;
			public UInt16[] channel_num = new UInt16[16];
			public UInt16 reserved_1;

			public int import( byte[] arr ) {
				return import( arr, true);
			}
			public int import( byte[] arr, bool is_msb ) {
				num_channels = util.ToUInt16( arr, 0, is_msb );
				for ( int i = 0; i < 16; i++ ) channel_num[i] = util.ToUInt16( arr, 2 + ( i * 2 ), is_msb );
				reserved_1 = util.ToUInt16( arr, 34 , is_msb );

				return 1;
			}

			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block Transfer\r\n"  ) );
				_out.write( string.Format(" , Num Channels, {0:d}\r\n", num_channels ) ); 
				for( int i = 0; i < 16; i++ ) {
					string chan = get_channel_name( channel_num[i] );
					 _out.write( string.Format(" , Channel [{0:d}], {1} [id:{2:d}]\r\n", i, chan , channel_num[i] ) ); 
				}
			
				_out.write( string.Format(" , Reserved 1, {0:d}\r\n", reserved_1 ) );
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}

			/// <summary>
			/// Maps a DSP channel id to a display name; an id that is not listed falls through to
			/// the generic label below.
			/// </summary>
			public static string get_channel_name( int chan_id ) {
				switch(chan_id){
				case 0x00:
					return "Volts AN";
				case 0x01:
					return "Volts BN";
				case 0x02:
					return "Volts CN";
				case 0x03:
					return "Volts AB";
				case 0x04:
					return "Volts BC";
				case 0x05:
					return "Volts CA";
				case 0x06:
					return "Volts XN";
				case 0x07:
					return "Volts RES";
				case 0x08:
					return "Ires";
				case 0x20:
					return "Volts AE";
				case 0x21:
					return "Volts BE";
				case 0x22:
					return "Volts CE";
				case 0x24:
					return "Volts NE";
				case 0x25:
					return "Ia";
				case 0x26:
					return "Ib";
				case 0x27:
					return "Ic";
				case 0x28:
					return "In";
				case 0xFFFF:
					return "Not Assigned";
				}
				// For example, id 0x23 has no case and yields "Channel 35". 0xFFFF is the only id
				// reported as unassigned.
				return "Channel " + chan_id;
			}
		}

		/// <summary>
		/// 148-byte identification block at header offset 598: a test word, firmware and device id
		/// bytes in bytes 2 to 19, and eight 16-byte variation strings from 20 to 147.
		/// </summary>
		[Serializable]
		public class DSP_RMS_Block_IDs {
			public UInt16 fpga_port_test;
			public byte[] dsp_runtime_type = new byte[2];

			public byte[] dsp_runtime_ver = new byte[4];
			public byte[] dsp_runtime_id= new byte[4];
			public byte[] dsp_device_id= new byte[4];
			public byte[] dsp_chip_id= new byte[4];
			public string[] variation_str = new string[8];

			public int import( byte[] arr ) {
				return import( arr, true);
			}
			public int import( byte[] arr, bool is_msb ) {
				fpga_port_test = util.ToUInt16( arr, 0, is_msb );

				Array.Copy( arr, 2, dsp_runtime_type, 0, 2 );
				Array.Copy( arr, 4, dsp_runtime_ver, 0, 4 );
				Array.Copy( arr, 8, dsp_runtime_id, 0, 2 );
				Array.Copy( arr, 12, dsp_device_id, 0, 4 );
				Array.Copy( arr, 16, dsp_chip_id, 0, 4 );

				// String i covers bytes 20 + 16i to 35 + 16i, so the last one ends exactly at byte
				// 148.
				for( int i = 0; i < 8; i++ ) variation_str[i] = util.ToString( arr, 20 + i * 16, 16 );
			
				return 1;
			}

			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block IDs\r\n"  ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "FPGA Port Test", util.toHex( fpga_port_test ) ) );
				
				_out.write( string.Format(" , DSP Runtime Type, {0,2:d}\r\n", util.ToString( dsp_runtime_type , 0, 2) ) );
				_out.write( string.Format(" , DSP Runtime Version, {0,4:d}\r\n", util.ToString( dsp_runtime_ver , 0, 4) ) );
				_out.write( string.Format(" , DSP Runtime ID, {0,4:d}\r\n", util.ToString( dsp_runtime_id , 0, 4) ) );
				_out.write( string.Format(" , DSP Device ID, {0,08:d}\r\n", dsp_device_id ) );
				_out.write( string.Format(" , DSP Chip ID, {0,08:d}\r\n", dsp_chip_id ) );

				for( int i = 0; i < 8; i++ ) _out.write( string.Format(" , Variation String [{0:d}], {1}\r\n", i, variation_str[i] ) ); 
			
				_out.write( string.Format("\r\n"  ) );
				return 1;
			}
		}

		/// <summary>
		/// Scale factors are set in code, not read from the capture. They depend on the hardware
		/// options of the device in GLOBALS at the moment the object is constructed, and they
		/// appear only in the CSV output.
		/// </summary>
		[Serializable]
		public class DSP_ADC_Block_Factors {
			public Double[] logical_raw_sample_factor = new Double[9];
			public Double[] physical_raw_sample_factor = new Double[9];
			public Double[] peak_of_transient_factor = new Double[3];
			public Double[] waveform_transient_combine_factor = new Double[3];

			public DSP_ADC_Block_Factors() {
				init ();
			}

			private void init() {
				Double logical_current_factor = 0.012363048;     //Current
				Double physical_current_factor = 0.003090762;    //Current

				// When the meter reports hardware options and its current-range option byte equals
				// 1, both current factors are replaced by the smaller pair.
				if (GLOBALS.device.meterid.HardwareOptionsAvailable() && (GLOBALS.device.meterid.hardware_options[(int)MeterId_File.HARDWARE_OPTIONS_BYTE_OFFSET.CURRENT_RANGE] == 1))
				{
					logical_current_factor = 0.001980812;
					physical_current_factor = 0.000495203;
				}

				// Logical channels 0 to 6 share the voltage factor, channel 7 uses twice that
				// factor (0.196802124 = 2 × 0.098401062), and channel 8 uses the current factor;
				// on the physical side, channels 0 to 4 are voltage and 5 to 8 are current.
				for (int i = 0; i < 7; i++) logical_raw_sample_factor[i] = 0.098401062;   //Voltage
				logical_raw_sample_factor[7] = 0.196802124;                               //Voltage Residual
				logical_raw_sample_factor[8] = logical_current_factor;                                      //Current Residual

				for (int i = 0; i < 5; i++) physical_raw_sample_factor[i] = 0.049200531;  //Voltage
				for (int i = 5; i < 9; i++) physical_raw_sample_factor[i] = physical_current_factor;        //Current

				for (int i = 0; i < 3; i++) peak_of_transient_factor[i] = 14.0625;
				for (int i = 0; i < 3; i++) waveform_transient_combine_factor[i] = 0.098401062;
			}

			public int _export_CSV( FileInterface _out ) {
				string[] chan_names = new string[]{"V A-N", "V B-N", "V C-N", "V A-B", "V B-C", "V C-A", "V X-N", "V Res", "I Res"};
				string[] chan_names2 = new string[]{"V A-E", "V B-E", "V C-E", "V X-E", "V N-E", "I A", "I B", "I C", "I X"};
				string[] chan_names3 = new string[]{"V A", "V B", "V C"};

				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP ADC Block Factors\r\n"  ) );
				_out.write( string.Format( " , {0} \r\n", "Logical Raw Sample Factors"  ) );
				for( int i = 0; i < 9; i++ ) _out.write( string.Format(" , , {0}, {1} \r\n", chan_names[i],  logical_raw_sample_factor[i] ) ); 
				_out.write( string.Format( " , {0} \r\n", "Physical Raw Sample Factors"  ) );
				for( int i = 0; i < 9; i++ ) _out.write( string.Format(" , , {0}, {1} \r\n", chan_names2[i],  physical_raw_sample_factor[i] ) ); 
				_out.write( string.Format( " , {0} \r\n", "Peak of Transient Factors"  ) );
				for( int i = 0; i < 3; i++ ) _out.write( string.Format(" , , {0}, {1} \r\n", chan_names3[i],  peak_of_transient_factor[i] ) ); 
				_out.write( string.Format( " , {0} \r\n", "Waveform Transient Combine Factors"  ) );
				for( int i = 0; i < 3; i++ ) _out.write( string.Format(" , , {0,1:d}, {1} \r\n", i,  waveform_transient_combine_factor[i] ) ); 
				return 1;
			}
		}

		/// <summary>
		/// Decoded capture header. Nex15_WaveCapFile.import fills these fields straight from the
		/// record bytes; the offsets in the trailing comments are byte positions in the record.
		/// </summary>
		[Serializable]
		public class Nex15_WaveCapStruct_header {
			public UInt32 record_number; //transmission word <- offset 00
			public UInt16 file_version; //format version       <- 04
			public UInt32 header_size; //offset 06
			public UInt32 file_size; //offset 10
			public UInt32 samples_offset; //offset 14
			public UInt32 rms_offset; //offset 18

			/// <summary>
			/// Used only when file_version is below 7. From version 7 on, the same bytes 22 to 53
			/// hold the fields below it instead, so only one of the two groups is meaningful for a
			/// given record.
			/// </summary>
			public UInt32[] reserved_offset = new UInt32[8];

			public UInt16 high_speed_digital_input_mask;
			public UInt16 flags;
			public UInt32 capture_number;
			public DateTime first_RMS_cycle_timestamp;
			public UInt32[] reserved_x = new UInt32[3];
			public UInt16 usr_voltage_flag;
			public UInt16 usr_current_flag;

			public UInt16 sample_reduction_factor;
			public UInt32 sample_block_size;
			public UInt32 rms_block_size;
			public UInt16 num_sample_blocks_per_channel;
			public UInt16 num_rms_blocks;
			public byte contiguous;
			public byte reserved_2;
			public UInt16 trigger_source;
			public UInt16 manual_trigger;
			public UInt32 error_status;
			public UInt32 trigger_time_counter;
			public DateTime trigger_cycle_end_time;
			public byte[] reserved_3 = new byte[2];

			/// <summary>
			/// Nested DSP blocks filled from consecutive slices of the header: 94 + 196 = 290, + 12
			/// = 302, + 56 = 358, + 204 = 562, + 36 = 598, + 148 = 746. dsp_adc_factors is the
			/// exception and is computed rather than read.
			/// </summary>
			public DSP_RMS_Block_Val dsp_trigger_cycle_rms = new DSP_RMS_Block_Val();
			public DSP_RMS_Block_Basic dsp_basic_param = new DSP_RMS_Block_Basic();
			public DSP_RMS_Block_Cal dsp_cal_info = new DSP_RMS_Block_Cal();
			public DSP_ADC_Block_Factors dsp_adc_factors = new DSP_ADC_Block_Factors();
			public DSP_RMS_Block_WaveSet dsp_wave_settings = new DSP_RMS_Block_WaveSet();
			public DSP_RMS_Block_Transfer dsp_transfer_info = new DSP_RMS_Block_Transfer();
			public DSP_RMS_Block_IDs dsp_ids = new DSP_RMS_Block_IDs();

			public int import(byte[] arr) { return 0; }
			/// <summary>
			/// Writes the scalar header fields and then each nested block in header order, ending
			/// with a "###" separator line. Which middle group is printed follows the same version
			/// test as import, so the CSV never mixes the two layouts.
			/// </summary>
			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "Waveform Header\r\n"  ) );
				_out.write( string.Format(" , Capture Number, {0:d}\r\n", record_number ) );
				_out.write( string.Format(" , File Version, {0:d}\r\n", file_version ) );
				_out.write( string.Format(" , Header Size (bytes), {0:d}\r\n", header_size ) );
				_out.write( string.Format(" , File Size (bytes), {0:d}\r\n", file_size ) );
				_out.write( string.Format(" , Samples Offset, {0:d}\r\n", samples_offset ) );
				_out.write( string.Format(" , RMS Offset, {0:d}\r\n", rms_offset ) );
				// Below version 7 the eight reserved offsets are printed; otherwise the digital
				// input mask, flags, capture number, first RMS cycle time and user flags are
				// printed.
				if(  File_Version_Less_then_Seven()) {
					for( int i = 0; i < 8; i++ ) _out.write( string.Format(" , Reserved Offset [{0:d}], {1:d}\r\n", i, reserved_offset[i]) );
				}
				else {
					_out.write( string.Format(" , High Speed digital input mask, {0:d}\r\n", high_speed_digital_input_mask) );
					_out.write( string.Format(" , Flags, {0:d}\r\n", flags) );
					_out.write( string.Format(" , Capture Number, {0:d}\r\n", capture_number ) );
					_out.write( string.Format(" , First RMS Cycle Time, {0}\r\n", first_RMS_cycle_timestamp.ToString( "yyyy/MM/dd HH:mm:ss.ffffff" ) ) );
					for( int i = 0; i < 3; i++ ) _out.write( string.Format(" , Reserved_[{0:d}], {1:d}\r\n", i, reserved_x[i]) );
					_out.write( string.Format(" , Usr Voltage Flag, {0:d}\r\n", usr_voltage_flag ) );
					_out.write( string.Format(" , Usr Current Flag, {0:d}\r\n", usr_current_flag ) );
				}
				_out.write( string.Format(" , Sample Reduction Factor, {0:d}\r\n", sample_reduction_factor ) );
				_out.write( string.Format(" , Sample Block Size (bytes), {0:d}\r\n", sample_block_size ) );
				_out.write( string.Format(" , RMS Block Size (bytes), {0:d}\r\n", rms_block_size ) );
				_out.write( string.Format(" , Num Sample Blocks per Channel, {0:d}\r\n", num_sample_blocks_per_channel ) );
				_out.write( string.Format(" , Num RMS Blocks, {0:d}\r\n", num_rms_blocks ) );
				_out.write( string.Format(" , Contiguous, {0:d}\r\n", contiguous ) );
				_out.write( string.Format(" , Reserved 2, {0:d}\r\n", reserved_2 ) );
				_out.write( string.Format(" , Trigger Source, {0:d}\r\n", trigger_source ) );
				_out.write( string.Format(" , Manual Trigger, {0:d}\r\n", manual_trigger ) );
				_out.write( string.Format(" , {0}, {1}\r\n", "Error Status", util.toHex(error_status ) ) );
				_out.write( string.Format(" , Trigger Time Counter, {0:d}\r\n", trigger_time_counter ) );
				_out.write( string.Format(" , Trigger Cycle End Time, {0}\r\n", trigger_cycle_end_time.ToString( "yyyy/MM/dd HH:mm:ss.ffffff" ) ) );
				_out.write( string.Format(" , Reserved 3, {0:d}\r\n", reserved_3[0] ) );
				_out.write( string.Format("\r\n"  ) );

				_out.write( string.Format( "-------------------\r\n"  ) );
				_out.write( string.Format( "DSP RMS Block Val\r\n"  ) );
				dsp_trigger_cycle_rms._export_CSV( _out );
				dsp_basic_param._export_CSV(_out);
				dsp_cal_info._export_CSV(_out);
				dsp_adc_factors._export_CSV(_out);
				dsp_wave_settings._export_CSV( _out );
				dsp_transfer_info._export_CSV( _out );
				dsp_ids._export_CSV( _out );
				_out.write( string.Format( "###################\r\n"  ) );
				_out.write( string.Format( "\r\n\r\n"  ) );

				return 1;
			}

			private bool File_Version_Less_then_Seven() {
				return file_version < 7;
			}
		}

		/// <summary>
		/// One block of samples for one channel: a 4-byte transfer time counter at byte 0, reserved
		/// bytes from byte 4, and 16-bit samples from byte 16.
		/// </summary>
		[Serializable]
		public class Nex15_WaveCapStruct_sample {
			public byte[] reserved = new byte[12];		// offset 04
			public UInt32 dsp_time_counter;			// offset 00
			public Int16[] samples;	 //the samples of this block. This number 'halfs' for every Sample reduction factor. See: "Nex15_WaveCapFile_header.sample_reduction_factor"

			/// <summary>
			/// Imports from the arr and returns the status. Assumes Maximum Significant Byte data ordering.
			/// </summary>
			public int import( byte[] arr, int num_samples ) {
				return import( arr, num_samples, true );
			}

			/// <summary>
			/// num_samples comes from the caller as half the block's sample byte count. Example:
			/// reduction factor 0 gives 512 data bytes, so 256 samples are read from bytes 16 to
			/// 527.
			/// </summary>
			public int import( byte[] arr, int num_samples, bool is_msb ) {
				dsp_time_counter = util.ToUInt32( arr, 0, is_msb );
				Array.Copy( arr, 4, reserved, 0, 10 );
				// The array is rebuilt on every import, so its length always equals the count used
				// for the last import.
				samples = new Int16[num_samples];
				for(int i = 0; i < num_samples; i++){
					samples[i] = util.ToInt16( arr, 16 + i * 2, is_msb );
				}
				return 1;
			}
			/// <summary>
			/// num_samples must not exceed samples.Length, or the loop throws.
			/// </summary>
			public int _export_CSV( FileInterface _out, int num_samples ) {
				_out.write( string.Format(" , RMS Transfer Index, {0:d}\r\n", dsp_time_counter ) );
				for( int i = 0; i < num_samples; i++ ) _out.write( string.Format(" , , Sample {0:d}, {1:d}\r\n", i, samples[i] ) );
				return 1;
			}

			~Nex15_WaveCapStruct_sample() {
			}
			public Nex15_WaveCapStruct_sample() {
				samples = null;
			}
		}

		/// <summary>
		/// One 212-byte RMS block: a 4-byte transfer time counter, a timestamp at byte 4, 2
		/// reserved bytes at 14, and a 196-byte DSP_RMS_Block_Val at 16.
		/// </summary>
		[Serializable]
		public class Nex15_WaveCapStruct_rms {
			/// <summary>
			/// Fixed at construction from the file version: true for version 7 and later, selecting
			/// the microsecond timestamp decoder instead of the millisecond one.
			/// </summary>
			private bool version_supports_usec;

			public byte[] reserved = new byte[2];		// offset 14
			public UInt32 dsp_time_counter;			// offset 00
			public DateTime timestamp;			        // offset 04
			public DSP_RMS_Block_Val rms = new DSP_RMS_Block_Val();

			public Nex15_WaveCapStruct_rms( bool usecTimeStamps ){
				version_supports_usec = usecTimeStamps;
			}

			public int import( byte[] arr ) {
				return import( arr, true );
			}
			public int import( byte[] arr, bool is_msb ) {
				dsp_time_counter = util.ToUInt32( arr, 0, is_msb );
				if ( version_supports_usec )
					timestamp = util.toDateuS(arr, 4);   
				else
					timestamp = util.toDateMS(arr, 4);  
				Array.Copy( arr, 14, reserved, 0, 2 ); 
				// Hands the DSP frame everything from byte 16 on; for a 212-byte block that is
				// exactly the 196 bytes the frame reads.
				rms.import( util.subarr( arr, 16 ) );

				return 1;
			}
			public int _export_CSV( FileInterface _out ) {
				_out.write( string.Format( "-----\r\n"  ) );
				_out.write( string.Format(" , RMS Transfer Time Counter, {0:d}\r\n", dsp_time_counter ) );
				_out.write( string.Format(" , Timestamp, {0}\r\n", timestamp.ToString( "yyyy/MM/dd HH:mm:ss.ffffff" ) ) );
				rms._export_CSV( _out );
				return 1;
			}
		}

		/// <summary>
		/// Holds the whole decoded capture. sample_blocks is stored channel-major: the block for
		/// channel k and position i is at index i + k × num_sample_blocks_per_channel.
		/// </summary>
		[Serializable]
		public class Nex15_WaveCapStruct { 
			public Nex15_WaveCapStruct_header header = new Nex15_WaveCapStruct_header();
			public string samples_tag;
			public Nex15_WaveCapStruct_sample[] sample_blocks;
			public string rms_tag;
			public Nex15_WaveCapStruct_rms[] rms_blocks;
			public string footer;

			public int import( Byte[] arr ) {
				return 0;
			}
			/// <summary>
			/// Writes the header, then the samples with one row per sample index and one column per
			/// channel, then each RMS block, then the footer tag.
			/// </summary>
			public int _export_CSV( FileInterface _out ) {
				header._export_CSV( _out );

				_out.write( string.Format( "-----------------------------------------\r\n"  ) );
				_out.write( string.Format( "{1}, Tag, {0}\r\n", samples_tag, CSV_SAMPLES_TAG ) );

				int num_per_chan = header.num_sample_blocks_per_channel;
				int num_samples = 0;
				// Maps the reduction factor to the number of sample bytes per block, as import
				// does; each row loop below prints half that count, the number of 16-bit samples.
				// Any unlisted factor gives 0, so no sample rows are written.
				switch( header.sample_reduction_factor ){
				case 0:
					num_samples = 512;
					break;
				case 2:
					num_samples = 256;
					break;
				case 4:
					num_samples = 128;
					break;
				case 8:
					num_samples = 64;
					break;
				case 16:
					num_samples= 32;
					break;
				case 32:
					num_samples= 16;
					break;
				case 64:
					num_samples= 8;
					break;
				case 128:
					num_samples= 4;
					break;
				default:
					num_samples= 0;
					break;
				}
				int num_chan = header.dsp_transfer_info.num_channels;
				// For each block position i, the line starts with the time counter of channel 0's
				// block, and the following lines hold that position's samples for every channel.
				for( int i = 0; i < num_per_chan; i++ ){
					_out.write( string.Format(" , Samples Transfer Time Counter, {0:d}, ", sample_blocks[i].dsp_time_counter ) );
					//print each sample
					//print the header for the sample row
					for( int j = 0; j < num_samples / 2; j++ ) {
						if ( j == 0 ) {
							_out.write( string.Format("S{0,3:d}", j ) );
						}
						else {
							_out.write( string.Format(" , , , S{0,3:d}", j) );
						}
						//print a sample from each channel
						for ( int k = 0; k < num_chan; k++ ) {
							// Example: with 3 channels and 10 blocks per channel, row j of
							// position 2 prints samples[j] from blocks 2, 12 and 22.
							_out.write( string.Format(", {0:d}", sample_blocks[ i + k * num_per_chan ].samples[j] ) );
						}
						_out.write( string.Format("\r\n"  ) );
					}
				}

				_out.write( string.Format( "-----------------------------------------\r\n"  ) );
				_out.write( string.Format( "RMSs, Tag, {0}\r\n", rms_tag ) );
				// The same variable is reused as the RMS block count, which equals
				// rms_blocks.Length after a successful import.
				num_per_chan = header.num_rms_blocks;
				for( int i = 0; i < num_per_chan; i++ ) {
					rms_blocks[i]._export_CSV( _out );
				}

				_out.write(string.Format("Footer, {0}\r\n", footer) );

				return 1;
			}

			/**
			 * Returns: DateTime that matches the time which the first sample belongs to.
			 * This is used in generating timestamps for csv date values 
			 * */
			public DateTime starttime(){
				// Both arrays must be non-empty. Time counters are compared as block numbers, and
				// the first sample is placed before the first RMS block by their difference.
				uint samp0 = sample_blocks[0].dsp_time_counter;
				uint rms0 = rms_blocks[0].dsp_time_counter;
				uint block_diff = 1;
				// Example: samp0 = 1000 and rms0 = 1002 give block_diff = 3, so the start is 3 ×
				// 4.1 = 12.3 ms before the first RMS timestamp.
				if ( samp0 <= rms0 ){
					block_diff = rms0 - samp0 + 1; //needs an additional block, because the rms0 = start of the 2nd block.
				}
				else { //misordered file
					// When the sample counter is larger, 864000 is added to rms0 before
					// subtracting. Example: samp0 = 863999 and rms0 = 1 give 1 + 864000 − 863999 +
					// 1 = 3.
					block_diff = rms0 + 864000 - samp0 + 1; //needs an additional block, because the rms0 = start of the 2nd block.
				}
				// Negated so that AddMilliseconds moves the time backwards.
				double diff_ms = ((double) block_diff * 4.1);
				diff_ms *= -1.0;
				try {
					// Only the date arithmetic is guarded here; an empty or null block array
					// throws before the try and reaches the caller, such as the timestamp
					// property.
					return rms_blocks[0].timestamp.AddMilliseconds( diff_ms ); //shift start back the required amount
				} catch( Exception ) {
					ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_PROCESSING_STATE, 1, "Error accessing RMS blocks while generating timestamp." );
					return header.trigger_cycle_end_time;
				}
			}

			~Nex15_WaveCapStruct() {
			}
			public Nex15_WaveCapStruct() {
				sample_blocks = null;
				rms_blocks = null;
			}
		}

		public class Nex15_Wave_BlockRef {      // This is unused
			public UInt32 ttc;       // offset 00
			public UInt32 sample_index;  //offset 04
			public UInt32 rms_index;    //offset 08
			public byte[] r1 = new byte[20]; //offset 12
			public Nex15_Wave_BlockRef() {
				ttc = 0;
				sample_index = 0;
				rms_index = 0;
			}
		}

		/// <summary>
		/// Owns the raw record bytes and the decoded structure, and drives import, every export
		/// format, validation and the summary. Exports read fs directly, so they assume import
		/// completed successfully.
		/// </summary>
		[Serializable]
		public class Nex15_WaveCapFile {
			public Nex15_WaveCapStruct fs;
			/// <summary>
			/// Byte count requested from the file interface; import also rejects a header file_size
			/// larger than this.
			/// </summary>
			public int record_size;
			public byte[] record_arr;
			
			/// <summary>
			/// Opens the output for writing if needed, then writes a title row with channel names,
			/// the generation time, the version, the full structure dump, the validation results
			/// with their error count, and the summary, and closes the output.
			/// </summary>
			private int _export_csv( FileInterface _out ) {
				int err;

		  		// Reopening happens whenever the interface is not both open and write-only; a
		  		// non-positive open result stops the export with -1.
		  		if ( _out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY ) {
					_out.mode = FI_OPEN_MODE.WRITE_ONLY;
			  		err = _out.open();
			  		if ( err <= 0 ) return -1; //an error should already have been written
		  		}
				_out.write( string.Format( "Nexus 1500 Waveform Record, , , , " ) );
				// Bounded by the array length as well as num_channels, so the title row cannot
				// index beyond the 16 channel ids.
				for( int i = 0; i < fs.header.dsp_transfer_info.num_channels && i < fs.header.dsp_transfer_info.channel_num.Length; i++ ){
					string channelname = DSP_RMS_Block_Transfer.get_channel_name( fs.header.dsp_transfer_info.channel_num[i] );
					_out.write( string.Format("{0} [{1:d}], ", channelname, fs.header.dsp_transfer_info.channel_num[i] ) );
				} 
				_out.write( string.Format("\r\n" ) );
				_out.write( string.Format("Generated:, " ) );
				DateTime now = DateTime.Now;
				_out.write( string.Format("{0}\r\n", now.ToString( "yyyy/MM/dd HH:mm:ss.ffffff" ) ) );
				_out.write( string.Format("\r\n\r\n" ) );
				_out.write( string.Format("Version:, {0,1:f}\r\n", NEX15_WAVECAPFILE_VER ) );
				fs._export_CSV(_out);
				_out.write( string.Format("\r\n\r\n" ) );


				_out.write( string.Format("----------------------------------------------\r\n"  ) );
				_out.write( string.Format("\r\n"  ) );
				_out.write( string.Format("Capture Validity Test Results:\r\n"  ) );
				// validate returns the number of problems it found; that count is written under
				// "Errors Found".
				err = validate(_out);
				_out.write( string.Format("\r\n"  ) );
				_out.write( string.Format( " , Errors Found:, {0:d}\r\n\r\n", err  ) );
				_out.write( string.Format("----------------------------------------------\r\n"  ) );
				_out.write( string.Format("\r\n"  ) );
				_out.write( string.Format( "Capture Summary:\r\n" ) );
				err = summary(_out);
				_out.write( string.Format("\r\n" ) );
				_out.close();
				return 1;
			}
			
			private int _export_toctar( FileInterface file ) {
				return 0;
			}

			/// <summary>
			/// Builds an NBL waveform trigger record from the decoded structure and writes it
			/// through a fixed 1 KB buffer; the full 0x400 bytes are written, whatever the record
			/// writer actually filled.
			/// </summary>
			private int _export_NBL( FileInterface _out ){
				int err;

				if ( _out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY ) {
					_out.mode = FI_OPEN_MODE.WRITE_ONLY;
					err = _out.open();
					if ( err <= 0 ) return -1; //an error should already have been written
				}

				NblDocument.NBL_Waveform_Trigger wav = new NblDocument.NBL_Waveform_Trigger( fs );
				byte[] buffer = new byte[0x400]; //1kb
				MemoryStream ms = new MemoryStream(buffer);
				BinaryWriter writer = new BinaryWriter(ms);
				wav.WriteStreamMSB( writer );
				_out.write(buffer, buffer.Length );
				return 1;
			}
			
			/// <summary>
			/// Decodes the record in stages: header fields, nested DSP blocks, size checks, the
			/// sample section, the RMS section and the footer. Each failed check returns the result
			/// of ErrorLog.report with its own detail number; success returns the report for
			/// SUCCESS. The file must already be open read-only.
			/// </summary>
			public int import( FileInterface file ) {
				if ( file.mode != FI_OPEN_MODE.READ_ONLY || file.state != FI_STATE.OPEN ) {
					return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_PROCESSING_STATE, 1, "Invalid import state: " + file.mode + ":" + file.state + "." );
				}

				// ret is the number of bytes read; record_arr may be shorter than record_size if
				// the file ends early.
				int ret = file.read( out record_arr, record_size );

			// The fixed header, including its DSP blocks ending at byte 746, must come from the
			// first 1024 bytes, so a shorter read is rejected before any field is touched.
			if ( ret < 1024 ) {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_FILESIZE, 2, "Capture too small for header block: " + ret + " >= " + 1024 + "." );
			}
			fs.header.record_number = util.ToUInt32( record_arr, 0, true );
			fs.header.file_version = util.ToUInt16( record_arr, 4, true );
			fs.header.header_size = util.ToUInt32( record_arr, 6, true );
			fs.header.file_size = util.ToUInt32( record_arr, 10, true );
			fs.header.samples_offset = util.ToUInt32( record_arr, 14, true );
			fs.header.rms_offset = util.ToUInt32( record_arr, 18, true );


			// file_version is read just above, and this test decides how bytes 22 to 53 are
			// interpreted; the same test picks the timestamp decoder below and for the RMS blocks.
			if ( File_Version_Less_then_Seven()) {
				for( int i = 0; i < 8; i++ ) fs.header.reserved_offset[i] = util.ToUInt32( record_arr, 22 + i * 4, true );
			} else {
				fs.header.high_speed_digital_input_mask = util.ToUInt16( record_arr, 22, true );
				fs.header.flags = util.ToUInt16( record_arr, 24, true );
				fs.header.capture_number = util.ToUInt32( record_arr, 26, true );
				fs.header.first_RMS_cycle_timestamp = util.toDate( record_arr, 30 );
				for( int i = 0; i < 3; i++ ) fs.header.reserved_x[i] = util.ToUInt32( record_arr, 38 + i * 4, true );
				fs.header.usr_voltage_flag = util.ToUInt16( record_arr, 50, true );
				fs.header.usr_current_flag = util.ToUInt16( record_arr, 52, true );
			}
			fs.header.sample_reduction_factor = util.ToUInt16( record_arr, 54, true );
			fs.header.sample_block_size = util.ToUInt32( record_arr, 56, true );
			fs.header.rms_block_size = util.ToUInt32( record_arr, 60, true );
			fs.header.num_sample_blocks_per_channel = util.ToUInt16( record_arr, 64, true );
			fs.header.num_rms_blocks = util.ToUInt16( record_arr, 66, true );
			fs.header.contiguous = record_arr[68];
			fs.header.reserved_2 = record_arr[69];
			fs.header.trigger_source = util.ToUInt16( record_arr, 70, true );
			fs.header.manual_trigger = util.ToUInt16( record_arr, 72, true );
			fs.header.error_status = util.ToUInt32( record_arr, 74, true );
			fs.header.trigger_time_counter = util.ToUInt32( record_arr, 78, true );
			// The trigger time is decoded at millisecond resolution before version 7 and at
			// microsecond resolution from version 7 on.
			if ( File_Version_Less_then_Seven()) fs.header.trigger_cycle_end_time = util.toDateMS( record_arr, 82 );
			else fs.header.trigger_cycle_end_time = util.toDateuS( record_arr, 82 );
			Array.Copy( record_arr, 92, fs.header.reserved_3, 0, 2 );
			// Each nested block gets its own slice, so the offsets inside each block's import are
			// relative to the start of that block.
			fs.header.dsp_trigger_cycle_rms.import( util.subarr( record_arr,  94, 196) );
			fs.header.dsp_basic_param.import( util.subarr( record_arr, 290,  12) );
			fs.header.dsp_cal_info.import( util.subarr( record_arr,  302, 56 ) );
			fs.header.dsp_wave_settings.import( util.subarr( record_arr,  358, 204) );
			fs.header.dsp_transfer_info.import( util.subarr( record_arr,    562, 36) );
			fs.header.dsp_ids.import( util.subarr( record_arr, 598, 148) );

			// file_size must fit both the requested record size and the bytes actually held;
			// otherwise a highlighted message is logged with the record id, both sizes and the
			// trigger time, and import fails.
			if ( fs.header.file_size > record_size || fs.header.file_size > (uint)record_arr.Length ) {
				Log.print( "!!!! <color=FFFF0000> WAVEFORM Record " + LogRetrievalManager.current_record + " : Invalid Record Size " +
					" id:<color=FF000066>0x" + util.toHex(fs.header.record_number) + "<color=FFFF0000>, "+
					"Size [<color=FF000066>" + fs.header.file_size + ":" + record_size + "<color=FFFF0000>], " +
					"Date [<color=FF000066>" + fs.header.trigger_cycle_end_time.ToString( "yyyy-MM-dd_HH-mm-ss-ffff" ) + "<color=FFFF0000>] !!!!" );
				Log.print( "!!!!" );
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 3, "Capture reports invalid record size: " + fs.header.file_size + " > " + record_size + "." );
			}

			// channel_num has 16 slots, so a count above 16 would make the per-channel loops run
			// past the id list.
			if ( fs.header.dsp_transfer_info.num_channels > fs.header.dsp_transfer_info.channel_num.Length ) {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 11, "Capture reports invalid channel count: " + fs.header.dsp_transfer_info.num_channels + " > " + fs.header.dsp_transfer_info.channel_num.Length + "." );
			}

			//calculate the set of blocks from sample_size;
			uint filesize = fs.header.file_size;
			uint curr_pos = 0;
			//first the sample headers;
			uint wave_samples = 0;
			// Same mapping as the CSV export: the value is the number of sample data bytes in each
			// block, halving as the reduction factor doubles, and 0 for any unlisted factor.
			switch( fs.header.sample_reduction_factor ) {
			case 0:
				wave_samples = 512;
				break;
			case 2:
				wave_samples = 256;
				break;
			case 4:
				wave_samples = 128;
				break;
			case 8:
				wave_samples = 64;
				break;
			case 16:
				wave_samples= 32;
				break;
			case 32:
				wave_samples= 16;
				break;
			case 64:
				wave_samples= 8;
				break;
			case 128:
				wave_samples= 4;
				break;
			default:
				wave_samples= 0;
				break;
			}
			// Section size = channels × blocks per channel × (16-byte block prefix + sample bytes)
			// + 16-byte tag. Example: 3 channels, 10 blocks and factor 0 give 3 × 10 × 528 + 16 =
			// 15856 bytes.
			curr_pos = (uint)fs.header.dsp_transfer_info.num_channels * fs.header.num_sample_blocks_per_channel * ( 16 + wave_samples) + 16;
			// For an unsigned value this test only catches zero, for example zero channels or zero
			// blocks; wave_samples is zero for any unrecognised reduction factor.
			if ( curr_pos <= 0  || wave_samples <= 0 )  {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 6, "Invalid Sample section size: " + curr_pos + " > 0 && " + wave_samples + " > 0." );
			}
			// The whole sample section must end strictly before file_size, which leaves room for
			// the RMS section and footer after it.
			if ( filesize <= (ulong)fs.header.samples_offset + curr_pos ){
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 5, "Computed Sample section size does not fit in capture: " + filesize + " > " +  fs.header.samples_offset + " + " + curr_pos + "." );
			}

			// process the data
			byte[] sampleset = util.subarr( record_arr, (int)fs.header.samples_offset ,( int)curr_pos ); 
			uint sample_count;

				// The first 16 bytes of the section are the tag; block data starts at byte 16.
				fs.samples_tag = util.ToString( sampleset, 0, 16 );
			if ( fs.samples_tag != NEX15_WAVE_SAMP_HEADER ) return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_TAG, 4, "Sample section tag invalid: " + fs.samples_tag + "." );

			// One block per channel per position; block i starts at 16 + i × (16 + wave_samples)
			// within the section, so the blocks for one channel are stored next to each other.
			sample_count = (uint)fs.header.dsp_transfer_info.num_channels * (uint)fs.header.num_sample_blocks_per_channel;
			fs.sample_blocks = new Nex15_WaveCapStruct_sample[sample_count];
			for( int i = 0; i < sample_count; i++ ) {
				fs.sample_blocks[i] = new Nex15_WaveCapStruct_sample();
				// Each block receives wave_samples + 16 bytes and reads wave_samples / 2 samples,
				// for example 256 samples from a 528-byte slice.
				fs.sample_blocks[i].import( util.subarr( sampleset , (int)(16 + i * (16 + wave_samples) ) , (int)(wave_samples + 16) ), (int)(wave_samples / 2) );
			}

			//then the rms blocks
			curr_pos = fs.header.num_rms_blocks * 212u + 16u;
			// The RMS section is 16 tag bytes plus 212 bytes per block; 100 blocks give 21216
			// bytes. Like the sample section, it must end strictly inside file_size.
			if ( curr_pos <= 0 ) {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 8, "Invalid RMS section size: " + curr_pos + "." );
			}
			if ( filesize <= (ulong)fs.header.rms_offset + curr_pos ){
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 7, "Computed RMS section size does not fit in capture: " + filesize + " > " +  fs.header.rms_offset + " + " + curr_pos + "." );
			}

			// process the data
			byte[] rmsset = util.subarr( record_arr, (int)fs.header.rms_offset ,( int)curr_pos ); 

			fs.rms_tag = util.ToString( rmsset, 0, 16 );
			if ( fs.rms_tag != NEX15_WAVE_RMS_HEADER ) {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_TAG, 6, "RMS section tag invalid: " + fs.rms_tag + "." );
			}

			fs.rms_blocks = new Nex15_WaveCapStruct_rms[fs.header.num_rms_blocks];
			bool usec_timestamps = true;
			// Every RMS block is built with the resolution chosen by the file version, so all
			// blocks in one capture decode their timestamps the same way.
			if ( File_Version_Less_then_Seven() ) usec_timestamps = false;
			for( int i = 0; i < fs.header.num_rms_blocks; i++ ) {
				fs.rms_blocks[i] = new Nex15_WaveCapStruct_rms( usec_timestamps );
				// Block i occupies bytes 16 + 212i to 227 + 212i of the section.
				fs.rms_blocks[i].import( util.subarr( rmsset, 16 + i * 212 , 212 ) );
			}

			// The footer is expected immediately after the RMS section, and all 16 of its bytes
			// must lie within file_size.
			uint footerpos = fs.header.rms_offset + curr_pos;
			if ( filesize < (ulong)footerpos + 16 ) {
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_VALUE, 10, "Invalid size for footer: " + filesize + " >= " + footerpos + " + 16." );
			}
			fs.footer = util.ToString( record_arr,(int)footerpos, 16 );
			if ( fs.footer != NEX15_WAVE_FOOTER ){
				return ErrorLog.report( RALDARA.Utilities.ERROR_CODES.INVALID_TAG, 9, "Footer tag doens't match: " + fs.footer + "." );
			}

			// Reaching here means every size, tag and footer check passed and the sample and RMS
			// arrays are fully populated.
			return ErrorLog.report(RALDARA.Utilities.ERROR_CODES.SUCCESS);
		}

			/// <summary>
			/// NBL and CSV exports produce output; the TOC/TAR case returns 0, and any other format
			/// returns -1.
			/// </summary>
			public int export( FileInterface file, EXPORT_FORMAT format ) {
				switch( format ) {
				case EXPORT_FORMAT.NBL_LOG_RECORD:
					return _export_NBL( file );
				case EXPORT_FORMAT.TEXT_FILE_CSV:
					return _export_csv(file);
				case EXPORT_FORMAT.TOC_TAR_FILE:
					return _export_toctar(file);
				}
				return -1;
			}

			/// <summary>
			/// Does not initialize.
			/// </summary>
			public Nex15_WaveCapFile() {
				// The structure exists but has no blocks, so exports, validate and summary would
				// fail until import succeeds.
				fs = new Nex15_WaveCapStruct();
			}

			/// <summary>
			/// Attempts to initialize the object from a file stream.
			/// </summary>
			/// <param name="file"></param>
			public Nex15_WaveCapFile( FileInterface file ) {
				// The result of import is not kept, so a caller using this constructor cannot tell
				// whether decoding succeeded.
				fs = new Nex15_WaveCapStruct();
				import(file);
			}

			~Nex15_WaveCapFile() {
			}

		/// <summary>
		/// Writes one CSV line per problem found and returns the total number of problems. It reads
		/// sample_blocks[0] and rms_blocks[0] without checks, so it requires a successfully
		/// imported capture with at least one block of each kind.
		/// </summary>
		public int validate( FileInterface _out ){
			int num_sample_blocks_per_channel = fs.header.num_sample_blocks_per_channel;
			int num_chans = fs.header.dsp_transfer_info.num_channels;
			int num_rms_blocks = fs.header.num_rms_blocks;

			uint trigger_ttc = fs.header.trigger_time_counter;
			DateTime trigger_timestamp = fs.header.trigger_cycle_end_time;
			int errors = 0;
			// are all the sample blocks sequential?
			for( int j = 0; j < num_chans; j ++ ) {
				uint ttc;
				// Within one channel, every block's time counter must be exactly one more than the
				// block before it; the comparison does not allow for a counter wrap.
				uint prev_ttc = fs.sample_blocks[ j * num_sample_blocks_per_channel].dsp_time_counter;

				for ( int i = 1; i < num_sample_blocks_per_channel; i++ ) {
					ttc = fs.sample_blocks[j * num_sample_blocks_per_channel + i].dsp_time_counter;
					if ( ttc != prev_ttc + 1 ) {
						_out.write( string.Format( " , Sample TTC Non-sequential: {0:d}:{1:d}, {2:d}->{3:d}\r\n", j, i, prev_ttc, ttc ) );
						errors ++;
					}
					prev_ttc = ttc;
				}
			}

			// are all the rms blocks sequential?
			uint rms_ttc;
			// RMS counters may advance by 1 to 3 between blocks. An equal, lower or too-high
			// counter each counts as one error.
			uint prev_rms_ttc = fs.rms_blocks[0].dsp_time_counter;

			for (	int i = 1; i < num_rms_blocks; i++ ) {
				rms_ttc = fs.rms_blocks[ i].dsp_time_counter;
				// The checks are skipped only when the new counter is below 3 and the previous one
				// is within 3 of uint.MaxValue, which treats such a pair as a counter wrap.
				// Example: 4294967294 followed by 1 is not flagged.
				if( ( ( rms_ttc >= NEX15_WAVE_VALID_RMS_TTC_LOCALITY )|| ( prev_rms_ttc < uint.MaxValue-NEX15_WAVE_VALID_RMS_TTC_LOCALITY)) ){
					if ( rms_ttc == prev_rms_ttc ) {
						_out.write( string.Format( " , RMS TTC are equal: {0:d}, {1:d}->{2:d}\r\n", i, prev_rms_ttc, rms_ttc ) );
						errors ++;
					}
					else if ( rms_ttc < prev_rms_ttc) {
						_out.write( string.Format( " , RMS TTC before previous (non-local): {0:d}, {1:d}->{2:d}\r\n", i, prev_rms_ttc, rms_ttc ) );
						errors ++;
					}
					else if ( rms_ttc > ( prev_rms_ttc + NEX15_WAVE_VALID_RMS_TTC_LOCALITY ) ) {
						_out.write( string.Format( " , RMS TTC after previous (non-local): {0:d}, {1:d}->{2:d}\r\n", i, prev_rms_ttc, rms_ttc ) );
						errors ++;
					}
				}
				prev_rms_ttc = rms_ttc;
			}

			// are all the timestamps within (n - 1, n + 1) of previous block times?
			DateTime rms_timestamp;
			// Each RMS timestamp must be exactly 5 ms or 10 ms after the previous one; anything
			// else counts as an error, and every block's status is written.
			DateTime last_rms_timestamp = fs.rms_blocks[0].timestamp;
			int drifted = 0;
			_out.write( string.Format( " , Timestamp Start: i:{0:d}[ttc:{1:d}], {2}\r\n", 0, fs.rms_blocks[0].dsp_time_counter, fs.rms_blocks[0].timestamp.ToString() ) );
			for ( int i = 1; i < num_rms_blocks; i++ ) {
				rms_timestamp = fs.rms_blocks[i].timestamp;
				string status;
				// An equal timestamp is reported as out of order, not as too large a step.
				if ( last_rms_timestamp >= rms_timestamp ) {
					status = "Timestamp out of order";
					errors ++;
				}
				else if(( ( last_rms_timestamp.AddMilliseconds(5)) == rms_timestamp) || ( (last_rms_timestamp.AddMilliseconds(10) == rms_timestamp ))) {
					status = "Timestamp: OK";
				}
				else {
					status = "Timestamp Incremented too much";
					errors ++;
				}

				_out.write( string.Format ( " , {0}: i:{1:d}[ttc:{2:d}], {3}\r\n", status, i, fs.rms_blocks[i].dsp_time_counter, rms_timestamp.ToString() ) );
				last_rms_timestamp = rms_timestamp;
				drifted--;
			}
		
			DateTime startdate = fs.rms_blocks[0].timestamp;
			last_rms_timestamp = fs.rms_blocks[num_rms_blocks-1].timestamp;

			//get the reference frequency
			double refFreq = fs.header.dsp_basic_param.reference_freq.ToDouble();
			// A zero reference frequency, for example from an all-zero parameter block, falls back
			// to 60 Hz so the division below stays finite.
			if (refFreq == 0) refFreq = 60; 
			// Half a cycle in milliseconds: at 60 Hz, 1000 / 120 ≈ 8.333 ms, so 100 RMS blocks are
			// expected to span about 833 ms.
			double expectedms = 1000.0 / ( refFreq * 2);
			DateTime lastDate = startdate;

			TimeSpan diff = last_rms_timestamp - lastDate;
			// 10 ms is added to the span between the first and last RMS timestamps before it is
			// compared with the expected time.
			diff = diff.Add( new TimeSpan( 0, 0, 0, 0, 10 ) );
			_out.write( string.Format( " , Total capture time:,  {0:d} ms\r\n", (int)diff.TotalMilliseconds ) );
			_out.write( string.Format( " , Expected capture time ({0,02:f}hz):,  {1:d} ms\r\n", refFreq, (int)(expectedms*num_rms_blocks ))  );
			// Drift is the measured time over the expected time, minus one, as a percentage.
			// Example: first and last blocks 990 ms apart at 60 Hz with 100 blocks give 1000 /
			// 833.33 − 1 = 0.2, shown as 20%.
			_out.write( string.Format( " , Capture Time Drift:,  {0:d}%\r\n", (int)(( (double)diff.TotalMilliseconds /(expectedms*num_rms_blocks) - 1.0 ) * 100 ) )  );

			// Trigger range checks run only for non-contiguous captures, and they use the first
			// and last blocks of channel 0 only.
			if(fs.header.contiguous == 0)
			{
				uint smp_start = fs.sample_blocks[0].dsp_time_counter;
				uint smp_end = fs.sample_blocks[num_sample_blocks_per_channel-1].dsp_time_counter;
				DateTime rms_start = fs.rms_blocks[0].timestamp;
				DateTime rms_end = fs.rms_blocks[num_rms_blocks-1].timestamp;

				// is the trigger TTC within the range of the samples?
				if((trigger_ttc < smp_start) || (trigger_ttc > smp_end)) {
					// If the sample counters wrapped (start greater than end), a trigger at or
					// after the start or at or before the end is accepted. Example: start 863990,
					// end 5 and trigger 2 pass.
					if( (smp_start > smp_end ) && ((trigger_ttc >= smp_start) || (trigger_ttc <= smp_end)) ){
					}
					else{
						_out.write( string.Format( " , Trigger TTC outside of sample range (non-contiguous), {0:d} : [{1:d}->{2:d}]\r\n",
							                             trigger_ttc, smp_start, smp_end ) );
						errors ++;
					}
				}

				if( ! ((trigger_timestamp >= rms_start) && (trigger_timestamp <= rms_end)) ) {
					// The same wrap tolerance is applied to the trigger time against the first and
					// last RMS timestamps.
					if( (rms_start > rms_end ) && ((trigger_timestamp >= rms_start) || (trigger_timestamp <= rms_end)) ){
					}
					else{
						_out.write( string.Format( " , Trigger Timestamp outside of sample range(non-contiguous), {0} : [{1}->{2}]\r\n",
						                         trigger_timestamp.ToString(), rms_start.ToString(), rms_end.ToString() ) );
						errors ++;
					}
				}
			}
			return errors;
		}

		/// <summary>
		/// Writes two tables: the time counter of every sample block, one row per position and one
		/// column per channel, then a chart that lines up channel 0's sample counters with RMS
		/// blocks that have the same counter. Always returns 1.
		/// </summary>
		public int summary( FileInterface _out ) {
			int num_sample_blocks_per_channel = fs.header.num_sample_blocks_per_channel;
			int num_chans = fs.header.dsp_transfer_info.num_channels;
			int num_rms_blocks = fs.header.num_rms_blocks;
			int jdx;
			_out.write( string.Format( "Sample TTC's per channel\r\n"  ) );
			for( int i = 0; i < num_sample_blocks_per_channel; i++ ) {
				_out.write( string.Format( " , Sample [{0:d}] TTC's:", i ) );
				for( int j = 0; j < num_chans; j++ ) {
					// Channel-major indexing: channel j's block at position i sits at j × blocks
					// per channel + i.
					_out.write( string.Format( ", {0:d}", fs.sample_blocks[j * num_sample_blocks_per_channel + i].dsp_time_counter ) );
				}
				_out.write( string.Format( "\r\n"  ) );
			}

			_out.write( string.Format( "\r\n"  ) );
			_out.write( string.Format( "TTC:RMS comparision chart, Sample TTC, RMS Timestamp, RMS Ref Index, RMS Abs Index, \r\n"  ) );

			// jdx only moves forward, so the matching is a single merge pass that assumes both
			// counter sequences are ascending.
			jdx = 0;
			for( int i = 0; i < num_sample_blocks_per_channel; i++ ) {
				_out.write( string.Format( " , {0:d}, ", fs.sample_blocks[i].dsp_time_counter ) );
				// Skips RMS blocks whose counter is below the current sample block's; they are
				// never revisited for later sample blocks.
				while ( jdx < num_rms_blocks && fs.rms_blocks[jdx].dsp_time_counter < fs.sample_blocks[i].dsp_time_counter ) {
					jdx++;
				}
				// RMS details are written only on an exact counter match; otherwise the row holds
				// just the sample counter.
				if ( jdx < num_rms_blocks && fs.sample_blocks[i].dsp_time_counter == fs.rms_blocks[jdx].dsp_time_counter ) {
					_out.write( string.Format( "{0}, {1:d}, {2:d}, ", 
						fs.rms_blocks[jdx].timestamp.ToString( "yyyy/MM/dd HH:mm:ss.ffffff" ),
						fs.rms_blocks[jdx].rms.ref_sample_index,
						fs.rms_blocks[jdx].rms.abs_sample_index
					) );
				}
				_out.write( string.Format( "\r\n"  ) );
			}

			return 1;
		}

		/// <summary>
		/// Same cut-off as the header's own helper; import calls it right after reading
		/// file_version, so every later version test sees the decoded value.
		/// </summary>
		private bool File_Version_Less_then_Seven() {
			return fs.header.file_version < 7;

		}
	}
}
}
