/*
 * Holds one day's moment and formula, its total score, and the reasons that added or removed
 * points.
 */
using System;
using System.Collections.Generic;

namespace SoulFormula.Core
    {
    public sealed class DayScore
        {
        public DateTime Local;
        public Formula Formula;
        public int Points;
        public readonly List<string> Plus = new List<string> ();
        public readonly List<string> Minus = new List<string> ();
        }
    }
