/*
 * Turns a computed Formula into an ordered list of InterpretationBlock headings and paragraphs.
 * Most of the text comes from an embedded JSON resource; the rest is composed in code from the
 * formula's signs, degrees, rings, orbits and strength points. Build calls a fixed sequence of
 * section writers that all append to one private Writer. The center and orbit sections share a set
 * of already-described bodies, so each planet's essence is written once. The JSON tree is parsed
 * lazily on first use and cached in a static field for every later lookup, and ToPlainText
 * flattens the blocks into text laid out by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    /// <summary>
    /// The full interpretation of Soul Formula.
    /// A planet is read three ways at once — by its own condition (strength in points),
    /// by the sign it stands in, by the house (position in the formula) — the decan, the
    /// satellites, the fictive points; then a center planet gets its essence, an orbit planet gets
    /// hers and the hint that says what kind of help circumstances will offer.
    /// The texts are in Data\interpretation.json.
    /// </summary>
    public static class Interpretation
    {
        /// <summary>
        /// Invariant culture keeps degree minutes, percentages and arc minutes formatted the same
        /// way on every machine.
        /// </summary>
        static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Indexed by the numeric Body value in Planet, Essence and elsewhere, so the first ten
        /// Body values must follow this order. The strings are also the JSON keys under "planets"
        /// and several other nodes.
        /// </summary>
        static readonly string[] PlanetKey = { "Sun", "Moon", "Mercury", "Venus", "Mars", "Jupiter",
                                               "Saturn", "Uranus", "Neptune", "Pluto" };
        /// <summary>
        /// Indexed by the 0-based sign number used throughout, from 0 for Aries to 11 for Pisces.
        /// The strings double as JSON keys.
        /// </summary>
        static readonly string[] SignKey = { "Aries", "Taurus", "Gemini", "Cancer", "Leo", "Virgo",
                                             "Libra", "Scorpio", "Sagittarius", "Capricorn", "Aquarius", "Pisces" };
        /// <summary>
        /// Indexed by a planet's Strength, which is also its point count, so 0 is exile and 6 is
        /// domicile. StrengthAndSign and PointsSection rely on this order.
        /// </summary>
        static readonly string[] StrengthKey = { "exile", "fall", "enmity", "neutral", "kinship", "exaltation", "domicile" };
        /// <summary>
        /// Entry n−1 describes orbit n, so only orbits 1 to 4 get an age in their heading.
        /// </summary>
        static readonly string[] OrbitAges = { "before age 21", "from age 21 to 42", "from age 42 to 63", "after 63" };

        // ---------------------------------------------------------------- data

        static Dictionary<string, object> data;
        /// <summary>
        /// Lazy loader: the first read opens the embedded resource, parses it and caches the
        /// result, and every later lookup reuses the same tree.
        /// </summary>
        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                // The resource name must match the embedded JSON's manifest name. The parsed root
                // is cast straight to a dictionary, so the file's top level has to be an object.
                using (var stream = typeof(Interpretation).Assembly.GetManifestResourceStream(
                           "SoulFormula.Data.interpretation.json"))
                using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                    data = (Dictionary<string, object>)Json.Parse(reader.ReadToEnd());
                return data;
            }
        }

        /// <summary>Where the texts come from.</summary>
        public static string Source => Json.Text(Data, "source");

        // ---------------------------------------------------------------- lookups

        static string Planet(Body b, params string[] path) =>
            b >= (Body)PlanetKey.Length ? null
                : Json.Text(Data, new[] { "planets", PlanetKey[(int)b] }.Concat(path).ToArray());
        /// <summary>
        /// Method, Retro and Extra, like Planet above, put their fixed top-level key in front of
        /// the given path and hand the full path to Json.Text. Planet also returns null for any
        /// Body whose value lies past Pluto. Writer.Text drops null text, so such lookups add
        /// nothing to the output.
        /// </summary>
        static string Method(params string[] path) => Json.Text(Data, new[] { "method" }.Concat(path).ToArray());
        static string Retro(params string[] path) => Json.Text(Data, new[] { "retro" }.Concat(path).ToArray());
        static string Glyph(Body b) => Names.BodyGlyph[(int)b];
        static string Name(Body b) => Names.Body[(int)b];
        /// <summary>"the Sun"; "Mercury" — the article depends on the planet.</summary>
        static string The(Body b) => b == Body.Sun || b == Body.Moon || b == Body.Node ? "the " + Name(b) : Name(b);
        /// <summary>
        /// Capitalizes the first letter so the name can open a sentence: "the Sun" becomes "The
        /// Sun", while "Mercury" stays as it is.
        /// </summary>
        static string TheCap(Body b) { var s = The(b); return char.ToUpper(s[0]) + s.Substring(1); }
        /// <summary>
        /// Renders bodies as "glyph name" pairs joined by commas, in the order the sequence yields
        /// them.
        /// </summary>
        static string List(IEnumerable<Body> bodies) =>
            string.Join(", ", bodies.Select(b => Glyph(b) + " " + Name(b)));

        /// <summary>
        /// A rest zone is a ring of one planet that is direct and receives no satellites. An
        /// alienation zone is the same single-planet ring with the planet retrograde, so the two
        /// tests can never both hold.
        /// </summary>
        static bool IsRestZone(Formula f, List<Body> ring) =>
            ring.Count == 1 && !f[ring[0]].Retrograde && !f.Satellites(ring[0]).Any();
        static bool IsAlienationZone(Formula f, List<Body> ring) =>
            ring.Count == 1 && f[ring[0]].Retrograde && !f.Satellites(ring[0]).Any();
        /// <summary>
        /// Returns the first ring that holds the body, or null when no ring does.
        /// </summary>
        static List<Body> RingOf(Formula f, Body b) => f.Rings.FirstOrDefault(r => r.Contains(b));

        /// <summary>
        /// Names.SignIn phrases get a lowercase first letter so they fit mid-sentence, as in
        /// StateLine and the Indigo headings.
        /// </summary>
        static string SignIn(int sign)
        {
            var s = Names.SignIn[sign];
            return char.ToLower(s[0]) + s.Substring(1);
        }
        static string PointsWord(int n) => Names.Points(n);

        // --------------------------------------------------------------- building

        /// <summary>The whole interpretation, in order, with headings for the parts.</summary>
        public static List<InterpretationBlock> Build(Formula f, PersonType type,
                                                      DateTime? birthLocal = null,
                                                      Func<DateTime, DateTime> toUtc = null)
        {
            // One writer collects every block. Sections append in call order, so the order of the
            // calls below is the order of the output.
            var w = new Writer();
            // Shared by CenterSection and OrbitSection through Essence. It is created once here so
            // that a body already described in the center is not described again on an orbit.
            var shown = new HashSet<Body>();

            GeneralView(w, f);
            TypeSection(w, type);
            RetroSection(w, f);
            CenterSection(w, f, shown);
            OrbitSection(w, f, shown);
            FictiveSection(w, f);
            SignsSection(w, f);
            DegreesSection(w, f);
            CrossesSection(w, f);
            ZonesSection(w, f);
            ChakrasSection(w, f);
            PointsSection(w, f);
            SoulSection(w);
            // The solar effect needs both the local birth time and a converter to UTC. If either
            // one is absent, the whole section is left out.
            if (birthLocal.HasValue && toUtc != null) SolarEffectSection(w, f, birthLocal.Value, toUtc);
            IndigoSection(w, f);
            LifeSection(w, f);
            ReadingSection(w);

            return w.Blocks;
        }

        /// <summary>
        /// Looks up texts under the "extra" node. A null or blank result is dropped later by
        /// Writer.Text.
        /// </summary>
        static string Extra(params string[] path) => Json.Text(Data, new[] { "extra" }.Concat(path).ToArray());

        /// <summary>
        /// Example: Leo is sign 4, and 4 % 4 = 0, so it shares fire with Aries; Cancer, sign 3,
        /// gives water.
        /// </summary>
        static int ElementOf(int sign) => sign % 4;            // Aries element 0, then going round the circle
        /// <summary>
        /// Example: Cancer, sign 3, gives 0 and joins Aries in the cardinal cross; Leo, sign 4,
        /// gives 1, the fixed cross.
        /// </summary>
        static int CrossOf(int sign) => sign % 3;              // Cardinal 0, Fixed 1, Mutable 2

        /// <summary>
        /// ElementKey is used for JSON lookups and ElementName for the displayed words. Both are
        /// indexed by ElementOf.
        /// </summary>
        static readonly string[] ElementKey = { "fire", "earth", "air", "water" };
        static readonly string[] ElementName = { "fire", "earth", "air", "water" };
        /// <summary>The element that a given element needs: fire–air, earth–water, air–fire, water–earth.</summary>
        static readonly int[] ElementNeeds = { 2, 3, 0, 1 };
        /// <summary>
        /// Indexed by CrossOf: the keys are used for JSON lookups and the names for headings.
        /// </summary>
        static readonly string[] CrossKey = { "cardinal", "fixed", "mutable" };
        static readonly string[] CrossName = { "Cardinal cross", "Fixed cross", "Mutable cross" };

        // decan rulers, three per sign
        static readonly Body[,] DecanRuler =
        {
            { Body.Mars,    Body.Sun,     Body.Jupiter },    // Aries
            { Body.Venus,   Body.Mercury, Body.Saturn },     // Taurus
            { Body.Mercury, Body.Venus,   Body.Saturn },     // Gemini
            { Body.Moon,    Body.Mars,    Body.Jupiter },    // Cancer
            { Body.Sun,     Body.Jupiter, Body.Mars },       // Leo
            { Body.Mercury, Body.Saturn,  Body.Venus },      // Virgo
            { Body.Venus,   Body.Saturn,  Body.Mercury },    // Libra
            { Body.Mars,    Body.Jupiter, Body.Moon },       // Scorpio
            { Body.Jupiter, Body.Mars,    Body.Sun },        // Sagittarius
            { Body.Saturn,  Body.Venus,   Body.Mercury },    // Capricorn
            { Body.Saturn,  Body.Mercury, Body.Venus },      // Aquarius
            { Body.Jupiter, Body.Moon,    Body.Mars },       // Pisces
        };
        // "royal" and "beggar" degrees of each sign, counted from 1; 0 — none
        static readonly int[] RoyalDegree  = { 18, 0, 9, 0, 7, 25, 0, 13, 0, 11, 30, 0 };
        /// <summary>
        /// Both tables are compared with the 1-based degree deg + 1 in DegreesSection. A planet at
        /// 17.4° of Aries therefore counts as degree 18 and hits Aries' royal degree.
        /// </summary>
        static readonly int[] BeggarDegree = { 23, 0, 13, 0, 10, 0, 1, 19, 0, 19, 0, 4 };

        /// <summary>
        /// Works like List, but for sign numbers, showing the sign glyph and name.
        /// </summary>
        static string SignList(IEnumerable<int> signs) =>
            string.Join(", ", signs.Select(x => Names.SignGlyph[x] + " " + Names.Sign[x]));

        static void SignsSection(Writer w, Formula f)
        {
            // the planets of the center and their signs
            var center = Formula.Planets.Where(p => f[p].Orbit == 0).ToList();
            // Each sign that holds at least one center planet gets a single subsection, however
            // many planets share it. The signs come in zodiac order.
            var distinct = center.Select(p => f[p].Sign).Distinct().OrderBy(x => x).ToList();
            w.Section("Signs of the center planets");
            w.Text("A planet works by the laws of the sign it stands in, the way a guest lives by the "
                 + "rules of the host's house. That is why the signs holding the center planets "
                 + "say especially much about a person.");

            foreach (int sg in distinct)
            {
                string key = SignKey[sg];
                // The sign's age span is seven years per sign, starting from Aries at 0. For
                // example, Leo, sign 4, reads "28 to 35".
                w.Sub(Names.SignGlyph[sg] + " " + Names.Sign[sg] + " — "
                      + List(center.Where(p => f[p].Sign == sg))
                      + "; age of the sign: " + (sg * 7) + " to " + (sg * 7 + 7));
                // Both the main sign text and sign_extra are written. The body, chakra, stones and
                // elements lines below appear only when their lookups are not null.
                w.Text(Extra("signs", key, "text"));
                w.Text(Extra("sign_extra", key));
                // body parts, chakra, stones and chemical elements of the sign
                string body = Extra("signs", key, "body");
                string chakra = Extra("signs", key, "chakra");
                string stones = Extra("signs", key, "stones");
                string elements = Extra("signs", key, "elements");
                if (body != null) w.Text("In the body: " + body + ".");
                if (chakra != null) w.Text("Chakra: " + chakra + ".");
                if (stones != null) w.Text("Stones: " + stones + ".");
                if (elements != null) w.Text("Chemical elements of the sign: " + elements + ".");
            }

            // the first planet of Aries speaks of the profession
            var first = Formula.Planets.Where(p => f[p].Sign == 0).OrderBy(p => f[p].DegreeInSign).ToList();
            // Planets in Aries are sorted by degree, so the one with the lowest degree counts as
            // "first". With no planet in Aries, the sentence is skipped.
            if (first.Count > 0)
                w.Text("The first planet in Aries, " + Glyph(first[0]) + " " + Name(first[0])
                     + ", often hints at the profession the person will choose.");
        }

        /// <summary>Triplicities: +1 for day, –1 for night, 0 where there is none.</summary>
        static int DayNight(Body b, int sign)
        {
            // Only the seven classical planets can return a nonzero value, each for at most two
            // signs. For example, the Sun in Leo (4) gives +1 and the Moon in Cancer (3) gives −1.
            // Mars gives +1 in Aries (0) and −1 in Scorpio (7).
            switch (b)
            {
                case Body.Sun:     return sign == 4 ? 1 : 0;
                case Body.Moon:    return sign == 3 ? -1 : 0;
                case Body.Mercury: return sign == 5 ? -1 : sign == 2 ? 1 : 0;
                case Body.Venus:   return sign == 6 ? 1 : sign == 1 ? -1 : 0;
                case Body.Mars:    return sign == 7 ? -1 : sign == 0 ? 1 : 0;
                case Body.Jupiter: return sign == 11 ? -1 : sign == 8 ? 1 : 0;
                case Body.Saturn:  return sign == 10 ? 1 : sign == 9 ? -1 : 0;
                default:           return 0;
            }
        }

        static void DegreesSection(Writer w, Formula f)
        {
            // The section opens with three fixed method texts. Then comes one subsection per
            // planet, then summary notes only where the loop found a case, and last the Moon's
            // station and lunar day.
            w.Section("Degrees, decans and the Moon");
            w.Text(Methods.Text("degrees", "intro"));
            w.Text(Methods.Text("degrees", "decans"));
            w.Text(Methods.Text("degrees", "dvads"));

            // Holds twelve dwad texts indexed by sign number. The count is checked before
            // indexing, so a shorter list leaves a dwad without text.
            var dwads = Methods.List("degrees", "houses");
            // These flags let each explanatory note appear once after the loop, and only when at
            // least one planet needed it.
            bool anyRoyal = false, anyBeggar = false, anyDayNight = false;
            foreach (var b in Formula.Planets)
            {
                var st = f[b];
                // Degrees and minutes are both floored, so 17.4° shows as 17°24′.
                int deg = (int)Math.Floor(st.DegreeInSign), min = (int)Math.Floor((st.DegreeInSign - deg) * 60);
                // Each decan spans ten degrees: 0–9 give the first, 10–19 the second, and 20 and
                // up the third. The Min keeps a value of 30 in the third.
                int decan = Math.Min(2, deg / 10);
                // DecanRuler rows are signs and columns are decans, so Aries at 17° gives the Sun.
                var ruler = DecanRuler[st.Sign, decan];
                // Each sign is split into 12 dwads of 2.5°, counted from the sign itself. For
                // example, 17.4° gives the 7th dwad: Libra in Aries, Scorpio in Taurus. The Min
                // keeps 30° inside the 12th.
                int dwad = (st.Sign + Math.Min(11, (int)Math.Floor(st.DegreeInSign / 2.5))) % 12;

                // Tags for royal and beggar degrees are appended to this heading further down, so
                // it is written only after those checks.
                string head = Glyph(b) + " " + Name(b) + (st.Retrograde ? " R" : "") + " — "
                    + deg + "°" + min.ToString("00", Inv) + "′ " + Names.Sign[st.Sign];
                // Names the decan ruler with its article and tone text, then the dwad sign. The
                // dwad's own text is added only if the list reaches that index.
                string line = Names.Ordinal(decan + 1) + " decan, ruled by " + The(ruler) + " — "
                    + Methods.Planet(ruler, "degrees", "decan_tone") + ". Dwad of " + Names.Sign[dwad]
                    + (dwad < dwads.Count ? " — " + dwads[dwad] : "") + ".";

                int num = deg + 1;                                   // per sign, from 1 to 30
                if (RoyalDegree[st.Sign] == num) { head += " · royal degree"; anyRoyal = true; }
                if (BeggarDegree[st.Sign] == num) { head += " · beggar degree"; anyBeggar = true; }
                // A triplicity remark joins the decan line as a new sentence, which is why the
                // planet name is capitalized.
                int dn = DayNight(b, st.Sign);
                if (dn != 0)
                {
                    line += " " + TheCap(b) + " " + Methods.Text("degrees", dn > 0 ? "day" : "night") + ".";
                    anyDayNight = true;
                }

                // The subsection carries the body and its retrograde flag along with the heading,
                // so whatever consumes the blocks can mark the planet.
                w.Sub(head, b, st.Retrograde);
                w.Text(line);
            }
            if (anyRoyal) w.Text(Methods.Text("degrees", "royal"));
            if (anyBeggar) w.Text(Methods.Text("degrees", "beggar"));
            if (anyDayNight) w.Text(Methods.Text("degrees", "day_night"));

            // the Moon's stations and lunar days
            double moon = f[Body.Moon].Longitude;
            // One station is one 28th of the zodiac, about 12.86°, counted from the Moon's
            // longitude. For example, 100° gives floor(7.78) + 1 = station 8, and the Min keeps
            // 360° at station 28.
            int station = Math.Min(28, (int)Math.Floor(moon / 12.857142857142858) + 1);
            // The lunar day is counted from how far the Moon stands ahead of the Sun, normalized
            // with AstroMath.Norm360.
            double elongation = AstroMath.Norm360(moon - f[Body.Sun].Longitude);
            // 360 divided by this step is about 29.53, so the elongation is cut into steps of
            // about 12.19°. An elongation of 100° gives day 9, and the Min caps the result at 30.
            int day = Math.Min(30, (int)Math.Floor(elongation / 12.190749056850848) + 1);
            // Seven lunar days make one phase: days 1–7 give 0 and days 22–28 give 3. Days 29 and
            // 30 would give 4, which the Min pulls back to 3.
            int phase = Math.Min(3, (day - 1) / 7);
            w.Sub("☽ Lunar station " + station + ", " + Names.Ordinal(day) + " lunar day", Body.Moon, false);
            w.Text(Methods.Text("degrees", "stations"));
            var phases = Methods.List("degrees", "phases");
            // The phase text is written only when the JSON list is long enough for the index.
            if (phase < phases.Count) w.Text(phases[phase]);
        }

        static void CrossesSection(Writer w, Formula f)
        {
            w.Section("Crosses and elements");
            w.Text(Extra("crosses", "general"));

            // byCross[c] lists the planets whose sign falls in cross c; each planet lands in
            // exactly one list.
            var byCross = Enumerable.Range(0, 3)
                .Select(c => Formula.Planets.Where(p => CrossOf(f[p].Sign) == c).ToList()).ToList();
            // topCross is the largest count, and every cross tied at that count gets its text.
            int topCross = byCross.Max(l => l.Count);
            for (int c = 0; c < 3; c++)
            {
                var list = byCross[c];
                if (list.Count == 0)
                    w.Sub(CrossName[c] + " — no planets");
                else
                    w.Sub(CrossName[c] + " — " + list.Count + ": " + List(list));
                // A cross gets its descriptive text when it leads or holds four or more planets.
                // An empty cross gets the fixed "deaf" note, and any other cross gets only its
                // heading.
                if (list.Count == 0)
                    w.Text("The cross is empty, “deaf.” Its way of acting comes hard to the person, who draws this energy from the people nearby.");
                else if (list.Count == topCross || list.Count >= 4)
                    w.Text(Extra("crosses", CrossKey[c]));
            }
            w.Text(Extra("crosses", "team"));

            var byElement = Enumerable.Range(0, 4)
                .Select(e => Formula.Planets.Where(p => ElementOf(f[p].Sign) == e).ToList()).ToList();
            int topEl = byElement.Max(l => l.Count);
            // The heading gives the planet count of all four elements, zeros included.
            w.Sub("Elements: " + string.Join(", ", Enumerable.Range(0, 4).Select(e => ElementName[e] + " — " + byElement[e].Count)));
            w.Text(Extra("elements_vamp", "general"));
            for (int e = 0; e < 4; e++)
            {
                // As with the crosses, every element tied for the largest count gets the full set
                // of texts below.
                if (byElement[e].Count == topEl)
                {
                    w.Text("Most planets are in the element of " + ElementName[e] + ": " + List(byElement[e]) + ".");
                    w.Text(Extra("elements", ElementKey[e]));
                    w.Text(Extra("elements_vamp", ElementKey[e]));
                    // ElementNeeds pairs fire with air and earth with water, in both directions.
                    // The note appears only when the leading element's partner holds no planet.
                    int need = ElementNeeds[e];
                    if (byElement[need].Count == 0)
                        w.Text("The element of " + ElementName[e] + " needs the element of " + ElementName[need]
                             + ", and the formula has none of it. It is worth seeking in the people nearby, in one's occupations and in the place one lives.");
                }
            }
            // Empty elements are noted after the leaders, each in its own sentence.
            for (int e = 0; e < 4; e++)
                if (byElement[e].Count == 0)
                    w.Text("The element of " + ElementName[e] + " holds no planets — its qualities will have to be grown consciously.");

            // Collects signs where none of Formula.Planets stands; fictive points are not counted.
            var freeSigns = Enumerable.Range(0, 12)
                .Where(sg => Formula.Planets.All(p => f[p].Sign != sg)).ToList();
            if (freeSigns.Count > 0)
            {
                w.Sub("Signs without planets — " + freeSigns.Count + ": " + SignList(freeSigns));
                w.Text(Extra("empty", "general"));
                // Aries, Taurus and Gemini all empty — "no early start in life"
                if (freeSigns.Contains(0) && freeSigns.Contains(1) && freeSigns.Contains(2))
                    w.Text(Extra("empty", "youth"));
            }
        }

        static void ZonesSection(Writer w, Formula f)
        {
            w.Section("YANG, YIN and DEN zones");
            w.Text(Extra("zones", "general"));
            // part holds the JSON keys and title the headings, both indexed by zone number.
            string[] part = { "yan", "yin", "den" };
            string[] title = { "YANG zone, ages 0–28", "YIN zone, ages 28–56", "DEN zone, ages 56–84" };
            for (int z = 0; z < 3; z++)
            {
                // Sign / 4 splits the zodiac into three blocks of four signs. Aries–Cancer give
                // zone 0, Leo–Scorpio give 1 and Sagittarius–Pisces give 2.
                var list = Formula.Planets.Where(p => f[p].Sign / 4 == z).ToList();
                w.Sub(title[z] + " — " + (list.Count == 0 ? "no planets" : List(list)));
                w.Text(Extra("zones", part[z]));
                // The zone text is always written; the silent-zone note is added only when the
                // zone holds no planet.
                if (list.Count == 0)
                    w.Text("The zone is silent: the person will have to fill its program on their own.");
            }
            // Signs from 8 onward form the DEN block, so this note applies when the Sun stands
            // there.
            if (f[Body.Sun].Sign >= 8)
                w.Text(Extra("den_note"));
        }

        static void ChakrasSection(Writer w, Formula f)
        {
            // six pairs of opposite signs, one pair for each chakra
            var axes = new[] { new[] { 1, 7 }, new[] { 5, 11 }, new[] { 3, 9 }, new[] { 4, 10 },
                               new[] { 2, 8 }, new[] { 0, 6 } };
            // Each axis is a pair of signs six apart. The chakra number is the pair's position in
            // axes, not its zodiac order, so the first chakra reads Taurus and Scorpio.
            w.Section("Chakras");
            w.Text(Extra("chakras", "general"));
            // The chakra texts come from an "items" list under extra/chakras. If the node is not a
            // dictionary or has no items, an empty list is used and only the headings appear.
            var chakraTexts = Json.Node(Data, "extra", "chakras") is Dictionary<string, object> chakras
                ? (chakras.TryGetValue("items", out var items) ? (List<object>)items : new List<object>()) : new List<object>();
            for (int i = 0; i < 6; i++)
            {
                var list = Formula.Planets.Where(p => f[p].Sign == axes[i][0] || f[p].Sign == axes[i][1]).ToList();
                // A chakra whose two signs hold no planet is skipped, and its item text is skipped
                // with it.
                if (list.Count == 0) continue;
                w.Sub(Names.Ordinal(i + 1) + " chakra — " + List(list));
                if (i < chakraTexts.Count) w.Text(chakraTexts[i] as string);
            }
            // A seventh item, if the list has one, is written once after all six chakras.
            if (chakraTexts.Count > 6) w.Text(chakraTexts[6] as string);
        }

        static void SoulSection(Writer w)
        {
            w.Section("Soul levels");
            w.Text(Extra("soul_levels", "general"));
            // After the general text, each item under soul_levels becomes a paragraph of its own.
            if (Json.Node(Data, "extra", "soul_levels") is Dictionary<string, object> levels
                && levels.TryGetValue("items", out var items))
                foreach (object line in (List<object>)items)
                    w.Text(line as string);
        }

        /// <summary>How much the Sun on each birthday stands ahead of (+) or behind (−) its
        /// birth position.</summary>
        static void SolarEffectSection(Writer w, Formula f, DateTime birth, Func<DateTime, DateTime> toUtc)
        {
            // The natal Sun's longitude is the fixed reference that every birthday is measured
            // against.
            double natal = f[Body.Sun].Longitude;
            var rows = new List<Tuple<int, double>>();
            // Covers up to 84 birthdays after the birth year, never going past 2999. For a birth
            // year of 2999 or later the loop does not run, and the section is skipped below.
            for (int year = birth.Year + 1; year <= Math.Min(birth.Year + 84, 2999); year++)
            {
                // A 29 February birthday falls on 28 February in years that lack that date.
                int d = Math.Min(birth.Day, DateTime.DaysInMonth(year, birth.Month));
                // The birthday keeps the birth hour, minute and second in local time. toUtc
                // converts it before the Julian day is taken.
                var bday = new DateTime(year, birth.Month, d, birth.Hour, birth.Minute, birth.Second);
                double sun = Ephemeris.Position(Body.Sun, AstroMath.JulianDay(toUtc(bday)));
                // The difference goes through AstroMath.Norm180 and is multiplied by 60 to give
                // arc minutes. For example, 0.3° becomes +18.0′.
                rows.Add(Tuple.Create(year, AstroMath.Norm180(sun - natal) * 60.0));     // in arc minutes
            }
            if (rows.Count == 0) return;

            w.Section("Solar effect");
            w.Text(Extra("solar_effect"));
            w.Text("Below: by how many minutes of arc the Sun on the birthday stands ahead of (+) or "
                   + "behind (−) its birth position, year by year.");
            // Writes six years per paragraph, each with a sign, one decimal and an up or down
            // marker. Zero counts as ahead.
            for (int i = 0; i < rows.Count; i += 6)
                w.Text(string.Join("   ", rows.Skip(i).Take(6).Select(r => r.Item1 + ": "
                    + (r.Item2 >= 0 ? "+" : "−") + Math.Abs(r.Item2).ToString("0.0", Inv) + "′"
                    + (r.Item2 >= 0 ? " ▲" : " ▼"))));

            var setbacks = new List<int>();                // years when a rise turns into a dip below
            // A setback needs three years in a row: the value falls, the year before did not fall,
            // and the new value is below zero. For example, +3′, +5′, −2′ marks the third year.
            for (int i = 2; i < rows.Count; i++)
                if (rows[i].Item2 < rows[i - 1].Item2 && rows[i - 1].Item2 >= rows[i - 2].Item2 && rows[i].Item2 < 0)
                    setbacks.Add(rows[i].Item1);
            // Every row below zero counts as a weak year.
            int weak = rows.Count(r => r.Item2 < 0);
            w.Text("Weak years (the Sun behind): " + weak + " of " + rows.Count + ".");
            if (setbacks.Count > 0)
                w.Text("Years when a rise turns into a dip below the birth position call for special care: "
                       + string.Join(", ", setbacks) + ".");
        }

        // --- the ways of work with the formula: center — orbit, center — center ---

        static void GeneralView(Writer w, Formula f)
        {
            w.Section("General view of the formula");
            w.Text(Method("center_meaning"));

            // The number of rings decides the heading and the center_types text: one ring, two
            // rings, or three and more.
            int rings = f.Rings.Count;
            w.Sub(rings == 1 ? "One center" : rings == 2 ? "Two centers" : "Centers: " + rings + " — three or more");
            w.Text(Method("center_types", rings == 1 ? "one_center" : rings == 2 ? "two_centers" : "three_plus_centers"));

            if (rings > 1)
            {
                // With several centers, the leading one is the ring with the most planets. A tie
                // goes to the ring whose planets have the larger sum of ExternalCount, and First
                // takes the earliest ring left in the tie.
                var main = f.Rings.OrderByDescending(r => r.Count).ThenByDescending(r => r.Sum(p => f.ExternalCount(p))).First();
                w.Text("The person lives most of all by the center that has more planets: " + List(main) + ".");
            }

            // each center gets its type: rest zone, alienation zone, pie / scales / pendulum
            foreach (var ring in f.Rings)
            {
                // Rest and alienation zones end their ring's turn with continue, so they get none
                // of the general center texts.
                if (IsRestZone(f, ring))
                {
                    w.Sub("Rest zone: " + List(ring), ring[0]);
                    w.Text(Method("rest_zone", "meaning"));
                    // Any fictive point at the rest-zone planet adds a note that the rest will not
                    // be quiet.
                    if (f.FictiveAt(ring[0]).Any())
                        w.Text(List(f.FictiveAt(ring[0])) + " comes to the planet of the rest zone — there will be no quiet rest: the fictive point adds its own theme, and with the karmic Node the person rests by working and growing.");
                    continue;
                }
                if (IsAlienationZone(f, ring))
                {
                    w.Sub("Alienation zone: " + List(ring), ring[0], true);
                    w.Text(Retro("alienation_zone", "meaning"));
                    continue;
                }
                w.Sub("Center: " + List(ring));
                if (ring.Count == 1) w.Text(Method("center_types", "one_planet"));
                else if (ring.Count == 2) w.Text(Method("center_types", "two_planets"));
                else w.Text(Method("center_types", "three_plus_planets"));

                // A two-planet ring is classified by how many of its planets have satellites: none
                // makes a "pie", one makes "scales" and both make a "pendulum".
                if (ring.Count == 2)
                {
                    int ext = ring.Count(p => f.Satellites(p).Any());
                    if (ext == 0)
                    {
                        w.Text("This is a “pie”: two planets in mutual reception that no arrow from outside reaches. "
                             + "Such a center works like a private program — the person writes it, performs it and listens to it alone.");
                        if (ring.Any(p => f[p].Retrograde))
                            w.Text("The “pie” has a retrograde planet — it gets a “filling,” an inner poison with which the person poisons themselves. It has to be recognized and rendered harmless.");
                    }
                    else if (ext == 1)
                        w.Text("These are “scales”: only " + List(ring.Where(p => f.Satellites(p).Any()))
                             + " gets outside support. It is stronger and leads; the other planet lives on its own reserve and depends on the first.");
                    else
                        w.Text("This is a “pendulum”: both planets get support from outside. "
                             + "They spur each other on, and the person's decisions keep swinging from side to side.");
                    // This note is checked for every two-planet ring, whatever its type.
                    if (ring.Contains(Body.Mars) && ring.Contains(Body.Neptune))
                        w.Text("Mars and Neptune together in a closed center make “hot water”: there is a leaning toward drink, and it needs watching.");
                }
            }

            // the receiver and the transmitter: who brings arrows into the center from outside
            var receivers = Formula.Planets.Where(p => f[p].Orbit == 0 && f.Satellites(p).Any()).ToList();
            // Only Formula.Planets are counted, so fictive points never affect the center–outside
            // balance.
            int inCenter = Formula.Planets.Count(p => f[p].Orbit == 0);
            int onOrbits = Formula.Planets.Length - inCenter;
            if (receivers.Count > 0)
            {
                // One to three receivers get a word; from four on, the number is used, as in
                // "4-program".
                string type = receivers.Count == 1 ? "one-program" : receivers.Count == 2 ? "two-program" : receivers.Count == 3 ? "three-program" : receivers.Count + "-program";
                w.Sub("Receiver");
                w.Text("The formula works like a radio receiver. The arrows from outside enter the center through "
                     + (receivers.Count == 1 ? "the planet " : "the planets ") + List(receivers) + " — a " + type + " receiver. The other center planets do not receive; they unpack what has come in.");
            }
            // When the center holds fewer planets than the orbits, neither of these sentences is
            // written.
            if (inCenter == onOrbits)
                w.Text("There are as many planets in the center as outside it (" + inCenter + " and " + onOrbits + ") — the receiver can also work as a transmitter.");
            else if (inCenter > onOrbits)
                w.Text("There are more planets in the center than outside it (" + inCenter + " against " + onOrbits + "): the more there are in the center, the more the formula transmits and the less it receives.");

            int first = Formula.Planets.Count(p => f[p].Orbit == 1);
            // The compact case needs at least one planet outside the center and none beyond the
            // 1st orbit. Otherwise the count on the 1st orbit picks the note, and two or three
            // planets there give no note.
            if (onOrbits > 0 && Formula.Planets.All(p => f[p].Orbit <= 1))
            {
                w.Text("The formula is compact: all planets outside the center stand on the 1st orbit. "
                     + "The soul is easy to reach and open to the world, unless retrograde planets get in the way.");
            }
            else if (first == 1)
                w.Text("There is one planet on the 1st orbit — the choice of paths to the world is narrowed.");
            else if (first == 0)
                w.Text("There is not a single planet on the 1st orbit — the hardest position: no wish to step out of one's center to meet the world.");
            else if (first >= 4)
                w.Text("There are many planets on the 1st orbit — the bond with the world is rich and lively.");
        }

        // ------------------------------------------------------- solar / lunar

        static void TypeSection(Writer w, PersonType type)
        {
            w.Section("Solar or lunar type");
            w.Text(Retro("solar_lunar", "definition"));
            // Solar writes only the solar texts and Lunar only the lunar ones. A value that is
            // neither writes both, worded as conditions.
            if (type != PersonType.Lunar)
            {
                w.Sub(type == PersonType.Solar ? "Solar type" : "If the person is solar", Body.Sun);
                w.Text(Retro("solar_lunar", "solar"));
            }
            if (type != PersonType.Solar)
            {
                w.Sub(type == PersonType.Lunar ? "Lunar type" : "If the person is lunar", Body.Moon);
                w.Text(Retro("solar_lunar", "lunar"));
            }
            // each type has its own shadow
            if (type != PersonType.Lunar)
            {
                w.Sub("The shadow of the solar type", Body.Sun);
                w.Text(Extra("types_shadow", "solar"));
            }
            if (type != PersonType.Solar)
            {
                w.Sub("The shadow of the lunar type", Body.Moon);
                w.Text(Extra("types_shadow", "lunar"));
            }
            // The balance text is written for every type.
            w.Sub("Sun and Moon — the law of the great balance");
            w.Text(Json.Text(Data, "balance"));
        }

        // ----------------------------------------------------------- R-planets

        static void RetroSection(Writer w, Formula f)
        {
            var retros = Formula.Planets.Where(p => f[p].Retrograde).ToList();
            w.Section("Retrograde planets");
            // With no retrograde planets, the section ends after a single sentence.
            if (retros.Count == 0)
            {
                w.Text("The formula has no retrograde planets: all forces go straight ahead, "
                     + "without returns and reviews of the past.");
                return;
            }

            w.Text("The formula has " + retros.Count + " R-" + (retros.Count == 1 ? "planet" : "planets")
                 + ": " + List(retros) + ".");
            w.Text(Retro("retro_general"));
            w.Text(Retro("retro_count"));
            // Three or more R-planets add the "tucha" text.
            if (retros.Count >= 3)
                w.Text(Retro("tucha", "meaning"));

            // Retrograde planets in the center and on the orbits are listed separately, so a
            // formula with both kinds gets both subsections.
            if (retros.Any(p => f[p].Orbit == 0))
            {
                w.Sub("R in the center: " + List(retros.Where(p => f[p].Orbit == 0)));
                w.Text(Retro("retro_in_center"));
            }
            if (retros.Any(p => f[p].Orbit > 0))
            {
                w.Sub("R on the orbits: " + List(retros.Where(p => f[p].Orbit > 0)));
                w.Text(Retro("retro_on_orbits"));
            }
        }

        // ----------------------------------------------------------- helpers

        static string StateLine(Formula f, Body b)
        {
            // Produces "glyph name [R] — sign phrase, short state word, points word". Strength
            // supplies both the state word and the number of points.
            var st = f[b];
            return Glyph(b) + " " + Name(b) + (st.Retrograde ? " R" : "") + " — "
                 + SignIn(st.Sign) + ", " + Names.StateShort[st.Strength] + ", " + PointsWord(st.Strength);
        }

        /// <summary>
        /// Writes the planet's essence and then, for the ten PlanetKey bodies, its long card from
        /// extra/planet_cards.
        /// </summary>
        static void Essence(Writer w, Body b, HashSet<Body> shown)
        {
            if (!shown.Add(b)) return;     // planets that occur twice get the essence only once
            w.Text(Planet(b, "essence"));
            // the long account of the planet's gift
            if ((int)b < PlanetKey.Length) w.Text(Extra("planet_cards", PlanetKey[(int)b]));
        }

        static void StrengthAndSign(Writer w, Formula f, Body b)
        {
            var st = f[b];
            // StrengthKey maps the strength to its JSON key. Strengths 0 to 2 (exile, fall and
            // enmity) also get the "weak" text.
            w.Text(Planet(b, "by_strength", StrengthKey[st.Strength]));
            if (st.Strength <= 2) w.Text(Planet(b, "by_strength", "weak"));
            w.Text(Planet(b, "by_sign", SignKey[st.Sign]));
        }

        // -------------------------------------------------------- the center

        static void CenterSection(Writer w, Formula f, HashSet<Body> shown)
        {
            w.Section("Center planets");

            // more guests first, then in the order of the bodies
            var order = Formula.Planets.Where(p => f[p].Orbit == 0)
                .OrderByDescending(p => f.ExternalCount(p)).ThenBy(p => (int)p);
            // Center planets are ordered by descending ExternalCount, so the planets that receive
            // the most come first; ties keep Body order.
            foreach (var b in order.ToList())
            {
                var st = f[b];
                // The planet's ring decides which center texts apply below.
                var ring = RingOf(f, b);

                w.Sub(StateLine(f, b), b, st.Retrograde);
                Essence(w, b, shown);

                // The rest-zone and alienation-zone texts replace the general center texts.
                // Otherwise the center text is written, plus the alone and retro texts where they
                // apply.
                if (IsRestZone(f, ring))
                    w.Text(Planet(b, "rest_zone"));
                else if (IsAlienationZone(f, ring))
                    w.Text(Planet(b, "alienation_zone"));
                else
                {
                    w.Text(Planet(b, "center"));
                    if (ring.Count == 1) w.Text(Planet(b, "center_alone"));
                    if (st.Retrograde) w.Text(Planet(b, "center_retro"));
                }
                StrengthAndSign(w, f, b);

                // A pair text is looked up for each other planet of the same ring. Pairs without
                // text are skipped, so no line appears for them.
                foreach (var other in ring.Where(p => p != b))
                {
                    var text = Planet(b, "center_with", PlanetKey[(int)other]);
                    if (text != null) w.Text(Glyph(b) + " with " + Glyph(other) + ": " + text);
                }

                // A planet with satellites gets the "exalted" note. A planet without satellites
                // gets the hidden-strength note only when its ring has two or more planets.
                var satellites = f.Satellites(b).ToList();
                if (satellites.Count > 0)
                {
                    w.Text("Arrows come to the planet from " + List(satellites)
                         + ". It is “exalted” — it shows itself stronger and more visibly.");
                    w.Text(Planet(b, "arrows"));
                }
                else if (ring.Count > 1)
                    w.Text("No arrows come to the planet from outside — it is a hidden strength the person uses for themselves; to others it shows itself unexpectedly.");

                // Strength 0 is exile, the lowest level.
                if (st.Strength == 0)
                    w.Text("A center planet with zero points is a must-do task of life: to restore its strength. "
                         + "Powerless center planets, and retrograde ones above all, are the first to breed illnesses.");
            }
        }

        // -------------------------------------------------------- the orbits

        static void OrbitSection(Writer w, Formula f, HashSet<Body> shown)
        {
            var orbiting = Formula.Planets.Where(p => f[p].Orbit > 0).ToList();
            w.Section("Planets on the orbits");
            if (orbiting.Count == 0)
            {
                w.Text("All planets stand in the center — there are no orbits. The person lives by "
                     + "themselves, by their own spirit; the world's help comes through the center itself.");
                return;
            }

            w.Text(Method("orbits_general"));
            bool transuranianSpoken = false;
            // Orbits are visited in ascending order, each once, however many planets stand on it.
            foreach (int n in orbiting.Select(p => f[p].Orbit).Distinct().OrderBy(n => n))
            {
                string head = Names.OrbitName(n) + " — " + Names.Ordinal(n) + " orbit";
                // Orbits 1 to 4 take their age from OrbitAges; for example, orbit 2 reads "from
                // age 21 to 42".
                if (n <= OrbitAges.Length) head += ", comes into play " + OrbitAges[n - 1];
                w.Sub(head);

                // Orbits 1 to 3 have their own method keys; every orbit from 4 on shares the "4+"
                // text.
                string orbitKey = n <= 3 ? n.ToString(Inv) : "4+";
                w.Text(Method("orbits", orbitKey));
                // transuranianSpoken limits the transuranian text to the first orbit numbered 6 or
                // higher.
                if (n >= 6 && !transuranianSpoken) { w.Text(Method("transuranian_orbits")); transuranianSpoken = true; }

                // The master of orbit n is entry n−1 of Names.OrbitPlanet. Past the end of that
                // table there is no master, and the master remarks below are skipped.
                Body? master = n <= Names.OrbitPlanet.Length ? Names.OrbitPlanet[n - 1] : (Body?)null;

                // The planets of this orbit come in Body order.
                foreach (var b in orbiting.Where(p => f[p].Orbit == n).OrderBy(p => (int)p))
                {
                    var st = f[b];
                    w.Sub(StateLine(f, b) + " → " + Glyph(st.Ruler) + " " + Name(st.Ruler), b, st.Retrograde);
                    Essence(w, b, shown);

                    w.Text(Planet(b, "orbits"));
                    // Looks first for text for this exact orbit number, then, from orbit 2 on,
                    // falls back to the "far" text. On orbit 1 with no exact text, nothing is
                    // written.
                    var byDistance = Planet(b, "orbit_by_distance", n.ToString(Inv)) ?? (n >= 2 ? Planet(b, "orbit_by_distance", "far") : null);
                    w.Text(byDistance);
                    if (st.Retrograde) w.Text(Planet(b, "orbit_retro"));
                    StrengthAndSign(w, f, b);

                    // The master cases are checked in order: the planet rules its own orbit, the
                    // master stands in the center, or the master is elsewhere and the planet is
                    // not exalted (strength 5). An exalted planet with a master outside the center
                    // gets only the exaltation note.
                    if (master == b)
                        w.Text("The planet stands on its own orbit — it is at its culmination, tuned in harmony, and is read much like a center planet.");
                    else if (master.HasValue && f[master.Value].Orbit == 0)
                        w.Text("The master of the orbit, " + Glyph(master.Value) + " " + Name(master.Value)
                             + ", stands in the center and firmly rules the planet: it carries out the master's will in its own style.");
                    else if (master.HasValue && st.Strength != 5)
                        w.Text("The master of the orbit, " + Glyph(master.Value) + " " + Name(master.Value)
                             + ", is not in the center — the planet has no backing from the center and acts as if in fall; it is not worth staking on.");
                    if (st.Strength == 5)
                        w.Text("An exalted planet stays strong and active even on an orbit — through it a person often finds the work they love.");
                    if (st.Retrograde && n == 1)
                        w.Text("An R-planet on the 1st orbit slows down the energies of the planets standing behind it.");
                }
            }
        }

        // -------------------------------------------------------- fictive points

        static void FictiveSection(Writer w, Formula f)
        {
            w.Section("Fictive points");

            // The Node is always described. Its ruler's orbit chooses the center or orbits text,
            // and the ruler itself chooses a per-planet text.
            var node = f[Body.Node];
            w.Sub(Glyph(Body.Node) + " Karmic Node" + (node.Retrograde ? " R" : "") + " → "
                  + Glyph(node.Ruler) + " " + Name(node.Ruler), Body.Node, node.Retrograde);
            w.Text(Retro("node", "general"));
            w.Text(Extra("nodes"));
            w.Text(Retro("node", "positions", f[node.Ruler].Orbit == 0 ? "center" : "orbits"));
            w.Text(Retro("node", "positions", "by_planet", PlanetKey[(int)node.Ruler]));
            w.Text(Retro("node", node.Retrograde ? "retro" : "direct"));
            // A direct Node adds no extra line here.
            if (node.Retrograde && f[node.Ruler].Retrograde)
                w.Text("A retrograde Node leads to a retrograde planet — karma of the past: provocations and trials.");
            else if (node.Retrograde)
                w.Text("A retrograde Node leads to a direct planet — a trial by blessing.");

            bool moonSpoken = false;   // the common text of the two moons comes once
            // Chiron, Lilith and Selena are described in this order, and any that is not Available
            // is skipped. The name string doubles as the key under "fictive".
            foreach (var b in new[] { Body.Chiron, Body.Lilith, Body.Selena })
            {
                var st = f[b];
                if (!st.Available) continue;
                string name = b == Body.Chiron ? "Chiron" : b == Body.Lilith ? "Lilith" : "Selena";
                bool retro = b == Body.Chiron && st.Retrograde;          // the fictive moons have no retrogradation
                w.Sub(Glyph(b) + " " + (b == Body.Chiron ? "Chiron" : b == Body.Lilith ? "Black Moon (Lilith)" : "White Moon (Selena)")
                      + (retro ? " R" : "") + " → " + Glyph(st.Ruler) + " " + Name(st.Ruler), b, retro);

                // The shared text for the two moons goes before whichever moon comes first, which
                // is Lilith unless Lilith is not Available.
                if (b != Body.Chiron && !moonSpoken) { w.Text(Extra("moons")); moonSpoken = true; }

                // essence, then its role in the formula, then the planet it goes to and the sign
                w.Text(Json.Text(Data, "fictive", name, "essence"));
                w.Text(Json.Text(Data, "fictive", name, "in_formula"));
                w.Text(Json.Text(Data, "fictive", name, "by_planet", PlanetKey[(int)st.Ruler]));
                w.Text(Json.Text(Data, "fictive", name, "by_sign", SignKey[st.Sign]));
                // retro can be true only for Chiron, so only Chiron can get the retro text.
                if (retro && b == Body.Chiron)
                    w.Text(Json.Text(Data, "fictive", name, "retro"));
            }

            // When both moons lead to the same planet, one sentence names that planet and adds
            // Selena's notes.
            if (f[Body.Lilith].Ruler == f[Body.Selena].Ruler)
                w.Text("The Black and the White Moon go to the same planet, "
                     + Glyph(f[Body.Lilith].Ruler) + " " + Name(f[Body.Lilith].Ruler) + ". "
                     + Json.Text(Data, "fictive", "Selena", "notes"));
        }

        // ---------------------------------------------------------- points

        static void PointsSection(Writer w, Formula f)
        {
            w.Section("Strength points of the planets");
            w.Text(Method("strength_points", "general"));

            // Max(1, …) keeps the percentages defined when the total is zero. Each share is shown
            // with one decimal.
            int total = Math.Max(1, f.Total);
            Func<int, string> pct = v => (100.0 * v / total).ToString("0.0", Inv);

            w.Sub("Personal points (P) — " + PointsWord(f.Personal) + " (" + pct(f.Personal) + "%)");
            // The thresholds 14, 6 and 9, and the maxima 27, 12 and 18, are written into these
            // sentences; they are not read from the formula.
            w.Text(f.Personal >= 14
                ? "The threshold is 14 of 27. There are enough personal points: a good base for easy self-development."
                : "The threshold is 14 of 27. The personal points fall short of it: development needs a lot of attention.");
            w.Text(Method("strength_points", "personal"));

            w.Sub("Social points (S) — " + PointsWord(f.Social) + " (" + pct(f.Social) + "%)");
            // Below 6 the fight sentence is used, and at 4 or less it gains the clause about
            // domineering natures.
            w.Text(f.Social >= 6
                ? "The threshold is 6 of 12. A good start for entering society in harmony."
                : "The threshold is 6 of 12. Social recognition will have to be won in a fight"
                  + (f.Social <= 4 ? "; this happens to strong, domineering natures." : "."));
            w.Text(Method("strength_points", "social"));

            w.Sub("Transuranian points (T) — " + PointsWord(f.Transpersonal) + " (" + pct(f.Transpersonal) + "%)");
            // From 9 up the science sentence is used, and from 12 up it adds the remark about
            // scientists and writers.
            w.Text(f.Transpersonal >= 9
                ? "The threshold is 9 of 18. There are conditions for science, psychology, mysticism, philosophy; "
                  + "recognition in them comes late" + (f.Transpersonal >= 12 ? ". Such sums, from 12 to 16, are common among scientists and writers." : ".")
                : "The threshold is 9 of 18. The sum is below half: down-to-earth, growing ambitions, reliance on the material.");
            w.Text(Method("strength_points", "transpersonal"));

            w.Sub("Center (C) — " + PointsWord(f.Center) + " (" + pct(f.Center) + "%), outside the center (O) — "
                  + PointsWord(f.Outer) + " (" + pct(f.Outer) + "%)");
            // A tie between center and outer strength reads as the center being stronger.
            w.Text(f.Center >= f.Outer
                ? "The strength of the center is greater than that of the orbits: the person counts more on themselves than on the world's help."
                : "The strength outside the center is greater than the center's: much comes from the world around, and strong planets on the orbits soften the blows from weak center planets.");
            w.Text(Method("strength_points", "center"));
            w.Text(Method("strength_points", "outer"));

            w.Sub("Total (Σ) — " + PointsWord(f.Total));
            w.Text(Method("strength_points", "total"));

            // the planets by strength, from domicile (6) down to exile (0)
            for (int level = 6; level >= 0; level--)
            {
                // Levels run from 6 down to 0, and empty levels are skipped. Each heading
                // capitalizes the short state word, and the level number is the JSON key of its
                // text.
                var list = Formula.Planets.Where(p => f[p].Strength == level).ToList();
                if (list.Count == 0) continue;
                w.Sub(Char.ToUpper(Names.StateShort[level][0]) + Names.StateShort[level].Substring(1)
                      + " (" + PointsWord(level) + "): " + List(list));
                w.Text(Extra("strength_levels", level.ToString(Inv)));
            }
        }

        // ------------------------------------------------------ transuranians

        /// <summary>Extremes, teachers and initiators among the children of the new time.</summary>
        static void IndigoSection(Writer w, Formula f)
        {
            // Each entry pairs a heading with the key of its text under transuranian/indigo.
            // Entries are added in the order extreme, teachers, initiates.
            var signs = new List<Tuple<string, string>>();   // signs by which the group is read
            // True only for a planet that stands in the given sign and in the center.
            Func<Body, int, bool> inCenter = (b, sign) => f[b].Sign == sign && f[b].Orbit == 0;

            // Sign numbers follow SignKey: Pluto in Scorpio (7); Neptune in Aquarius (10) or
            // Pisces (11); Uranus in Capricorn (9) or Aquarius (10), or in Pisces (11) when
            // Neptune is in Aquarius, wherever Neptune stands.
            if (inCenter(Body.Pluto, 7)) signs.Add(Tuple.Create("Indigo extremes — Pluto in Scorpio in the center", "extreme"));
            if (inCenter(Body.Neptune, 10) || inCenter(Body.Neptune, 11))
                signs.Add(Tuple.Create("Indigo teachers — Neptune " + SignIn(f[Body.Neptune].Sign) + " in the center", "teachers"));
            if (inCenter(Body.Uranus, 9) || inCenter(Body.Uranus, 10)
                || (inCenter(Body.Uranus, 11) && f[Body.Neptune].Sign == 10))
                signs.Add(Tuple.Create("Indigo initiates — Uranus " + SignIn(f[Body.Uranus].Sign) + " in the center", "initiates"));

            // When no group applies, the whole section is left out.
            if (signs.Count == 0) return;

            w.Section("Indigo children");
            w.Text(Json.Text(Data, "transuranian", "general"));
            w.Text(Json.Text(Data, "transuranian", "indigo", "general"));
            foreach (var s in signs)
            {
                w.Sub(s.Item1);
                w.Text(Json.Text(Data, "transuranian", "indigo", s.Item2));
            }
            // "extreme" is always added first, so signs[0] is "extreme" exactly when the Pluto
            // test passed. The risk note also needs Pluto to be retrograde.
            if (signs[0].Item2 == "extreme" && f[Body.Pluto].Retrograde)
                w.Text("Pluto is retrograde — this marks a risk group among the extreme children.");
        }

        // ------------------------------------------------------ life

        static void LifeSection(Writer w, Formula f)
        {
            var present = Formula.Planets.Where(p => f[p].Orbit == 0).ToList();

            w.Section("Vocation");
            w.Text("A profession that comes from the center comes easily and brings joy; "
                 + "work that follows a planet of a far orbit puts a person “in the wrong place.”");
            // Vocation reads all center planets, then the exalted planets on the orbits. Distinct
            // keeps each planet once, and planets without vocation text get no subsection.
            foreach (var b in present.Concat(Formula.Planets.Where(p => f[p].Orbit > 0 && f[p].Strength == 5)).Distinct())
            {
                string v = Planet(b, "vocation");
                if (v == null) continue;
                w.Sub(Glyph(b) + " " + Name(b) + (f[b].Orbit == 0 ? " in the center" : " — exaltation on an orbit"), b, f[b].Retrograde);
                w.Text(v);
            }

            // health of the center planets, retrograde ones first
            w.Section("Health");
            w.Text("Illnesses are shaped first by the center planets — above all the powerless and "
                 + "the retrograde ones. Moving against the arrows of the formula tells on health at once.");
            // Retrograde center planets come first, and each group runs from weakest to strongest.
            foreach (var b in present.OrderBy(p => f[p].Retrograde ? 0 : 1).ThenBy(p => f[p].Strength))
            {
                string h = Planet(b, "health");
                string planetBody = Extra("planet_body", PlanetKey[(int)b]);
                // A planet is shown only if it has health text or body text.
                if (h == null && planetBody == null) continue;
                w.Sub(StateLine(f, b), b, f[b].Retrograde);
                w.Text(h);
                w.Text(planetBody);
            }
        }

        static void ReadingSection(Writer w)
        {
            w.Section("How to read the formula");
            var reading = Json.Node(Data, "reading");
            // Each reading step becomes one paragraph. If "reading" is not a dictionary with a
            // "steps" list, the section has only its heading.
            if (reading is Dictionary<string, object> d && d.TryGetValue("steps", out var steps)
                && steps is List<object> list)
                foreach (object step in list) w.Text(step as string);
        }

        // ========================================================== writer

        sealed class Writer
        {
            /// <summary>
            /// Blocks only ever grows by appending, and Build returns this same list.
            /// </summary>
            public readonly List<InterpretationBlock> Blocks = new List<InterpretationBlock>();

            /// <summary>
            /// Level 1 marks a section heading, level 2 a subsection with an optional body and
            /// retrograde flag, and level 0 a paragraph.
            /// </summary>
            public void Section(string title) =>
                Blocks.Add(new InterpretationBlock { Level = 1, Text = title });

            public void Sub(string title, Body? body = null, bool retro = false) =>
                Blocks.Add(new InterpretationBlock { Level = 2, Text = title, Body = body, Retrograde = retro });

            public void Text(string text)
            {
                // Null or blank text is dropped, which is how JSON entries that are not there
                // disappear from the output.
                if (String.IsNullOrWhiteSpace(text)) return;
                // Carriage returns are removed and the text is split on newlines. Each line that
                // is not blank becomes its own trimmed paragraph block, so "a\r\n\r\nb" yields two
                // blocks.
                foreach (var part in text.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    if (part.Trim().Length > 0)
                        Blocks.Add(new InterpretationBlock { Level = 0, Text = part.Trim() });
            }
        }

        // ------------------------------------------------------- plain text

        public static string ToPlainText(List<InterpretationBlock> blocks)
        {
            var sb = new StringBuilder();
            foreach (var b in blocks)
            {
                // Section titles are uppercased and framed by blank lines, subsections get one
                // blank line before them, and paragraphs are single lines.
                if (b.Level == 1) { sb.AppendLine().AppendLine(b.Text.ToUpper()).AppendLine(); }
                else if (b.Level == 2) { sb.AppendLine().AppendLine(b.Text); }
                else sb.AppendLine(b.Text);
            }
            return sb.ToString();
        }
    }
}
