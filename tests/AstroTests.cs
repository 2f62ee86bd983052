/*
 * Checks the ephemeris and AstroMath against fixed reference values. The values are the longitudes
 * and retrograde flags of the ten planets at five moments, the node, Selena, the ascendant,
 * Chiron's sign changes, and Julian days on both sides of the Gregorian reform.
 */
using System;
using System.Linq;
using SoulFormula.Astro;
using SoulFormula.Core;
using Xunit;

namespace SoulFormula.Tests
{
    /// <summary>Ephemeris against an independent ephemeris, and the calendar rules of AstroMath.</summary>
    public class AstroTests
    {
        /// <summary>
        /// Allowed error in degrees for each planet in Body order, Sun to Pluto; Jupiter and Saturn
        /// get the looser 0.15 and 0.25.
        /// </summary>
        static readonly double[] Error = { 0.1, 0.1, 0.1, 0.1, 0.1, 0.15, 0.25, 0.1, 0.1, 0.1 };

        /// <summary>
        /// Each case gives a UTC moment, ten reference longitudes separated by spaces, and a
        /// ten-character mask in which R at position i marks planet i as retrograde.
        /// </summary>
        [Theory]
        [InlineData("2000-01-01 12:00", "280.37 223.32 271.89 241.57 327.96 25.25 40.40 314.81 303.20 251.45", "......R...")]
        [InlineData("1990-05-17 11:30", "56.30 322.16 37.92 15.08 349.80 99.92 295.21 279.13 284.32 226.11", "......RRRR")]
        [InlineData("1950-03-15 06:00", "354.09 315.19 342.45 311.53 185.06 323.62 165.41 90.95 196.58 136.19", "....R.R.RR")]
        [InlineData("1856-05-06 09:00", "45.98 69.67 57.06 25.76 183.40 359.50 87.51 50.56 349.85 34.44", "....R.....")]
        [InlineData("2024-08-20 00:00", "147.48 330.71 145.82 168.29 80.14 77.47 347.45 57.19 359.35 300.24", "..R...R.RR")]
        public void PlanetsMatchTheReference(string utc, string longitudes, string retro)
        {
            // Appending Z makes Parse read the text as UTC; ToUniversalTime turns the local-kind
            // result back into a UTC DateTime.
            var f = Formula.Compute(DateTime.Parse(utc + "Z").ToUniversalTime());
            double[] lon = longitudes.Split(' ').Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            for (int i = 0; i < 10; i++)
            {
                // The difference is folded by Norm180 before the range check, so a wrap across
                // 0°/360° does not count as a large error.
                Assert.InRange(AstroMath.Norm180(f[(Body)i].Longitude - lon[i]), -Error[i], Error[i]);
                Assert.Equal(retro[i] == 'R', f[(Body)i].Retrograde);
            }
        }

        [Fact]
        public void LunarPointsAndChiron()
        {
            // The mean node stood at 0 Aries on 1913-05-27 0h TT; the true node then at 0.876.
            double jd = AstroMath.JulianDay(1913, 5, 27, 0);
            // Position takes a UT Julian day, so DeltaT seconds over 86400 are subtracted to reach
            // the reference's 0h TT instant.
            Assert.InRange(Ephemeris.Position(Body.Node, jd - AstroMath.DeltaT(jd) / 86400), 0.826, 0.926);
            double selena = AstroMath.JulianDay(new DateTime(2000, 1, 1));
            // Selena moves 5143.5418 degrees a century, and 0.07 centuries of that is about
            // 360.05, one turn plus 0.05 degree, inside the 0.1 bound.
            Assert.InRange(AstroMath.Norm180(Ephemeris.Position(Body.Selena, selena + 7 * 365.25) - Ephemeris.Position(Body.Selena, selena)), -0.1, 0.1);
            // With sidereal time 0 and latitude 0, x is -0 and y is 1, so atan2 gives 90 whatever
            // the obliquity.
            Assert.Equal(90, Ephemeris.Ascendant(0, 23.44, 0), 9);
            // Chiron's ingresses, to within three days.
            foreach (var (date, before, after) in new[] { ("2018-04-17", 11, 0), ("2019-02-18", 11, 0), ("2026-06-20", 0, 1) })
            {
                double t = AstroMath.JulianDay(DateTime.Parse(date));
                // SignOf numbers the signs from 0, so 11 is Pisces, 0 Aries and 1 Taurus; each
                // date must fall between the two checked sides.
                Assert.Equal(before, Formula.SignOf(Ephemeris.Position(Body.Chiron, t - 3)));
                Assert.Equal(after, Formula.SignOf(Ephemeris.Position(Body.Chiron, t + 3)));
            }
            // A date before 1890 is outside Chiron's range and must give NaN.
            Assert.True(double.IsNaN(Ephemeris.Position(Body.Chiron, AstroMath.JulianDay(1850, 1, 1, 0))));
        }

        [Fact]
        public void JulianDaysEitherSideOfTheGregorianReform()
        {
            Assert.Equal(2451545.0, AstroMath.JulianDay(2000, 1, 1, 12));
            Assert.Equal(2299160.5, AstroMath.JulianDay(1582, 10, 15, 0));
            // The last Julian-calendar day and the first Gregorian day are consecutive Julian
            // days, although their calendar numbers differ by ten.
            Assert.Equal(2299159.5, AstroMath.JulianDay(1582, 10, 4, 0));
            Assert.Equal(1842713.0, AstroMath.JulianDay(333, 1, 27, 12));
            Assert.Equal(new DateTime(1582, 10, 15), AstroMath.DateFromJulianDay(2299160.5));
            Assert.Equal(new DateTime(1582, 10, 4), AstroMath.DateFromJulianDay(2299159.5));
            Assert.Equal(new DateTime(333, 1, 27, 12, 0, 0), AstroMath.DateFromJulianDay(1842713.0));
            // A round trip through JulianDay and back must return the same minute.
            Assert.Equal(new DateTime(1990, 5, 17, 11, 30, 0), AstroMath.DateFromJulianDay(AstroMath.JulianDay(new DateTime(1990, 5, 17, 11, 30, 0))));
        }
    }
}
