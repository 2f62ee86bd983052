/*
 * Builds the planet-by-planet report as titled groups of lines. The "Center planets" group always
 * comes first, even when it is empty. A "Planets on the orbits" heading group follows, with one
 * subtitle group per orbit number, only when some planet has an orbit above zero. A "Fictive
 * points" group is always appended last. PlanetLine and FictiveLine both append the sign period
 * and motion period via Periods, which formats Julian days with Date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    /// <summary>
    /// Name and Text are kept apart so the name can be styled separately, and Name + Text reads as
    /// one sentence.
    /// </summary>
    public sealed class DescriptionLine
    {
        public Body Body;
        public string Name;          // "Sun", "Moon R"
        public bool Retrograde;
        public string Text;          // everything after the name: ", strong, position ♉2°, age ..."
    }

    public sealed class DescriptionGroup
    {
        public string Title;          // "Center planets"
        /// <summary>
        /// Marks a per-orbit group that belongs under the preceding "Planets on the orbits"
        /// heading.
        /// </summary>
        public bool IsSubtitle;       // "first orbit"
        public readonly List<DescriptionLine> Lines = new List<DescriptionLine>();
    }

    /// <summary>
    /// The planet-by-planet report: the center planets, the planets on the orbits and the fictive points, each
    /// with its strength, position, age, orbit and the periods of its sign and motion.
    /// </summary>
    public static class Description
    {
        public static List<DescriptionGroup> Build(Formula f, TimeSpan offset)
        {
            var groups = new List<DescriptionGroup>
            {
                new DescriptionGroup { Title = "Center planets" }
            };
            // Center planets with the most outer planets come first; ties fall back to the order
            // of the Body enum values.
            foreach (Body b in Formula.Planets.Where(p => f[p].Orbit == 0).OrderByDescending(f.ExternalCount).ThenBy(p => (int)p))
                groups[0].Lines.Add(PlanetLine(f, b, offset));

            var orbited = Formula.Planets.Where(p => f[p].Orbit > 0).ToList();
            if (orbited.Count > 0)
            {
                groups.Add(new DescriptionGroup { Title = "Planets on the orbits" });
                // Produces one subgroup per distinct orbit number, in ascending order; for
                // example, orbits {2, 1, 2} give subgroups for orbits 1 and 2.
                foreach (int orbit in orbited.Select(p => f[p].Orbit).Distinct().OrderBy(o => o))
                {
                    var sub = new DescriptionGroup { Title = Names.OrbitName(orbit), IsSubtitle = true };
                    foreach (Body b in orbited.Where(p => f[p].Orbit == orbit).OrderBy(p => (int)p))
                        sub.Lines.Add(PlanetLine(f, b, offset));
                    groups.Add(sub);
                }
            }

            var fictive = new DescriptionGroup { Title = "Fictive points" };
            // Fictive points that are not available are skipped, but the group itself is still
            // added even when it ends up empty.
            foreach (Body b in Formula.FictivePoints.Where(p => f[p].Available))
                fictive.Lines.Add(FictiveLine(f, b, offset));
            groups.Add(fictive);
            return groups;
        }

        private static string Date(double jd, TimeSpan offset)
        {
            // An unknown end of a Period is NaN, which renders as a dash instead of a date.
            if (double.IsNaN(jd)) return "—";
            // The Julian day is converted to a date and shifted by the offset, so the day shown is
            // the local one.
            return (AstroMath.DateFromJulianDay(jd) + offset).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>Where the planet works: in the center, on its own orbit or on another one.</summary>
        private static string Where(Formula f, Body b)
        {
            BodyState s = f[b];
            if (s.Orbit == 0) return "in the center" + (f.ExternalCount(b) == 0 ? ", with no outer planets" : "");
            // OrbitPlanet is indexed by orbit − 1 (orbit 1 → element 0); the length check keeps
            // orbits beyond the table from indexing past its end.
            if (s.Orbit <= Names.OrbitPlanet.Length && Names.OrbitPlanet[s.Orbit - 1] == b) return "on its own orbit";
            return Names.OrbitOn(s.Orbit);
        }

        private static string Periods(Formula f, Body b, TimeSpan offset)
        {
            BodyState s = f[b];
            Period sign = Formula.SignPeriod(b, f.JdUt);
            string text = " " + Names.SignIn[s.Sign] + " from " + Date(sign.Start, offset) + " to " + Date(sign.End, offset) + ".";
            // Only bodies that have a motion period get the retrograde/direct interval after the
            // sign interval.
            if (Formula.HasMotionPeriod(b))
            {
                Period motion = Formula.MotionPeriod(b, f.JdUt);
                text += " " + (motion.Retrograde ? "Retrograde" : "Direct") + " from " + Date(motion.Start, offset) + " to " + Date(motion.End, offset) + ".";
            }
            return text;
        }

        private static DescriptionLine PlanetLine(Formula f, Body b, TimeSpan offset)
        {
            BodyState s = f[b];
            return new DescriptionLine
            {
                Body = b,
                Retrograde = s.Retrograde,
                Name = Names.Body[(int)b] + (s.Retrograde ? " R" : ""),
                Text = ", " + Names.State[s.Strength] + ", position " + Names.SignGlyph[s.Sign] + s.DegreeWhole + "°, age " + Names.Age(s.Age) + ", " + Where(f, b) + "." + Periods(f, b, offset)
            };
        }

        private static DescriptionLine FictiveLine(Formula f, Body b, TimeSpan offset)
        {
            BodyState s = f[b];
            // "R" is shown for a fictive point only if it has a motion period, even when its
            // Retrograde flag is set.
            bool retro = Formula.HasMotionPeriod(b) && s.Retrograde;
            return new DescriptionLine
            {
                Body = b,
                Retrograde = retro,
                Name = Names.Body[(int)b] + (retro ? " R" : ""),
                Text = ", position " + Names.SignGlyph[s.Sign] + s.DegreeWhole + "°, age " + Names.Age(s.Age) + ", goes to " + Names.BodyDative[(int)s.Ruler] + "." + Periods(f, b, offset)
            };
        }
    }
}
