/*
 * Builds a read-only help page listing keyboard shortcuts in three groups, each taken from a fixed
 * array of key and effect pairs. The constructor appends title, subtitle, the groups and a closing
 * note to the page panel. Gruppe adds a heading and a bordered card whose two-column grid has one
 * row per pair. The page only displays text and registers no key bindings itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rechenprogramm.Views
{
    /// <summary>Tastenkürzel nach Programmteil, jeweils als Tabelle aus Taste und Wirkung dargestellt.</summary>
    public class SteuerungView : UserControl
    {
        public SteuerungView()
        {
            // The out panel receives every section in call order; the returned element becomes
            // Content.
            var scroll = TextSeite.Neu(out var stapel);

            stapel.Children.Add(TextSeite.Titel("Steuerung"));
            stapel.Children.Add(TextSeite.Untertitel("Tastenkürzel, mit denen du Prinono schneller bedienen kannst."));
            // Groups appear in the order of these calls, not in the order the arrays are declared.
            Gruppe(stapel, "Allgemein", Allgemein);
            Gruppe(stapel, "Eingabefelder", Eingabe);
            Gruppe(stapel, "Listen und Auswahl", Listen);
            stapel.Children.Add(TextSeite.Hinweis(
                "Weitere Tastenkürzel (z. B. für neue Rechnung oder Taschenrechner) werden hier ergänzt, sobald es sie gibt."));

            Content = scroll;
        }

        /// <summary>
        /// Static readonly arrays are initialised before any instance constructor runs, so the
        /// constructor above can use them.
        /// </summary>
        private static readonly (string Taste, string Wirkung)[] Allgemein = {
            ("Tab", "Zum nächsten Feld springen"),
            ("Umschalt + Tab", "Zum vorherigen Feld springen"),
            ("Enter", "Hauptknopf eines Fensters auslösen (z. B. Anmelden, OK, Speichern)"),
            ("Esc", "Fenster schließen / Abbrechen"),
            ("Alt + F4", "Prinono beenden"),
        };

        private static readonly (string Taste, string Wirkung)[] Eingabe = {
            ("Strg + A", "Gesamten Inhalt eines Feldes markieren"),
            ("Strg + C", "Kopieren"),
            ("Strg + X", "Ausschneiden"),
            ("Strg + V", "Einfügen"),
            ("Strg + Z", "Letzte Eingabe rückgängig machen"),
            ("Strg + Y", "Rückgängig gemachte Eingabe wiederholen"),
        };

        private static readonly (string Taste, string Wirkung)[] Listen = {
            ("↑ / ↓", "In Listen und Auswahlfeldern auswählen"),
            ("F4", "Auswahlliste öffnen oder schließen"),
            ("Leertaste", "Häkchen setzen oder entfernen"),
        };

        /// <summary>
        /// Appends a heading and then one card to spalte; an empty array would yield a card with an
        /// empty grid.
        /// </summary>
        private static void Gruppe(StackPanel spalte, string titel, (string Taste, string Wirkung)[] zeilen)
        {
            spalte.Children.Add(TextSeite.Ueberschrift(titel));

            // Eine Karte, die sich auf die Breite der Seite ziehen darf (keine Box mit fester Breite mittendrin).
            var karte = new Border
            {
                Background = (Brush)Application.Current.FindResource("Flaeche"),
                BorderBrush = (Brush)Application.Current.FindResource("Rand"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(4)
            };

            var gitter = new Grid();
            // The fixed 170-pixel first column aligns all key labels; the star column takes the
            // remaining width, so effects wrap instead of widening the card.
            gitter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
            gitter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Each pair gets one Auto-height row, and i serves both as array index and row index.
            for (int i = 0; i < zeilen.Length; i++)
            {
                gitter.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Tastenkürzel als eigenes, farbiges Schildchen, damit es sofort ins Auge fällt.
                var taste = new Border
                {
                    Background = (Brush)Application.Current.FindResource("AkzentHell"),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(10, 3, 10, 3),
                    Margin = new Thickness(10, 8, 10, 8),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = zeilen[i].Taste,
                        FontFamily = new FontFamily("Consolas"),
                        FontWeight = FontWeights.SemiBold,
                        Foreground = (Brush)Application.Current.FindResource("Akzent")
                    }
                };
                // Key label in row i, first column.
                Grid.SetRow(taste, i); Grid.SetColumn(taste, 0);
                gitter.Children.Add(taste);

                var wirkung = new TextBlock
                {
                    Text = zeilen[i].Wirkung,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(4, 8, 12, 8),
                    Foreground = (Brush)Application.Current.FindResource("Text")
                };
                // Effect text in the same row i, second column, vertically centred beside its key
                // label.
                Grid.SetRow(wirkung, i); Grid.SetColumn(wirkung, 1);
                gitter.Children.Add(wirkung);
            }

            // The grid is wrapped in the card and added only after all rows are filled.
            karte.Child = gitter;
            spalte.Children.Add(karte);
        }
    }
}
