using System;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Conversions between a radio's 32-bit counts of time slices, kept in two registers, and
    /// time spans.
    /// </summary>
    public static class MultihopUtilities
    {
        /// <summary>
        /// The high and low words form a count of slices; a missing word counts as 0.
        /// </summary>
        public static TimeSpan MH32BitFieldToTimeSpan(ushort? highWord, ushort? lowWord, DX80MultiHopRadio.TimeSlice slice)
        {
            long slices = ((long)(highWord ?? 0) << 16) | (lowWord ?? 0);
            return TimeSpan.FromMilliseconds(slices * (int)slice);
        }

        /// <summary>
        /// Splits a time span into the high and low words of its count of whole slices, rounded
        /// down. A negative span, or one past 32 bits of slices, keeps the previous words.
        /// </summary>
        public static void TimeSpanToUshorts(TimeSpan value, DX80MultiHopRadio.TimeSlice slice, ushort? previousHighWord, ushort? previousLowWord, out ushort? highWord, out ushort? lowWord)
        {
            double slices = Math.Floor(value.TotalMilliseconds / (int)slice);
            if (slices < 0 || slices > uint.MaxValue)
            {
                highWord = previousHighWord;
                lowWord = previousLowWord;
                return;
            }
            uint count = (uint)slices;
            highWord = (ushort)(count >> 16);
            lowWord = (ushort)(count & 0xFFFF);
        }
    }
}
