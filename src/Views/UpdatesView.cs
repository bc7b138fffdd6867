/*
 * Builds a read-only, scrollable updates page in the constructor. It shows the installed version,
 * then each entry in Neuigkeiten.Versionen with its new points and optional improvements, then the
 * planned items from Neuigkeiten.Ausblick.
 */
using System.Windows.Controls;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

/// <summary>Was es Neues gibt und was als Nächstes kommt.</summary>
public class UpdatesView : UserControl
{
    public UpdatesView()
    {
        // TextSeite.Neu hands back the scroll container and, through the out parameter, the stack
        // that every later element is added to. The scroll container only becomes visible when it
        // is set as Content at the end.
        var scroll = TextSeite.Neu(out var stapel);
        stapel.Children.Add(TextSeite.Titel("Updates"));
        stapel.Children.Add(TextSeite.Untertitel(
            "Du hast Version " + ServerVerbindung.ClientVersion.ToString(3) + ". Updates kommen automatisch beim Start."));

        foreach (var v in Neuigkeiten.Versionen)
        {
            stapel.Children.Add(TextSeite.Ueberschrift($"Version {v.Version} · {v.Monat}: {v.Titel}"));
            foreach (var punkt in v.Neu) stapel.Children.Add(TextSeite.Absatz("•  " + punkt));
            // The "Verbessert:" label is written only when there are improvement points, so a
            // version without any gets no empty heading.
            if (v.Verbessert.Length > 0)
            {
                stapel.Children.Add(TextSeite.Absatz("Verbessert:"));
                foreach (var punkt in v.Verbessert) stapel.Children.Add(TextSeite.Absatz("•  " + punkt));
            }
        }

        stapel.Children.Add(TextSeite.Titel("Ausblick"));
        foreach (var p in Neuigkeiten.Ausblick)
        {
            stapel.Children.Add(TextSeite.Ueberschrift($"{p.Status}: {p.Titel}"));
            stapel.Children.Add(TextSeite.Absatz(p.Beschreibung));
            foreach (var punkt in p.Punkte) stapel.Children.Add(TextSeite.Absatz("•  " + punkt));
        }
        Content = scroll;
    }
}
