/*
 * Reads the command-line arguments, joined with spaces, as a Moscow local date and time. It
 * converts that time to UTC through a default Clock and computes the Formula for that moment. It
 * then prints the description groups, indenting subtitles and lines, followed by the plain-text
 * interpretation.
 */
using System;
using System.Globalization;
using SoulFormula.Core;

namespace SoulFormula.Example
{
    //  Prints the description and the interpretation of a formula for a date and time of birth in Moscow time.
    public static class Program
    {
        public static int Main(string[] args)
        {
            DateTime local;
            // Because the arguments are joined with a space first, an unquoted date and time given
            // as two arguments still match the pattern.
            if (!DateTime.TryParseExact(string.Join(" ", args), "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture,
                                        DateTimeStyles.None, out local))
            {
                Console.Error.WriteLine("Usage: Example \"dd.MM.yyyy HH:mm\" (Moscow time), e.g. \"17.05.1990 14:30\"");
                // Exit code 2 marks input that does not parse.
                return 2;
            }
            var clock = new Clock();
            DateTime utc = clock.ToUtc(local);
            Formula formula = Formula.Compute(utc);

            foreach (DescriptionGroup g in Description.Build(formula, clock.OffsetAt(utc)))
            {
                Console.WriteLine(g.IsSubtitle ? "  " + g.Title : g.Title);
                foreach (DescriptionLine line in g.Lines)
                    Console.WriteLine("    " + line.Name + line.Text);
            }
            // The interpretation is given the local time and the clock's ToUtc converter, not the
            // UTC moment.
            Console.WriteLine(Interpretation.ToPlainText(Interpretation.Build(formula, PersonType.Unspecified, local, clock.ToUtc)));
            return 0;
        }
    }
}
