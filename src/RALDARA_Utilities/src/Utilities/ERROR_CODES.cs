namespace RALDARA.Utilities
{
    /// <summary>
    /// Return codes are split by sign. Every error is negative, UNDEFINED is zero, and success or
    /// status values are positive, so one less-than-zero test separates failures from the rest.
    /// Errors sit in blocks by area, and each block counts down from a base such as -4000 or -9000.
    /// Every value is explicit, so moving a member keeps its number, while a repeated number would
    /// make two names aliases of one value.
    /// </summary>
    public enum ERROR_CODES {
        /// <summary>
        /// Device codes use the most negative block. The base -13000 is the general device error
        /// and -13001 is the more specific case.
        /// </summary>
        EXTERNAL_DEVICE_STATE_INVALID           =   -13001,     // Invalid external device state
        EXTERNAL_DEVICE_STATE_ERROR             =   -13000,     // State error from the external device

        ASYNC_LOST                              =   -12001,     // Asynchronous event may have been missed

        SECURITY_INVALID_CALL                   =   -11001,     // A critical security function returned an error
        SECURITY_NOT_ALLOWED                    =   -11000,     // The requested operation is not allowed

        VALUE_ROLLOVER                          =   -10005,     // Integer rolled past maximum to minimum (or vice versa)

        PARSE_CORRUPTED                         =   -9005,      // Parsing returned successfully, but object structure is corrupted
        PARSE_EXPORT_FAILED                     =   -9004,      // Failed to export all data items
        PARSE_IMPORT_FAILED                     =   -9003,      // Failed to import all data items
        PARSE_LOAD_FAILED                       =   -9002,      // Parser was unable to open and prepare the input stream
        PARSE_INVALID_STATE                     =   -9001,      // Parser state is invalid, needs to be at the stream or tag level
        PARSE_INVALID_TOKEN                     =   -9000,      // Format error somewhere in the ECML, or mismatched tags

        INTERNAL_OBJECT_INVALID                 =   -8002,      // Method called on an internal object that is invalid (not initialized)
        INTERNAL_OBJECT_NOT_NULL                =   -8001,      // Object should be NULL prior to calling this method
        INTERNAL_OBJECT_NULL                    =   -8000,      // Internal object not yet created

        PLUGIN_INVALID_TYPE                     =   -7101,      // Data type of the value parameter does not match the type used by the plugin
        PLUGIN_UNKNOWN                          =   -7100,      // Plugin returned an unknown error (check plugin logs for more info)

        CREATE_OBJECT_FAILED                    =   -7000,      // An exception occurred trying to create the target object
        
        COMMAND_NOT_SUPPORTED                   =   -6005,      // Command may be valid, but is not yet supported by implementation 
        COMMAND_BUSY                            =   -6004,      // Command (often asynchronous) has already been sent or started, try again later   
        COMMAND_TIMED_OUT                       =   -6003,      // Timed out waiting for a response after the request was sent
        COMMAND_REJECTED                        =   -6002,      // Request was sent, but the resource rejected the command
        COMMAND_FAILED                          =   -6001,      // Resource could not perform the requested operation (generic error)
        COMMAND_UNKNOWN                         =   -6000,      // Command not known by the device (type not recognized)

        PARAMETER_NOT_DEFINED                   =   -5004,      // Optional parameter that was queried is not defined (or empty/NULL)
        PARAMETER_INVALID_TYPE                  =   -5003,      // Invalid parameter type
        PARAMETER_OUT_OF_RANGE                  =   -5002,      // Parameter is outside the acceptable range
        PARAMETER_NULL                          =   -5001,      // Parameter is null when it should have a value
        NULL_OBJECT                             =   -5000,      // NULL object where one was expected (invalid member?)

        /// <summary>
        /// Communication codes use -41xx inside the -4xxx range of the connection codes, so a range
        /// test from -4999 to -4000 catches both groups.
        /// </summary>
        COMMUNICATION_TIMEOUT                   =   -4103,      // Timed out waiting for response back from the server
        COMMUNICATION_READ_FAILED               =   -4102,      // Request was sent, but the resource rejected it before the read completed (generic error) 
        COMMUNICATION_WRITE_FAILED              =   -4101,      // Send failed for some reason

        CONNECTION_LOGIN_FAILED                 =   -4007,      // Client or server failed to login (due to invalid username or password)
        CONNECTION_INVALID                      =   -4006,      // Connection specified is invalid
        CONNECTION_ALREADY_CONNECTED            =   -4005,      // A connection to the specified resource already exists
        CONNECTION_TIMEOUT                      =   -4004,      // Timed out waiting for the server to respond
        CONNECTION_TERMINATED                   =   -4003,      // Connection was terminated or interrupted
        CONNECTION_REJECTED                     =   -4002,      // Connection rejected by the server
        CONNECTION_FAILED                       =   -4001,      // Failed to establish connection
        CONNECTION_NOT_KNOWN                    =   -4000,      // Connection to client unknown (client not connected as requested)

        TOO_MANY_ITEMS                          =   -3005,      // Operation would have created more than the maximum number of allowed items
        INVALID_STRUCTURE                       =   -3004,      // Invalid (probably embedded) data structure
        MISSING_VALUE                           =   -3003,      // Data value was not present when it should have been (e.g., EIGDSP reading a NaN/Blank in a file)
        KEY_NOT_FOUND                           =   -3002,      // No entry by the specified key exists in the registry
        DUPLICATE_ENTRY                         =   -3001,      // Adding value to a structure that already exists causes a duplicate item
        INVALID_PROCESSING_STATE                =   -3000,      // Processor state prevents process from completing (e.g., trying to disarm when not armed)

        INVALID_TYPE                            =   -2006,      // The item supplied is not the correct type
        INVALID_TIME                            =   -2005,      // Invalid time
        INVALID_CALL                            =   -2004,      // This method is invalid from this object
        INVALID_SIZE                            =   -2003,      // Structure sizes do not match up
        INVALID_PARAMETER                       =   -2002,      // A parameter was invalid
        INVALID_TAG                             =   -2001,      // Non-Blank-but-empty tag found or tag is improperly formatted
        INVALID_VALUE                           =   -2000,      // The value given (or illegal character found) was not acceptable

        UNABLE_TO_CREATE_PATH                   =   -1006,      // Could not create folders for the specified path/directory
        PATH_NOT_FOUND                          =   -1005,      // The path (including filename) could not be found or is invalid
        FILE_NOT_FOUND                          =   -1004,      // The specified file could not be not be found (may also have path error)
        INVALID_FILESIZE                        =   -1003,      // Can't resize the file (go past the end of stream, etc).
        UNABLE_TO_WRITE_FILE                    =   -1002,      // Could not write to the file (bad??? read-only file???)
        UNABLE_TO_READ_FILE                     =   -1001,      // Could not read from the file
        UNABLE_TO_OPEN_FILE                     =   -1000,      // Could not open the file (read-only???  Missing security to modify???  Open/Locked???)
        
        NOT_SUPPORTED                           =    -108,      // Method or functionality not supported by this version
        GENERAL_EXCEPTION                       =    -107,      // General exception has occurred
        NOT_FOUND                               =    -106,      // File, Resource, etc, not found
        INCOMPLETE                              =    -105,      // Operation is incomplete (maybe only partial data was transmitted)
        NOT_READY                               =    -104,      // Resource is not ready, try again
        CANCELED                                =    -103,      // Operation was canceled
        ABORTED                                 =    -102,      // Operation was aborted by user
        TIMEOUT                                 =    -101,      // Operation timed out while trying to complete the task

        /// <summary>
        /// FAILED is the generic failure at -100, and the codes from -101 to -108 above it are more
        /// specific general outcomes.
        /// </summary>
        FAILED                                  =    -100,      // Operation failed

        /// <summary>
        /// DEPRECATED is negative even though the code path may still work, so a sign test reports
        /// it as a failure.
        /// </summary>
        DEPRECATED                              =     -3,       // Deprecated code path taken in library. Code may work as expected, but opportunity for improvement

        /// <summary>
        /// ASYNC_INCOMPLETE is negative as well, so a sign test treats an operation still running
        /// in the background as a failure, not as a success.
        /// </summary>
        ASYNC_INCOMPLETE                        =     -2,       // Operation is on-going in the background (is not yet complete)

        INVISIBLE_ERROR                         =     -1,       // Used to cursor through an endless succession of error codes (on error when returning an error code = ERROR)
        /// <summary>
        /// Zero is the value of an unassigned ERROR_CODES field and of default(ERROR_CODES). A
        /// result that was never set therefore reads as UNDEFINED rather than SUCCESS, and counts
        /// as neither an error nor a success under the sign rule.
        /// </summary>
        UNDEFINED                               =     0,        // Startup default, compiler init value, stateless return code, unable to get valid status (forced comm loss)
        /// <summary>
        /// SUCCESS is 1, so a test against zero matches UNDEFINED, not SUCCESS.
        /// </summary>
        SUCCESS                                 =     1,        // Status normal, operation successful
        /// <summary>
        /// Both conditional results are positive, so CONDITIONAL_FALSE still means the call
        /// succeeded. Callers must compare against the exact value to read the answer.
        /// </summary>
        CONDITIONAL_TRUE                        =     2,        // Operation succeeded, and returned a conditional true (e.g., Exists() == TRUE)
        CONDITIONAL_FALSE                       =     3,        // Operation succeeded, and returned a conditional false (e.g., Beep w/error prior to Disarm)

        /// <summary>
        /// PARSE_DONE is a positive status rather than an error, even though it marks the end of
        /// parsing.
        /// </summary>
        PARSE_DONE                              =     100,      // A complete successful traversal of the object has taken place, resource has been fully parsed

        /// <summary>
        /// ITEM_ADDED is a positive status, so adding an item reports success through this value.
        /// </summary>
        ITEM_ADDED                              =     200       // A new item has been added
    }
}
