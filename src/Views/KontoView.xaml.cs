/*
 * A read-only account page, rebuilt on each load, showing the user, company, role, server and
 * program version from ServerVerbindung, followed by a role description and a list of granted and
 * denied rights. Each load replaces the whole content with a new scrolling stack, so nothing from
 * an earlier build is kept. The three role switches map the same role strings to a display name, a
 * description and a rights list. Two buttons, added last, ask before logging out through
 * App.Abmelden and start a manual update check.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

/// <summary>
/// Zeigt — nur lesend — Konto, Firma, Rolle und Berechtigungen samt der
/// Version des Programms. Das Aufbauen geschieht erst beim Laden der Seite.
/// </summary>
public class KontoView : UserControl
{
    /// <summary>
    /// Until the first Loaded event the control has no content, because the constructor only
    /// registers the handler.
    /// </summary>
    public KontoView()
    {
        // Die Seite wird einmal angelegt und später erneut angezeigt;
        // aufgebaut wird beim Laden, damit Rolle und Anmeldung aktuell sind.
        Loaded += (_, _) => Aufbauen();
    }

    private void Aufbauen()
    {
        // The stack is capped at 640 pixels and kept left-aligned, so long values wrap instead of
        // stretching across wide windows.
        var stapel = new StackPanel
        {
            Margin = new Thickness(24),
            MaxWidth = 640,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        stapel.Children.Add(Titel("Mein Konto"));
        stapel.Children.Add(Zeile("Benutzer", ServerVerbindung.Benutzer));

        // Die Firma ist im Admin-Token ohne Belang und darf nicht versehentlich
        // als Firmenname erscheinen.
        if (!ServerVerbindung.IstAdmin)
            stapel.Children.Add(Zeile("Firma", ServerVerbindung.Firma));

        stapel.Children.Add(Zeile("Rolle", RollenName(ServerVerbindung.Rolle)));
        stapel.Children.Add(Zeile("Server", ServerVerbindung.Adresse));
        // Version.ToString(3) gives major, minor and build, for example 2.4.1, and throws if the
        // version defines fewer than three parts.
        stapel.Children.Add(Zeile("Programm", "Version " + ServerVerbindung.ClientVersion.ToString(3)));

        stapel.Children.Add(Titel("Berechtigungen", 22));
        stapel.Children.Add(new TextBlock
        {
            Text = BeschreibungDerRolle(ServerVerbindung.Rolle),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8)
        });
        // An unknown role yields an empty list here, so no rights rows appear under the heading.
        foreach (var (text, erlaubt) in Rechte(ServerVerbindung.Rolle))
            stapel.Children.Add(Recht(text, erlaubt));

        // Abmelden jederzeit — etwa, wenn man als Chef etwas als
        // Mitarbeiter prüfen will; nichts geht dabei verloren.
        var abmelden = new Button
        {
            Content = "Abmelden",
            Padding = new Thickness(24, 8, 24, 8),
            Margin = new Thickness(0, 28, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The handler is attached to a new button on each build, so a replaced tree takes its old
        // button and handler with it.
        abmelden.Click += Abmelden_Click;
        stapel.Children.Add(abmelden);

        var updates = new Button
        {
            Content = "Nach Updates suchen",
            Padding = new Thickness(24, 8, 24, 8),
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        updates.Click += async (_, _) => await UpdateDienst.PruefenAsync(manuell: true);
        stapel.Children.Add(updates);

        // Assigning Content here discards the tree from any earlier load, which keeps repeated
        // loads from stacking duplicate rows.
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = stapel
        };
    }

    private void Abmelden_Click(object sender, RoutedEventArgs e)
    {
        // Cancel is the default result, so pressing Enter or closing the dialog keeps the session,
        // and only an explicit OK logs out.
        if (MessageBox.Show(
                "Jetzt abmelden?\n\nNicht gespeicherte Eingaben (zum Beispiel in einem Entwurf "
                + "oder in den Firmendaten) gehen verloren.",
                "Abmelden",
                MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
        {
            ((App)Application.Current).Abmelden();
        }
    }

    /// <summary>
    /// The role strings are matched exactly and case-sensitively, and an unknown role is shown as
    /// its raw text.
    /// </summary>
    private static string RollenName(string rolle) => rolle switch
    {
        "Chef" => "Chef (Firmeninhaber)",
        "Mitarbeiter" => "Mitarbeiter",
        "Admin" => "Administrator (Betreiber)",
        _ => rolle
    };

    /// <summary>
    /// An unknown role gives an empty description, which still adds an empty text block with its
    /// bottom margin.
    /// </summary>
    private static string BeschreibungDerRolle(string rolle) => rolle switch
    {
        "Chef" => "Du verwaltest deine Firma: Stammdaten, Rechnungen, Firmendaten und Design.",
        "Mitarbeiter" => "Du kannst die Daten deiner Firma ansehen, aber nicht ändern. "
                         + "Änderungen nimmt der Chef vor.",
        "Admin" => "Du betreibst das System. Dein Konto gehört zu keiner Firma und sieht "
                   + "keine Firmendaten.",
        _ => ""
    };

    /// <summary>
    /// The role strings here must match those in RollenName and BeschreibungDerRolle, or a role
    /// gets a name but no rights.
    /// </summary>
    private static List<(string Text, bool Erlaubt)> Rechte(string rolle) => rolle switch
    {
        "Chef" => new()
        {
            ("Kunden, Waren, Arbeitszeit und Geräte ansehen, anlegen, ändern und archivieren", true),
            ("Rechnungen erstellen, finalisieren, stornieren und als bezahlt markieren", true),
            ("Firmendaten und Rechnungsdesign ändern", true),
            ("Verwaltung aller Firmen (nur Administrator)", false)
        },
        "Mitarbeiter" => new()
        {
            ("Kunden, Waren, Arbeitszeit, Geräte und Rechnungen ansehen", true),
            ("Stammdaten, Rechnungen, Firmendaten und Design ändern", false)
        },
        "Admin" => new()
        {
            ("Firmen und Konten verwalten (Oberfläche folgt)", true),
            ("Firmendaten und Rechnungen einer Firma einsehen", false)
        },
        _ => new()
    };

    /// <summary>
    /// The default top margin of 0 suits the first heading, while later sections pass a larger
    /// value, such as 22, to separate themselves.
    /// </summary>
    private static TextBlock Titel(string text, double oben = 0) => new()
    {
        Text = text,
        FontSize = 20,
        FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(0, oben, 0, 10)
    };

    /// <summary>
    /// The label sits in a fixed 110-pixel column and the value takes the remaining width, wrapping
    /// when it is long.
    /// </summary>
    private static UIElement Zeile(string name, string wert)
    {
        var g = new Grid { Margin = new Thickness(0, 3, 0, 3) };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var links = new TextBlock { Text = name, Foreground = Brushes.Gray };
        var rechts = new TextBlock { Text = wert, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(rechts, 1);
        g.Children.Add(links);
        g.Children.Add(rechts);
        return g;
    }

    /// <summary>
    /// An allowed right gets a green check and black text, while a denied one gets a red cross and
    /// gray text in a 28-pixel mark column.
    /// </summary>
    private static UIElement Recht(string text, bool erlaubt)
    {
        var g = new Grid { Margin = new Thickness(0, 3, 0, 3) };
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var zeichen = new TextBlock
        {
            Text = erlaubt ? "✓" : "✕",
            FontWeight = FontWeights.Bold,
            Foreground = erlaubt ? Brushes.SeaGreen : Brushes.Firebrick
        };
        var inhalt = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Foreground = erlaubt ? Brushes.Black : Brushes.Gray
        };
        Grid.SetColumn(inhalt, 1);
        g.Children.Add(zeichen);
        g.Children.Add(inhalt);
        return g;
    }
}
