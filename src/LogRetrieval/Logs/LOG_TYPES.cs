namespace RALDARA.LogRetrieval.Logs
{
    /// <summary>
    /// The logs of a device.  The real logs are numbered 10..99 (their settings are read by name
    /// for that range); UNKNOWN stands for all logs, MASTER for the program's own entry.
    /// </summary>
    public enum LOG_TYPES
    {
        UNKNOWN = 0,
        INTERVAL_1 = 10,
        INTERVAL_2 = 11,
        INTERVAL_3 = 12,
        INTERVAL_4 = 13,
        INTERVAL_5 = 14,
        INTERVAL_6 = 15,
        INTERVAL_7 = 16,
        INTERVAL_8 = 17,
        INTERVAL_9 = 18,
        INTERVAL_10 = 19,
        EVENT_TRIGGERED = 20,
        LIMIT_LOG = 21,
        DIGITAL_INPUT = 22,
        DIGITAL_OUTPUT = 23,
        FLICKER = 24,
        SYSTEM_EVENT = 25,
        WAVEFORM = 26,
        PQ_LOG = 27,
        TRANSIENT = 28,
        EN50160 = 29,
        CUSTOM_1 = 30,
        CUSTOM_2 = 31,
        CUSTOM_3 = 32,
        CUSTOM_4 = 33,
        CUSTOM_5 = 34,
        CUSTOM_6 = 35,
        MASTER = 100
    }
}
