namespace AIOTV2.Classes.Helper.Command
{
    /// <summary>
    /// Names used by the command jobs for their log entries; LoggingUtil takes them as plain
    /// strings.
    /// </summary>
    public static class ELogInfoType
    {
        public const string Step = "Step";
        public const string RawRequest = "RawRequest";
    }

    public static class EValueType
    {
        public const string Started = "Started";
        public const string Completed = "Completed";
    }

    public static class ELogLevelType
    {
        public const string Error = "Error";
    }

    public static class CONSTANT
    {
        public const string NAK = "\u0015";
    }
}
