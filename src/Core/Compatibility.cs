/*
 * Turns the formulas of two people, or of a whole group, into a list of interpretation blocks.
 * Pair and Group each create one BlockWriter, write a section heading and then a fixed sequence of
 * subheadings and texts, and return its Blocks; sections whose condition fails are left out. Both
 * rely on the same planet tests below: being in the center (Orbit 0), being strong and direct,
 * being retrograde, and being a central planet without outside support. Canned text is fetched by
 * key paths under "compat" or "team".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    public static class Compatibility
    {
        /// <summary>
        /// Prepends "compat" to the key path, so T("clash") hands the path compat, clash to
        /// Methods.Text; Team does the same under "team".
        /// </summary>
        static string T(params string[] path) { return Methods.Text(new[] { "compat" }.Concat(path).ToArray()); }
        static string Team(params string[] path) { return Methods.Text(new[] { "team" }.Concat(path).ToArray()); }

        /// <summary>
        /// A planet counts as strong and direct only when it is in the center, is not retrograde
        /// and has Strength 5 or more.
        /// </summary>
        static bool StrongDirect(Formula f, Body p) { return f[p].Orbit == 0 && !f[p].Retrograde && f[p].Strength >= 5; }
        /// <summary>
        /// A retrograde planet is the opposing side when it is in the center or, on any orbit, has
        /// Strength 5 or more; a direct planet never qualifies.
        /// </summary>
        static bool Opposite(Formula f, Body p) { return f[p].Retrograde && (f[p].Orbit == 0 || f[p].Strength >= 5); }

        /// <summary>
        /// Lists each planet, in Formula.Planets order, that is strong and direct in one formula
        /// and opposing in the other. Both directions are checked, so argument order does not
        /// change the result. StrongDirect needs a direct planet and Opposite a retrograde one, so
        /// one formula cannot satisfy both tests for the same planet.
        /// </summary>
        public static List<Body> Clashes(Formula a, Formula b)
        {
            return Formula.Planets.Where(p => StrongDirect(a, p) && Opposite(b, p) ||
                                              StrongDirect(b, p) && Opposite(a, p)).ToList();
        }

        /// <summary>
        /// Planets in the center of both formulas; the result is symmetric.
        /// </summary>
        public static List<Body> CommonCenter(Formula a, Formula b)
        {
            return Formula.Planets.Where(p => a[p].Orbit == 0 && b[p].Orbit == 0).ToList();
        }

        /// <summary>
        /// Picks central planets of a that have no external arrows in a (ExternalCount 0) but have
        /// at least one satellite in b, so b can feed what a lacks. Not symmetric: Pair reports
        /// SupportedBy(a, b) and SupportedBy(b, a) separately.
        /// </summary>
        static List<Body> SupportedBy(Formula a, Formula b)
        {
            return Methods.CenterOf(a)
                .Where(p => a.ExternalCount(p) == 0 && b.Satellites(p).Any()).ToList();
        }

        /// <summary>
        /// Builds the pair report for x and y. The intro text appears only when withIntro is set;
        /// most other sections depend on the formulas, while the closing "The main thing" is always
        /// written.
        /// </summary>
        public static List<InterpretationBlock> Pair(Person x, Person y, bool withIntro)
        {
            var w = new BlockWriter();
            var a = x.Formula;
            var b = y.Formula;
            var ca = Methods.CenterOf(a).ToList();
            var cb = Methods.CenterOf(b).ToList();
            var common = CommonCenter(a, b);

            w.Section(x.Name + " and " + y.Name);
            if (withIntro)
                w.Text(T("intro"));
            w.Text(x.Name + ": in the center " + Methods.BodyList(ca) + ".");
            w.Text(y.Name + ": in the center " + Methods.BodyList(cb) + ".");

            // The level heading is chosen by the number of shared central planets, capped at index
            // 3: with 0 shared planets it uses levels[0], with 5 it uses levels[3]. If the list
            // holds fewer than four entries the heading is skipped, so the index cannot run out of
            // range.
            var levels = Methods.List(new[] { "compat", "levels" });
            if (levels.Count >= 4)
                w.Sub(levels[Math.Min(3, common.Count)]);

            if (common.Count == 0)
                w.Text(T("no_common"));

            foreach (var p in common)
            {
                w.Sub(Methods.Glyph(p) + " " + Methods.Name(p) + " — a common language",
                      p, a[p].Retrograde || b[p].Retrograde);
                w.Text(Methods.Planet(p, new[] { "compat", "same_center" }));
            }

            // Reported only when the pair shares at least one central planet and one side has
            // exactly one central planet against three or more. The smaller side is then always 1,
            // which is why the text prints a literal 1 for it.
            if (common.Count > 0 && (ca.Count == 1 && cb.Count >= 3 || cb.Count == 1 && ca.Count >= 3))
            {
                var many = ca.Count > cb.Count ? x : y;
                var few = many == x ? y : x;
                w.Sub("Who needs more");
                w.Text("Planets in the center: " + many.Name + " — " + Math.Max(ca.Count, cb.Count) +
                       ", " + few.Name + " — 1.");
                w.Text(T("press"));
            }

            // Same pattern for rings: exactly one on one side and two or more on the other. If a
            // has one ring, x is the single-center person; otherwise the condition guarantees b is
            // the one with a single ring.
            if (a.Rings.Count == 1 && b.Rings.Count >= 2 || b.Rings.Count == 1 && a.Rings.Count >= 2)
            {
                var single = a.Rings.Count == 1 ? x : y;
                var many = single == x ? y : x;
                w.Sub("One center and several centers");
                w.Text("Centers: " + single.Name + " — 1, " + many.Name + " — " +
                       Math.Max(a.Rings.Count, b.Rings.Count) + ".");
                w.Text(T("centers_diff"));
            }

            var suppA = SupportedBy(a, b);
            var suppB = SupportedBy(b, a);
            if (suppA.Count > 0 || suppB.Count > 0)
            {
                w.Sub("Support");
                w.Text(T("support"));
                if (suppA.Count > 0)
                    w.Text(Of(x) + ", " + Methods.BodyList(suppA) + (suppA.Count == 1 ? " stands" : " stand") +
                           " in the center without outside support, while in the formula of “" + y.Name +
                           "” arrows converge on " + (suppA.Count == 1 ? "it" : "them") +
                           " — this is where the support comes from.");
                if (suppB.Count > 0)
                    w.Text(Of(y) + ", " + Methods.BodyList(suppB) + (suppB.Count == 1 ? " stands" : " stand") +
                           " in the center without outside support, while in the formula of “" + x.Name +
                           "” arrows converge on " + (suppB.Count == 1 ? "it" : "them") +
                           " — this is where the support comes from.");
            }

            var clashes = Clashes(a, b);
            if (clashes.Count > 0)
            {
                w.Sub("Clash: " + Methods.BodyList(clashes), clashes[0], true);
                foreach (var p in clashes)
                {
                    // Clashes guarantees that exactly one side is strong and direct for p, so
                    // whoever is not the holder has the retrograde planet. The holder's Strength
                    // indexes Names.State, so it must fall inside that table.
                    var holder = StrongDirect(a, p) ? x : y;
                    var other = holder == x ? y : x;
                    w.Text(Methods.Name(p) + ": " + holder.Name + " — direct, in the center, " +
                           Names.State[holder.Formula[p].Strength] + "; " + other.Name +
                           " — retrograde" + (Methods.AlienationZone(other.Formula, p) ? ", in the alienation zone" : "") + ".");
                }
                w.Text(T("clash"));
            }

            // Collects whichever of the two has the Moon in the center; when both do, the heading
            // names both joined by "and".
            var moonInCenter = new[] { x, y }.Where(pp => pp.Formula[Body.Moon].Orbit == 0).ToList();
            if (moonInCenter.Count > 0)
            {
                w.Sub("☽ Moon in the center — " + string.Join(" and ", moonInCenter.Select(m => m.Name)),
                      Body.Moon);
                w.Text(T("moon_sensitive"));
            }

            // Shared interests are planets on the same nonzero orbit in both formulas; planets
            // both have in the center (orbit 0) are handled by the common-language section above.
            var sameOrbit = Formula.Planets.Where(p => a[p].Orbit > 0 && a[p].Orbit == b[p].Orbit).ToList();
            if (sameOrbit.Count > 0)
            {
                w.Sub("Shared interests");
                w.Text(T("same_orbit"));
                w.Text(string.Join("; ", sameOrbit.Select(p =>
                    Methods.Glyph(p) + " " + Methods.Name(p) + " — " + Names.OrbitOn(a[p].Orbit))) + ".");
            }

            // Runs only when both genders are set and differ. m ends up as the female person and f
            // as the other. She is matched on Mars plus her orbit-3 planets with the search_woman
            // text, and he is matched on Venus plus his orbit-2 planets with the search_man text.
            if (x.Gender != Gender.Unspecified && y.Gender != Gender.Unspecified && x.Gender != y.Gender)
            {
                var m = x.Gender == Gender.Female ? x : y;
                var f = m == x ? y : x;
                w.Sub("What they look for in each other");
                SearchLine(w, m, f, Body.Mars, 3, T("search_woman"));
                SearchLine(w, f, m, Body.Venus, 2, T("search_man"));
            }

            w.Sub("The main thing");
            w.Text(T("spiritual"));
            return w.Blocks;
        }

        static string Of(Person p)
        {
            return "In the formula of “" + p.Name + "”";
        }

        /// <summary>
        /// Builds the planets the seeker looks for: key first, then every other planet on the given
        /// orbit of the seeker's formula. Key is excluded from that second part so it is not listed
        /// twice. The found subset holds those planets that sit in the center of the other's
        /// formula, and the closing sentence depends on whether it is empty.
        /// </summary>
        static void SearchLine(BlockWriter w, Person seeker, Person other, Body key, int orbit, string text)
        {
            var planets = (new[] { key }).Concat(
                Formula.Planets.Where(p => p != key && seeker.Formula[p].Orbit == orbit)).ToList();
            var found = planets.Where(p => other.Formula[p].Orbit == 0).ToList();
            w.Text(text);
            w.Text(seeker.Name + " looks for the qualities of " + Methods.BodyList(planets) + ". " +
                   (found.Count > 0
                       ? "The center of the formula of “" + other.Name + "” holds " + Methods.BodyList(found) +
                         " — these expectations find an answer."
                       : "The center of the formula of “" + other.Name + "” holds none of these planets — the expectations will have to be talked through."));
        }

        /// <summary>
        /// Builds the team report for any number of people. With an empty list, best is 0, so the
        /// no_common text is written, and the per-person and pair sections produce nothing.
        /// </summary>
        public static List<InterpretationBlock> Group(List<Person> people)
        {
            var w = new BlockWriter();
            w.Section("Group: " + people.Count + (people.Count == 1 ? " person" : " people"));
            w.Text(Team("intro"));

            w.Sub("Planets in the centers");
            // counts keeps, for every planet, the people who have it in the center, so the
            // common-language step can reuse it.
            var counts = new Dictionary<Body, List<Person>>();
            foreach (var p in Formula.Planets)
            {
                var inC = people.Where(pp => pp.Formula[p].Orbit == 0).ToList();
                counts[p] = inC;
                if (inC.Count > 0)
                    w.Text(Methods.Glyph(p) + " " + Methods.Name(p) + " — " +
                           string.Join(", ", inC.Select(q => q.Name)));
            }
            // A common language needs at least two people sharing a central planet. Ties are all
            // printed: with three people, where the Sun and Mars are each central for two of them,
            // both lines read "2 of 3".
            var best = counts.Values.Max(l => l.Count);
            w.Sub("The group's common language");
            if (best < 2)
                w.Text(Team("no_common"));
            else
                foreach (var p in Formula.Planets.Where(pp => counts[pp].Count == best))
                {
                    w.Text(Methods.Glyph(p) + " " + Methods.Name(p) + " is in the center for " +
                           best + " of " + people.Count + ".");
                    w.Text(Methods.Planet(p, new[] { "compat", "same_center" }));
                }

            foreach (var p in people)
            {
                var f = p.Formula;
                var ca = Methods.CenterOf(f).ToList();
                w.Sub(p.Name + " — " + Methods.BodyList(ca));
                foreach (var z in ca)
                    w.Text(Methods.Glyph(z) + " " + Methods.Planet(z, new[] { "team", "roles" }));
                // The champion line needs the Sun in the center with Strength exactly 6.
                if (f[Body.Sun].Orbit == 0 && f[Body.Sun].Strength == 6)
                    w.Text("The Sun in the center, in domicile (6 points) — the makings of a champion.");
            }

            w.Sub("Who should be captain");
            w.Text(Team("captain"));
            // Captain candidates have Jupiter or Saturn in the center, or a central Sun with
            // Strength 5 or more.
            var captains = people.Where(pp => pp.Formula[Body.Jupiter].Orbit == 0 ||
                                               pp.Formula[Body.Saturn].Orbit == 0 ||
                                               pp.Formula[Body.Sun].Orbit == 0 && pp.Formula[Body.Sun].Strength >= 5).ToList();
            if (captains.Count > 0)
                w.Text("Strategic planets in the center: " +
                       string.Join(", ", captains.Select(c => c.Name)) + ".");
            // Doers have Mars in the center but failed the captain test, so nobody appears in both
            // lists.
            var doers = people.Where(pp => pp.Formula[Body.Mars].Orbit == 0 && !captains.Contains(pp)).ToList();
            if (doers.Count > 0)
                w.Text("The Martian type without strategic planets in the center — the best doers, but not captains: " +
                       string.Join(", ", doers.Select(c => c.Name)) + ".");

            // Conflicts
            var clash = new List<string>();
            // Each unordered pair is checked once because j starts after i; n people give n(n-1)/2
            // checks, so 4 people give 6.
            for (int i = 0; i < people.Count; i++)
                for (int j = i + 1; j < people.Count; j++)
                {
                    var c = Clashes(people[i].Formula, people[j].Formula);
                    if (c.Count > 0)
                        clash.Add(people[i].Name + " and " + people[j].Name + " — " + Methods.BodyList(c));
                }
            if (clash.Count > 0)
            {
                w.Sub("Where conflict is possible");
                w.Text(T("clash"));
                foreach (var c in clash)
                    w.Text(c + ".");
            }

            w.Sub("How to cover the weak spots");
            w.Text(Team("compensate"));
            // For each unsupported central planet (in the center with ExternalCount 0), this names
            // every other member whose formula has satellites on that planet. If no one does,
            // nothing is written for that planet.
            foreach (var person in people)
                foreach (var p in Formula.Planets.Where(p => person.Formula[p].Orbit == 0 && person.Formula.ExternalCount(p) == 0))
                {
                    var helpers = people.Where(o => o != person && o.Formula.Satellites(p).Any()).Select(o => o.Name).ToList();
                    if (helpers.Count > 0)
                        w.Text(person.Name + ": " + Methods.Glyph(p) + " " + Methods.Name(p) +
                               " stands in the center without support — this planet is fed by " +
                               string.Join(", ", helpers) + ".");
                }
            // The closing text comes from the compat keys, the same text Pair ends with.
            w.Text(T("spiritual"));
            return w.Blocks;
        }
    }
}
