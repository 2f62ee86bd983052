using System;

namespace SoulFormula.Astro {
    //  Apparent geocentric ecliptic longitudes of date. The Sun and the planets — JPL's approximate Keplerian
    //  elements (fitted for 1800-2050); the Moon — Meeus ch. 47; the lunar points — their mean-element series.
    public static class Ephemeris {
        //  a (AU), e, I, L, longitude of perihelion, longitude of node (degrees): value and rate per century,
        //  J2000 ecliptic and equinox. Row 0 is the Earth-Moon barycentre, then Mercury to Pluto.
        static readonly double[,] Elements = {
            { 1.00000261, 0.00000562, 0.01671123, -0.00004392, -0.00001531, -0.01294668, 100.46457166, 35999.37244981, 102.93768193, 0.32327364, 0, 0 },
            { 0.38709927, 0.00000037, 0.20563593, 0.00001906, 7.00497902, -0.00594749, 252.25032350, 149472.67411175, 77.45779628, 0.16047689, 48.33076593, -0.12534081 },
            { 0.72333566, 0.00000390, 0.00677672, -0.00004107, 3.39467605, -0.00078890, 181.97909950, 58517.81538729, 131.60246718, 0.00268329, 76.67984255, -0.27769418 },
            { 1.52371034, 0.00001847, 0.09339410, 0.00007882, 1.84969142, -0.00813131, -4.55343205, 19140.30268499, -23.94362959, 0.44441088, 49.55953891, -0.29257343 },
            { 5.20288700, -0.00011607, 0.04838624, -0.00013253, 1.30439695, -0.00183714, 34.39644051, 3034.74612775, 14.72847983, 0.21252668, 100.47390909, 0.20469106 },
            { 9.53667594, -0.00125060, 0.05386179, -0.00050991, 2.48599187, 0.00193609, 49.95424423, 1222.49362201, 92.59887831, -0.41897216, 113.66242448, -0.28867794 },
            { 19.18916464, -0.00196176, 0.04725744, -0.00004397, 0.77263783, -0.00242939, 313.23810451, 428.48202785, 170.95427630, 0.40805281, 74.01692503, 0.04240589 },
            { 30.06992276, 0.00026291, 0.00859048, 0.00005105, 1.77004347, 0.00035372, -55.12002969, 218.45945325, 44.96476227, -0.32241464, 131.78422574, -0.00508664 },
            { 39.48211675, -0.00031596, 0.24882730, 0.00005170, 17.14001206, 0.00004818, 238.92903833, 145.20780515, 224.06891629, -0.04062942, 110.30393684, -0.01183482 }
        };

        //  Meeus table 47.A, longitude terms: D, M, M', F and the coefficient in 0.000001 degree.
        static readonly int[,] MoonTerms = {
            {0,0,1,0,6288774},{2,0,-1,0,1274027},{2,0,0,0,658314},{0,0,2,0,213618},{0,1,0,0,-185116},
            {0,0,0,2,-114332},{2,0,-2,0,58793},{2,-1,-1,0,57066},{2,0,1,0,53322},{2,-1,0,0,45758},
            {0,1,-1,0,-40923},{1,0,0,0,-34720},{0,1,1,0,-30383},{2,0,0,-2,15327},{0,0,1,2,-12528},
            {0,0,1,-2,10980},{4,0,-1,0,10675},{0,0,3,0,10034},{4,0,-2,0,8548},{2,1,-1,0,-7888},
            {2,1,0,0,-6766},{1,0,-1,0,-5163},{1,1,0,0,4987},{2,-1,1,0,4036},{2,0,2,0,3994},
            {4,0,0,0,3861},{2,0,-3,0,3665},{0,1,-2,0,-2689},{2,0,-1,2,-2602},{2,-1,-2,0,2390},
            {1,0,1,0,-2348},{2,-2,0,0,2236},{0,1,2,0,-2120},{0,2,0,0,-2069},{2,-2,-1,0,2048},
            {2,0,1,-2,-1773},{2,0,0,2,-1595},{4,-1,-1,0,1215},{0,0,2,2,-1110},{3,0,-1,0,-892},
            {2,1,1,0,-810},{4,-1,-2,0,759},{0,2,-1,0,-713},{2,2,-1,0,-700},{2,1,-2,0,691},
            {2,-1,0,-2,596},{4,0,1,0,549},{0,0,4,0,537},{4,-1,0,0,520},{1,0,-2,0,-487},
            {2,1,0,-2,-399},{0,0,2,-2,-381},{1,1,1,0,351},{3,0,-2,0,-340},{4,0,-3,0,330},
            {2,-1,2,0,327},{0,2,1,0,-323},{1,1,-1,0,299},{2,0,3,0,294}
        };

        //  Fortune is computed for this place (Record's default, Moscow): latitude and east longitude.
        const double Latitude = 55.7558, EastLongitude = 37.6173;

        //  Apparent longitude of date, 0..360; NaN where the body has no position (Chiron outside 1890-2100).
        public static double Position(Body b, double jdUt) {
            double jdTT = AstroMath.JdTT(jdUt);
            double T = AstroMath.Centuries(jdTT);
            // The White Moon's circle is already of date and gets no nutation.
            if (b == Body.Selena) return AstroMath.Norm360(242.2205555 + 5143.5418158 * T);
            double dPsi, dEps;
            AstroMath.Nutation(jdTT, out dPsi, out dEps);
            double lon;
            switch (b) {
                case Body.Sun: lon = Sun(T); break;
                case Body.Moon: lon = Moon(T); break;
                case Body.Node: lon = Node(T); break;
                case Body.Lilith: lon = 83.3532465 + 4069.0137287 * T - 0.0103200 * T * T - T * T * T / 80053.0 + Math.Pow(T, 4) / 18999000.0 + 180; break;
                case Body.Chiron: lon = Chiron(jdTT, T); break;
                case Body.Fortune:
                    // Moon − Sun leaves one nutation, the one added below.
                    lon = Ascendant(AstroMath.SiderealTime(jdUt) + EastLongitude, AstroMath.MeanObliquity(jdTT) + dEps, Latitude)
                        + Moon(T) - Sun(T);
                    break;
                default: lon = Geocentric(Helio((int)b - 1, T), T); break;
            }
            return AstroMath.Norm360(lon + dPsi);
        }

        //  The ascendant for local sidereal time r, obliquity e and latitude p, degrees; r = 0, p = 0 give 90.
        public static double Ascendant(double r, double e, double p) {
            double y = AstroMath.Cos(r), x = -(AstroMath.Sin(r) * AstroMath.Cos(e) + Math.Tan(p * AstroMath.Deg) * AstroMath.Sin(e));
            return AstroMath.Norm360(Math.Atan2(y, x) / AstroMath.Deg);
        }

        //  The Earth's vector reversed, less the annual aberration (20.4898″).
        static double Sun(double T) {
            return Geocentric(new double[3], T) - 20.4898 / 3600.0;
        }

        //  Heliocentric ecliptic x, y, z (AU, J2000) of an Elements row.
        static double[] Helio(int row, double T) {
            Func<int, double> el = i => Elements[row, 2 * i] + Elements[row, 2 * i + 1] * T;
            double node = el(5), peri = el(4);
            return Orbit(el(0), el(1), el(2), node, peri - node, AstroMath.Norm180(el(3) - peri));
        }

        //  Position on an orbit of semi-major axis a, eccentricity e, inclination i, node, argument of
        //  perihelion w at mean anomaly m (degrees): Kepler's equation, then the rotation into the ecliptic.
        static double[] Orbit(double a, double e, double i, double node, double w, double m) {
            double M = m * AstroMath.Deg, E = M + e * Math.Sin(M);
            for (int k = 0; k < 30; k++) {
                double dE = (M - E + e * Math.Sin(E)) / (1 - e * Math.Cos(E));
                E += dE;
                if (Math.Abs(dE) < 1e-12) break;
            }
            double xp = a * (Math.Cos(E) - e), yp = a * Math.Sqrt(1 - e * e) * Math.Sin(E);
            double cw = AstroMath.Cos(w), sw = AstroMath.Sin(w), cn = AstroMath.Cos(node), sn = AstroMath.Sin(node);
            double ci = AstroMath.Cos(i), si = AstroMath.Sin(i);
            return new[] {
                (cw * cn - sw * sn * ci) * xp + (-sw * cn - cw * sn * ci) * yp,
                (cw * sn + sw * cn * ci) * xp + (-sw * sn + cw * cn * ci) * yp,
                sw * si * xp + cw * si * yp
            };
        }

        //  Geocentric longitude of a heliocentric vector, precessed from J2000 to the equinox of date.
        static double Geocentric(double[] helio, double T) {
            double[] earth = Helio(0, T);
            double lon = Math.Atan2(helio[1] - earth[1], helio[0] - earth[0]) / AstroMath.Deg;
            return lon + 1.396971 * T + 0.0003086 * T * T;
        }

        //  The Moon's fundamental arguments (Meeus 47.2-47.5): D, M, M', F.
        static double[] LunarArguments(double T) {
            return new[] {
                297.8501921 + 445267.1114034 * T - 0.0018819 * T * T + T * T * T / 545868.0 - Math.Pow(T, 4) / 113065000.0,
                357.5291092 + 35999.0502909 * T - 0.0001536 * T * T + T * T * T / 24490000.0,
                134.9633964 + 477198.8675055 * T + 0.0087414 * T * T + T * T * T / 69699.0 - Math.Pow(T, 4) / 14712000.0,
                93.2720950 + 483202.0175233 * T - 0.0036539 * T * T - T * T * T / 3526000.0 + Math.Pow(T, 4) / 863310000.0
            };
        }

        static double Moon(double T) {
            double L = 218.3164477 + 481267.88123421 * T - 0.0015786 * T * T + T * T * T / 538841.0 - Math.Pow(T, 4) / 65194000.0;
            double[] arg = LunarArguments(T);
            // Terms with the Sun's anomaly M shrink with the Earth's orbit's eccentricity, by E once per M.
            double E = 1 - 0.002516 * T - 0.0000074 * T * T;
            double sum = 0;
            for (int i = 0; i < MoonTerms.GetLength(0); i++) {
                double a = MoonTerms[i, 0] * arg[0] + MoonTerms[i, 1] * arg[1] + MoonTerms[i, 2] * arg[2] + MoonTerms[i, 3] * arg[3];
                sum += MoonTerms[i, 4] * Math.Pow(E, Math.Abs(MoonTerms[i, 1])) * AstroMath.Sin(a);
            }
            // Venus (A1), Jupiter (A2) and the flattening of the Earth.
            sum += 3958 * AstroMath.Sin(119.75 + 131.849 * T) + 1962 * AstroMath.Sin(L - arg[3]) + 318 * AstroMath.Sin(53.09 + 479264.290 * T);
            return L + sum / 1e6;
        }

        //  The true ascending node: the mean node with its five largest periodic terms.
        static double Node(double T) {
            double[] a = LunarArguments(T);
            double mean = 125.0445479 - 1934.1362891 * T + 0.0020754 * T * T + T * T * T / 476441.0 - Math.Pow(T, 4) / 60616000.0;
            return mean - 1.4979 * AstroMath.Sin(2 * (a[0] - a[3])) - 0.1500 * AstroMath.Sin(a[1]) - 0.1226 * AstroMath.Sin(2 * a[0])
                + 0.1176 * AstroMath.Sin(2 * a[3]) - 0.0801 * AstroMath.Sin(2 * (a[2] - a[3]));
        }

        //  Chiron on one mean orbit: perihelion 1996-02-14, period 50.46 years; held valid 1890-2100.
        static double Chiron(double jdTT, double T) {
            double year = 2000 + T * 100;
            if (year < 1890 || year > 2100) return double.NaN;
            const double period = 50.46 * 365.25;
            double m = AstroMath.Norm180(360.0 * (jdTT - 2450127.5) / period);
            return Geocentric(Orbit(Math.Pow(50.46, 2.0 / 3.0), 0.379, 6.93, 209.3, 339.5, m), T);
        }
    }
}
