/*
 * Static helpers for building text pages and layouts in code. Neu returns the scroll viewer and
 * hands out the stack that takes the content. The text builders all go through Block, which sets
 * size, weight, margin and wrapping and takes its colour from an application resource by key. The
 * extension methods return the same element, so setup can be chained in one expression.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rechenprogramm.Views;

/// <summary>
/// Bausteine für die Textseiten der Einstellungen (Hilfe, Steuerung, Rechtliches …) und kleine
/// Hilfen, um Oberflächen im Code aufzubauen.
/// </summary>
public static class TextSeite
{
    /// <summary>
    /// FindResource throws when the key is missing, so "Hintergrund", "Text", "TextLeise", "Akzent"
    /// and "AkzentHell" must exist in the application resources. The brush is read once, so
    /// existing blocks keep it even if the resource changes.
    /// </summary>
    private static Brush Farbe(string name) => (Brush)Application.Current.FindResource(name);

    /// <summary>Die scrollende Seite; in <paramref name="stapel"/> kommt der Inhalt.</summary>
    public static ScrollViewer Neu(out StackPanel stapel)
    {
        // MaxWidth 760 with left alignment keeps lines short on wide windows.
        stapel = new StackPanel { Margin = new Thickness(32, 24, 32, 32), MaxWidth = 760, HorizontalAlignment = HorizontalAlignment.Left };
        return new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Farbe("Hintergrund"),
            Content = stapel
        };
    }

    /// <summary>
    /// Sizes run 24 for titles, 17 for headings, 14 for subtitles and 13.5 for body text.
    /// </summary>
    public static TextBlock Titel(string text) => Block(text, 24, FontWeights.SemiBold, "Text", new Thickness(0, 0, 0, 4));

    public static TextBlock Untertitel(string text) => Block(text, 14, FontWeights.Normal, "TextLeise", new Thickness(0, 0, 0, 16));

    /// <summary>
    /// The 20 px top margin sets each heading apart from the section above.
    /// </summary>
    public static TextBlock Ueberschrift(string text) => Block(text, 17, FontWeights.SemiBold, "Text", new Thickness(0, 20, 0, 6));

    public static TextBlock Absatz(string text) => Block(text, 13.5, FontWeights.Normal, "Text", new Thickness(0, 0, 0, 8));

    /// <summary>Ein hervorgehobener Hinweis als Karte mit farbigem Rand links.</summary>
    public static Border Hinweis(string text) => new()
    {
        Background = Farbe("AkzentHell"),
        BorderBrush = Farbe("Akzent"),
        BorderThickness = new Thickness(4, 0, 0, 0),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(14, 10, 14, 10),
        Margin = new Thickness(0, 6, 0, 10),
        Child = Block(text, 13.5, FontWeights.Normal, "Text", new Thickness(0))
    };

    private static TextBlock Block(string text, double groesse, FontWeight gewicht, string farbe, Thickness rand) => new()
    {
        Text = text,
        FontSize = groesse,
        FontWeight = gewicht,
        Foreground = Farbe(farbe),
        TextWrapping = TextWrapping.Wrap,
        Margin = rand
    };

    /// <summary>Führt eine Einstellung am Element aus und gibt es zurück (für Aufbau im Code).</summary>
    public static T Also<T>(this T element, Action<T> aktion)
    {
        // The action runs on the element before it is returned, so settings can be applied inside
        // a chain.
        aktion(element);
        return element;
    }

    public static T ForRow<T>(this T element, int zeile) where T : UIElement
    {
        // Sets only the attached Grid.Row value, which takes effect once the element sits in a
        // Grid.
        Grid.SetRow(element, zeile);
        return element;
    }

    public static T ForColumn<T>(this T element, int spalte) where T : UIElement
    {
        Grid.SetColumn(element, spalte);
        return element;
    }

    public static T AddTo<T>(this T element, Panel panel) where T : UIElement
    {
        // The element is returned after adding, so a chain can keep using it.
        panel.Children.Add(element);
        return element;
    }
}
