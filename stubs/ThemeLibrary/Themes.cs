// A stand-in for the outside ThemeLibrary, which no registry serves: the members ThemePicker calls, with the
// theme ids ThemeNames lists. Applying a theme only puts its accent brush into the application's resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ThemeLibrary
{
    public sealed class Theme
    {
        public string Id { get; private set; }
        /// <summary>The group key, in Russian as the library stores it.</summary>
        public string Group { get; private set; }
        public Color Accent { get; private set; }

        public Theme(string id, string group, string accent)
        {
            Id = id;
            Group = group;
            Accent = (Color)ColorConverter.ConvertFromString(accent);
        }
    }

    public static class Themes
    {
        const string Glass = "Стекло", Instruments = "Приборы", Parchment = "Пергамент", Stone = "Камень",
                     Gems = "Самоцветы", Ancient = "Древние миры", Magic = "Магия и наука", Screens = "Экраны";

        public static readonly IReadOnlyList<Theme> All = new[]
        {
            new Theme("Emerald", Glass, "#D4AF37"), new Theme("Indigo", Glass, "#6F7BF7"),
            new Theme("Garnet", Glass, "#C9A227"), new Theme("Cosmos", Glass, "#8AB4F8"),
            new Theme("Nebula", Glass, "#B388FF"), new Theme("Dream", Glass, "#F8BBD0"),
            new Theme("BlackGold", Glass, "#FFD700"), new Theme("Spectrum", Glass, "#00BCD4"),
            new Theme("Steel", Instruments, "#9FB3C8"), new Theme("Acid", Instruments, "#B2FF59"),
            new Theme("Synth", Instruments, "#FF4081"),
            new Theme("Parchment", Parchment, "#8B1A1A"), new Theme("ParchmentTerracotta", Parchment, "#C0583A"),
            new Theme("ParchmentAzure", Parchment, "#1F3A68"), new Theme("ParchmentAmethyst", Parchment, "#6A3D8F"),
            new Theme("ParchmentBronze", Parchment, "#8C6A2F"), new Theme("ParchmentOlive", Parchment, "#5B6B2E"),
            new Theme("ParchmentWine", Parchment, "#722F37"), new Theme("ParchmentTurquoise", Parchment, "#1E7F7A"),
            new Theme("ParchmentJade", Parchment, "#2F7D5B"), new Theme("ParchmentGreen", Parchment, "#3B6E2A"),
            new Theme("ParchmentSlate", Parchment, "#4A5D8A"), new Theme("ParchmentIndigo", Parchment, "#2E2A6B"),
            new Theme("Lapis", Stone, "#40E0D0"), new Theme("Obsidian", Stone, "#A0A0B0"),
            new Theme("Marble", Stone, "#7A6A58"), new Theme("Malachite", Stone, "#1B9E6B"),
            new Theme("Ruby", Gems, "#E0115F"), new Theme("Sapphire", Gems, "#0F52BA"), new Theme("Amber", Gems, "#FFBF00"),
            new Theme("EmeraldTablet", Ancient, "#50C878"), new Theme("Egypt", Ancient, "#C8A951"),
            new Theme("Manuscript", Ancient, "#9E2A2B"), new Theme("JapaneseInk", Ancient, "#B22222"),
            new Theme("Alchemy", Magic, "#D98E04"), new Theme("Astrolabe", Magic, "#B8860B"),
            new Theme("TarotNouveau", Magic, "#7B5EA7"),
            new Theme("TerminalAmber", Screens, "#FFB000"), new Theme("TerminalGreen", Screens, "#33FF33"),
            new Theme("Neon", Screens, "#FF00FF")
        };

        /// <summary>The theme with this id, whatever its case; null if there is none.</summary>
        public static Theme Find(string id)
        {
            return All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class ThemeManager
    {
        public static Theme Current { get; private set; }

        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Makes the theme current and puts its accent brush under "Theme.Accent"; ThemeChanged is raised
        /// when notify is true.
        /// </summary>
        public static void Apply(string id, bool notify)
        {
            var theme = Themes.Find(id);
            if (theme == null)
                return;
            Current = theme;
            if (Application.Current != null)
                Application.Current.Resources["Theme.Accent"] = new SolidColorBrush(theme.Accent);
            if (notify && ThemeChanged != null)
                ThemeChanged(null, EventArgs.Empty);
        }
    }
}
