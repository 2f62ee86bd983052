/*
 * Holds parallel display tables indexed by the numeric value of a body, sign or state, plus
 * formatters for orbits, ordinals, ages and point counts. Body, BodyDative and BodyGlyph have
 * fifteen entries each in the same order, and the three sign tables twelve each, so an index must
 * stay within those counts.
 */
using System.Globalization;

namespace SoulFormula.Core
    {
    /// <summary>
    /// Display names. Planet and sign names are proper names; Orbit/Center/retrograde
    /// are readings of the technique and follow the declared vocabulary.
    /// </summary>
    public static class Names
        {
        public static readonly string[] Body =
            {
            "Sun", "Moon", "Mercury", "Venus", "Mars", "Jupiter", "Saturn",
            "Uranus", "Neptune", "Pluto", "Node", "Lilith", "Selena",
            "Chiron", "Fortune"
            };

        /// <summary>
        /// Same order as Body, with an article added where the English phrase needs one.
        /// </summary>
        public static readonly string[] BodyDative =
            {
            "the Sun", "the Moon", "Mercury", "Venus", "Mars", "Jupiter", "Saturn",
            "Uranus", "Neptune", "Pluto", "the Node", "Lilith", "Selena",
            "Chiron", "Fortune"
            };

        public static readonly string[] BodyGlyph =
            {
            "☉", "☽", "☿", "♀", "♂", "♃", "♄", "♅", "♆", "♇",
            "☊", "⚸", "☾", "⚷", "⊗"
            };

        public static readonly string[] Sign =
            {
            "Aries", "Taurus", "Gemini", "Cancer", "Leo", "Virgo",
            "Libra", "Scorpio", "Sagittarius", "Capricorn", "Aquarius", "Pisces"
            };

        public static readonly string[] SignIn =
            {
            "In Aries", "In Taurus", "In Gemini", "In Cancer", "In Leo", "In Virgo",
            "In Libra", "In Scorpio", "In Sagittarius", "In Capricorn", "In Aquarius", "In Pisces"
            };

        public static readonly string[] SignGlyph =
            {
            "♈", "♉", "♊", "♋", "♌", "♍", "♎", "♏", "♐", "♑", "♒", "♓"
            };

        /// <summary>
        /// StateShort below lists the same seven states at the same indexes, without the
        /// preposition.
        /// </summary>
        public static readonly string[] State =
            {
            "in exile", "in fall", "in enmity", "in neutrality",
            "in kinship", "in exaltation", "in domicile"
            };

        public static readonly string[] StateShort =
            {
            "exile", "fall", "enmity", "neutrality", "kinship", "exaltation", "domicile"
            };

        /// <summary>
        /// Orbit numbers start at 1, so orbit n maps to entry n - 1, and orbit 4 gives Jupiter;
        /// OrbitPlanet holds the same planets in the same order.
        /// </summary>
        public static readonly string[] OrbitGenitive =
            {
            "Mercury", "Venus", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune", "Pluto"
            };

        public static readonly Astro.Body[] OrbitPlanet =
            {
            Astro.Body.Mercury, Astro.Body.Venus, Astro.Body.Mars, Astro.Body.Jupiter,
            Astro.Body.Saturn, Astro.Body.Uranus, Astro.Body.Neptune, Astro.Body.Pluto
            };

        /// <summary>
        /// Orbits outside 1 to 8, including 0, fall back to the bare number: OrbitName(2) is "Orbit
        /// of Venus" and OrbitName(0) is "Orbit 0".
        /// </summary>
        public static string OrbitName (int orbit)
            {
            return orbit >= 1 && orbit <= OrbitGenitive.Length
                ? "Orbit of " + OrbitGenitive[orbit - 1]
                : "Orbit " + orbit;
            }

        public static string OrbitOn (int orbit)
            {
            return orbit >= 1 && orbit <= OrbitGenitive.Length
                ? "on the orbit of " + OrbitGenitive[orbit - 1]
                : "on orbit " + orbit;
            }

        public static string Ordinal (int n)
            {
            // Remainders 11 to 13 of 100 take "th" before the last digit is checked, so 11 gives
            // 11th and 112 gives 112th, while 21 gives 21st and 103 gives 103rd.
            int m = n % 100;
            if (m >= 11 && m <= 13)
                return n + "th";
            switch (n % 10)
                {
                case 1: return n + "st";
                case 2: return n + "nd";
                case 3: return n + "rd";
                default: return n + "th";
                }
            }

        /// <summary>
        /// Zero and negative ages read "under 1".
        /// </summary>
        public static string Age (int n) { return n <= 0 ? "under 1" : n.ToString (CultureInfo.InvariantCulture); }

        /// <summary>
        /// Years(1) is "1 year", Years(5) is "5 years" and Years(0) is "under a year".
        /// </summary>
        public static string Years (int n)
            {
            if (n <= 0)
                return "under a year";
            return n + (n == 1 ? " year" : " years");
            }

        /// <summary>
        /// Only exactly 1 is singular, so 0 and -1 both read as points.
        /// </summary>
        public static string Points (int n) { return n + (n == 1 ? " point" : " points"); }
        }
    }
