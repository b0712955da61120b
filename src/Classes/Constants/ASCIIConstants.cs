namespace AIOTV2.Classes.Constants
{
    /// <summary>
    /// Control characters by their ASCII names; the values are fixed by ASCII.
    /// </summary>
    public static class ASCIIConstants
    {
        public const char STX = '\u0002';
        public const char ETX = '\u0003';
        public const char DC2 = '\u0012';
    }
}
