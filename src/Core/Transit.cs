using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core {
    //  Transit method — «Method 2. The task of the day».
    //  A (later) moment is placed over the birth formula: which planets have crossed in, which — in the
    //  opposite direction, which stayed. If the later moment is the birthday, this is the transit
    //  birthday for the year, and it is still compared with the birth formula.
    public static class Transit {
        static string T(params string[] path) {
            return Methods.Text(new[] { "transit" }.Concat(path).ToArray());
        }
        //  Birthday for the year: the same day and minute as at birth (29 February falls on the last day
        //  of the month in other years).
        public static DateTime Birthday(DateTime birthLocal, int year) {
            // Clamping the day keeps a 29 February birth valid in non-leap years: year 2023 gives
            // 28 February at the same hour, minute and second.
            int d = Math.Min(birthLocal.Day, DateTime.DaysInMonth(year, birthLocal.Month));
            return new DateTime(year, birthLocal.Month, d, birthLocal.Hour, birthLocal.Minute, birthLocal.Second);
        }
        public static List<InterpretationBlock> Build(Formula natal, Formula tr, DateTime trLocal, bool birthday) {
            var b = new BlockWriter();
            b.Section("Transit formula for " + trLocal.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture) +
                      (birthday ? " — the transit birthday" : ""));
            b.Text(T("intro"));
            var c0 = Methods.CenterOf(natal).ToList();
            var c1 = Methods.CenterOf(tr).ToList();
            b.Text("Center at birth: " + Methods.BodyList(c0) + ".");
            b.Text("Center of this day: " + Methods.BodyList(c1) + ".");
            // A planet counts as having entered when it is central now but sat on a non-zero orbit
            // at birth; the furthest natal orbit is listed first.
            var entered = c1.Where(p => natal[p].Orbit > 0).OrderByDescending(p => natal[p].Orbit).ToList();
            if (entered.Count > 0) {
                b.Sub("Came into the center" + (birthday ? " for this year" : "") + ": " + Methods.BodyList(entered));
                foreach (var p in entered)
                    b.Text(Methods.Glyph(p) + " " + Methods.Name(p) + " — at birth " + Names.OrbitOn(natal[p].Orbit) +
                           ". Topics: " + Methods.Planet(p, "transit", "topics") + ".");
                b.Text(T("rise"));
            }
            // Orbit 0 in the natal formula means the planet was central at birth as well as now.
            var stayed = c1.Where(p => natal[p].Orbit == 0).ToList();
            if (stayed.Count > 0) {
                b.Sub("Stayed in the center: " + Methods.BodyList(stayed));
                b.Text(T("resonance"));
            }
            // The reverse check runs over the natal centre: a planet left if today's formula puts
            // it on a non-zero orbit.
            var left = c0.Where(p => tr[p].Orbit > 0).ToList();
            if (left.Count > 0) {
                b.Sub("Left the center: " + Methods.BodyList(left));
                b.Text(string.Join("; ", left.Select(p => Methods.Glyph(p) + " " + Methods.Name(p) +
                    " — " + Names.OrbitOn(tr[p].Orbit))) + ".");
                b.Text(T("resting"));
            }
            b.Sub("Through whom to handle the matters of this day");
            b.Text(T("via_intro"));
            // Orbits above 8 are merged into group 8, so each group key is between 1 and 8 and the
            // groups come in rising order.
            foreach (var g in Formula.Planets.Where(p => tr[p].Orbit > 0).GroupBy(p => Math.Min(8, tr[p].Orbit)).OrderBy(g => g.Key)) {
                // A missing text becomes empty, and trailing punctuation is trimmed because the
                // sentence adds its own full stop.
                string how = (T("via_orbit", g.Key.ToString()) ?? "").TrimEnd(';', '.', ' ');
                // Capitalises only the first letter of the orbit name; an empty name would throw
                // here.
                b.Text(char.ToUpper(Names.OrbitOn(g.Key)[0]) + Names.OrbitOn(g.Key).Substring(1) + " — " +
                    string.Join("; ", g.Select(p => Methods.Glyph(p) + " " + Methods.Name(p) + " (" + Methods.Planet(p, "transit", "topics") + ")")) +
                    ". Handle them " + how + ".");
            }
            b.Text(T("example"));
            b.Text(T("wait"));
            b.Sub("Choosing a profession");
            b.Text(T("profession"));
            // This is the same selection as the entered list but kept in centre order, not sorted
            // by natal orbit.
            var foreign = c1.Where(p => natal[p].Orbit > 0).ToList();
            if (foreign.Count > 0)
                b.Text("On this day the center holds planets that are not in the birth center: " +
                       Methods.BodyList(foreign) + ". A calling chosen by them alone will hardly become the work of a lifetime.");
            return b.Blocks;
        }
        //  The next day when this planet is in the center — it is convenient to count «the right day» from it.
        public static double NextInCenter(Body planet, double fromJd, int maxDays) {
            // Starts at day 1, so the starting moment itself is never returned; each day
            // recomputes a full formula at the same time of day.
            for (int d = 1; d <= maxDays; d++)
                if (Formula.Compute(fromJd + d)[planet].Orbit == 0) return fromJd + d;
            // NaN means the planet did not reach the centre within maxDays days.
            return double.NaN;
        }
    }
}
