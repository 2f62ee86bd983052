/*
 * Runs each job of the library once, as a caller would, with fixed birth data. The jobs are
 * computing a formula, the description, the interpretation, pair and group compatibility, the
 * success scan, transits, cosmic time, famous matches, saving records and the Moscow clock. The
 * three formulas are built once from Moscow local times through a shared default Clock and reused
 * across tests. Most assertions look for fragments of the generated report text, so they depend on
 * its exact wording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoulFormula.Astro;
using SoulFormula.Core;
using Xunit;
using Record = SoulFormula.Core.Record;

namespace SoulFormula.Tests
{
    /// <summary>One test for each job, called the way a caller of the library calls it.</summary>
    public class JobTests
    {
        /// <summary>
        /// A Clock built with no settings converts Moscow time, as ClockTurnsMoscowTimeIntoUtc
        /// checks.
        /// </summary>
        static readonly Clock Moscow = new Clock();
        static readonly DateTime AnnaBirth = new DateTime(1990, 5, 17, 14, 30, 0);
        /// <summary>
        /// Static fields initialise in textual order, so Moscow and AnnaBirth are already set when
        /// this line runs.
        /// </summary>
        static readonly Formula Anna = Formula.Compute(Moscow.ToUtc(AnnaBirth));
        static readonly Formula Boris = Formula.Compute(Moscow.ToUtc(new DateTime(1985, 11, 2, 8, 0, 0)));
        static readonly Formula Clara = Formula.Compute(Moscow.ToUtc(new DateTime(1992, 3, 3, 20, 0, 0)));

        static Person Who(string name, Formula f, Gender g) { return new Person { Name = name, Formula = f, Gender = g }; }

        [Fact]
        public void FormulaOfAMomentFillsEveryBody()
        {
            var utc = new DateTime(1990, 5, 17, 11, 30, 0, DateTimeKind.Utc);
            // The DateTime overload and the Julian-day overload must give identical longitudes,
            // body by body.
            Formula f = Formula.Compute(utc), g = Formula.Compute(AstroMath.JulianDay(utc));
            foreach (Body b in Formula.Planets.Concat(Formula.FictivePoints))
            {
                BodyState s = f[b];
                // At this moment every body, Chiron included, has a position, so none is marked
                // unavailable.
                Assert.True(s.Available);
                Assert.Equal(g[b].Longitude, s.Longitude);
                Assert.Equal(Formula.SignOf(s.Longitude), s.Sign);
                Assert.InRange(s.DegreeInSign, 0, 30);
                Assert.Equal(s.Speed < 0, s.Retrograde);
                // Age is the longitude times 7/30, truncated: the Sun near 56.3° gives 13.14, so
                // 13.
                Assert.Equal((int)(s.Longitude * 7 / 30), s.Age);
            }
            // The Sun near 56.3° is in sign 1, Taurus, whose SignRuler entry is Venus.
            Assert.Equal(Body.Venus, f[Body.Sun].Ruler);
            // Compute sets Orbit only for planets, so the Node keeps Orbit 0, yet it must not
            // count as in the center.
            Assert.True(f[Body.Node].Fictive && f[Body.Node].Orbit == 0 && !f[Body.Node].InCenter);
        }

        [Fact]
        public void DescriptionPutsTheCenterFirstWithPeriods()
        {
            // The description is given the clock's offset at the birth moment.
            var groups = Description.Build(Anna, Moscow.OffsetAt(Moscow.ToUtc(AnnaBirth)));
            Assert.Equal("Center planets", groups[0].Title);
            // Anna's center is Saturn and Pluto, listed in Body order, each retrograde and marked
            // with R.
            Assert.Equal(new[] { "Saturn R", "Pluto R" }, groups[0].Lines.Select(l => l.Name));
            Assert.Equal("Fictive points", groups.Last().Title);
            Assert.Equal(5, groups.Last().Lines.Count);
            var lines = groups.SelectMany(g => g.Lines).ToList();
            // Every line, fictive points included, must end with its sign and the dates of
            // entering and leaving it.
            Assert.All(lines, l => Assert.Matches(@"\. In \w+ from \d\d\.\d\d\.\d{4} to \d\d\.\d\d\.\d{4}\.", l.Text));
            // Mercury gets the stations around the birth; the Sun never does, as HasMotionPeriod
            // excludes it.
            Assert.Contains("Direct from", lines.Single(l => l.Body == Body.Mercury).Text);
            Assert.DoesNotContain("Direct from", lines.Single(l => l.Body == Body.Sun).Text);
        }

        [Fact]
        public void InterpretationHasNoEmptySectionAndTheSolarEffectOnlyWithBirthTime()
        {
            // Passing the birth time and converter allows the solar effect section; the call
            // without them further down must leave it out.
            var blocks = Interpretation.Build(Anna, PersonType.Solar, AnnaBirth, Moscow.ToUtc);
            string text = Interpretation.ToPlainText(blocks);
            Assert.Contains("SOLAR EFFECT", text);
            Assert.Contains("Solar type", text);
            Assert.DoesNotContain("If the person is lunar", text);
            Assert.Contains("Saturn is structure and time", text);
            // Dwads count from the planet's own sign: the Sun at 26° Taurus is in the dwad of Pisces.
            Assert.Contains("Dwad of Pisces", blocks[blocks.FindIndex(b => b.Text.StartsWith("☉ Sun — 26°")) + 1].Text);
            // Every section holds at least one paragraph.
            var sections = blocks.Select((b, i) => new { b, i }).Where(x => x.b.Level == 1).Select(x => x.i).Concat(new[] { blocks.Count }).ToList();
            // The section start indices are closed by the block count, and each gap between two
            // starts must hold a Level 0 paragraph.
            for (int k = 0; k + 1 < sections.Count; k++)
                Assert.Contains(blocks.Skip(sections[k] + 1).Take(sections[k + 1] - sections[k] - 1), b => b.Level == 0);
            Assert.DoesNotContain("SOLAR EFFECT", Interpretation.ToPlainText(Interpretation.Build(Anna, PersonType.Unspecified)));
            Assert.Contains("this project", Interpretation.Source);
        }

        [Fact]
        public void PairNamesBothPeopleAndTheirCommonCenter()
        {
            string text = Interpretation.ToPlainText(Compatibility.Pair(Who("Anna", Anna, Gender.Female), Who("Boris", Boris, Gender.Male), true));
            // Carriage returns are removed so the check holds whatever line ending ToPlainText
            // uses.
            Assert.StartsWith("\nANNA AND BORIS", text.Replace("\r", ""));
            Assert.Contains("♇ Pluto — a common language", text);
            Assert.Contains("Anna looks for the qualities of ♂ Mars", text);
            // The search section needs both genders known.
            string unknown = Interpretation.ToPlainText(Compatibility.Pair(Who("Anna", Anna, Gender.Female), Who("Boris", Boris, Gender.Unspecified), false));
            // With Boris's gender unknown, the search section is absent.
            Assert.DoesNotContain("What they look for", unknown);
            // This second formula, a Kind-unspecified start-of-2000 DateTime passed straight to
            // Compute, shares no center planet with Anna, so no common-language line appears.
            Assert.DoesNotContain("common language", Interpretation.ToPlainText(Compatibility.Pair(Who("A", Anna, Gender.Unspecified), Who("C", Formula.Compute(new DateTime(2000, 1, 1)), Gender.Unspecified), false)));
        }

        [Fact]
        public void GroupNamesTheCommonLanguage()
        {
            var people = new List<Person> { Who("Anna", Anna, Gender.Female), Who("Boris", Boris, Gender.Male), Who("Clara", Clara, Gender.Female) };
            string text = Interpretation.ToPlainText(Compatibility.Group(people));
            Assert.Contains("GROUP: 3 PEOPLE", text);
            // Pluto is in the center of all three formulas, so the count reads 3 of 3.
            Assert.Contains("♇ Pluto is in the center for 3 of 3.", text);
            Assert.Contains("Anna and Boris — ♇ Pluto.", text);
        }

        [Fact]
        public void SuccessScanGivesTheBestDaysFirst()
        {
            var wanted = new[] { Body.Mercury, Body.Venus };
            // Asks for 20 days scored for Anna with Mercury and Venus wanted, converting local
            // times through the Moscow clock.
            var days = Success.Scan(new DateTime(2026, 12, 14, 12, 0, 0), 20, Moscow.ToUtc, Anna, wanted);
            Assert.Equal(20, days.Count);
            // The scan must already return days by descending points.
            Assert.Equal(days.OrderByDescending(d => d.Points).Select(d => d.Points), days.Select(d => d.Points));
            DayScore best = days[0];
            // The stored points must equal a fresh Evaluate of the same formula.
            Assert.Equal(Success.Evaluate(best.Formula, Anna, wanted).Points, best.Points);
            Assert.Contains("Score: +" + best.Points, Interpretation.ToPlainText(Success.Build(best.Formula, Anna, wanted, best.Local)));
        }

        [Fact]
        public void TransitListsWhatCameIntoTheCenter()
        {
            DateTime day = Transit.Birthday(AnnaBirth, 2026);
            string text = Interpretation.ToPlainText(Transit.Build(Anna, Formula.Compute(Moscow.ToUtc(day)), day, true));
            Assert.Contains("Came into the center for this year: ☿ Mercury, ♂ Mars", text);
            Assert.Contains("Topics: talks, papers, studies, short trips.", text);
            // A birth on 29 February falls on 28 February in a non-leap year and keeps its hour.
            Assert.Equal(new DateTime(2023, 2, 28, 6, 0, 0), Transit.Birthday(new DateTime(2000, 2, 29, 6, 0, 0), 2023));
            // The result must be the first moment Venus reaches Orbit 0: it is in the center then
            // and outside one day earlier.
            double from = AstroMath.JulianDay(new DateTime(2026, 12, 13)), next = Transit.NextInCenter(Body.Venus, from, 400);
            Assert.Equal(0, Formula.Compute(next)[Body.Venus].Orbit);
            Assert.NotEqual(0, Formula.Compute(next - 1)[Body.Venus].Orbit);
        }

        [Fact]
        public void CosmicTimeMarksTheCurrentPeriod()
        {
            var blocks = CosmicTime.Build(Anna, AnnaBirth, new DateTime(2026, 12, 13));
            // Exactly one period line is marked as current for the given day.
            Assert.Single(blocks, b => b.Text.EndsWith("◀ now"));
            Assert.Contains("♍ Virgo", blocks.Single(b => b.Text.EndsWith("◀ now")).Text);
            // PeakAge is the longitude times 7/30 without the truncation BodyState.Age applies.
            Assert.Equal(Anna[Body.Venus].Longitude * 7 / 30, CosmicTime.PeakAge(Anna, Body.Venus));
            // Venus at 15° gives 15 × 7/30 = 3.5 years, and 1990 plus 3.5 is shown as 1993.
            Assert.Contains(blocks, b => b.Text.StartsWith("♀ Venus 15° — peak at age 3.5 (1993)"));
        }

        [Fact]
        public void FamousSimilarShareACenterPlanet()
        {
            Assert.Equal(22, Famous.All.Count);
            var matches = Famous.Similar(Anna, 5);
            // Between one and five matches come back, each sharing at least one center planet, in
            // descending score.
            Assert.InRange(matches.Count, 1, 5);
            Assert.All(matches, m => Assert.All(m.Common, p => Assert.True(Anna[p].Orbit == 0 && m.Person.Formula[p].Orbit == 0)));
            Assert.All(matches, m => Assert.NotEmpty(m.Common));
            Assert.Equal(matches.OrderByDescending(m => m.Score).Select(m => m.Score), matches.Select(m => m.Score));
            // Comparing a formula with itself is reported as the same formula.
            Assert.True(Famous.Compare(Anna, new FamousPerson { Formula = Anna }).SameFormula);
        }

        [Fact]
        public void RecordsSaveThenLoadTheSame()
        {
            // The tab in the first name must read back as a space. The second record has a -90
            // minute offset and a southern latitude.
            var list = new List<Record>
            {
                new Record { Name = "Anna\tK", Local = AnnaBirth, Type = PersonType.Lunar, Gender = Gender.Female },
                new Record { Name = "Boris", Local = new DateTime(1985, 11, 2, 8, 0, 0), UseMoscow = false, Offset = TimeSpan.FromMinutes(-90), Latitude = -33.9, Longitude = 151.2 }
            };
            // Save writes to Records.FilePath and the finally block deletes that file, so the test
            // removes any records stored there.
            Records.Save(list);
            try
            {
                var back = Records.Load();
                Assert.Equal(new[] { "Anna K", "Boris" }, back.Select(r => r.Name));
                // Each record's ToString must survive the round trip, apart from the tab.
                Assert.Equal(list.Select(r => r.ToString().Replace('\t', ' ')), back.Select(r => r.ToString()));
                // Members left unset read back as their defaults: Unspecified type and gender, and
                // UseMoscow true.
                Assert.Equal(new[] { PersonType.Lunar, PersonType.Unspecified }, back.Select(r => r.Type));
                Assert.Equal(new[] { Gender.Female, Gender.Unspecified }, back.Select(r => r.Gender));
                Assert.Equal(new[] { true, false }, back.Select(r => r.UseMoscow));
                Assert.Equal(TimeSpan.FromMinutes(-90), back[1].Offset);
                Assert.Equal(151.2, back[1].Longitude);
            }
            finally { File.Delete(Records.FilePath); }
        }

        [Fact]
        public void ClockTurnsMoscowTimeIntoUtc()
        {
            // The offset is four hours at the May birth and three in January, so the Moscow clock
            // changes with the season.
            Assert.Equal(new DateTime(1990, 5, 17, 10, 30, 0), Moscow.ToUtc(AnnaBirth));
            Assert.Equal(new DateTime(1990, 1, 10, 9, 0, 0), Moscow.ToUtc(new DateTime(1990, 1, 10, 12, 0, 0)));
            Assert.Equal(AnnaBirth, Moscow.FromUtc(Moscow.ToUtc(AnnaBirth)));
            var fixedClock = new Clock { UseMoscow = false, FixedOffset = TimeSpan.FromHours(-5) };
            // With UseMoscow off, the fixed offset of -5 hours applies: 14:30 local is 19:30 UTC.
            Assert.Equal(new DateTime(1990, 5, 17, 19, 30, 0), fixedClock.ToUtc(AnnaBirth));
            Assert.Equal(TimeSpan.FromHours(-5), fixedClock.OffsetAt(AnnaBirth));
        }
    }
}
