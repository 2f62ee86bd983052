/*
 * Builds the "Cosmic Time" report as interpretation blocks: twelve seven-year periods indexed by
 * sign, then a quadrants section, then a closing section on how to read it. Build works out the
 * current age from the two dates and marks the period it falls in. For each period it lists the
 * planets in that sign, ordered by longitude, with the peak age from PeakAge, then adds text from
 * the "cosmic" branch of the data. T prefixes "cosmic" to every lookup path.
 */
using System.Collections.Generic;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    /// <summary>
    /// The cosmic lifespan: a life divided into twelve periods of seven years, one per sign, the planets of each
    /// period and the quadrants. The current age is counted from the birth date in years of 365.2425 days.
    /// </summary>
    public static class CosmicTime
    {
        /// <summary>
        /// Turns a relative path such as ("intro") into the full path ("cosmic", "intro") before
        /// the text lookup.
        /// </summary>
        private static string T(params string[] path)
        {
            return Methods.Text(new[] { "cosmic" }.Concat(path).ToArray());
        }

        /// <summary>The peak age of the planet in its period sign, years.</summary>
        public static double PeakAge(Formula f, Body b)
        {
            // Uses the full 0..360° longitude, so each 30° sign maps onto its own seven-year
            // period. For example, a longitude of 45° (15° into sign 1) gives 45 × 7 / 30 = 10.5
            // years, inside the 7–14 period.
            return f[b].Longitude * 7.0 / 30.0;
        }

        public static List<InterpretationBlock> Build(Formula f, System.DateTime birthLocal, System.DateTime todayLocal)
        {
            var b = new BlockWriter();
            b.Section("Your Cosmic Time");
            b.Text(T("intro"));

            // For example, 10000 days / 365.2425 ≈ 27.4 years, which falls in period index 3
            // (21–28).
            double age = (todayLocal - birthLocal).TotalDays / 365.2425;
            // A negative age (today before the birth date) or an age of 120 or more suppresses
            // both the age line and the "now" marker.
            bool inLife = age >= 0 && age < 120;
            if (inLife)
                b.Text("Current age: " + (int)age + " — the period of "
                              + Names.Sign[System.Math.Min(11, (int)(age / 7))]
                              + (age >= 84 ? ", the second circle after 84" : "") + ".");

            // The data list may hold fewer than twelve entries, so every access is guarded by
            // period < periods.Count, with the sign name used as the title fallback.
            var periods = Methods.Objects(new[] { "cosmic", "periods" });
            // The first empty sign gets the full vacuum text; later empty signs get only a short
            // line that refers back to it.
            bool vacuumSeen = false;
            for (int period = 0; period < 12; period++)
            {
                int fromAge = period * 7, toAge = fromAge + 7;
                bool current = inLife && age >= fromAge && age < toAge;
                // The year range adds whole years to the birth year, so it is a calendar-year
                // approximation of the exact age range.
                b.Sub((fromAge == 0 ? "up to 7" : "from " + fromAge + " to " + toAge) + " · "
                              + Names.SignGlyph[period] + " "
                              + (period < periods.Count ? Json.Text(periods[period], new[] { "title" }) :
                                  Names.Sign[period]) + " · " + (birthLocal.Year + fromAge) + "–" + (birthLocal.Year + toAge)
                              + (current ? "   ◀ now" : ""));
                // Ordering by longitude puts the peaks in ascending age order within the period.
                var here = Formula.Planets.Where(p => f[p].Sign == period).OrderBy(p => f[p].Longitude).ToList();
                if (here.Count == 0)
                {
                    b.Text(vacuumSeen
                        ? "No planets in the sign — a vacuum, a period of decline (see above)."
                        : T("vacuum"));
                    vacuumSeen = true;
                }
                else
                {
                    b.Text(string.Join("; ", here.Select(p =>
                    {
                        double peak = PeakAge(f, p);
                        return Methods.Glyph(p) + " " + Methods.Name(p) + (f[p].Retrograde ? " R" : "")
                            + " " + f[p].DegreeWhole + "° — peak at age "
                            + peak.ToString("0.0", Inv) + " (" + (birthLocal.Year + (int)System.Math.Floor(peak)) + ")";
                    })) + ". The planets work through the whole period, most strongly in their own year.");

                    if (period == 0)
                        b.Text("These planets in Aries show the abilities the child brought into the world.");
                    // Index 8 is Sagittarius, counting from Aries = 0.
                    if (period == 8 && here.Any(p => f[p].Retrograde))
                        b.Text("Retrograde planets in Sagittarius speed up the program of spiritual growth.");
                }

                if (period < periods.Count)
                    b.Text(Json.Text(periods[period], new[] { "text" }));
            }

            b.Section("Quadrants");
            b.Text(T("quadrants_intro"));
            var quadrants = Methods.List(new[] { "cosmic", "quadrants" });
            int[] counts = new int[4];
            // Sign / 3 groups signs 0–2, 3–5, 6–8 and 9–11 into quadrants 0–3.
            foreach (var p in Formula.Planets) counts[f[p].Sign / 3]++;
            int top = counts.Max();
            for (int q = 0; q < 4; q++)
            {
                var inQuadrant = Formula.Planets.Where(p => f[p].Sign / 3 == q).ToList();
                b.Sub(Names.Ordinal(q + 1) + " quadrant: " + (inQuadrant.Count == 0 ? "no planets" : Methods.BodyList(inQuadrant))
                              + (counts[q] == top ? "   — center of gravity" : ""));
                if (q < quadrants.Count) b.Text(quadrants[q]);
            }

            b.Section("How to read it");
            b.Text(T("check"));
            return b.Blocks;
        }

        /// <summary>
        /// Formats the peak age with a dot as the decimal separator, whatever the current culture.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    }
}
