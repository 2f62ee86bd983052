using System.Collections.Generic;
using SoulFormula.Astro;

namespace SoulFormula.Core
    {
    /// <summary>
    /// Interpretation text is emitted as blocks rather than as one string:
    /// the UI colours headings and bolds planets by their glyphs, and a string
    /// cannot carry that.
    /// </summary>
    internal sealed class BlockWriter
        {
        public readonly List<InterpretationBlock> Blocks = new List<InterpretationBlock> ();

        public void Section (string title)
            {
            Blocks.Add (new InterpretationBlock
                {
                Level = 1,
                Text = title
                });
            }

        /// <summary>
        /// Body lets the UI draw that planet's glyph; Retrograde marks it R.
        /// </summary>
        public void Sub (string title, Body? body = null, bool retro = false)
            {
            Blocks.Add (new InterpretationBlock
                {
                Level = 2,
                Text = title,
                Body = body,
                Retrograde = retro
                });
            }

        /// <summary>
        /// Every non-blank line becomes its own paragraph block, trimmed; CR is removed so CRLF and
        /// LF text split alike.
        /// </summary>
        public void Text (string text)
            {
            if (string.IsNullOrWhiteSpace (text))
                return;
            foreach (string line in text.Replace ("\r", "")
                                        .Split (new[] { '\n' },
                                                System.StringSplitOptions.RemoveEmptyEntries))
                {
                if (line.Trim ().Length == 0)
                    continue;
                Blocks.Add (new InterpretationBlock { Level = 0, Text = line.Trim () });
                }
            }
        }
    }
