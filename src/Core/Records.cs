/*
 * Stores birth records in a tab-separated text file beside the application, one record per line.
 * Save writes eight fields per record in the order Load reads them, so the two must change
 * together. Load skips lines it cannot use and returns an empty list when the file does not exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SoulFormula.Core
    {
    /// <summary>
    /// A saved record: a name with the time and place of birth.
    /// </summary>
    public sealed class Record
        {
        public string Name;
        public DateTime Local;
        public PersonType Type;
        public Gender Gender;

        /// <summary>Time is Moscow time; otherwise UTC.</summary>
        public bool UseMoscow = true;
        /// <summary>Used only when <see cref="UseMoscow"/> is false.</summary>
        public TimeSpan Offset = TimeSpan.FromHours (3);
        /// <summary>
        /// These defaults apply only to a new Record; Load sets every field from the file.
        /// </summary>
        public double Latitude = 55.7558;
        public double Longitude = 37.6173;

        public override string ToString () { return Name + "   " + Local.ToString ("dd.MM.yyyy HH:mm:ss"); }
        }

    public static class Records
        {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string FilePath
            {
            get { return Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "records.txt"); }
            }

        public static List<Record> Load ()
            {
            var list = new List<Record> ();
            if (!File.Exists (FilePath))
                return list;
            foreach (string raw in File.ReadAllLines (FilePath, Encoding.UTF8))
                {
                // A line needs at least six fields and a date in exactly yyyy-MM-dd HH:mm:ss, or
                // it is skipped. Fields seven and eight are optional, so a line without type or
                // gender still loads, as Unspecified.
                string[] p = raw.Split ('\t');
                DateTime when;
                if (p.Length < 6 || !DateTime.TryParseExact (p[1], "yyyy-MM-dd HH:mm:ss", Inv,
                                                             DateTimeStyles.None, out when))
                    continue;
                // The numeric fields go through double.Parse, so a line with a valid date but a
                // bad number throws FormatException and stops the whole load. Any third field
                // other than MSK sets UseMoscow to false.
                list.Add (new Record
                    {
                    Name = p[0],
                    Local = when,
                    UseMoscow = p[2] == "MSK",
                    Offset = TimeSpan.FromMinutes (double.Parse (p[3], Inv)),
                    Latitude = double.Parse (p[4], Inv),
                    Longitude = double.Parse (p[5], Inv),
                    Type = (p.Length > 6 && p[6] == "solar" ? PersonType.Solar
                            : p.Length > 6 && p[6] == "lunar" ? PersonType.Lunar
                            : PersonType.Unspecified),
                    Gender = (p.Length > 7 && p[7] == "m" ? Gender.Male
                              : p.Length > 7 && p[7] == "f" ? Gender.Female
                              : Gender.Unspecified)
                    });
                }
            return list;
            }

        public static void Save (List<Record> list)
            {
            var sb = new StringBuilder ();
            // Tabs in a name become spaces so the name cannot shift the other fields. The offset
            // is written as total minutes, so +3 hours is written as 180, which is the unit Load
            // reads back.
            foreach (Record r in list)
                sb.Append (r.Name.Replace ('\t', ' ')).Append ('\t')
                  .Append (r.Local.ToString ("yyyy-MM-dd HH:mm:ss", Inv)).Append ('\t')
                  .Append (r.UseMoscow ? "MSK" : "UTC").Append ('\t')
                  .Append (r.Offset.TotalMinutes.ToString (Inv)).Append ('\t')
                  .Append (r.Latitude.ToString (Inv)).Append ('\t')
                  .Append (r.Longitude.ToString (Inv)).Append ('\t')
                  .Append (r.Type == PersonType.Solar ? "solar"
                          : r.Type == PersonType.Lunar ? "lunar" : "").Append ('\t')
                  .Append (r.Gender == Gender.Male ? "m"
                          : r.Gender == Gender.Female ? "f" : "").AppendLine ();
            // The whole file is rewritten from the list on every save.
            File.WriteAllText (FilePath, sb.ToString (), Encoding.UTF8);
            }
        }
    }
