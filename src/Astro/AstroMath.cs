using System;

namespace SoulFormula.Astro {
    //  Polynomial series from Meeus, «Astronomical Algorithms»; nutation — its abridged IAU-1980 version.
    public static class AstroMath {
        public const double Deg = Math.PI / 180.0;

        /// <summary>
        /// The remainder of a negative angle is negative in C#, so 360 is added to keep the result
        /// in [0, 360).
        /// </summary>
        public static double Norm360(double a) { a %= 360; return a < 0 ? a + 360 : a; }
        /// <summary>
        /// Result lies in (-180, 180]; 190 becomes -170.
        /// </summary>
        public static double Norm180(double a) { a = Norm360(a); return a > 180 ? a - 360 : a; }
        public static double Sin(double deg) => Math.Sin(deg * Deg);
        public static double Cos(double deg) => Math.Cos(deg * Deg);

        //  Meeus 7.1: year, month, day (possibly fractional) → Julian day. Julian calendar before
        //  15 October 1582, Gregorian from then on.
        public static double JulianDay(int year, int month, int day, double hours) {
            int y = year, m = month;
            // January and February are counted as months 13 and 14 of the previous year so the
            // leap day falls at the end of the counting year.
            if (m <= 2) { y--; m += 12; }
            int b = 0;
            // The Gregorian correction b is applied only from 15 October 1582; earlier dates use
            // the Julian calendar with b = 0.
            if (year > 1582 || (year == 1582 && (month > 10 || (month == 10 && day >= 15)))) {
                int a = (int)Math.Floor(y / 100.0);
                b = 2 - a + (int)Math.Floor(a / 4.0);
            }
            // 1 January 2000 at 12:00 gives 2451545.0, the standard epoch.
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + day + b - 1524.5 + hours / 24.0;
        }
        public static double JulianDay(DateTime utc) => JulianDay(utc.Year, utc.Month, utc.Day, utc.TimeOfDay.TotalHours);

        //  The reverse conversion: mostly for displaying a found exact moment (an aspect, a hit, the New
        //  Moon) to the second, without dragging in a third-party calendar library.
        public static DateTime DateFromJulianDay(double jd) {
            // Julian days begin at noon, so half a day is added to make the day boundary fall at
            // midnight.
            double z = jd + 0.5;
            double f = Math.Floor(z);
            double frac = z - f;
            double A = f;
            // 2299161 is the Julian day of 15 October 1582, where the Gregorian calendar starts,
            // matching the forward conversion.
            if (f >= 2299161) {
                double alpha = Math.Floor((f - 1867216.25) / 36524.25);
                A = f + 1 + alpha - Math.Floor(alpha / 4);
            }
            double B = A + 1524;
            double C = Math.Floor((B - 122.1) / 365.25);
            double D = Math.Floor(365.25 * C);
            double E = Math.Floor((B - D) / 30.6001);
            int day = (int)(B - D - Math.Floor(30.6001 * E));
            int month = (int)(E < 14 ? E - 1 : E - 13);
            int year = (int)(month > 2 ? C - 4716 : C - 4715);
            // Years are clamped to the DateTime range 1 to 9999, so dates outside it come back as
            // a wrong but valid date.
            if (year < 1) year = 1;
            if (year > 9999) year = 9999;
            var d = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
            //  The fraction of the day is rounded to whole seconds.
            long ticks = (long)Math.Round(frac * TimeSpan.TicksPerDay / TimeSpan.TicksPerSecond) * TimeSpan.TicksPerSecond;
            return d.AddTicks(ticks);
        }

        //  Delta T = TT − UT, from the polynomials of Espenak & Meeus (the Five Millennium Catalog,
        //  "Polynomial Expressions for Delta T"), seconds. Epoch — Jan 1st of the year, because that is how
        //  the catalog defines the argument. Outside the tabulated range it is the parabola of the
        //  secular drift of the Earth's rotation.
        public static double DeltaT(double jdUt) {
            // 2451544.5 is 1 January 2000 at 0h, and dividing by the mean Gregorian year length
            // turns the day count into a decimal year.
            double y = 2000.0 + (jdUt - 2451544.5) / 365.2425;
            if (y < -500) { double u = (y - 1820) / 100.0; return -20 + 32 * u * u; }
            if (y < 500) { double u = y / 100.0;
                return 10583.6 - 1014.41 * u + 33.78311 * u * u - 5.952053 * Math.Pow(u, 3) - 0.1798452 * Math.Pow(u, 4) + 0.022174192 * Math.Pow(u, 5) + 0.0090316521 * Math.Pow(u, 6); }
            if (y < 1600) { double u = (y - 1000) / 100.0;
                return 1574.2 - 556.01 * u + 71.23472 * u * u + 0.319781 * Math.Pow(u, 3) - 0.8503463 * Math.Pow(u, 4) - 0.005050998 * Math.Pow(u, 5) + 0.0083572073 * Math.Pow(u, 6); }
            if (y < 1700) { double t = y - 1600;
                return 120 - 0.9808 * t - 0.01532 * t * t + t * t * t / 7129.0; }
            if (y < 1800) { double t = y - 1700;
                return 8.83 + 0.1603 * t - 0.0059285 * t * t + 0.00013336 * t * t * t - Math.Pow(t, 4) / 1174000.0; }
            if (y < 1860) { double t = y - 1800;
                return 13.72 - 0.332447 * t + 0.0068612 * t * t + 0.0041116 * Math.Pow(t, 3) - 0.00037436 * Math.Pow(t, 4) + 0.0000121272 * Math.Pow(t, 5) - 0.0000001699 * Math.Pow(t, 6) + 0.000000000875 * Math.Pow(t, 7); }
            if (y < 1900) { double t = y - 1860;
                return 7.62 + 0.5737 * t - 0.251754 * t * t + 0.01680668 * Math.Pow(t, 3) - 0.0004473624 * Math.Pow(t, 4) + Math.Pow(t, 5) / 233174.0; }
            if (y < 1920) { double t = y - 1900;
                return -2.79 + 1.494119 * t - 0.0598939 * t * t + 0.0061966 * Math.Pow(t, 3) - 0.000197 * Math.Pow(t, 4); }
            if (y < 1941) { double t = y - 1920;
                return 21.20 + 0.84493 * t - 0.0761 * t * t + 0.0020936 * Math.Pow(t, 3); }
            // From 1941 the argument is centred on 1950, not on the lower limit of the range.
            if (y < 1961) { double t = y - 1950;
                return 29.07 + 0.407 * t - t * t / 233.0 + Math.Pow(t, 3) / 2547.0; }
            if (y < 1986) { double t = y - 1975;
                return 45.45 + 1.067 * t - t * t / 260.0 - Math.Pow(t, 3) / 718.0; }
            if (y < 2005) { double t = y - 2000;
                return 63.86 + 0.3345 * t - 0.060374 * t * t + 0.0017275 * Math.Pow(t, 3) + 0.000651814 * Math.Pow(t, 4) + 0.00002373599 * Math.Pow(t, 5); }
            if (y < 2015) return 64.69 + 0.2930 * (y - 2005);
            if (y < 2025) return 67.62 + 0.1550 * (y - 2015);
            // The segments join without jumps: at 2025 this gives 69.17, the end value of the
            // previous segment.
            if (y < 2150) { double t = y - 2025;                          // bridge to the long-term parabola
                return 69.17 + 0.1 * t + 0.0158 * t * t; }
            double u2 = (y - 1820) / 100.0;                               // rotation drift, from 2150
            return -20 + 32 * u2 * u2;
        }

        //  Julian day from Earth rotation time to Terrestrial time (the argument of the orbit rules).
        public static double JdTT(double jdUt) => jdUt + DeltaT(jdUt) / 86400.0;

        //  Julian centenaries from the standard epoch.
        public static double Centuries(double jd) => (jd - 2451545.0) / 36525.0;

        //  Nutation in longitude and in obliquity (Meeus 22.2), degrees. Signs of the arguments are taken
        //  from Meeus's table, not changed.
        public static void Nutation(double jdTT, out double dPsi, out double dEps) {
            // T is in Julian centuries of TT from J2000.0; the five arguments are mean elongation,
            // the Sun's and the Moon's anomaly, the Moon's argument of latitude and the node, in
            // degrees.
            double T = Centuries(jdTT);
            double D = 297.85036 + 445267.111480 * T - 0.0019142 * T * T + T * T * T / 189474.0;
            double M = 357.52772 + 35999.050340 * T - 0.0001603 * T * T - T * T * T / 300000.0;
            double Mp = 134.96298 + 477198.867398 * T + 0.0086972 * T * T + T * T * T / 56250.0;
            double F = 93.27191 + 483202.017538 * T - 0.0036825 * T * T + T * T * T / 327270.0;
            double om = 125.04452 - 1934.136261 * T + 0.0020708 * T * T + T * T * T / 450000.0;
            double[,] k = new double[,] {           // arguments: D, M, M', F, Omega
                {0,0,0,0,1},{-2,0,0,2,2},{0,0,0,2,2},{0,0,0,0,2},{0,1,0,0,0},
                {0,0,1,0,0},{-2,1,0,2,2},{0,0,0,2,1},{0,0,1,2,2},{-2,-1,0,2,2},
                {-2,0,1,0,0},{-2,0,0,2,1},{0,0,-1,2,2},{2,0,0,0,0},{0,0,1,0,1},
                {2,0,-1,2,2},{0,0,-1,0,1},{0,0,1,2,1},{-2,0,2,0,0},{0,0,-2,2,1},
                {2,0,0,2,2},{0,0,2,2,2},{0,0,2,0,0},{-2,0,1,2,2},{0,0,0,2,0},
                {-2,0,0,2,0},{0,0,-1,2,1},{0,2,0,0,0},{2,0,-1,0,1},{-2,2,0,2,2},
                {0,1,0,0,1}
            };
            // The row order must match the argument table row for row, because both are read with
            // the same index.
            double[,] c = new double[,] {           // sinPsi, T·sinPsi, cosEps, T·cosEps (other columns unused)
                {-171996,-174.2,92025,8.9,0,0,0,0},{-13187,-1.6,5736,-3.1,0,0,0,0},{-2274,-0.2,977,-0.5,0,0,0,0},
                {2062,0.2,-895,0.5,0,0,0,0},{1426,-3.4,54,-0.1,0,0,0,0},{712,0.1,-7,0,0,0,0,0},
                {-517,1.2,224,-0.6,0,0,0,0},{-386,-0.4,200,0,0,0,0,0},{-301,0,129,-0.1,0,0,0,0},
                {217,-0.5,-95,0.3,0,0,0,0},{-158,0,0,0,0,0,0,0},{129,0.1,-70,0,0,0,0,0},
                {123,0,-53,0,0,0,0,0},{63,0,0,0,0,0,0,0},{63,0.1,-33,0,0,0,0,0},
                {-59,0,26,0,0,0,0,0},{-58,-0.1,32,0,0,0,0,0},{-51,0,27,0,0,0,0,0},
                {48,0,0,0,0,0,0,0},{46,0,-24,0,0,0,0,0},{-38,0,16,0,0,0,0,0},
                {-31,0,13,0,0,0,0,0},{29,0,0,0,0,0,0,0},{29,0,-12,0,0,0,0,0},
                {26,0,0,0,0,0,0,0},{-22,0,0,0,0,0,0,0},{21,0,-10,0,0,0,0,0},
                {17,-0.1,0,0,0,0,0,0},{16,0,-8,0,0,0,0,0},{-16,0.1,7,0,0,0,0,0},
                {-15,0,9,0,0,0,0,0}
            };
            double psi = 0, eps = 0;
            // Each term adds a sine for longitude and a cosine for obliquity of the same combined
            // argument.
            for (int i = 0; i < k.GetLength(0); i++) {
                double arg = k[i, 0] * D + k[i, 1] * M + k[i, 2] * Mp + k[i, 3] * F + k[i, 4] * om;
                psi += (c[i, 0] + c[i, 1] * T) * Sin(arg);
                eps += (c[i, 2] + c[i, 3] * T) * Cos(arg);
            }
            dPsi = psi * 0.0001 / 3600.0;      // arc seconds in 0.0001 of a second, divided back into degrees
            dEps = eps * 0.0001 / 3600.0;
        }

        public static double MeanObliquity(double jdTT) {
            double T = Centuries(jdTT);
            // 23.43929111 degrees is 23°26′21.448″; the bracketed series is in arc seconds, hence
            // the division by 3600.
            return 23.43929111111111 - (46.815 * T + 0.00059 * T * T - 0.001813 * T * T * T) / 3600.0;
        }

        //  Mean sidereal time at Greenwich, degrees.
        public static double SiderealTime(double jdUt) {
            double T = Centuries(jdUt);
            // Uses UT rather than TT because sidereal time follows the Earth's rotation; the
            // result is normalised to [0, 360).
            return Norm360(280.46061837 + 360.98564736629 * (jdUt - 2451545.0) + 0.000387933 * T * T - T * T * T / 38710000.0);
        }
    }
}
