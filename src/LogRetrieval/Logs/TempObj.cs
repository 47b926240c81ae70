/*
 * Keeps one object in a shared temporary file by remembering its byte offset. Store writes the
 * object and Recover reads it back. The format field picks the encoding: SERIALIZED uses
 * BinaryFormatter, while BINARY_FUNC uses the ToArr and FromArr delegates with a fixed obj_size.
 * The file's stream is shared, so each call seeks before it reads or writes.
 */
namespace RALDARA.LogRetrieval.Logs
{
    using System.IO;    
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    public class TempObj
    {
        /// <summary>
        /// -1 marks an object that has never been stored; the first Store replaces it with the
        /// end-of-file position.
        /// </summary>
        private long _offset;
        private TempFileObj _file;
        public TEMPOBJ_FORMAT format;
        public FUNC_ToArr ToArr;
        public FUNC_FromArr FromArr;
        /// <summary>
        /// Byte count that Store writes and Recover reads in BINARY_FUNC format; the array from
        /// ToArr must hold at least this many bytes.
        /// </summary>
        public int obj_size;

        public TempObj(TempFileObj file)
        {
            this._offset = -1L;
            this._file = file;
        }

        public object Recover()
        {
            object obj = null;
            switch (this.format)
            {
                case TEMPOBJ_FORMAT.SERIALIZED:
                {
                    IFormatter formatter = new BinaryFormatter();
                    this._file.stream.Seek(this._offset, SeekOrigin.Begin);
                    obj = formatter.Deserialize(this._file.stream);
                    break;
                }
                case TEMPOBJ_FORMAT.BINARY_FUNC:
                    // With no FromArr set, Recover returns null.
                    if (this.FromArr != null)
                    {
                        byte[] arr = this._file.read(this._offset, this.obj_size);
                        obj = this.FromArr(arr, false);
                    }
                    break;
            }
            return obj;
        }

        public int Store(object obj)
        {
            // A serialized object's length can change, so each store appends it and moves the
            // offset. After its first store, a fixed-size BINARY_FUNC object overwrites its old
            // bytes in place.
            if (this._offset < 0L || this.format == TEMPOBJ_FORMAT.SERIALIZED)
            {
                this._file.stream.Seek(0L, SeekOrigin.End);
                this._offset = this._file.stream.Position;
            }
            else
            {
                this._file.stream.Seek(this._offset, SeekOrigin.Begin);
            }
            switch (this.format)
            {
                case TEMPOBJ_FORMAT.SERIALIZED:
                {
                    IFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(this._file.stream, obj);
                    break;
                }
                case TEMPOBJ_FORMAT.BINARY_FUNC:
                    if (this.ToArr != null)
                    {
                        byte[] buffer = this.ToArr();
                        this._file.stream.Write(buffer, 0, this.obj_size);
                        this._file.buffer_len = 0; // the read buffer may hold the bytes just overwritten
                    }
                    break;
            }
            return 1;
        }

        public enum TEMPOBJ_FORMAT
        {
            SERIALIZED,
            /// <summary>
            /// Store writes nothing and Recover returns null for a format other than these two
            /// values.
            /// </summary>
            BINARY_FUNC = 10
        }

        public delegate object FUNC_FromArr(byte[] arr, bool is_msb);

        public delegate int FUNC_GetSize();

        public delegate byte[] FUNC_ToArr();
    }
}
