/*
 * Provides the theme selector: ThemeNames turns theme ids and group keys into display labels, and
 * ThemePicker builds a grouped ComboBox and remembers the choice in a text file. Create lists the
 * themes from Themes.All under their groups, applies and saves the theme the user picks, and
 * listens to ThemeManager.ThemeChanged so the box follows theme changes made elsewhere. Saved
 * reads the stored id back and falls back to DefaultTheme when the file is missing, cannot be read
 * or names an unknown theme.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ThemeLibrary;

namespace SoulFormula.UI
{
    public static class ThemeNames
    {
        public const string PickerTip = "Program theme";

        /// <summary>
        /// Returns the display name for a known id and otherwise the raw id, so a theme without an
        /// entry still appears under its Id.
        /// </summary>
        public static string Name(Theme t)
        {
            string n;
            return Names.TryGetValue(t.Id, out n) ? n : t.Id;
        }

        /// <summary>
        /// Empty, missing or unmapped group keys all land in the "Other" group.
        /// </summary>
        public static string Group(Theme t)
        {
            if (string.IsNullOrEmpty(t.Group))
                return "Other";
            string r;
            return Groups.TryGetValue(t.Group, out r) ? r : "Other";
        }

        static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            { "Emerald", "Emerald and Gold" }, { "Indigo", "Indigo" }, { "Garnet", "Garnet and Gold" },
            { "Cosmos", "Cosmos" }, { "Nebula", "Violet Nebula" }, { "Dream", "Dream" }, { "BlackGold", "Black Gold" }, { "Spectrum", "Spectrum" },
            { "Steel", "Steel and LCD" }, { "Acid", "Acid LCD" }, { "Synth", "Synthesizer" },
            { "Parchment", "Parchment — Garnet" }, { "ParchmentTerracotta", "Parchment — Terracotta" },
            { "ParchmentAzure", "Parchment — Night Azure" }, { "ParchmentAmethyst", "Parchment — Amethyst" },
            { "ParchmentBronze", "Parchment — Bronze" }, { "ParchmentOlive", "Parchment — Olive" },
            { "ParchmentWine", "Parchment — Wine" }, { "ParchmentTurquoise", "Parchment — Turquoise" },
            { "ParchmentJade", "Parchment — Jade" }, { "ParchmentGreen", "Parchment — Green" },
            { "ParchmentSlate", "Parchment — Slate Blue" }, { "ParchmentIndigo", "Parchment — Deep Indigo" },
            { "Lapis", "Lapis Lazuli and Turquoise" }, { "Ruby", "Ruby" }, { "Sapphire", "Sapphire" },
            { "Amber", "Amber" }, { "Obsidian", "Obsidian" }, { "EmeraldTablet", "Emerald Tablet" }, { "Malachite", "Malachite" },
            { "Egypt", "Egypt" }, { "Manuscript", "Medieval Manuscript" }, { "JapaneseInk", "Japanese Ink" },
            { "Marble", "White Marble" }, { "Alchemy", "Alchemist's Laboratory" }, { "Astrolabe", "Astrolabe" },
            { "TarotNouveau", "Art Nouveau Tarot" },
            { "TerminalAmber", "Terminal — Amber" }, { "TerminalGreen", "Terminal — Green" }, { "Neon", "Neon" }
        };

        /// <summary>
        /// Maps the group keys stored on themes to the English labels shown as headers; a key must
        /// match the theme's Group text exactly.
        /// </summary>
        static readonly Dictionary<string, string> Groups = new Dictionary<string, string>
        {
            { "Стекло", "Glass" }, { "Приборы", "Instruments" }, { "Пергамент", "Parchment" },
            { "Камень", "Stone" }, { "Самоцветы", "Gems" }, { "Древние миры", "Ancient Worlds" },
            { "Магия и наука", "Magic and Science" }, { "Экраны", "Screens" }
        };
    }

    public static class ThemePicker
    {
        public const string DefaultTheme = "Cosmos";

        /// <summary>
        /// Resolves to theme.txt in a folder named after this assembly, under the user's roaming
        /// application data directory.
        /// </summary>
        static string SettingsFile
        {
            get
            {
                var name = typeof(ThemePicker).Assembly.GetName().Name;
                return Path.Combine(System.Environment
                    .GetFolderPath(System.Environment.SpecialFolder.ApplicationData), name, "theme.txt");
            }
        }

        public static string Saved()
        {
            try
            {
                if (File.Exists(SettingsFile))
                {
                    var id = File.ReadAllText(SettingsFile, Encoding.UTF8).Trim();
                    // Returns the id as the found theme reports it, not the raw file text. Only IO
                    // and access errors are swallowed here; other exceptions propagate.
                    if (Themes.Find(id) != null)
                        return Themes.Find(id).Id;
                }
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return DefaultTheme;
        }

        static void Save(string id)
        {
            try
            {
                // The folder is created first because WriteAllText does not create it. Write
                // failures are ignored, so the choice is then simply not remembered.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, id, Encoding.UTF8);
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
        }

        public static ComboBox Create()
        {
            var items = Themes.All.Select(t => new Item
            {
                Id = t.Id,
                Name = ThemeNames.Name(t),
                Group = ThemeNames.Group(t)
            }).ToList();

            // Grouping by the Item.Group property makes the ComboBox show the items under one
            // header per group label.
            var view = new System.Windows.Data.ListCollectionView(items);
            view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Group"));

            var box = new ComboBox
            {
                ItemsSource = view,
                DisplayMemberPath = "Name",
                Width = 230,
                Margin = new System.Windows.Thickness(0, 0, 10, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Focusable = false,
                ToolTip = ThemeNames.PickerTip,
                MaxDropDownHeight = 560
            };

            // Inside a group header the data context is the collection view group, so binding Name
            // shows the group label, not a theme name. The foreground is a dynamic resource
            // reference, so headers recolor when Theme.Accent changes.
            var headerTemplate = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            headerTemplate.SetBinding(System.Windows.Controls.TextBlock.TextProperty,
                new System.Windows.Data.Binding("Name"));
            headerTemplate.SetValue(System.Windows.Controls.TextBlock.FontWeightProperty,
                System.Windows.FontWeights.SemiBold);
            headerTemplate.SetValue(System.Windows.FrameworkElement.MarginProperty,
                new System.Windows.Thickness(8, 8, 8, 2));
            headerTemplate.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Theme.Accent");
            box.GroupStyle.Add(new System.Windows.Controls.GroupStyle
            {
                HeaderTemplate = new System.Windows.DataTemplate { VisualTree = headerTemplate }
            });

            // quiet marks selection changes made by code. select sets it around the assignment
            // because SelectionChanged fires during it and would otherwise apply and save the
            // theme again. If no item matches the current theme, the box shows no selection.
            var quiet = false;
            System.Action select = () =>
            {
                var cur = ThemeManager.Current;
                quiet = true;
                box.SelectedItem = cur == null ? null : items.FirstOrDefault(i => i.Id == cur.Id);
                quiet = false;
            };
            select();

            box.SelectionChanged += (s, e) =>
            {
                var it = box.SelectedItem as Item;
                if (quiet || it == null)
                    return;
                // Picking the already active theme does nothing, so no redundant apply or save
                // happens.
                if (ThemeManager.Current != null && ThemeManager.Current.Id == it.Id)
                    return;
                ThemeManager.Apply(it.Id, true);
                Save(it.Id);
            };

            // Keeps the box in step when the theme is changed by other code.
            ThemeManager.ThemeChanged += (s, e) => select();
            return box;
        }

        public sealed class Item
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Group { get; set; }
            /// <summary>
            /// Returns Name so the item reads as its display name wherever it is turned into text.
            /// </summary>
            public override string ToString() { return Name; }
        }
    }
}
