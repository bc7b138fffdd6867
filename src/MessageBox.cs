/*
 * Shows messages in a window built in code from the application's own resource brushes instead of
 * the system dialog. Inside the Rechenprogramm namespace, a call to MessageBox.Show binds to this
 * class rather than the WPF one. Every Show overload forwards to Zeigen and fills in what it
 * omits: the title "Prinono", an OK button, no image and no preset default button. Zeigen picks an
 * owner, builds the window with an optional round badge, the text and a strip of buttons. It then
 * shows the window modally and returns the value of the button that was clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rechenprogramm;

/// <summary>
/// Ein Meldungsfenster im Sinne des Programms. WPF zeigt für „MessageBox.Show" die
/// Gestalt des Systems – ein fremdes Fenster ohne die Schrift, die Farben und die
/// Tasten des Programms.
/// </summary>
public static class MessageBox
{
    public static MessageBoxResult Show(string text) =>
        Zeigen(null, text, "Prinono", MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(string text, string titel) =>
        Zeigen(null, text, titel, MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(string text, string titel, MessageBoxButton knoepfe) =>
        Zeigen(null, text, titel, knoepfe, MessageBoxImage.None);

    public static MessageBoxResult Show(string text, string titel, MessageBoxButton knoepfe,
        MessageBoxImage bild) =>
        Zeigen(null, text, titel, knoepfe, bild);

    public static MessageBoxResult Show(string text, string titel, MessageBoxButton knoepfe,
        MessageBoxImage bild, MessageBoxResult standard) =>
        Zeigen(null, text, titel, knoepfe, bild, standard);

    public static MessageBoxResult Show(Window besitzer, string text) =>
        Zeigen(besitzer, text, "Prinono", MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(Window besitzer, string text, string titel) =>
        Zeigen(besitzer, text, titel, MessageBoxButton.OK, MessageBoxImage.None);

    public static MessageBoxResult Show(Window besitzer, string text, string titel,
        MessageBoxButton knoepfe) =>
        Zeigen(besitzer, text, titel, knoepfe, MessageBoxImage.None);

    public static MessageBoxResult Show(Window besitzer, string text, string titel,
        MessageBoxButton knoepfe, MessageBoxImage bild) =>
        Zeigen(besitzer, text, titel, knoepfe, bild);

    private static MessageBoxResult Zeigen(Window? besitzer, string text, string titel,
        MessageBoxButton knoepfe, MessageBoxImage bild, MessageBoxResult standard = MessageBoxResult.None)
    {
        // If no owner is passed, the active window of the application is used, otherwise the main
        // window.
        besitzer ??= (Application.Current?.Windows.OfType<Window>()
            .FirstOrDefault(w => w.IsActive)) ?? Application.Current?.MainWindow;
        // Ein Besitzer, der nicht zu sehen ist, taugt nicht – das Dialogfeld steht dann
        // mitten auf dem Monitor.
        if (besitzer is not null && !besitzer.IsVisible)
            besitzer = null;
        // Stays None unless a button's Click sets it; the check after ShowDialog relies on that.
        MessageBoxResult ergebnis = MessageBoxResult.None;

        // Error and Warning share the "!" symbol and differ only in the brush key. Question gets
        // "?" and any other image gets "i" on the accent brush.
        var (farbe, symbol) = bild switch
        {
            MessageBoxImage.Error => ("Fehler", "!"),
            MessageBoxImage.Warning => ("Warnung", "!"),
            MessageBoxImage.Question => ("Akzent", "?"),
            _ => ("Akzent", "i"),
        };
        // The image's brush colours the badge; it is looked up even for None, where the badge is
        // never built.
        Brush? zeichen = (Brush?)Application.Current.FindResource(farbe);

        Window fenster;
        StackPanel knopfReihe;
        // The local function captures fenster and knopfReihe, and both are assigned before its
        // first call. With no preset, the main button is the default. Otherwise the button whose
        // value equals standard is the default. For example, YesNo with standard No makes "Nein"
        // the Enter button.
        void knopf(string beschriftung, MessageBoxResult wert, bool haupt, bool abbrechen)
        {
            var b = new Button { Content = beschriftung, MinWidth = 92,
                Margin = new Thickness(8, 0, 0, 0), IsCancel = abbrechen,
                IsDefault = standard == MessageBoxResult.None ? haupt : wert == standard };
            // Setting DialogResult ends ShowDialog; the answer itself is carried by ergebnis.
            b.Click += (_, _) => { ergebnis = wert; fenster.DialogResult = true; };
            knopfReihe.Children.Add(b);
        }

        // The window grows with its content but stays between 340 and 560 pixels wide.
        fenster = new Window
        {
            Title = titel,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = besitzer is null ? WindowStartupLocation.CenterScreen
                : WindowStartupLocation.CenterOwner,
            Owner = besitzer,
            Background = (Brush)Application.Current.FindResource("Hintergrund"),
            MaxWidth = 560,
            MinWidth = 340,
        };

        var seite = new StackPanel();
        var zeile = new DockPanel { Margin = new Thickness(26, 24, 26, 22), LastChildFill = true };
        // The badge is added only when an image was requested, so MessageBoxImage.None gives a
        // text-only row.
        if (bild != MessageBoxImage.None)
        {
            var befund = new Border { Width = 38, Height = 38, CornerRadius = new CornerRadius(19),
                Background = zeichen, Margin = new Thickness(0, 0, 16, 0),
                VerticalAlignment = VerticalAlignment.Top };
            befund.Child = new TextBlock { Text = symbol, Foreground = Brushes.White,
                FontSize = 20, FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(befund, Dock.Left);
            zeile.Children.Add(befund);
        }
        // The text wraps at 440 pixels. With the badge (38 + 16) and side margins (26 + 26), the
        // row needs 546 pixels and still fits the 560 maximum.
        zeile.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap,
            FontSize = 14, MaxWidth = 440, Foreground = (Brush)Application.Current.FindResource("Text"),
            VerticalAlignment = VerticalAlignment.Center });
        seite.Children.Add(zeile);

        var knoepfeStreifen = new Border
        {
            Background = (Brush)Application.Current.FindResource("Flaeche"),
            BorderBrush = (Brush)Application.Current.FindResource("Rand"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(18, 12, 18, 12),
        };
        knopfReihe = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // In each button set the first button is the main one and the last is the cancel button.
        // For OK the single button is both.
        switch (knoepfe)
        {
            case MessageBoxButton.OK:
                knopf("OK", MessageBoxResult.OK, true, true);
                break;
            case MessageBoxButton.OKCancel:
                knopf("OK", MessageBoxResult.OK, true, false);
                knopf("Abbrechen", MessageBoxResult.Cancel, false, true);
                break;
            case MessageBoxButton.YesNo:
                knopf("Ja", MessageBoxResult.Yes, true, false);
                knopf("Nein", MessageBoxResult.No, false, true);
                break;
            case MessageBoxButton.YesNoCancel:
                knopf("Ja", MessageBoxResult.Yes, true, false);
                knopf("Nein", MessageBoxResult.No, false, false);
                knopf("Abbrechen", MessageBoxResult.Cancel, false, true);
                break;
        }
        knoepfeStreifen.Child = knopfReihe;
        seite.Children.Add(knoepfeStreifen);
        fenster.Content = seite;

        fenster.ShowDialog();
        // When the window is closed without a button, OK yields OK and YesNo yields No. Every
        // other button set yields Cancel.
        if (ergebnis == MessageBoxResult.None)
            ergebnis = knoepfe == MessageBoxButton.OK ? MessageBoxResult.OK
                : knoepfe == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
        return ergebnis;
    }
}
