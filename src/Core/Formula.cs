using System;
using System.Collections.Generic;
using System.Linq;
using SoulFormula.Astro;

namespace SoulFormula.Core
{
    /// <summary>
    /// The formula of a moment: every body with its sign, strength and ruler; the planets joined by their
    /// arrows into rings (the centers) and orbits around them; and the strength points.
    /// </summary>
    public sealed class Formula
    {
        public static readonly Body[] Planets =
        {
            Body.Sun, Body.Moon, Body.Mercury, Body.Venus, Body.Mars, Body.Jupiter, Body.Saturn,
            Body.Uranus, Body.Neptune, Body.Pluto
        };

        public static readonly Body[] FictivePoints = { Body.Node, Body.Lilith, Body.Selena, Body.Chiron, Body.Fortune };

        /// <summary>The planet each sign leads to, Aries to Pisces.</summary>
        static readonly Body[] SignRuler =
        {
            Body.Mars, Body.Venus, Body.Mercury, Body.Moon, Body.Sun, Body.Mercury,
            Body.Venus, Body.Pluto, Body.Jupiter, Body.Saturn, Body.Uranus, Body.Neptune
        };

        /// <summary>The sign of exaltation of each planet, in Planets order.</summary>
        static readonly int[] Exaltation = { 0, 1, 5, 11, 9, 3, 6, 7, 3, 4 };

        readonly BodyState[] states = new BodyState[Names.Body.Length];

        public double JdUt { get; private set; }
        public List<List<Body>> Rings { get; private set; }
        public int Personal { get; private set; }
        public int Social { get; private set; }
        public int Transpersonal { get; private set; }
        public int Center { get; private set; }
        public int Total { get { return Personal + Social + Transpersonal; } }
        public int Outer { get { return Total - Center; } }

        public BodyState this[Body b] { get { return states[(int)b]; } }

        public static Formula Compute(DateTime utc) { return Compute(AstroMath.JulianDay(utc)); }

        public static Formula Compute(double jdUt)
        {
            var f = new Formula { JdUt = jdUt };
            foreach (Body b in Planets.Concat(FictivePoints))
            {
                double lon = Ephemeris.Position(b, jdUt);
                var s = new BodyState { Body = b, Longitude = lon, Fictive = FictivePoints.Contains(b) };
                f.states[(int)b] = s;
                // A body with no position keeps its defaults and is left out of the formula.
                if (double.IsNaN(lon))
                {
                    s.Available = false;
                    continue;
                }
                s.Sign = SignOf(lon);
                s.DegreeInSign = lon - 30 * s.Sign;
                s.Speed = Speed(b, jdUt);
                s.Retrograde = s.Speed < 0;
                s.Age = (int)(lon * 7 / 30);
                s.Ruler = SignRuler[s.Sign];
                if (!s.Fictive) s.Strength = Strength(b, s.Sign);
            }

            // Following the arrows from any planet ends in a closed ring; the planets met twice on the
            // path are that ring.
            f.Rings = new List<List<Body>>();
            foreach (Body p in Planets)
            {
                var path = new List<Body>();
                Body cur = p;
                while (!path.Contains(cur)) { path.Add(cur); cur = f[cur].Ruler; }
                var ring = path.Skip(path.IndexOf(cur)).OrderBy(x => (int)x).ToList();
                if (!f.Rings.Any(r => r[0] == ring[0])) f.Rings.Add(ring);
                // The orbit is the number of arrows before the ring.
                f[p].Orbit = path.IndexOf(cur);
            }
            f.Rings = f.Rings.OrderBy(r => (int)r[0]).ToList();

            f.Personal = Planets.Take(5).Sum(p => f[p].Strength);
            f.Social = f[Body.Jupiter].Strength + f[Body.Saturn].Strength;
            f.Transpersonal = Planets.Skip(7).Sum(p => f[p].Strength);
            f.Center = Planets.Where(p => f[p].Orbit == 0).Sum(p => f[p].Strength);
            return f;
        }

        /// <summary>0 Aries .. 11 Pisces.</summary>
        public static int SignOf(double longitude)
        {
            return Math.Min(11, (int)Math.Floor(AstroMath.Norm360(longitude) / 30));
        }

        /// <summary>
        /// 6 domicile, 0 exile, 5 exaltation, 1 fall, 4 kinship (the element of a domicile), 2 enmity (the
        /// element of an exile), else 3 neutrality; the first rule that holds.
        /// </summary>
        static int Strength(Body p, int sign)
        {
            var home = Enumerable.Range(0, 12).Where(s => SignRuler[s] == p).ToList();
            if (home.Contains(sign)) return 6;
            if (home.Contains((sign + 6) % 12)) return 0;
            if (Exaltation[(int)p] == sign) return 5;
            if ((Exaltation[(int)p] + 6) % 12 == sign) return 1;
            if (home.Any(s => s % 4 == sign % 4)) return 4;
            if (home.Any(s => (s + 6) % 4 == sign % 4)) return 2;
            return 3;
        }

        /// <summary>The planets, other than b, that go to b from the orbits.</summary>
        public List<Body> Satellites(Body b)
        {
            return Planets.Where(p => p != b && this[p].Ruler == b && this[p].Orbit > 0).ToList();
        }

        /// <summary>How many planets outside the center reach b by their arrows, directly or through others.</summary>
        public int ExternalCount(Body b)
        {
            return Planets.Count(p => this[p].Orbit > 0 && Reaches(p, b));
        }

        bool Reaches(Body from, Body to)
        {
            for (int i = 0; i < Planets.Length; i++)
            {
                from = this[from].Ruler;
                if (from == to) return true;
            }
            return false;
        }

        /// <summary>The available fictive points that go to b.</summary>
        public List<Body> FictiveAt(Body b)
        {
            return FictivePoints.Where(p => this[p].Available && this[p].Ruler == b).ToList();
        }

        /// <summary>Degrees a day, from the positions an hour before and after.</summary>
        static double Speed(Body b, double jd)
        {
            const double h = 1.0 / 24;
            return AstroMath.Norm180(Ephemeris.Position(b, jd + h) - Ephemeris.Position(b, jd - h)) / (2 * h);
        }

        public static bool HasMotionPeriod(Body b)
        {
            return b != Body.Sun && b != Body.Moon && b != Body.Lilith && b != Body.Selena && b != Body.Fortune;
        }

        /// <summary>When b entered the sign it is in at jd, and when it leaves it.</summary>
        public static Period SignPeriod(Body b, double jd)
        {
            // Steps shorter than the quickest crossing of a sign; 40 years cover Pluto's longest sign.
            double step = b == Body.Fortune ? 1.0 / 96 : b == Body.Moon ? 0.5 : 1;
            Func<double, double> sign = t => { double lon = Ephemeris.Position(b, t); return double.IsNaN(lon) ? lon : SignOf(lon); };
            return new Period { Start = Edge(sign, jd, -step, 40 * 365.25), End = Edge(sign, jd, step, 40 * 365.25) };
        }

        /// <summary>The station before jd and the station after it.</summary>
        public static Period MotionPeriod(Body b, double jd)
        {
            Func<double, double> direction = t => Math.Sign(Speed(b, t));
            return new Period
            {
                Start = Edge(direction, jd, -1, 3 * 365.25),
                End = Edge(direction, jd, 1, 3 * 365.25),
                Retrograde = Speed(b, jd) < 0
            };
        }

        /// <summary>
        /// The moment, stepping from jd, where key first differs from its value at jd, narrowed to about a
        /// minute; NaN when none is found within the span or the key has no value.
        /// </summary>
        static double Edge(Func<double, double> key, double jd, double step, double span)
        {
            double k = key(jd);
            for (double t = jd + step; Math.Abs(t - jd) <= span; t += step)
            {
                double kt = key(t);
                if (double.IsNaN(kt)) return double.NaN;
                if (kt == k) continue;
                double inside = t - step, outside = t;
                while (Math.Abs(outside - inside) > 1.0 / 1440)
                {
                    double mid = (inside + outside) / 2;
                    if (key(mid) == k) inside = mid; else outside = mid;
                }
                return (inside + outside) / 2;
            }
            return double.NaN;
        }
    }
}
