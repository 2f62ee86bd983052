/*
 * Tests pin the rules of Formula, Json and MoscowTime to exact expected values. Most Formula
 * checks read one chart, F, computed once from a fixed UTC moment and shared by several tests.
 * Charts for 2000 and 1850 cover other strength cases and a body left out of its tables. Period
 * tests probe the ephemeris just outside each bound. Json tests compare whole error messages,
 * including character positions, and MoscowTime tests check offsets on both sides of rule changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoulFormula.Astro;
using SoulFormula.Core;
using Xunit;

namespace SoulFormula.Tests
{
    /// <summary>The rules the jobs rest on: the formula's rings, orbits, points and periods; Json; Moscow time.</summary>
    public class RuleTests
    {
        static readonly Formula F = Formula.Compute(new DateTime(1990, 5, 17, 11, 30, 0, DateTimeKind.Utc));

        [Fact]
        public void RingsOrbitsAndSatellites()
        {
            // The chart has two rings, each holding a single body.
            Assert.Equal(new[] { new[] { Body.Saturn }, new[] { Body.Pluto } }, F.Rings.Select(r => r.ToArray()));
            var orbits = new Dictionary<Body, int>
            {
                { Body.Saturn, 0 }, { Body.Pluto, 0 }, { Body.Uranus, 1 }, { Body.Neptune, 1 }, { Body.Mars, 2 },
                { Body.Moon, 2 }, { Body.Venus, 3 }, { Body.Jupiter, 3 }, { Body.Sun, 4 }, { Body.Mercury, 4 }
            };
            // Every one of the ten listed bodies must sit at its given orbit depth.
            Assert.All(orbits, o => Assert.Equal(o.Value, F[o.Key].Orbit));
            Assert.Equal(new[] { Body.Uranus, Body.Neptune }, F.Satellites(Body.Saturn));
            Assert.Empty(F.Satellites(Body.Pluto));
            // ExternalCount is not the satellite count: Saturn has two satellites but a count of
            // 8.
            Assert.Equal(8, F.ExternalCount(Body.Saturn));
            Assert.Equal(0, F.ExternalCount(Body.Pluto));
            Assert.Equal(2, F.ExternalCount(Body.Venus));
            Assert.Equal(new[] { Body.Lilith }, F.FictiveAt(Body.Pluto));
        }

        [Fact]
        public void StrengthsAndPoints()
        {
            // Strengths are listed in Formula.Planets order.
            Assert.Equal(new[] { 3, 3, 4, 0, 3, 5, 6, 3, 1, 6 }, Formula.Planets.Select(p => F[p].Strength));
            // The points add up: Personal 13 + Social 11 + Transpersonal 10 = Total 34, and Center
            // 12 + Outer 22 is also 34.
            Assert.Equal(new[] { 13, 11, 10, 34, 12, 22 }, new[] { F.Personal, F.Social, F.Transpersonal, F.Total, F.Center, F.Outer });
            // 2000-01-01 has the fall of the Moon, the kinship of Mercury and the enmity of Venus and Mars.
            var g = Formula.Compute(new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc));
            Assert.Equal(new[] { 3, 1, 4, 2, 2, 4, 4, 6, 3, 3 }, Formula.Planets.Select(p => g[p].Strength));
            // Lilith is not in Formula.Planets, yet its strength can still be read and is 0.
            Assert.Equal(0, F[Body.Lilith].Strength);
        }

        [Fact]
        public void PeriodsEndWhereTheSignOrTheDirectionChanges()
        {
            foreach (Body b in new[] { Body.Sun, Body.Moon, Body.Fortune, Body.Pluto })
            {
                // 0.002 of a day is about 2.9 minutes, so each bound must fall within that margin
                // of the real sign change.
                Period p = Formula.SignPeriod(b, F.JdUt);
                Assert.InRange(F.JdUt, p.Start, p.End);
                Assert.NotEqual(F[b].Sign, Formula.SignOf(Ephemeris.Position(b, p.Start - 0.002)));
                Assert.Equal(F[b].Sign, Formula.SignOf(Ephemeris.Position(b, p.Start + 0.002)));
                Assert.NotEqual(F[b].Sign, Formula.SignOf(Ephemeris.Position(b, p.End + 0.002)));
            }
            // At F's moment Saturn is retrograde, and one day beyond either bound of its period it
            // is direct.
            Period m = Formula.MotionPeriod(Body.Saturn, F.JdUt);
            Assert.True(m.Retrograde && m.Found);
            Assert.InRange(F.JdUt, m.Start, m.End);
            Assert.False(Formula.Compute(m.Start - 1)[Body.Saturn].Retrograde);
            Assert.False(Formula.Compute(m.End + 1)[Body.Saturn].Retrograde);
            // The Sun has no motion period, while Mercury has one.
            Assert.False(Formula.HasMotionPeriod(Body.Sun));
            Assert.True(Formula.HasMotionPeriod(Body.Mercury));
        }

        [Fact]
        public void ChironOutsideItsYearsIsLeftOut()
        {
            // Chiron is unavailable in 1850, so it has no sign period.
            var f = Formula.Compute(new DateTime(1850, 1, 1, 12, 0, 0, DateTimeKind.Utc));
            Assert.False(f[Body.Chiron].Available);
            Period p = Formula.SignPeriod(Body.Chiron, f.JdUt);
            Assert.False(p.Found);
            // With Chiron left out, the last block of the description keeps four lines.
            var lines = Description.Build(f, TimeSpan.Zero).Last().Lines;
            Assert.DoesNotContain(lines, l => l.Body == Body.Chiron);
            Assert.Equal(4, lines.Count);
        }

        [Fact]
        public void JsonReadsADocument()
        {
            // Whitespace around the document, escape sequences and empty containers are all
            // accepted.
            var d = (Dictionary<string, object>)Json.Parse(" {\"a\": [1, -2.5e1, true, false, null], \"b\": {\"c\": \"x\\n\\u00e9\\\"\"}, \"e\": {}, \"f\": [] } ");
            // Every number is read as a double, so 1 becomes 1.0.
            Assert.Equal(new object[] { 1.0, -25.0, true, false, null }, (List<object>)d["a"]);
            Assert.Equal("x\né\"", Json.Text(d, "b", "c"));
            Assert.Null(Json.Text(d, "b", "missing"));
            // Node gives null when the value is an array rather than an object.
            Assert.Null(Json.Node(d, "a"));
            // An empty object yields an empty result, not null.
            Assert.Empty(Json.Node(d, "e"));
        }

        [Theory]
        [InlineData("[1] 2", "extra text at position 4")]
        [InlineData("[1,", "unexpected end")]
        [InlineData("[1, ?]", "unexpected character at position 4")]
        [InlineData("{\"a\" 1}", "expected ':' at position 5")]
        [InlineData("{\"a\": 1 \"b\"}", "expected ',' or '}' at position 8")]
        [InlineData("[1 2]", "expected ',' or ']' at position 3")]
        [InlineData("{1: 2}", "expected a string at position 1")]
        [InlineData("\"abc", "unterminated string")]
        public void JsonReportsEachError(string text, string message)
        {
            // Positions are zero-based: in "[1] 2" the stray 2 is at index 4. Every message starts
            // with "JSON: ".
            Assert.Equal("JSON: " + message, Assert.Throws<FormatException>(() => Json.Parse(text)).Message);
        }

        [Fact]
        public void MoscowTimeChanges()
        {
            // Each date is taken at noon, with no DateTimeKind set.
            Func<int, int, int, double> hours = (y, m, d) => MoscowTime.OffsetAtUtc(new DateTime(y, m, d, 12, 0, 0)).TotalHours;
            // 1991: no summer shift in spring, +2 from the autumn, back to +3 on 1992-01-19.
            Assert.Equal(new[] { 3.0, 2, 2, 3 }, new[] { hours(1991, 6, 1), hours(1991, 11, 1), hours(1992, 1, 18), hours(1992, 1, 20) });
            // 2011: +4 all year round from 27 March; 2014: +3 from 26 October.
            Assert.Equal(new[] { 3.0, 4, 4, 4, 3 }, new[] { hours(2011, 3, 26), hours(2011, 3, 28), hours(2012, 1, 1), hours(2014, 10, 25), hours(2014, 10, 27) });
            // 9028 seconds is 2 h 30 min 28 s.
            Assert.Equal(9028, MoscowTime.OffsetAtUtc(new DateTime(1900, 1, 1)).TotalSeconds);
            // An autumn hour that occurs twice takes the later offset.
            Assert.Equal(new DateTime(2010, 10, 30, 23, 30, 0), MoscowTime.ToUtc(new DateTime(2010, 10, 31, 2, 30, 0)));
            // This 1991 hour occurs twice and takes the later offset, +2, so 02:30 local is 00:30
            // UTC. In the 2010 case above, +3 gives 23:30 on the previous day.
            Assert.Equal(new DateTime(1991, 9, 29, 0, 30, 0), MoscowTime.ToUtc(new DateTime(1991, 9, 29, 2, 30, 0)));
        }
    }
}
