namespace RALDARA.Utilities.IO
{
    /// <summary>
    /// Class to enforce a record of this library and when a dll was created
    /// </summary>
    public static class BuildInfo
    {
        // Username
        public const string USERNAME = "Build User";
        // System name
        public const string COMPUTERNAME = "BUILDHOST";
        // Build date and time
        public const string BUILDDATE = "2011/04/01 12:44";
    }
}
