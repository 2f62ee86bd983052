/*
 * Converts wall-clock times to and from UTC, delegating to MoscowTime while UseMoscow is set and
 * otherwise shifting by FixedOffset, which starts at three hours.
 */
using System;

namespace SoulFormula.Core
{
    public sealed class Clock
    {
        public bool UseMoscow = true;
        public TimeSpan FixedOffset = TimeSpan.FromHours(3);

        public DateTime ToUtc(DateTime local)
        {
            if (UseMoscow)
                return MoscowTime.ToUtc(local);
            // With a three-hour offset, local 12:00 becomes 09:00 marked Utc; the Kind of the
            // input is not consulted.
            return DateTime.SpecifyKind(local - FixedOffset, DateTimeKind.Utc);
        }

        public DateTime FromUtc(DateTime utc)
        {
            if (UseMoscow)
                return MoscowTime.FromUtc(utc);
            return DateTime.SpecifyKind(utc + FixedOffset, DateTimeKind.Unspecified);
        }

        public TimeSpan OffsetAt(DateTime utc)
        {
            if (!UseMoscow)
                return FixedOffset;
            return MoscowTime.OffsetAtUtc(utc);
        }
    }
}
