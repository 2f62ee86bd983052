using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    public sealed class FamousPerson
    {
        public string Name;          // "Sigmund Freud"
        public DateTime Date;        // the date of birth as transcribed (noon is assumed in the computation)
        public Formula Formula;
        public bool MoonUncertain;   // the Moon moved across the sign border during the day → the date is unclear
    }

    public sealed class SimilarMatch
    {
        public FamousPerson Person;
        public int Score;
        public List<Body> Common;       // planets both have in the center
        public bool SameCenter;         // the same planets in the center
        public bool SameFormula;        // all planets on the same orbits with the same rulers
    }

    /// <summary>
    /// The famous persons of the bundled sample list, and the choice of those whose Formula is like one's own.
    /// </summary>
    public static class Famous
    {
        private static List<FamousPerson> all;
        private static readonly object sync = new object();

        public static List<FamousPerson> All
        {
            get
            {
                // The list is loaded once, on first access, under the lock, and that same list is
                // returned from then on.
                lock (sync)
                {
                    if (all == null) all = Load();
                    return all;
                }
            }
        }

        private static List<FamousPerson> Load()
        {
            string json;
            // The resource name must match the embedded file; if it does not, the stream is null
            // and the reader throws.
            using (System.IO.Stream s = typeof(Famous).Assembly.GetManifestResourceStream("SoulFormula.Data.people.json"))
            using (var reader = new StreamReader(s, Encoding.UTF8))
                json = reader.ReadToEnd();

            var result = new List<FamousPerson>();
            foreach (var e in ((List<object>)Json.Parse(json)).OfType<Dictionary<string, object>>())
            {
                DateTime date;
                // Entries whose date does not match dd.MM.yyyy are skipped silently and are not
                // reported as errors.
                if (!DateTime.TryParseExact(Json.Text(e, "date"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    continue;

                // The Formula is calculated at 12 noon. If the Moon crossed the sign border during that day,
                // the computed Formula is not the person's only one — we mark it as unclear.
                var fm = Formula.Compute(MoscowTime.ToUtc(date.AddHours(12)));
                // The Moon's sign is taken at the start of the day and at its last second,
                // 23:59:59 local.
                int moonAtStart = Formula.SignOf(Ephemeris.Position(Body.Moon, AstroMath.JulianDay(MoscowTime.ToUtc(date))));
                // If the two signs differ, the Moon changed sign that day, so the noon Formula may
                // not be the person's.
                int moonAtEnd = Formula.SignOf(Ephemeris.Position(Body.Moon, AstroMath.JulianDay(MoscowTime.ToUtc(date.AddSeconds(86399)))));

                result.Add(new FamousPerson
                {
                    Name = Json.Text(e, "name"), Date = date, Formula = fm,
                    MoonUncertain = moonAtStart != moonAtEnd
                });
            }
            return result;
        }

        /// <summary>How close a Formula is to the famous person's.</summary>
        public static SimilarMatch Compare(Formula a, FamousPerson p)
        {
            Formula b = p.Formula;
            List<Body> common = Compatibility.CommonCenter(a, b);

            // Counts the planets that are central in one Formula but not in the other.
            int diff = Formula.Planets.Count(x => (a[x].Orbit == 0) != (b[x].Orbit == 0));
            int onOrbit = Formula.Planets.Count(x => a[x].Orbit > 0 && a[x].Orbit == b[x].Orbit);
            bool same = Formula.Planets.All(x => a[x].Orbit == b[x].Orbit && a[x].Ruler == b[x].Ruler);

            return new SimilarMatch
            {
                Person = p, Common = common,
                SameCenter = diff == 0, SameFormula = same,
                Score = 3 * common.Count - 2 * diff + onOrbit + (same ? 5 : 0)
            };
        }

        /// <summary>The persons most like the Formula, best first, at most <paramref name="count"/>.</summary>
        public static List<SimilarMatch> Similar(Formula a, int count)
        {
            // Matches with no common center planet are dropped whatever their score; ties are
            // broken by more common planets, then by name.
            return All.Select(p => Compare(a, p))
                      .Where(m => m.Common.Count > 0)
                      .OrderByDescending(m => m.Score).ThenByDescending(m => m.Common.Count).ThenBy(m => m.Person.Name)
                      .Take(count).ToList();
        }
    }
}
