using System;
using System.Collections.Generic;

namespace SoulFormula.Core
    {
    /// <summary>
    /// The offset of Moscow time from UTC, including daylight-saving changes,
    /// from a fixed table of historical changes.
    /// </summary>
    public static class MoscowTime
        {
        // Moscow mean time, in seconds east of UTC.
        const int Lmt = 9028;

        struct Change
            {
            public DateTime Utc;
            /// <summary>
            /// Offsets are in seconds, so the table can hold the non-whole-hour local mean time.
            /// </summary>
            public int Offset; // seconds east, valid from this instant
            public Change (DateTime utc, int offset) { Utc = utc; Offset = offset; }
            }

        /// <summary>
        /// Sorted by UTC in Build; OffsetAtUtc relies on that order to stop at the first later
        /// entry.
        /// </summary>
        static readonly List<Change> changes = Build ();

        /// <summary>
        /// Turns a wall clock reading under the offset in force before the change into the UTC
        /// instant of the change: 1930-06-21 00:00 at +7200 is 1930-06-20 22:00 UTC.
        /// </summary>
        static DateTime Wall (int y, int mo, int d, int h, int offset)
            {
            return new DateTime (y, mo, d, h, 0, 0, DateTimeKind.Utc)
                .AddSeconds (-offset);
            }

        static DateTime LastSunday (int y, int month)
            {
            // The result is Unspecified in kind; only its Day is used.
            var last = new DateTime (y, month, DateTime.DaysInMonth (y, month));
            while (last.DayOfWeek != DayOfWeek.Sunday)
                last = last.AddDays (-1);
            return last;
            }

        static List<Change> Build ()
            {
            var l = new List<Change> ();

            // Until 1924 Moscow worked on local time.
            l.Add (new Change (Wall (1924, 5, 2, 0, Lmt), 7200));
            l.Add (new Change (Wall (1930, 6, 21, 0, 7200), 10800));
            // 1981-1984: +4 from April 1 at 00:00, back to +3 on October 1 at 00:00.
            for (int y = 1981; y <= 1984; y++)
                {
                l.Add (new Change (Wall (y, 4, 1, 0, 10800), 14400));
                if (y <= 1983)
                    l.Add (new Change (Wall (y, 10, 1, 0, 14400), 10800));
                }
            // 1984: back to +3 on the last Sunday of September, at 02:00 standard time.
            l.Add (new Change (Wall (1984, 9, 30, 2, 10800), 10800));
            // 1985-2010: last Sunday of March 02:00 +4, back to +3 on the last Sunday of
            // September (until 1995) or October; 1991: +3 in spring, +2 in autumn;
            // from 1992-01-19 back to +3.
            for (int y = 1985; y <= 2010; y++)
                {
                if (y == 1991)
                    {
                    // Spring 1991 keeps +3 instead of moving to +4, and autumn drops to +2.
                    l.Add (new Change (Wall (1991, 3, 31, 2, 10800), 10800));
                    DateTime back = LastSunday (1991, 9);
                    l.Add (new Change (Wall (1991, 9, back.Day, 2, 7200), 7200));
                    continue;
                    }
                DateTime spring = LastSunday (y, 3);
                l.Add (new Change (Wall (y, 3, spring.Day, 2, 10800), 14400));
                DateTime fall = (y <= 1995 ? LastSunday (y, 9) : LastSunday (y, 10));
                l.Add (new Change (Wall (y, fall.Month, fall.Day, 2, 10800), 10800));
                }
            // Out of year order on purpose; the sort below puts it in place.
            l.Add (new Change (Wall (1992, 1, 19, 2, 7200), 10800));
            // 2011: +4 permanently; from 2014-10-26 +3 permanently.
            l.Add (new Change (Wall (2011, 3, 27, 2, 10800), 14400));
            l.Add (new Change (Wall (2014, 10, 26, 2, 14400), 10800));
            l.Sort ((a, b) => a.Utc.CompareTo (b.Utc));
            return l;
            }

        /// <summary>Offset of Moscow time from UTC at the given instant.</summary>
        public static TimeSpan OffsetAtUtc (DateTime utc)
            {
            int offset = Lmt; // before 1924 (Moscow mean time)
            foreach (Change c in changes)
                {
                if (utc < c.Utc)
                    break;
                offset = c.Offset;
                }
            return TimeSpan.FromSeconds (offset);
            }

        /// <summary>Converts a wall-clock moment in Moscow to UTC.</summary>
        public static DateTime ToUtc (DateTime local)
            {
            DateTime l = DateTime.SpecifyKind (local, DateTimeKind.Utc);
            // The UTC instant is unknown until the offset is, so the first guess assumes +2, the
            // smallest offset, and is never earlier than the true instant: a wall time of 12:00 is
            // looked up at 10:00 UTC.
            TimeSpan off = OffsetAtUtc (l - TimeSpan.FromHours (2));
            DateTime utc = l - off;
            // Near an autumn change one wall hour occurs twice; take the later offset.
            TimeSpan again = OffsetAtUtc (utc);
            // The recheck is done once only; a wall time inside a spring gap still maps to some
            // UTC rather than being rejected.
            if (again != off)
                utc = l - again;
            return utc;
            }

        /// <summary>Converts a UTC moment to Moscow wall-clock time.</summary>
        public static DateTime FromUtc (DateTime utc)
            {
            // Unspecified kind marks the result as Moscow wall time, not UTC.
            return DateTime.SpecifyKind (utc + OffsetAtUtc (utc), DateTimeKind.Unspecified);
            }
        }
    }
