/*
 * Reads and writes the public fields of TypeSerializer subclasses to and from binary streams. For
 * each class and each of four operations it emits a dynamic static method with Reflection.Emit,
 * then caches it as a delegate. Fields opt in through SerializeAttribute, which also sets their
 * order, a fixed or field-supplied length, and optional keys that pick a different read or write
 * routine. The emitter looks each field's key up in SerializeMethods or SerializeMethodsMSB, and
 * otherwise recurses into nested TypeSerializer fields and arrays of them. All generated types
 * share one dynamic assembly and module created on first use.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;

using RALDARA.Utilities.Types;

namespace RALDARA.Utilities
{


    /// <summary>
    /// The TypeSerializer class provides a way to serialize/deserialize a 
    /// Class with speed via dynamic type reading and writing.Simpley attach
    /// a [Serialize] attribute to each field that you want to serialize, 
    /// specify the order of serialization (defaults to order of appearance),
    /// and any special serialization operation needed.
    /// To implement this class, simply derive your class from TypeSerializer.
    /// </summary>
    public class TypeSerializer : ITypeSerializer
	{
		#region class SerializeAttribute : Attribute

        /// <summary>
        /// Marks a field for the emitter. Only public instance fields carrying this attribute with
        /// serialize left true take part in serialization, so a public field without it is skipped.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class SerializeAttribute : Attribute
        {
            /// <summary>
            /// Fixed element or byte count, used when size_field is null. Read helpers that take a
            /// length receive it as len, and the element-array loops use it as their count. At -1 a
            /// byte[] or string read fails inside BinaryReader.ReadBytes, while a DateTime read
            /// takes the 8-byte path.
            /// </summary>
            public int array_size = -1;
            /// <summary>
            /// Name of a public member found by GetField on the runtime type. It supplies the
            /// length on read. On write, before any field is emitted, it is set to the array's
            /// current length, so it must be ordered before the field it measures.
            /// </summary>
            public string size_field = null;
            /// <summary>
            /// Setting this false drops the field even though it carries the attribute.
            /// </summary>
            public bool serialize = true;
            /// <summary>
            /// Sort key for emission. Fields left at -1 get negative sort keys, so they come before
            /// every field with order 0 or above.
            /// </summary>
            public int order = -1;
            /// <summary>
            /// Overrides the lookup key into ReadMethods, which otherwise is the field's Type. It
            /// can be a Type or a string key such as "BCDString". The string "IGNORE" makes the
            /// emitter skip the field entirely.
            /// </summary>
            public object read_func = null;
            /// <summary>
            /// Overrides the lookup key into WriteMethods, for example "DateTimeMS" or "BCDString".
            /// As with reading, "IGNORE" emits nothing for the field.
            /// </summary>
            public object write_func = null;


        }

		#endregion
		#region class SerializeMethods

		/// <summary>
		/// Holds the routine tables used for plain BinaryReader/BinaryWriter order, plus the static
		/// helpers those tables point at. The emitter calls the MethodInfo values directly from
		/// generated IL, so every helper must stay public and static.
		/// </summary>
		public class SerializeMethods
		{
			/// <summary>
			/// Maps a Type or string key to the MethodInfo that produces the field value. The
			/// emitter pushes the target object and the reader, plus a length only when the routine
			/// has more than one parameter.
			/// </summary>
			public Hashtable ReadMethods = new Hashtable();
			/// <summary>
			/// Maps a Type or string key to the MethodInfo that writes the value. The emitter
			/// pushes the writer and then the field value, so both BinaryWriter instance overloads
			/// and static (writer, value) helpers fit.
			/// </summary>
			public Hashtable WriteMethods = new Hashtable();

			/// <summary>
			/// Virtual dispatch in C# constructors reaches the most derived override, so a
			/// SerializeMethodsMSB instance fills its own tables here.
			/// </summary>
			public SerializeMethods()
			{
				init();
			}

			/// <summary>
			/// Replaces both tables with fresh Hashtables, so calling it again rebuilds them rather
			/// than adding duplicate keys. Adding the same key twice within one run would throw
			/// ArgumentException.
			/// </summary>
			public virtual void init()
			{
				#region Initialize Hashtable with Udoc


				ReadMethods = new Hashtable();
				// Instance readers have no parameters, so generated code calls them on the reader
				// and no length is pushed.
				ReadMethods.Add(typeof(bool), typeof(BinaryReader).GetMethod("ReadBoolean"));
				ReadMethods.Add(typeof(byte), typeof(BinaryReader).GetMethod("ReadByte"));
				// byte[] goes through the static helper so the field's length is passed.
				// BinaryReader.ReadBytes returns a shorter array at end of stream instead of
				// throwing.
				ReadMethods.Add(typeof(byte[]), typeof(SerializeMethods).GetMethod("ReadBytes"));
				ReadMethods.Add(typeof(char), typeof(BinaryReader).GetMethod("ReadChar"));
				ReadMethods.Add(typeof(short), typeof(BinaryReader).GetMethod("ReadInt16"));
				ReadMethods.Add(typeof(ushort), typeof(BinaryReader).GetMethod("ReadUInt16"));
				ReadMethods.Add(typeof(int), typeof(BinaryReader).GetMethod("ReadInt32"));
				ReadMethods.Add(typeof(uint), typeof(BinaryReader).GetMethod("ReadUInt32"));
				ReadMethods.Add(typeof(long), typeof(BinaryReader).GetMethod("ReadInt64"));
				ReadMethods.Add(typeof(ulong), typeof(BinaryReader).GetMethod("ReadUInt64"));
				ReadMethods.Add(typeof(float), typeof(BinaryReader).GetMethod("ReadSingle"));
				ReadMethods.Add(typeof(bool[]), typeof(SerializeMethods).GetMethod("ReadBooleanArray"));
				ReadMethods.Add(typeof(char[]), typeof(SerializeMethods).GetMethod("ReadCharArray"));
				ReadMethods.Add(typeof(short[]), typeof(SerializeMethods).GetMethod("ReadInt16Array"));
				ReadMethods.Add(typeof(ushort[]), typeof(SerializeMethods).GetMethod("ReadUInt16Array"));
				ReadMethods.Add(typeof(int[]), typeof(SerializeMethods).GetMethod("ReadInt32Array"));
				ReadMethods.Add(typeof(uint[]), typeof(SerializeMethods).GetMethod("ReadUInt32Array"));
				ReadMethods.Add(typeof(long[]), typeof(SerializeMethods).GetMethod("ReadInt64Array"));
				ReadMethods.Add(typeof(ulong[]), typeof(SerializeMethods).GetMethod("ReadUInt64Array"));
				ReadMethods.Add(typeof(float[]), typeof(SerializeMethods).GetMethod("ReadFloatArray"));
				// Strings are read as a fixed byte count decoded as UTF-8, so the length must come
				// from array_size or a size field.
				ReadMethods.Add(typeof(string), typeof(SerializeMethods).GetMethod("ReadString"));
				// The DateTime reader picks its layout from len; see ReadDateTime.
				ReadMethods.Add(typeof(DateTime), typeof(SerializeMethods).GetMethod("ReadDateTime"));
				ReadMethods.Add(typeof(BitFlagMap), typeof(SerializeMethods).GetMethod("ReadBitFlagMap"));
				// String keys are reachable only through read_func or write_func, because no field
				// type equals a string.
				ReadMethods.Add("BCDString", typeof(SerializeMethods).GetMethod("ReadBCD"));
				// The emitter returns before looking this key up, so generated code never calls
				// rIGNORE.
				ReadMethods.Add("IGNORE", typeof(SerializeMethods).GetMethod("rIGNORE"));
				// LSW_4b and Percentage_2b delegate to their own ReadStream members.
				ReadMethods.Add(typeof(LSW_4b), typeof(SerializeMethods).GetMethod("ReadLSW_4b"));
				ReadMethods.Add(typeof(LSW_4b[]), typeof(SerializeMethods).GetMethod("ReadLSW_4bArray"));
				ReadMethods.Add(typeof(Percentage_2b), typeof(SerializeMethods).GetMethod("ReadPercentage_2b"));
				ReadMethods.Add(typeof(Percentage_2b[]), typeof(SerializeMethods).GetMethod("ReadPercentage_2bArray"));

				WriteMethods = new Hashtable();
				// Resolving by exact parameter type picks the matching BinaryWriter.Write
				// overload. These write in BinaryWriter's little-endian layout.
				WriteMethods.Add(typeof(bool), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(bool) }));
				WriteMethods.Add(typeof(byte), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(byte) }));
				// Write(byte[]) emits the raw bytes with no length prefix, which pairs with
				// ReadBytes taking the length from the attribute.
				WriteMethods.Add(typeof(byte[]), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(byte[]) }));
				WriteMethods.Add(typeof(char), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(char) }));
				WriteMethods.Add(typeof(short), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(short) }));
				WriteMethods.Add(typeof(ushort), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(ushort) }));
				WriteMethods.Add(typeof(int), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(int) }));
				WriteMethods.Add(typeof(uint), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(uint) }));
				WriteMethods.Add(typeof(long), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(long) }));
				WriteMethods.Add(typeof(ulong), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(ulong) }));
				WriteMethods.Add(typeof(float), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(float) }));

				// Each WriteArray overload writes elements back to back with no count. The reader
				// must learn the element count from array_size or a size field.
				WriteMethods.Add(typeof(bool[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(bool[]) }));
				WriteMethods.Add(typeof(char[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(char[]) }));
				WriteMethods.Add(typeof(short[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(short[]) }));
				WriteMethods.Add(typeof(ushort[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(ushort[]) }));
				WriteMethods.Add(typeof(int[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(int[]) }));
				WriteMethods.Add(typeof(uint[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(uint[]) }));
				WriteMethods.Add(typeof(long[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(long[]) }));
				WriteMethods.Add(typeof(ulong[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(ulong[]) }));
				WriteMethods.Add(typeof(float[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(float[]) }));

				// No length prefix is written, only the UTF-8 bytes.
				WriteMethods.Add(typeof(string), typeof(SerializeMethods).GetMethod("WriteString", new Type[] { typeof(BinaryWriter), typeof(string) }));
				WriteMethods.Add(typeof(DateTime), typeof(SerializeMethods).GetMethod("WriteDateTime", new Type[] { typeof(BinaryWriter), typeof(DateTime) }));
				// This key exists only in the write table. A field written with write_func
				// "DateTimeMS" must be read back through ReadDateTime with array_size 10 to take
				// the toDateMS path.
				WriteMethods.Add("DateTimeMS", typeof(SerializeMethods).GetMethod("WriteDateTimeMS", new Type[] { typeof(BinaryWriter), typeof(DateTime) }));
				WriteMethods.Add(typeof(BitFlagMap), typeof(SerializeMethods).GetMethod("WriteBitFlagMap", new Type[] { typeof(BinaryWriter), typeof(BitFlagMap) }));
				WriteMethods.Add("BCDString", typeof(SerializeMethods).GetMethod("WriteBCD", new Type[] { typeof(BinaryWriter), typeof(string) }));
				WriteMethods.Add("IGNORE", typeof(SerializeMethods).GetMethod("wIGNORE", new Type[] { typeof(BinaryWriter), typeof(object) }));

				// Resolved by (BinaryWriter, LSW_4b) among the Write overloads declared on
				// SerializeMethods.
				WriteMethods.Add(typeof(LSW_4b), typeof(SerializeMethods).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(LSW_4b) }));
				WriteMethods.Add(typeof(LSW_4b[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(LSW_4b[]) }));
				WriteMethods.Add(typeof(Percentage_2b), typeof(SerializeMethods).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(Percentage_2b) }));
				WriteMethods.Add(typeof(Percentage_2b[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(Percentage_2b[]) }));
				#endregion
			}
			#region Read Functions
			/// <summary>
			/// Reads exactly len bytes when available. A negative len makes BinaryReader.ReadBytes
			/// throw ArgumentOutOfRangeException.
			/// </summary>
			public static byte[] ReadBytes(BinaryReader reader, int len)
			{
				byte[] arr = reader.ReadBytes(len);
				return arr;
			}
			/// <summary>
			/// Each bool occupies one byte through BinaryReader.ReadBoolean.
			/// </summary>
			public static bool[] ReadBooleanArray(BinaryReader reader, int len)
			{
				// Fails fast on a seekable stream when len booleans cannot fit in the remaining
				// bytes, before the array is allocated.
				_check_ElementCount(reader, len, sizeof(bool));
				bool[] arr = new bool[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadBoolean();
				}
				return arr;
			}
			/// <summary>
			/// Reads len chars, with no up-front length check. BinaryReader.ReadChar consumes a
			/// variable number of bytes depending on the reader's encoding.
			/// </summary>
			public static char[] ReadCharArray(BinaryReader reader, int len)
			{
				char[] arr = new char[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadChar();
				}
				return arr;
			}
			public static byte[] ReadByteArray(BinaryReader reader, int len)
			{
				byte[] arr = reader.ReadBytes(len);
				return arr;
			}
			/// <summary>
			/// Same pattern for each numeric type: check the remaining length, allocate, then read
			/// element by element in little-endian order.
			/// </summary>
			public static short[] ReadInt16Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(short));
				short[] arr = new short[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadInt16();
				}
				return arr;
			}
			public static int[] ReadInt32Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(int));
				int[] arr = new int[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadInt32();
				}
				return arr;
			}
			public static long[] ReadInt64Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(long));
				long[] arr = new long[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadInt64();
				}
				return arr;
			}
			public static ushort[] ReadUInt16Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(ushort));
				ushort[] arr = new ushort[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadUInt16();
				}
				return arr;
			}
			public static uint[] ReadUInt32Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(uint));
				uint[] arr = new uint[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadUInt32();
				}
				return arr;
			}
			public static ulong[] ReadUInt64Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(ulong));
				ulong[] arr = new ulong[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadUInt64();
				}
				return arr;
			}
			public static float[] ReadFloatArray(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(float));
				float[] arr = new float[len];
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = reader.ReadSingle();
				}
				return arr;
			}
			/// <summary>
			/// Takes len raw bytes and decodes them as UTF-8, so the resulting string's Length can
			/// be smaller than len for multi-byte characters.
			/// </summary>
			public static string ReadString(BinaryReader reader, int len)
			{
				byte[] str = reader.ReadBytes(len);
				string s = Encoding.UTF8.GetString(str);
				return s;
			}
			/// <summary>
			/// Chooses the layout from len. With the default array_size of -1, a DateTime field
			/// takes the 8-byte util.toDate path.
			/// </summary>
			public static DateTime ReadDateTime(BinaryReader reader, int len)
			{
				DateTime ts = new DateTime(1, 1, 1, 0, 0, 0, 0);
				// A len of 10 selects the util.toDateMS layout, matching the "DateTimeMS" write
				// key.
				if (len == 10)
				{
					byte[] arr = reader.ReadBytes(10);
					ts = util.toDateMS(arr, 0);
				}
				else if (len == 6)
				{
				}
				else
				{
					// Every len other than 10 and 6 reads 8 bytes, regardless of the value passed.
					byte[] arr = reader.ReadBytes(8);
					ts = util.toDate(arr, 0);
				}
				return ts;
			}
			/// <summary>
			/// The map is constructed with len and filled from exactly len bytes read from the
			/// stream.
			/// </summary>
			public static BitFlagMap ReadBitFlagMap(BinaryReader reader, int len)
			{
				BitFlagMap map = new BitFlagMap(len);
				byte[] arr = reader.ReadBytes(len);
				map._set(arr);
				return map;
			}
			/// <summary>
			/// Reads len bytes and turns them into a string via util.toHex. WriteBCD goes the other
			/// way through util.FromHex.
			/// </summary>
			public static string ReadBCD(BinaryReader reader, int len)
			{
				byte[] str = reader.ReadBytes(len);
				string s = util.toHex(str);
				return s;
			}

			/// <summary>
			/// Has only a reader parameter, so the emitter pushes no length before calling it.
			/// </summary>
			public static LSW_4b ReadLSW_4b(BinaryReader reader)
			{
				LSW_4b v = new LSW_4b();
				v.ReadStream(reader);
				return v;
			}
			public static LSW_4b[] ReadLSW_4bArray(BinaryReader reader, int len)
			{
				// Uses an element size of 1, which checks only that at least len bytes remain.
				_check_ElementCount(reader, len, 1);
				LSW_4b[] arr = new LSW_4b[len];
				for (int i = 0; i < len; i++)
				{
					arr[i].ReadStream(reader);
				}
				return arr;
			}
			public static Percentage_2b ReadPercentage_2b(BinaryReader reader)
			{
				Percentage_2b v = new Percentage_2b();
				v.ReadStream(reader);
				return v;
			}
			public static Percentage_2b[] ReadPercentage_2bArray(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, 1);
				Percentage_2b[] arr = new Percentage_2b[len];
				for (int i = 0; i < len; i++)
				{
					arr[i].ReadStream(reader);
				}
				return arr;
			}

			/// <summary>
			/// Consumes nothing from the stream.
			/// </summary>
			public static Object rIGNORE(BinaryReader br)
			{
				return null;
			}

			#endregion
			#region Write Functions

			/// <summary>
			/// Each overload emits elements in array order, using the BinaryWriter overload for the
			/// element type, with no count or terminator.
			/// </summary>
			public static void WriteArray(BinaryWriter writer, bool[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, char[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, short[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, ushort[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, int[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, uint[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, long[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, ulong[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			public static void WriteArray(BinaryWriter writer, float[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(arr[i]);
				}
			}
			/// <summary>
			/// Writes each element through its virtual WriteStream, so every element reuses its own
			/// cached delegate. A null element makes the call fail.
			/// </summary>
			public static void WriteSerializers(BinaryWriter writer, TypeSerializer[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i].WriteStream(writer);
				}
			}
			/// <summary>
			/// UTF-8 bytes only, so the byte count can exceed str.Length.
			/// </summary>
			public static void WriteString(BinaryWriter writer, string str)
			{
				byte[] b = Encoding.UTF8.GetBytes(str);
				writer.Write(b);
			}
			/// <summary>
			/// Serialized through util.toArr. The matching reader is ReadDateTime with a len other
			/// than 10.
			/// </summary>
			public static void WriteDateTime(BinaryWriter writer, DateTime time)
			{
				byte[] arr = util.toArr(time);
				writer.Write(arr);
			}
			/// <summary>
			/// The true flag selects the util.toArr layout that ReadDateTime reads back when len is
			/// 10.
			/// </summary>
			public static void WriteDateTimeMS(BinaryWriter writer, DateTime time)
			{
				byte[] arr = util.toArr(time, true);
				writer.Write(arr);
			}
			/// <summary>
			/// Writes the bytes returned by toArr, with no size prefix.
			/// </summary>
			public static void WriteBitFlagMap(BinaryWriter writer, BitFlagMap bits)
			{
				byte[] arr = bits.toArr();
				writer.Write(arr);
			}
			/// <summary>
			/// The hex string is converted by util.FromHex and the resulting bytes are written raw.
			/// </summary>
			public static void WriteBCD(BinaryWriter writer, string str)
			{
				byte[] arr = util.FromHex(str);
				writer.Write(arr);
			}

			/// <summary>
			/// Delegates to the value's own WriteStream.
			/// </summary>
			public static void Write(BinaryWriter writer, LSW_4b val)
			{
				val.WriteStream(writer);
			}
			public static void WriteArray(BinaryWriter writer, LSW_4b[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i].WriteStream(writer);
				}
			}
			public static void Write(BinaryWriter writer, Percentage_2b val)
			{
				val.WriteStream(writer);
			}
			public static void WriteArray(BinaryWriter writer, Percentage_2b[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i].WriteStream(writer);
				}
			}
			/// <summary>
			/// Accepts any boxed value and writes nothing.
			/// </summary>
			public static void wIGNORE(BinaryWriter br, object val)
			{
				// DO NOTHING!
			}
			#endregion
		}

		#endregion
		#region class SerializeMethodsMSB

		/// <summary>
		/// Table set for the MSB operations. Multi-byte numerics and the two custom value types
		/// route to helpers here instead of BinaryReader/BinaryWriter, whose built-in methods are
		/// little-endian. Single bytes, bools, chars, strings, DateTime, BitFlagMap and BCD keep
		/// the base helpers.
		/// </summary>
		public class SerializeMethodsMSB : SerializeMethods
		{
			/// <summary>
			/// The base constructor already ran the overridden init through virtual dispatch. This
			/// second call rebuilds the same tables.
			/// </summary>
			public SerializeMethodsMSB()
				: base()
			{
				init();
			}

			/// <summary>
			/// Must list every key the base init lists, because the emitter consults only this
			/// table for MSB operations. A missing key sends the field to the nested-serializer or
			/// throw branches.
			/// </summary>
			public override void init()
			{
				#region Initialize Hashtable with Udoc


				ReadMethods = new Hashtable();
				ReadMethods.Add(typeof(bool), typeof(BinaryReader).GetMethod("ReadBoolean"));
				ReadMethods.Add(typeof(byte), typeof(BinaryReader).GetMethod("ReadByte"));
				ReadMethods.Add(typeof(byte[]), typeof(SerializeMethods).GetMethod("ReadBytes"));
				ReadMethods.Add(typeof(char), typeof(BinaryReader).GetMethod("ReadChar"));
				// Static helpers with a single reader parameter, so generated code pushes no
				// length for them.
				ReadMethods.Add(typeof(short), typeof(SerializeMethodsMSB).GetMethod("ReadInt16"));
				ReadMethods.Add(typeof(ushort), typeof(SerializeMethodsMSB).GetMethod("ReadUInt16"));
				ReadMethods.Add(typeof(int), typeof(SerializeMethodsMSB).GetMethod("ReadInt32"));
				ReadMethods.Add(typeof(uint), typeof(SerializeMethodsMSB).GetMethod("ReadUInt32"));
				ReadMethods.Add(typeof(long), typeof(SerializeMethodsMSB).GetMethod("ReadInt64"));
				ReadMethods.Add(typeof(ulong), typeof(SerializeMethodsMSB).GetMethod("ReadUInt64"));
				ReadMethods.Add(typeof(float), typeof(SerializeMethodsMSB).GetMethod("ReadFloat"));
				// One-byte and char elements have no byte order to change, so the base helpers are
				// reused.
				ReadMethods.Add(typeof(bool[]), typeof(SerializeMethods).GetMethod("ReadBooleanArray"));
				ReadMethods.Add(typeof(char[]), typeof(SerializeMethods).GetMethod("ReadCharArray"));
				ReadMethods.Add(typeof(short[]), typeof(SerializeMethodsMSB).GetMethod("ReadInt16Array"));
				ReadMethods.Add(typeof(ushort[]), typeof(SerializeMethodsMSB).GetMethod("ReadUInt16Array"));
				ReadMethods.Add(typeof(int[]), typeof(SerializeMethodsMSB).GetMethod("ReadInt32Array"));
				ReadMethods.Add(typeof(uint[]), typeof(SerializeMethodsMSB).GetMethod("ReadUInt32Array"));
				ReadMethods.Add(typeof(long[]), typeof(SerializeMethodsMSB).GetMethod("ReadInt64Array"));
				ReadMethods.Add(typeof(ulong[]), typeof(SerializeMethodsMSB).GetMethod("ReadUInt64Array"));
				ReadMethods.Add(typeof(float[]), typeof(SerializeMethodsMSB).GetMethod("ReadFloatArray"));
				ReadMethods.Add(typeof(string), typeof(SerializeMethods).GetMethod("ReadString"));
				ReadMethods.Add(typeof(DateTime), typeof(SerializeMethods).GetMethod("ReadDateTime"));
				ReadMethods.Add(typeof(BitFlagMap), typeof(SerializeMethods).GetMethod("ReadBitFlagMap"));
				ReadMethods.Add("BCDString", typeof(SerializeMethods).GetMethod("ReadBCD"));
				// Resolved on SerializeMethodsMSB, where these hide the base versions and call the
				// MSB stream members.
				ReadMethods.Add(typeof(LSW_4b), typeof(SerializeMethodsMSB).GetMethod("ReadLSW_4b"));
				ReadMethods.Add(typeof(LSW_4b[]), typeof(SerializeMethodsMSB).GetMethod("ReadLSW_4bArray"));
				ReadMethods.Add(typeof(Percentage_2b), typeof(SerializeMethodsMSB).GetMethod("ReadPercentage_2b"));
				ReadMethods.Add(typeof(Percentage_2b[]), typeof(SerializeMethodsMSB).GetMethod("ReadPercentage_2bArray"));
				ReadMethods.Add("IGNORE", typeof(SerializeMethods).GetMethod("rIGNORE"));

				WriteMethods = new Hashtable();
				WriteMethods.Add(typeof(bool), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(bool) }));
				WriteMethods.Add(typeof(byte), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(byte) }));
				WriteMethods.Add(typeof(byte[]), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(byte[]) }));
				WriteMethods.Add(typeof(char), typeof(BinaryWriter).GetMethod("Write", new Type[] { typeof(char) }));
				// Resolved as static (BinaryWriter, value) overloads declared on
				// SerializeMethodsMSB, rather than instance overloads on BinaryWriter.
				WriteMethods.Add(typeof(short), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(short) }));
				WriteMethods.Add(typeof(ushort), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(ushort) }));
				WriteMethods.Add(typeof(int), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(int) }));
				WriteMethods.Add(typeof(uint), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(uint) }));
				WriteMethods.Add(typeof(long), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(long) }));
				WriteMethods.Add(typeof(ulong), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(ulong) }));
				WriteMethods.Add(typeof(float), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(float) }));

				WriteMethods.Add(typeof(bool[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(bool[]) }));
				WriteMethods.Add(typeof(char[]), typeof(SerializeMethods).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(char[]) }));
				WriteMethods.Add(typeof(short[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(short[]) }));
				WriteMethods.Add(typeof(ushort[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(ushort[]) }));
				WriteMethods.Add(typeof(int[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(int[]) }));
				WriteMethods.Add(typeof(uint[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(uint[]) }));
				WriteMethods.Add(typeof(long[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(long[]) }));
				WriteMethods.Add(typeof(ulong[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(ulong[]) }));
				WriteMethods.Add(typeof(float[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(float[]) }));

				WriteMethods.Add(typeof(string), typeof(SerializeMethods).GetMethod("WriteString", new Type[] { typeof(BinaryWriter), typeof(string) }));
				WriteMethods.Add(typeof(DateTime), typeof(SerializeMethods).GetMethod("WriteDateTime", new Type[] { typeof(BinaryWriter), typeof(DateTime) }));
				WriteMethods.Add("DateTimeMS", typeof(SerializeMethods).GetMethod("WriteDateTimeMS", new Type[] { typeof(BinaryWriter), typeof(DateTime) }));
				WriteMethods.Add(typeof(BitFlagMap), typeof(SerializeMethods).GetMethod("WriteBitFlagMap", new Type[] { typeof(BinaryWriter), typeof(BitFlagMap) }));
				WriteMethods.Add("BCDString", typeof(SerializeMethods).GetMethod("WriteBCD", new Type[] { typeof(BinaryWriter), typeof(string) }));
				WriteMethods.Add("IGNORE", typeof(SerializeMethods).GetMethod("wIGNORE", new Type[] { typeof(BinaryWriter), typeof(object) }));
				WriteMethods.Add(typeof(LSW_4b), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(LSW_4b) }));
				WriteMethods.Add(typeof(LSW_4b[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(LSW_4b[]) }));
				WriteMethods.Add(typeof(Percentage_2b), typeof(SerializeMethodsMSB).GetMethod("Write", new Type[] { typeof(BinaryWriter), typeof(Percentage_2b) }));
				WriteMethods.Add(typeof(Percentage_2b[]), typeof(SerializeMethodsMSB).GetMethod("WriteArray", new Type[] { typeof(BinaryWriter), typeof(Percentage_2b[]) }));

				#endregion
			}
			#region Read Functions

			/// <summary>
			/// Reads exactly two bytes and decodes them with util.ToInt16 using the true flag, the
			/// same flag every MSB helper passes.
			/// </summary>
			public static short ReadInt16(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(2);
				short rVal = util.ToInt16(arr, 0, true);
				return rVal;
			}
			public static ushort ReadUInt16(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(2);
				ushort rVal = util.ToUInt16(arr, 0, true);
				return rVal;
			}
			public static int ReadInt32(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(4);
				int rVal = util.ToInt32(arr, 0, true);
				return rVal;
			}
			public static uint ReadUInt32(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(4);
				uint rVal = util.ToUInt32(arr, 0, true);
				return rVal;
			}
			public static long ReadInt64(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(8);
				long rVal = util.ToInt64(arr, 0, true);
				return rVal;
			}
			public static ulong ReadUInt64(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(8);
				ulong rVal = util.ToUInt64(arr, 0, true);
				return rVal;
			}
			public static float ReadFloat(BinaryReader reader)
			{
				byte[] arr = reader.ReadBytes(4);
				float rVal = util.ToFloat(arr, 0, true);
				return rVal;
			}
			/// <summary>
			/// Reads the whole block in one call and decodes each element at its offset. For
			/// example, len 3 reads 6 bytes and decodes at offsets 0, 2 and 4.
			/// </summary>
			public static short[] ReadInt16Array(BinaryReader reader, int len)
			{
				// Rejects on a seekable stream when 2 * len exceeds the remaining bytes, before
				// the allocation and the bulk read.
				_check_ElementCount(reader, len, sizeof(short));
				short[] arr = new short[len];
				byte[] larr = reader.ReadBytes(2 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToInt16(larr, i * 2, true);
				}
				return arr;
			}
			public static int[] ReadInt32Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(int));
				int[] arr = new int[len];
				byte[] larr = reader.ReadBytes(4 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToInt32(larr, i * 4, true);
				}
				return arr;
			}
			public static long[] ReadInt64Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(long));
				long[] arr = new long[len];
				byte[] larr = reader.ReadBytes(8 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToInt64(larr, i * 8, true);
				}
				return arr;
			}
			public static ushort[] ReadUInt16Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(ushort));
				ushort[] arr = new ushort[len];
				byte[] larr = reader.ReadBytes(2 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToUInt16(larr, i * 2, true);
				}
				return arr;
			}
			public static uint[] ReadUInt32Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(uint));
				uint[] arr = new uint[len];
				byte[] larr = reader.ReadBytes(4 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToUInt32(larr, i * 4, true);
				}
				return arr;
			}
			public static ulong[] ReadUInt64Array(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(ulong));
				ulong[] arr = new ulong[len];
				byte[] larr = reader.ReadBytes(8 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToUInt64(larr, i * 8, true);
				}
				return arr;
			}
			public static float[] ReadFloatArray(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, sizeof(float));
				float[] arr = new float[len];
				byte[] larr = reader.ReadBytes(4 * len);
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i] = util.ToFloat(larr, i * 4, true);
				}
				return arr;
			}
			public static LSW_4b ReadLSW_4b(BinaryReader reader)
			{
				LSW_4b v = new LSW_4b();
				v.ReadStreamMSB(reader);
				return v;
			}
			public static LSW_4b[] ReadLSW_4bArray(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, 1);
				LSW_4b[] arr = new LSW_4b[len];
				for (int i = 0; i < len; i++)
				{
					arr[i].ReadStreamMSB(reader);
				}
				return arr;
			}
			public static Percentage_2b ReadPercentage_2b(BinaryReader reader)
			{
				Percentage_2b v = new Percentage_2b();
				v.ReadStreamMSB(reader);
				return v;
			}
			public static Percentage_2b[] ReadPercentage_2bArray(BinaryReader reader, int len)
			{
				_check_ElementCount(reader, len, 1);
				Percentage_2b[] arr = new Percentage_2b[len];
				for (int i = 0; i < len; i++)
				{
					arr[i].ReadStreamMSB(reader);
				}
				return arr;
			}
			#endregion
			#region Write Functions
			/// <summary>
			/// Each scalar goes through util.toArr with the true flag, and the resulting bytes are
			/// written raw.
			/// </summary>
			public static void Write(BinaryWriter writer, short val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, ushort val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, int val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, uint val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, long val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, ulong val) { writer.Write(util.toArr(val, true)); }
			public static void Write(BinaryWriter writer, float val) { writer.Write(util.toArr(val, true)); }
			/// <summary>
			/// Converts and writes element by element, so the output matches the bulk reads of
			/// ReadInt16Array and the others: fixed-size elements back to back.
			/// </summary>
			public static void WriteArray(BinaryWriter writer, short[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, ushort[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, int[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, uint[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, long[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, ulong[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			public static void WriteArray(BinaryWriter writer, float[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					writer.Write(util.toArr(arr[i], true));
				}
			}
			/// <summary>
			/// Hides the base Write for LSW_4b so the MSB table writes through WriteStreamMSB.
			/// </summary>
			public static void Write(BinaryWriter writer, LSW_4b val)
			{
				val.WriteStreamMSB(writer);
			}
			public static void WriteArray(BinaryWriter writer, LSW_4b[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i].WriteStreamMSB(writer);
				}
			}
			public static void Write(BinaryWriter writer, Percentage_2b val)
			{
				val.WriteStreamMSB(writer);
			}
			public static void WriteArray(BinaryWriter writer, Percentage_2b[] arr)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					arr[i].WriteStreamMSB(writer);
				}
			}

#endregion
}

#endregion
#region varables


/// <summary>
/// Read only when the shared dynamic assembly is first created, and again in ReadStreamMSB's error
/// handlers. To save the assembly on error it must be true before the first delegate is generated,
/// because only then is the assembly built with RunAndSave access.
/// </summary>
public static bool SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR = false;
/// <summary>
/// One dynamic assembly shared by every generated type across all TypeSerializer subclasses,
/// created lazily by _create_TypeBuilder.
/// </summary>
protected static AssemblyBuilder _assembly = null;
/// <summary>
/// The single module all generated types are defined in.
/// </summary>
protected static ModuleBuilder _module = null;
/// <summary>
/// Caches generated delegates, keyed by runtime type name plus "." plus operation name.
/// </summary>
protected static Hashtable _delegate_list = new Hashtable();
/// <summary>
/// Wraps the same table in a synchronized wrapper on every access, so individual gets and sets are
/// serialized. The lookup-then-store sequence in the stream methods is not atomic.
/// </summary>
protected static Hashtable delegate_list
{ get { return Hashtable.Synchronized(_delegate_list); } }
/// <summary>
/// Shared tables, built once when the class is initialized. Every generated method resolves its
/// field routines from these two instances.
/// </summary>
public static SerializeMethods serialize_methods = new SerializeMethods();
public static SerializeMethodsMSB serialize_methods_msb = new SerializeMethodsMSB();
/// <summary>
/// The member names matter: ToString of each value names the dynamic method, and it also names the
/// public method looked up on nested serializer types. Renaming either side breaks CreateDelegate
/// or the GetMethod calls.
/// </summary>
public enum METHOD_TYPES
{ ReadStream = 10, ReadStreamMSB = 11, WriteStream = 20, WriteStreamMSB = 21 }
/// <summary>
/// Signature of the emitted static methods: the target arrives as object and is cast back inside.
/// </summary>
protected delegate void ReadStream_Delegate(Object obj, BinaryReader br);
protected delegate void WriteStream_Delegate(Object obj, BinaryWriter bw);
protected delegate void EmitCallFn(ILGenerator gen, Object data, BinaryReader br, METHOD_TYPES method_type);

#endregion

#region TypeSerializer Interface

/// <summary>
/// Builds the delegate on the first call for each runtime type, then reuses it. For a class Ns.Msg
/// the cache key is "Ns.Msg.ReadStream".
/// </summary>
public virtual void ReadStream(BinaryReader br)
{
    string key = this.GetType() + ".ReadStream";
    ReadStream_Delegate obj = (ReadStream_Delegate)delegate_list[key];
    if (obj == null)
    {
        // Emits and bakes a new dynamic type. Two threads missing the cache at once may each
        // generate one, and the later store wins.
        obj = (ReadStream_Delegate)_generate_XXXXStream(METHOD_TYPES.ReadStream);
        delegate_list[key] = obj;
    }
	obj(this, br);
}
/// <summary>
/// Same caching as ReadStream, but the call is wrapped so the dynamic assembly can be written to
/// disk when execution fails.
/// </summary>
public virtual void ReadStreamMSB(BinaryReader br)
{
	string key = this.GetType() + ".ReadStreamMSB";
	ReadStream_Delegate obj = (ReadStream_Delegate)delegate_list[key];
	if (obj == null)
	{
		obj = (ReadStream_Delegate)_generate_XXXXStream(METHOD_TYPES.ReadStreamMSB);
		delegate_list[key] = obj;
	}
	// A MethodAccessException or InvalidProgramException usually surfaces here, the first time the
	// runtime compiles or runs emitted code.
	try
	{
		obj(this, br);
	}
	catch (System.MethodAccessException mae)
	{
		if (SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR)
		{
			// The file is named after the GUID-based assembly name, so each process run produces a
			// distinct file. Save works only if the assembly was created with RunAndSave.
			string fileName = _assembly.GetName().Name + ".dll";
			_assembly.Save(fileName);
		}
		throw mae;
	}
	catch (System.InvalidProgramException ipe)
	{
		if (SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR)
		{
			string fileName = _assembly.GetName().Name + ".dll";
			_assembly.Save(fileName);
		}
		throw ipe;
	}
	catch (System.Exception e)
	{
		if (SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR)
		{
			string fileName = _assembly.GetName().Name + ".dll";
			_assembly.Save(fileName);
		}
		throw e;
	}
}

/// <summary>
/// Write delegates are cached separately from read delegates under their own key suffix.
/// </summary>
public virtual void WriteStream(BinaryWriter bw)
{
    string key = this.GetType() + ".WriteStream";
    WriteStream_Delegate obj = (WriteStream_Delegate)delegate_list[key];
    if (obj == null)
    {
        obj = (WriteStream_Delegate)_generate_XXXXStream(METHOD_TYPES.WriteStream);
        delegate_list[key] = obj;
    }
	obj(this, bw);
}
public virtual void WriteStreamMSB(BinaryWriter bw)
{
    string key = this.GetType() + ".WriteStreamMSB";
    WriteStream_Delegate obj = (WriteStream_Delegate)delegate_list[key];
    if (obj == null)
    {
        obj = (WriteStream_Delegate)_generate_XXXXStream(METHOD_TYPES.WriteStreamMSB);
        delegate_list[key] = obj;
    }
	obj(this, bw);
}
#endregion



#region General Read/Write Methods
/// <summary>
/// Emits one static method over the sorted opted-in fields of this object's runtime type and bakes
/// it into a new type. Emission order follows the field order, so the byte layout is determined
/// entirely by _sort_Fields_BySerializeAttribute.
/// </summary>
protected Delegate _generate_XXXXStream(METHOD_TYPES method_type)
{
    // Each call defines a fresh uniquely named type, so regenerating never collides with an
    // earlier baked type.
    TypeBuilder t_builder = _create_TypeBuilder();
    MethodInfo method_info = _create_Method(t_builder, method_type);
    ILGenerator gen = ((MethodBuilder)method_info).GetILGenerator();
    // Fields come from the instance's runtime type, so a subclass gets its own layout even when
    // invoked through a base reference.
    FieldInfo[] fields = _get_TypeFields(this);

    // Must run before any other emission, because it declares the six locals whose slot numbers
    // the other emitters hard-code.
    _emit_LoadObj(gen);

    // Emit code to set field sizes when writing.  A field is a size field
    // if another field declares it as such.
    if (method_type == METHOD_TYPES.WriteStream
        || method_type == METHOD_TYPES.WriteStreamMSB)
        _emit_SetFieldSizes(gen, fields);

    // Generate code for each field.
    for (int i = 0; i < fields.Length; i++)
    {
        switch (method_type)
        {
            case METHOD_TYPES.ReadStream:
            case METHOD_TYPES.ReadStreamMSB:
                _emit_ReadField(gen, fields[i], method_type);
                break;
            case METHOD_TYPES.WriteStream:
            case METHOD_TYPES.WriteStreamMSB:
                _emit_WriteField(gen, fields[i], method_type);
                break;
        }
    }
    // Ends the method before CreateType. No further IL can be added after the type is baked.
    _emit_Return(gen);

    // Create the delegates and return them
    Delegate rVal = null;
    switch (method_type)
    {
        case METHOD_TYPES.ReadStream:
        case METHOD_TYPES.ReadStreamMSB:
            // CreateType bakes the type, and the method is located by the same enum name
            // _create_Method used.
            ReadStream_Delegate read_delegate =
                (ReadStream_Delegate)Delegate.CreateDelegate(typeof(ReadStream_Delegate),
                    t_builder.CreateType(), method_type.ToString());
            rVal = read_delegate;
            break;
        case METHOD_TYPES.WriteStream:
        case METHOD_TYPES.WriteStreamMSB:
            WriteStream_Delegate write_delegate =
                (WriteStream_Delegate)Delegate.CreateDelegate(typeof(WriteStream_Delegate),
                    t_builder.CreateType(), method_type.ToString());
            rVal = write_delegate;
            break;
    }
    return rVal;
}
/// <summary>
/// Creates the shared assembly and module on first use, then defines a public type for one
/// generated method.
/// </summary>
protected TypeBuilder _create_TypeBuilder()
{
    // Create a new assembly if this is the first type being created
    if (_assembly == null)
    {
        // A GUID keeps the assembly name unique within the process.
        AssemblyName assemblyName = new AssemblyName();
        assemblyName.Name = "Dynamic_TypeSerializer_" + Guid.NewGuid().ToString();
		_assembly = Thread.GetDomain().DefineDynamicAssembly(
			assemblyName, (SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR) ? AssemblyBuilderAccess.RunAndSave : AssemblyBuilderAccess.Run);
		_module = (SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR) ?
			_assembly.DefineDynamicModule("Dynamic_TypeSerializer", _assembly.GetName().Name + ".dll")
			: _assembly.DefineDynamicModule("Dynamic_TypeSerializer");
    }
    // Use a unique name for the type
    string name = this.GetType().FullName;
    // Flattens namespace dots and nested-type plus signs, then appends a GUID. For example,
    // "Ns.Outer+Inner" becomes "Ns_Outer__Inner_" followed by a GUID.
    name = name.Replace(".", "_");
    name = name.Replace("+", "__");
    name = name + "_" + Guid.NewGuid().ToString();
    TypeBuilder t_typebuilder = _module.DefineType(name, TypeAttributes.Public);
    return t_typebuilder;
}
/// <summary>
/// Declares a public static void method named after the operation, taking (object, BinaryReader)
/// for reads or (object, BinaryWriter) for writes, so it binds to the matching delegate type.
/// </summary>
protected MethodInfo _create_Method(TypeBuilder t_typebuilder, METHOD_TYPES method_type)
{
    string name = method_type.ToString();
    MethodInfo method_info = null;
    switch (method_type)
    {
        case METHOD_TYPES.ReadStream:
        case METHOD_TYPES.ReadStreamMSB:
            method_info = t_typebuilder.DefineMethod(method_type.ToString(),
                    (MethodAttributes.Public | MethodAttributes.Static),
                    typeof(void), new Type[] { typeof(object), typeof(BinaryReader) });
            break;
        case METHOD_TYPES.WriteStream:
        case METHOD_TYPES.WriteStreamMSB:
            method_info = t_typebuilder.DefineMethod(method_type.ToString(),
                    (MethodAttributes.Public | MethodAttributes.Static),
                    typeof(void), new Type[] { typeof(object), typeof(BinaryWriter) });
            break;
    }
    return method_info;
}
/// <summary>
/// Returns the fields that will be serialized, already in emission order.
/// </summary>
protected FieldInfo[] _get_TypeFields(Object obj)
{
    Type m_type = obj.GetType();
    // Only public instance fields are considered. Private, protected and static members are never
    // serialized.
    FieldInfo[] fields = m_type.GetFields(BindingFlags.Instance | BindingFlags.Public);
    // Drops fields with no SerializeAttribute or with serialize set to false.
    fields = Array.FindAll(fields, _get_SerializeAttribute_Serialize);
    fields = _sort_Fields_BySerializeAttribute(fields);
    return fields;
}
/// <summary>
/// Declares the locals in a fixed order: slot 0 is the typed target, 1 the loop index, 2 the loop
/// condition, 3 the current element, 4 the array, and 5 the element count. It then stores the cast
/// target in slot 0.
/// </summary>
protected void _emit_LoadObj(ILGenerator gen)
{
    LocalBuilder l_this = gen.DeclareLocal(this.GetType());
    LocalBuilder l_int = gen.DeclareLocal(typeof(int));
    LocalBuilder l_bool = gen.DeclareLocal(typeof(bool));
    LocalBuilder l_TypeSerializer = gen.DeclareLocal(typeof(TypeSerializer));
    LocalBuilder l_array = gen.DeclareLocal(typeof(Array));
    LocalBuilder l_icount = gen.DeclareLocal(typeof(int));

    gen.Emit(OpCodes.Ldarg_0);
    // Castclass throws InvalidCastException at run time if the delegate for one type is given an
    // object of another.
    gen.Emit(OpCodes.Castclass, this.GetType());
    gen.Emit(OpCodes.Stloc_0);
}
/// <summary>
/// For every field that names a size field, emits code that stores the field's current array length
/// into that size field. This runs before any field is written, so the size field's written value
/// always matches the array that follows.
/// </summary>
protected void _emit_SetFieldSizes(ILGenerator gen, FieldInfo[] fields)
{
    for (int i = 0; i < fields.Length; i++)
    {
        FieldInfo field = fields[i];
        int array_size = -1;
        FieldInfo size_field = this._get_SerializeAttribute_Size(field, out array_size);

        if (size_field != null)
        {
            if (field.FieldType == typeof(string))
            {
            }
            else
            {
                // The first load is the stfld target. The second load, with ldfld, ldlen and
                // conv.i4, yields the array length as an int. A null array makes ldlen throw
                // NullReferenceException.
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, field);
                gen.Emit(OpCodes.Ldlen);
                gen.Emit(OpCodes.Conv_I4);
            }

            // Narrows the int length to the size field's type with unchecked IL conversions. For
            // example, 70000 elements stored into a ushort size field keep only the low 16 bits,
            // which gives 4464.
            if (size_field.FieldType == typeof(byte))
                gen.Emit(OpCodes.Conv_U1);
            else if (size_field.FieldType == typeof(short))
                gen.Emit(OpCodes.Conv_I2);
            else if (size_field.FieldType == typeof(ushort))
                gen.Emit(OpCodes.Conv_U2);
            else if (size_field.FieldType == typeof(uint))
                gen.Emit(OpCodes.Conv_U4);
            else if (size_field.FieldType == typeof(int))
            {
            }
            else if (size_field.FieldType == typeof(long))
                gen.Emit(OpCodes.Conv_I8);
            else if (size_field.FieldType == typeof(ulong))
                gen.Emit(OpCodes.Conv_U8);
            else
                throw new InvalidCastException("Type <" + size_field.FieldType.ToString()
                                + "> is not supported as a size field.");

            // The conversion for the size field's type is emitted before this store. Unsupported
            // size field types throw earlier, at generation time rather than at serialization
            // time.
            gen.Emit(OpCodes.Stfld, size_field);
        }

    }
}
/// <summary>
/// Emits the read for one field. It tries the routine table first, then a nested TypeSerializer,
/// then an array of them, and throws ArgumentException for anything else.
/// </summary>
protected void _emit_ReadField(ILGenerator gen, FieldInfo field,
                                METHOD_TYPES method_type)
{
    object read_fn = _get_SerializeAttribute_ReadFn(field);
    // For Type keys, ToString gives the full type name, so only a string read_func can match
    // "IGNORE". Skipped fields consume no bytes and keep their current value.
    if (read_fn.ToString() == "IGNORE")
    {
        return;
    }
    // Built in Data Types
    MethodInfo method_info = null;
    // The table is chosen per operation, so the same key can map to different helpers for
    // ReadStream and ReadStreamMSB.
    switch (method_type)
    {
        case METHOD_TYPES.ReadStream:
            method_info = (MethodInfo)serialize_methods.ReadMethods[read_fn];
            break;
        case METHOD_TYPES.ReadStreamMSB:
            method_info = (MethodInfo)serialize_methods_msb.ReadMethods[read_fn];
            break;
    }

    if (method_info != null)
    {
        // Stack becomes target, reader (plus length), so an instance reader is invoked on the
        // reader and the result lands on top for the final stfld into the target.
        gen.Emit(OpCodes.Ldarg_0);		// Target Object
        gen.Emit(OpCodes.Ldarg_1);		// Read Stream
        // BinaryReader instance methods report zero parameters and single-argument helpers report
        // one, so only (reader, len) helpers receive a length.
        if (method_info.GetParameters().Length > 1)
        {
            int array_size = -1;
            FieldInfo size_field = this._get_SerializeAttribute_Size(field, out array_size);
            // A constant array_size is baked into the IL. A size field is read from the object at
            // run time, so it must already have been read, which means it must be ordered earlier.
            if (size_field == null)
                gen.Emit(OpCodes.Ldc_I4, array_size);
            else
            {
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, size_field);
            }
        }
        // Stores the routine's result into the field. For arrays this replaces any existing array
        // rather than filling it.
        gen.EmitCall(OpCodes.Call, method_info, null);
        gen.Emit(OpCodes.Stfld, field);
        return;
    }
    else if (field.FieldType.BaseType == typeof(TypeSerializer))
    {
        // Matches only types whose direct base is TypeSerializer. The field type needs a public
        // parameterless constructor, because a new instance is always created and assigned before
        // it reads itself.
        gen.Emit(OpCodes.Ldloc_0);
        ConstructorInfo cons_info = field.FieldType.GetConstructor(Type.EmptyTypes);
        // Looked up by the operation's name, so the nested object uses the same byte order.
        // Callvirt lets a nested override of ReadStream run.
        MethodInfo meth_info = field.FieldType.GetMethod(method_type.ToString());
        gen.Emit(OpCodes.Newobj, cons_info);
        gen.Emit(OpCodes.Stfld, field);
        gen.Emit(OpCodes.Ldloc_0);		// Target Object
        gen.Emit(OpCodes.Ldfld, field);		// Target Object
        gen.Emit(OpCodes.Ldarg_1);		// Read Stream
        gen.Emit(OpCodes.Callvirt, meth_info);
        return;
    }
    else if (field.FieldType.IsArray)
    {
        // Only arrays whose element type derives directly from TypeSerializer are handled here.
        // Other array types must be in the routine table.
        Type element_type = field.FieldType.GetElementType();
        if (element_type.BaseType == typeof(TypeSerializer))
        {
            int array_size = -1;
            FieldInfo size_field = this._get_SerializeAttribute_Size(field, out array_size);
            // Pushed first as the stfld target. The count follows, and newarr consumes it. For
            // example, a size field holding 3 yields a three-element array.
            gen.Emit(OpCodes.Ldloc_0);
            if (size_field == null)
                gen.Emit(OpCodes.Ldc_I4, array_size);
            else
            {
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, size_field);
            }
            // The new array is kept in slot 4 for the loop's stelem and also assigned to the
            // field.
            gen.Emit(OpCodes.Newarr, element_type);
            gen.Emit(OpCodes.Stloc_S, 4);

            // Attach new array to field
            gen.Emit(OpCodes.Ldloc_S, 4);
            gen.Emit(OpCodes.Stfld, field);

            // Loop over and create new objects
            if (size_field == null)
            {
                // The loop count is reloaded into slot 5 from the same source used for the array
                // size.
                gen.Emit(OpCodes.Ldc_I4, array_size);
                gen.Emit(OpCodes.Stloc_S, 5);
            }
            else
            {
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, size_field);
                gen.Emit(OpCodes.Stloc_S, 5);
            }
            // Fills every slot with a freshly constructed element that reads itself from the
            // stream in index order.
            _emit_ForLoop_TypeSerializer_Load(gen, array_size, element_type, method_type);
        }
        else
            throw new ArgumentException("Data Type '" + read_fn + "' is an Invalid Type: " + method_info + ", "
                + field.FieldType.ToString() + ", " + field.Name + ".");
    }
    else
        throw new ArgumentException("Data Type '" + read_fn + "' is an Invalid Type: " + method_info + ", "
                                    + field.FieldType.ToString() + ", " + field.Name + ".");
}
/// <summary>
/// Emits the write for one field, using the same order of lookups as _emit_ReadField so that the
/// byte layouts match.
/// </summary>
protected void _emit_WriteField(ILGenerator gen, FieldInfo field,
                                METHOD_TYPES method_type)
{
    object write_fn = _get_SerializeAttribute_WriteFn(field);
    if (write_fn.ToString() == "IGNORE")
    {
        return;
    }
    // Built in Data Types
    MethodInfo method_info = null;
    switch (method_type)
    {
        case METHOD_TYPES.WriteStream:
            method_info = (MethodInfo)serialize_methods.WriteMethods[write_fn];
            break;
        case METHOD_TYPES.WriteStreamMSB:
            method_info = (MethodInfo)serialize_methods_msb.WriteMethods[write_fn];
            break;
    }

    if (method_info != null)
    {
        // Writer first, then the value. This order fits both a BinaryWriter instance Write(value)
        // and static (writer, value) helpers.
        gen.Emit(OpCodes.Ldarg_1);		// Write Stream
        gen.Emit(OpCodes.Ldloc_0);		// Target Object
        gen.Emit(OpCodes.Ldfld, field);
        // Only a routine with more than two parameters receives a length. Every entry that init
        // adds takes at most two, so none of them gets one.
        if (method_info.GetParameters().Length > 2)
        {
            int array_size = -1;
            FieldInfo size_field = this._get_SerializeAttribute_Size(field, out array_size);
            if (size_field == null)
                gen.Emit(OpCodes.Ldc_I4, array_size);
            else
            {
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, size_field);
            }

        }
        gen.EmitCall(OpCodes.Call, method_info, null);
        return;
    }
    else if (field.FieldType.BaseType == typeof(TypeSerializer))
    {
        // Resolves the nested type's public WriteStream or WriteStreamMSB by name. Callvirt lets a
        // subclass override run, and a null field makes the call throw.
        MethodInfo meth_info = field.FieldType.GetMethod(method_type.ToString());
        gen.Emit(OpCodes.Ldloc_0);		// Target Object
        gen.Emit(OpCodes.Ldfld, field);		// Target Object
        gen.Emit(OpCodes.Ldarg_1);		// Write Stream
        gen.Emit(OpCodes.Callvirt, meth_info);
        return;
    }
    else if (field.FieldType.IsArray)
    {
        Type element_type = field.FieldType.GetElementType();

        if (element_type.BaseType == typeof(TypeSerializer))
        {
            int array_size = -1;
            FieldInfo size_field = this._get_SerializeAttribute_Size(field, out array_size);
            // Slot 4 holds the array being written. Slot 5 holds the count, taken from the
            // constant array_size or from the size field that _emit_SetFieldSizes has already
            // refreshed.
            gen.Emit(OpCodes.Ldloc_0);
            gen.Emit(OpCodes.Ldfld, field);
            gen.Emit(OpCodes.Stloc_S, 4);
            if (size_field == null)
            {
                gen.Emit(OpCodes.Ldc_I4, array_size);
                gen.Emit(OpCodes.Stloc_S, 5);
            }
            else
            {
                gen.Emit(OpCodes.Ldloc_0);
                gen.Emit(OpCodes.Ldfld, size_field);
                gen.Emit(OpCodes.Stloc_S, 5);
            }
            // With a constant array_size the loop runs exactly that many times, whatever the
            // array's actual length.
            _emit_ForLoop_TypeSerializer_Write(gen, array_size, element_type, method_type);
        }
    }
}
protected void _emit_Return(ILGenerator gen)
{
    gen.Emit(OpCodes.Ret);
}
#region Loop Contructs
/// <summary>
/// Emits a counted loop over slots 1, 4 and 5, setting index i to each value from 0 up to but not
/// including the count, creating an element, reading it and storing it at i. It jumps straight to
/// the test, so a count of zero or less runs no iterations.
/// </summary>
protected void _emit_ForLoop_TypeSerializer_Load(
                        ILGenerator gen, int count, Type obj_type,
                        METHOD_TYPES method_type)
{
    // So Init.
    Label init_label = gen.DefineLabel();
    Label loop_label = gen.DefineLabel();
    // Resets the index for this field. Slots are shared, so every array field starts its own loop
    // from zero.
    gen.Emit(OpCodes.Ldc_I4_0);
    gen.Emit(OpCodes.Stloc_1);
    gen.Emit(OpCodes.Br_S, init_label);

    //Loop Body
    gen.MarkLabel(loop_label);

    // Leaves the freshly read element in slot 3.
    _emit_TypeSerializer_Load(gen, obj_type, method_type);
    gen.Emit(OpCodes.Ldloc_S, 4);		// Array
    gen.Emit(OpCodes.Ldloc_1);		// Index
    gen.Emit(OpCodes.Ldloc_3);		// New Object
    // Stores slot 3 into array[i]. The element type check is done by stelem.ref at run time.
    gen.Emit(OpCodes.Stelem_Ref);

    gen.Emit(OpCodes.Ldloc_1);
    gen.Emit(OpCodes.Ldc_I4_1);
    gen.Emit(OpCodes.Add);
    gen.Emit(OpCodes.Stloc_1);

    // Loop Initialization
    gen.MarkLabel(init_label);
    // Computes index < count into slot 2 and branches back while it is true. For a count of 2 the
    // body runs for indexes 0 and 1.
    gen.Emit(OpCodes.Ldloc_1);
    gen.Emit(OpCodes.Ldloc_S, 5); //array size
    gen.Emit(OpCodes.Clt);
    gen.Emit(OpCodes.Stloc_2);
    gen.Emit(OpCodes.Ldloc_2);
    gen.Emit(OpCodes.Brtrue_S, loop_label);
}
/// <summary>
/// Mirrors the read loop: for each index below the count it loads array[i] into slot 3 and calls
/// the element's write method with the writer.
/// </summary>
protected void _emit_ForLoop_TypeSerializer_Write(ILGenerator gen, int count, Type obj_type,
                                                    METHOD_TYPES method_type)
{
    // So Init.
    Label init_label = gen.DefineLabel();
    Label loop_label = gen.DefineLabel();
    gen.Emit(OpCodes.Ldc_I4_0);
    gen.Emit(OpCodes.Stloc_1);
    gen.Emit(OpCodes.Br_S, init_label);

    //Loop Body
    gen.MarkLabel(loop_label);
    // Looked up once, at emission time, on the declared element type. Callvirt still dispatches to
    // overrides at run time.
    MethodInfo meth_info = obj_type.GetMethod(method_type.ToString());
    gen.Emit(OpCodes.Ldloc_S, 4);		// Array
    gen.Emit(OpCodes.Ldloc_1);		// Index
    // If the count exceeds the array's length, ldelem.ref throws IndexOutOfRangeException.
    gen.Emit(OpCodes.Ldelem_Ref);
    gen.Emit(OpCodes.Stloc_3);

    gen.Emit(OpCodes.Ldloc_3);		// Target Object
    gen.Emit(OpCodes.Ldarg_1);		// Write Stream
    gen.Emit(OpCodes.Callvirt, meth_info);

    gen.Emit(OpCodes.Ldloc_1);
    gen.Emit(OpCodes.Ldc_I4_1);
    gen.Emit(OpCodes.Add);
    gen.Emit(OpCodes.Stloc_1);

    // Loop Initialization
    gen.MarkLabel(init_label);
    gen.Emit(OpCodes.Ldloc_1);
    gen.Emit(OpCodes.Ldloc_S, 5);
    gen.Emit(OpCodes.Clt);
    gen.Emit(OpCodes.Stloc_2);
    gen.Emit(OpCodes.Ldloc_2);
    gen.Emit(OpCodes.Brtrue_S, loop_label);
}
#endregion
/// <summary>
/// Constructs one element through its public parameterless constructor, stores it in slot 3, then
/// has it read itself with the current reader argument.
/// </summary>
protected void _emit_TypeSerializer_Load(ILGenerator gen, Type obj_type,
                                    METHOD_TYPES method_type)
{
    ConstructorInfo cons_info = obj_type.GetConstructor(Type.EmptyTypes);
    MethodInfo meth_info = obj_type.GetMethod(method_type.ToString());

    gen.Emit(OpCodes.Newobj, cons_info);
    gen.Emit(OpCodes.Stloc_3);

    gen.Emit(OpCodes.Ldloc_3);
    gen.Emit(OpCodes.Ldarg_1);
    gen.Emit(OpCodes.Callvirt, meth_info);
}

#endregion

#region Attribute Methods
/// <summary>
/// Returns a copy sorted by SerializeAttribute.order, with ties kept in the order GetFields
/// returned them.
/// </summary>
protected FieldInfo[] _sort_Fields_BySerializeAttribute(FieldInfo[] fields)
{
    FieldInfo[] s_fields = (FieldInfo[])fields.Clone();
    int[] order = new int[s_fields.Length];
    for (int i = 0; i < s_fields.Length; i++)
    {
        s_fields[i] = fields[i];
        order[i] = _get_SerializeAttribute_Order(fields[i]);
    }
    // Each key is order * n + index. Since index < n, order always dominates and index breaks
    // ties. For n = 3 with orders -1, 2 and 0, the keys are -3, 7 and 2, giving positions 0, 2, 1.
    long[] keys = new long[order.Length];
    for (int i = 0; i < order.Length; i++)
        keys[i] = (long)order[i] * order.Length + i;
    // Sorts the fields in step with their keys.
    Array.Sort(keys, s_fields);
    return s_fields;
}
/// <summary>
/// Returns read_func when it is set, otherwise the field's Type. Either value is then used directly
/// as a ReadMethods key.
/// </summary>
protected object _get_SerializeAttribute_ReadFn(FieldInfo field)
{
    SerializeAttribute[] sa_arr = (SerializeAttribute[])
                    field.GetCustomAttributes(typeof(SerializeAttribute), false);
    object type = field.FieldType;
    if (sa_arr.Length > 0 && sa_arr[0].read_func != null)
        type = sa_arr[0].read_func;
    return type;
}
/// <summary>
/// Same rule for writing: write_func wins, and otherwise the field's Type is the WriteMethods key.
/// </summary>
protected object _get_SerializeAttribute_WriteFn(FieldInfo field)
{
    SerializeAttribute[] sa_arr = (SerializeAttribute[])
                    field.GetCustomAttributes(typeof(SerializeAttribute), false);
    object type = field.FieldType;
    if (sa_arr.Length > 0 && sa_arr[0].write_func != null)
        type = sa_arr[0].write_func;
    return type;
}
/// <summary>
/// Returns -1 both for a missing attribute and for an attribute left at its default.
/// </summary>
protected int _get_SerializeAttribute_Order(FieldInfo field)
{
    SerializeAttribute[] sa_arr = (SerializeAttribute[])
                    field.GetCustomAttributes(typeof(SerializeAttribute), false);
    int order = -1;
    if (sa_arr.Length > 0 && sa_arr[0].order != -1)
        order = sa_arr[0].order;
    return order;
}
/// <summary>
/// Used as the FindAll predicate, so a field needs the attribute and serialize set to true to be
/// kept.
/// </summary>
protected bool _get_SerializeAttribute_Serialize(FieldInfo field)
{
    SerializeAttribute[] sa_arr = (SerializeAttribute[])
                    field.GetCustomAttributes(typeof(SerializeAttribute), false);
    return sa_arr.Length > 0 && sa_arr[0].serialize;
}
/// <summary>
/// Returns the size field when one is named, with s_size left at -1. Otherwise it returns null and
/// hands back array_size through s_size. With no attribute it returns null and -1.
/// </summary>
protected FieldInfo _get_SerializeAttribute_Size(FieldInfo field, out int s_size)
{
    SerializeAttribute[] sa_arr = (SerializeAttribute[])
                    field.GetCustomAttributes(typeof(SerializeAttribute), false);
    FieldInfo info = null;
    s_size = -1;
    if (sa_arr.Length == 0)
        return null;
    if (sa_arr[0].size_field != null)
    {
        Type t1 = this.GetType();
        // GetField with only a name finds public members on the runtime type. A misspelled name
        // returns null, so callers fall back to the constant path with s_size still -1.
        info = t1.GetField(sa_arr[0].size_field);
    }
    else
    {
        info = null;
        s_size = sa_arr[0].array_size;
    }
    return info;
}
/// <summary>
/// A pre-allocation guard for the array readers. It does nothing for len of zero or less, or for
/// streams that cannot seek.
/// </summary>
private static void _check_ElementCount(BinaryReader reader, int len, int element_size)
{
    Stream stream = reader.BaseStream;
    // The long cast keeps the product from overflowing int. For example, 1000 ints need 4000
    // bytes, so with 100 bytes left it throws EndOfStreamException before anything is allocated.
    if (len > 0 && stream.CanSeek
        && (long)len * element_size > stream.Length - stream.Position)
        throw new EndOfStreamException();
}

#endregion
}
}
