/*
 * Loads the JSON resource once and serves its text, string lists and object lists by key path. It
 * also has small helpers that turn a Formula's bodies into glyphs and names and pick out the
 * center and the alienation-zone case. Lookups return null or an empty list where a path is
 * absent, so callers need not check the resource's shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SoulFormula.Core
    {
    using B = Astro.Body;

    /// <summary>
    /// Much of the interpreter's text is in the embedded resource methods.json,
    /// reached by key paths.
    /// </summary>
    public static class Methods
        {
        static Dictionary<string, object> data;

        internal static Dictionary<string, object> Data
            {
            get
                {
                // The parsed resource is cached in data after the first call; the cast expects the
                // resource's top level to be an object.
                if (data != null)
                    return data;
                using (var s = typeof (Methods).Assembly
                        .GetManifestResourceStream ("SoulFormula.Data.methods.json"))
                using (var r = new StreamReader (s, Encoding.UTF8))
                    data = (Dictionary<string, object>)Json.Parse (r.ReadToEnd ());
                return data;
                }
            }

        /// <summary>The text reached by a key path.</summary>
        public static string Text (params string[] path)
            {
            return Json.Text (Data, path);
            }

        internal static readonly string[] PlanetKey =
            { "Sun", "Moon", "Mercury", "Venus", "Mars", "Jupiter", "Saturn",
              "Uranus", "Neptune", "Pluto" };

        /// <summary>The planet part of a key: planets use their English name — "Pluto".</summary>
        public static string Planet (B b, params string[] path)
            {
            // Only the first ten body values have a key, and higher values return null. Otherwise
            // the planet's key becomes the last path step, so Planet(Pluto, "success", "tasks")
            // reads success, then tasks, then Pluto.
            if ((int)b >= PlanetKey.Length)
                return null;
            return Json.Text (Data, path.Concat (new[] { PlanetKey[(int)b] }).ToArray ());
            }

        public static List<string> List (params string[] path)
            {
            object cur = Data;
            foreach (string key in path)
                {
                var d = cur as Dictionary<string, object>;
                if (d == null || !d.TryGetValue (key, out cur))
                    return new List<string> ();
                }
            // Entries that are not strings become null rather than being dropped, so the result
            // keeps the array's length and positions.
            var l = cur as List<object>;
            return l == null
                ? new List<string> ()
                : l.Select (x => x as string).ToList ();
            }

        public static List<Dictionary<string, object>> Objects (params string[] path)
            {
            object cur = Data;
            foreach (string key in path)
                {
                var d = cur as Dictionary<string, object>;
                if (d == null || !d.TryGetValue (key, out cur))
                    return new List<Dictionary<string, object>> ();
                }
            // Unlike List, entries that are not objects are dropped here, so positions can shift.
            var l = cur as List<object>;
            return l == null
                ? new List<Dictionary<string, object>> ()
                : l.OfType<Dictionary<string, object>> ().ToList ();
            }

        internal static string Glyph (B b) { return Names.BodyGlyph[(int)b]; }

        internal static string Name (B b) { return Names.Body[(int)b]; }

        internal static string BodyList (IEnumerable<B> bodies)
            {
            return string.Join (", ", bodies.Select (b => Glyph (b) + " " + Name (b)));
            }

        internal static IEnumerable<B> CenterOf (Formula f)
            {
            return Formula.Planets.Where (p => f[p].Orbit == 0);
            }

        internal static bool AlienationZone (Formula f, B b)
            {
            // True only when b is the sole member of its ring, is retrograde and has no
            // satellites; a body that is in no ring gives false.
            List<B> ring = f.Rings.FirstOrDefault (r => r.Contains (b));
            return ring != null && ring.Count == 1 && f[b].Retrograde &&
                   !f.Satellites (b).Any ();
            }

        internal static string SignIn (int sign)
            {
            // Lowercases only the first letter, so "In Aries" becomes "in Aries" for use
            // mid-sentence.
            string n = Names.SignIn[sign];
            return char.ToLower (n[0]) + n.Substring (1);
            }
        }
    }
