namespace RALDARA.LogRetrieval.Logs
{
    /// <summary>
    /// An item of a record: its size and its conversion from and to bytes.
    /// </summary>
    public interface ItemDescriptor
    {
        uint size { get; set; }
        byte[] ToArr(bool msb);
        void Parse(byte[] arr, int offset, bool reverse);
    }
}
