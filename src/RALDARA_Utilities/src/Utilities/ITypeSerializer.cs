using System.IO;

namespace RALDARA.Utilities
{
    /// <summary>
    /// General interface for serializing and deserializing objects to file/memory stream
    /// </summary>
    public interface ITypeSerializer
    {
        /// <summary>
        /// Write an instance of this type, and all variables that belong to the type, to a stream.  Subclasses often include specializations
        /// of this method.
        /// </summary>
        /// <param name="bw">Binary writer to which to write the type</param>
        void WriteStream(BinaryWriter bw);

        /// <summary>
        /// Write an instance of this type, and all variables that belong to the type, to a stream.  Subclasses often include specializations
        /// of this method.
        /// </summary>
        /// <param name="bw">Binary writer to which to write the type (MSB version)</param>
        void WriteStreamMSB(BinaryWriter bw);

        /// <summary>
        /// Read an instance of this type, and all variables that belong to the type, from a stream.  Subclasses often include specializations
        /// of this method.
        /// </summary>
        /// <param name="br">Binary reader object from which to read the type</param>
        void ReadStream(BinaryReader br);

        /// <summary>
        /// Read an instance of this type, and all variables that belong to the type, from a stream.  Subclasses often include specializations
        /// of this method.
        /// </summary>
        /// <param name="br">Binary reader object from which to read the type (MSB version)</param>
        void ReadStreamMSB(BinaryReader br);
    }
}
