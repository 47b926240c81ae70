/*
 * Mode and state values for DirectoryInterface's mode and state properties.
 */
namespace RALDARA.Utilities.IO
{
    public enum DI_MODE
    {
        UNKNOWN = 0,
        READ = 10,
        CREATE = 20
    }
    public enum DI_STATE
    {
        UNKNOWN = 0,
        OPEN = 10,
        CLOSED = 20
    }
}
