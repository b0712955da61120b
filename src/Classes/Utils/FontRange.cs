namespace AIOTV2.Classes.Utils
{
    /// <summary>
    /// Half-open range [First, End). End is stored as uint so first + count can reach 65536: first
    /// 0xFFF0 with count 0x10 gives End 65536 and Last 0xFFFF.
    /// </summary>
    public class FontRange
    {
        private ushort first;

        private uint end;

        // first is inclusive
        // Count is the number of codepoints in the range
        // (last + 1) == (first + count)
        public FontRange(ushort first, ushort count)
        {
            this.first = first;
            this.end = (uint)first + count;
        }

        public ushort Count
        {
            get
            {
                return (ushort)(end - first);
            }
        }

        // Exclusive end of the range, for example:
        //       for (uint cp = range.First; cp < range.End; cp++)
        public uint End
        {
            get
            {
                return end;
            }
        }

        public ushort First
        {
            get
            {
                return first;
            }
        }

        public ushort Last
        {
            get
            {
                // Only meaningful when Count > 0. For an empty range, first 5 gives Last 4, and
                // first 0 wraps to 65535.
                return (ushort)(end - 1u);
            }
        }

        public bool Contains(ushort codePoint)
        {
            // Always false when Count is 0.
            return codePoint >= first && codePoint < end;
        }
    }
}
