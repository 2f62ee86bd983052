using SoulFormula.Astro;

namespace SoulFormula.Core
{
    /// <summary>
    /// The computed position of a body: sign, degree, strength, age, ruler and orbit.
    /// </summary>
    public sealed class BodyState
    {
        public Body  Body;
        /// <summary>Longitude, 0..360°.</summary>
        public double Longitude;
        /// <summary>Sign of the spot: 0 = Aries … 11 = Pisces.</summary>
        public int   Sign;
        /// <summary>Degree within the sign, 0..30.</summary>
        public double DegreeInSign;
        public double Speed;
        /// <summary>Retrograde motion.</summary>
        public bool   Retrograde;
        /// <summary>Strength level.</summary>
        public int   Strength;
        /// <summary>Age of the body.</summary>
        public int   Age;
        /// <summary>The body this one goes to.</summary>
        public Body  Ruler;
        /// <summary>Orbit: 0 = the center, above zero = an orbit.</summary>
        public int   Orbit;
        /// <summary>A fictive point, not a planet.</summary>
        public bool  Fictive;
        public bool  Available = true;

        /// <summary>
        /// Fictive points are never in the center, even when their orbit is 0.
        /// </summary>
        public bool  InCenter { get { return !Fictive && Orbit == 0; } }

        /// <summary>Degree in the sign rounded to the nearest whole, halves away from zero.</summary>
        public int DegreeRounded
        {
            // Unlike DegreeWhole this rounds, so 29.5 gives 30.
            get { return (int)System.Math.Round(DegreeInSign, System.MidpointRounding.AwayFromZero); }
        }

        /// <summary>Whole degrees in the sign, truncated, 0..29.</summary>
        public int DegreeWhole { get { return System.Math.Min(29, (int)System.Math.Floor(DegreeInSign)); } }
    }

    /// <summary>A time interval; Found is false when either end is unknown.</summary>
    public struct Period
    {
        public double Start;   // JD; NaN = unknown
        public double End;     // JD; NaN = unknown
        public bool   Retrograde;

        /// <summary>
        /// A period with either end unknown (NaN) is not found, though its known end may still be
        /// printed.
        /// </summary>
        public bool Found { get { return !double.IsNaN(Start) && !double.IsNaN(End); } }
    }
}
