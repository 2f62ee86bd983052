using SoulFormula.Astro;

namespace SoulFormula.Core
    {
    /// <summary>
    /// One block of a report: Level 1 a section, 2 a sub-heading, 0 a paragraph.
    /// </summary>
    public sealed class InterpretationBlock
        {
        public int Level;
        public string Text;
        /// <summary>The planet whose glyph the UI draws beside a heading.</summary>
        public Body? Body;
        public bool Retrograde;
        }
    }
