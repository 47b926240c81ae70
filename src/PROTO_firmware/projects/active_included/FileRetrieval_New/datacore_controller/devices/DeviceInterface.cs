namespace RALDARA.LogRetrieval
{
    /// <summary>
    /// A device the logs are retrieved from.
    /// </summary>
    public interface DeviceInterface
    {
    }
}
