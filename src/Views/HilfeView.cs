/*
 * Builds a static help page in code, without XAML. A scrollable page and its inner panel come from
 * TextSeite. Headings and paragraphs are added to that panel in order, and the scroll viewer
 * becomes the control's content.
 */
using System.Windows.Controls;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

public class HilfeView : UserControl
{
    public HilfeView()
    {
        // The panel returned through the out parameter is the one inside the returned scroll
        // viewer. Adding children to it fills the visible page.
        var scroll = TextSeite.Neu(out StackPanel bereich);

        bereich.Children.Add(TextSeite.Titel("Hilfe & Kontakt"));
        bereich.Children.Add(TextSeite.Untertitel("Kurze Antworten und der Weg zu uns."));

        bereich.Children.Add(TextSeite.Ueberschrift("Erste Schritte"));
        bereich.Children.Add(TextSeite.Absatz("1.  Unter Einstellungen > Firma trägst du deine Firmendaten ein (Name, Anschrift, Bankverbindung, Steuernummer)."));
        bereich.Children.Add(TextSeite.Absatz("2.  Unter Einstellungen > Kunden, Waren, Arbeitszeit und Geräte legst du deine Stammdaten an."));
        bereich.Children.Add(TextSeite.Absatz("3.  Im Reiter Rechnungen erstellst du neue Rechnungen und schließt sie ab."));
        bereich.Children.Add(TextSeite.Absatz("4.  Fehler in einer abgeschlossenen Rechnung korrigierst du über den Reiter Storno."));
        bereich.Children.Add(TextSeite.Absatz("5.  Unter Einstellungen > Mitarbeiter (nur Chef) legst du Zugänge für dein Team an."));

        bereich.Children.Add(TextSeite.Ueberschrift("Kontakt"));
        // When no support e-mail is set (null, empty or only whitespace), a notice is shown in its
        // place.
        if (string.IsNullOrWhiteSpace(Lizenz.SupportEmail))
        {
            bereich.Children.Add(TextSeite.Hinweis(
                "Der Kontakt per E-Mail folgt in einer späteren Version. Bis dahin wende dich bitte direkt an den Betreiber deines Billd-Zugangs."));
        }
        else
        {
            bereich.Children.Add(TextSeite.Absatz("E-Mail: "));
        }

        bereich.Children.Add(TextSeite.Ueberschrift("Wenn etwas nicht klappt"));
        bereich.Children.Add(TextSeite.Absatz(
            "Notiere dir kurz, was du gerade gemacht hast, und mache wenn möglich einen Screenshot der Fehlermeldung. Das erleichtert die Fehlersuche sehr."));

        bereich.Children.Add(TextSeite.Ueberschrift("Über dieses Programm"));
        bereich.Children.Add(TextSeite.Absatz(
            "Billd, Version " + ServerVerbindung.ClientVersion.ToString(3)));

        Content = scroll;
    }
}
