/*
 * Open-mode and state values for FileInterface, plus a choice between returning error codes and
 * throwing.
 */
namespace RALDARA.Utilities.IO
{
    public enum FI_OPEN_MODE
    {
        UNKNOWN = 0,
        /// <summary>
        /// NONE shares the value 0 with UNKNOWN, so the two compare equal.
        /// </summary>
        NONE = 0,
        READ_ONLY = 10,
        WRITE_ONLY = 20,
        EDIT = 21,
        APPEND = 30
    }
    public enum FI_STATE
    {
        UNKNOWN = 0,
        OPEN = 10,
        CLOSED = 20
    }
    public enum FUNCTION_EXCEPTION_MODE 
    {
        RETURN_ERROR_CODE = 0,
        THROW_EXCEPTION = 1
    }
}
