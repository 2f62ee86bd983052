/*
 * Scores a day from its own formula and writes the result as interpretation blocks. Evaluate adds
 * or subtracts points for wanted planets in the center, retrogrades, Pluto's alienation zone,
 * direct planets in Aries, the Moon's cross and a center shared with a natal formula, and records
 * each reason as text. Scan computes and scores one formula per day and ranks the days. Build runs
 * Evaluate again for one formula and sets its reasons beside texts from the resource's success
 * section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core
    {
    using B = Astro.Body;

    /// <summary>
    /// The "formula of success": how a particular day will go, from the center and
    /// the retrogrades of its formula.
    /// </summary>
    public static class Success
        {
        /// <summary>
        /// Every key path starts at success. A missing key yields null, which BlockWriter.Text
        /// skips, so an absent text leaves no block.
        /// </summary>
        static string T (params string[] path) { return Methods.Text (new[] { "success" }.Concat (path).ToArray ()); }

        /// <summary>For the day's own formula: how the day goes and what it favours.</summary>
        public static DayScore Evaluate (Formula f, Formula natal, IList<B> wanted)
            {
            var s = new DayScore { Formula = f };
            // A wanted planet in the center earns 3, or 4 if its strength is at least 4; any other
            // wanted planet costs 1. For wanted Sun and Moon, with the Sun central at strength 4
            // and the Moon on orbit 2, this gives 4 - 1 = 3.
            foreach (B want in wanted)
                {
                if (f[want].Orbit == 0)
                    {
                    s.Points += 3 + (f[want].Strength >= 4 ? 1 : 0);
                    s.Plus.Add (Methods.Glyph (want) + " " + Methods.Name (want) + " in the center");
                    continue;
                    }
                s.Points--;
                s.Minus.Add (Methods.Glyph (want) + " " + Methods.Name (want) +
                             " " + Names.OrbitOn (f[want].Orbit));
                }
            // Orbit 4 is the one Names.OrbitOn calls Jupiter's; each retrograde planet on it costs
            // 3.
            foreach (B retro in Formula.Planets.Where (p => f[p].Retrograde && f[p].Orbit == 4))
                {
                s.Points -= 3;
                s.Minus.Add (Methods.Glyph (retro) + " R on the orbit of Jupiter");
                }
            // Alienation already requires Pluto to be retrograde, so the Pluto R penalty below
            // always adds to this one: at least -6 in total, or -8 when Lilith is available with
            // Pluto as its ruler.
            if (Methods.AlienationZone (f, B.Pluto))
                {
                s.Points -= 4;
                s.Minus.Add ("♇ R in the alienation zone");
                BodyState lil = f[B.Lilith];
                if (lil.Available && lil.Ruler == B.Pluto)
                    {
                    s.Points -= 2;
                    s.Minus.Add ("⚸ Lilith goes to Pluto");
                    }
                }
            if (f[B.Saturn].Retrograde)
                {
                s.Points -= 2;
                s.Minus.Add ("♄ Saturn R");
                }
            if (f[B.Pluto].Retrograde)
                {
                s.Points -= 2;
                s.Minus.Add ("♇ Pluto R");
                }
            // Any number of direct planets in Aries, sign 0, earns a single point.
            var directInAries = Formula.Planets.Where (p => f[p].Sign == 0 && !f[p].Retrograde).ToList ();
            if (directInAries.Count > 0)
                {
                s.Points += 1;
                s.Plus.Add ("a direct planet in Aries: " + string.Join (" ", directInAries.Select (Methods.Glyph)));
                }
            // The remainder mod 3 picks the cross: Leo, sign 4, gives 1 (fixed) and costs a point,
            // while a remainder of 2 (mutable) neither adds nor subtracts.
            int cross = f[B.Moon].Sign % 3;
            if (cross == 0)
                {
                s.Points += 2;
                s.Plus.Add ("☽ Moon in a cardinal sign");
                }
            else if (cross == 1)
                {
                s.Points -= 1;
                s.Minus.Add ("☽ Moon in a fixed sign — a day for preparation");
                }
            if (natal != null)
                {
                // Each planet that is central in both the day's and the natal formula adds one
                // point; without a natal formula this step is skipped.
                var shared = Formula.Planets.Where (p => f[p].Orbit == 0 && natal[p].Orbit == 0).ToList ();
                if (shared.Count > 0)
                    {
                    s.Points += shared.Count;
                    s.Plus.Add ("a center shared with the person's formula: " + string.Join (" ", shared.Select (Methods.Glyph)));
                    }
                }
            return s;
            }

        public static List<DayScore> Scan (DateTime fromLocal, int days,
                                           Func<DateTime, DateTime> toUtc,
                                           Formula natal, IList<B> wanted)
            {
            var list = new List<DayScore> ();
            // Every day is its own formula.
            for (int i = 0; i < days; i++)
                {
                DateTime local;
                // A date past DateTime's range ends the scan early, so the list can hold fewer
                // than days entries.
                try { local = fromLocal.AddDays (i); }
                catch (ArgumentOutOfRangeException) { break; }
                Formula day = Formula.Compute (toUtc (local));
                DayScore s = Evaluate (day, natal, wanted);
                s.Local = local;
                list.Add (s);
                }
            // Best score first; among equal scores the earlier date comes first.
            return list.OrderByDescending (x => x.Points).ThenBy (x => x.Local).ToList ();
            }

        static readonly string[] MoonCross = { "the cardinal", "the fixed", "the mutable" };

        public static List<InterpretationBlock> Build (Formula f, Formula natal, IList<B> wanted, DateTime local)
            {
            var w = new BlockWriter ();
            DayScore s = Evaluate (f, natal, wanted);
            w.Section ("Formula of success for " + local.ToString ("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture));
            w.Text (T ("intro"));

            // The center is announced first, because everything about the day is read from it.
            List<B> ctr = Methods.CenterOf (f).ToList ();
            w.Sub ("Center of the day: " + Methods.BodyList (ctr));
            w.Text (T ("center_needed"));
            foreach (B b in ctr)
                w.Text (Methods.Glyph (b) + " " + Methods.Name (b) + " — " + Methods.Planet (b, "success", "tasks") + ".");

            // The score stands next to the reasons: "+6" says nothing on its own.
            w.Sub ("Score: " + (s.Points > 0 ? "+" : s.Points < 0 ? "−" : "") + Math.Abs (s.Points));
            if (s.Plus.Count > 0)
                w.Text ("For: " + string.Join ("; ", s.Plus) + ".");
            if (s.Minus.Count > 0)
                w.Text ("Against: " + string.Join ("; ", s.Minus) + ".");

            w.Sub ("Rules for choosing the day");
            // Each rule text appears under the same condition that applied the matching penalty in
            // Evaluate.
            if (Formula.Planets.Any (p => f[p].Retrograde && f[p].Orbit == 4))
                w.Text (T ("retro_jupiter"));
            if (Methods.AlienationZone (f, B.Pluto))
                w.Text (T ("pluto_alienation"));
            if (f[B.Saturn].Retrograde || f[B.Pluto].Retrograde)
                w.Text (T ("retro_saturn_pluto"));

            w.Text (T ("aries"));
            // The same mod-3 cross as in Evaluate picks both the MoonCross wording and the
            // resource key.
            int cross = f[B.Moon].Sign % 3;
            w.Text ("The Moon is now " + Methods.SignIn (f[B.Moon].Sign) + " — " + MoonCross[cross] + " cross.");
            w.Text (T (cross == 0 ? "moon_cardinal" : cross == 1 ? "moon_fixed" : "moon_mutable"));

            w.Text (T ("natal"));

            w.Text (T ("wedding"));
            return w.Blocks;
            }
        }
    }
