using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

// Die Einstellungen als eine eigene, in sich geschlossene Seite.
public partial class EinstellungenView : UserControl
{
    public EinstellungenView()
    {
        InitializeComponent();
        // Each menu entry's Tag is both the page name checked by Sichtbar and the resource key of
        // its template. Entries the role may not open are collapsed, not removed.
        foreach (var rb in Menue.Children.OfType<RadioButton>())
            rb.Visibility = Sichtbar((string)rb.Tag) ? Visibility.Visible : Visibility.Collapsed;
        if (ServerVerbindung.IstAdmin) StammdatenTitel.Visibility = Visibility.Collapsed;
        // Every role may see "Konto", so the start page never shows a hidden entry.
        Zeigen("Konto");
    }

    /// <summary>
    /// Der Betreiber sieht Konto, Steuerung, Updates, Hilfe und Rechtliches; Sicherungen und
    /// Mitarbeiter sind dem Chef vorbehalten.
    /// </summary>
    private static bool Sichtbar(string seite) => ServerVerbindung.Rolle switch
    {
        "Admin" => seite is "Konto" or "Steuerung" or "Updates" or "Hilfe & Kontakt" or "Rechtliches",
        "Chef" => true,
        _ => seite is not ("Sicherungen" or "Mitarbeiter")
    };

    private void Wechseln(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb && rb.Tag is string seite) Zeigen(seite);
    }

    private void Zeigen(string seite)
    {
        Inhalt.ContentTemplate = (DataTemplate)Resources[seite];
        Inhalt.Content = seite;
    }
}
