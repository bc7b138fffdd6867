/*
 * Dialog for editing a Kunde whose DataContext is the passed object itself; the dialog only checks
 * the input and sets DialogResult, and saving is left to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>Anlegen oder Bearbeiten eines Kunden, privat oder als Unternehmen.</summary>
public partial class KundenDialog : Window
{
    public Kunde Kunde { get; }

    public KundenDialog(Kunde kunde)
    {
        InitializeComponent();
        ArtBox.ItemsSource = new[] { "Privat", "Unternehmen" };
        // The callback runs Speichern_Click, so this path goes through the same check as the
        // button.
        Rechenprogramm.Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern_Click(this, new RoutedEventArgs()));
        Kunde = kunde;
        Title = kunde.Id == 0 ? "Kunde anlegen" : "Kunde bearbeiten";
        DataContext = kunde;
        ArtBox.SelectionChanged += (_, _) => ArtAnzeigen();
        ArtAnzeigen();
    }

    private void ArtAnzeigen() =>
        FirmaPanel.Visibility = Kunde.Kundenart == "Unternehmen" ? Visibility.Visible : Visibility.Collapsed;

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
        var fehler = Pruefen();
        if (fehler != null)
        {
            MessageBox.Show(fehler, "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        DialogResult = true;
    }

    private string? Pruefen()
    {
        // Checks run in order and return the first message only.
        if (Kunde.Kundenart == "Unternehmen" && string.IsNullOrWhiteSpace(Kunde.Firmenname))
            return "Bitte den Firmennamen eingeben.";
        if (Kunde.Kundenart != "Unternehmen" && string.IsNullOrWhiteSpace(Kunde.Nachname))
            return "Bitte den Nachnamen eingeben.";
        // Only a non-empty address without "@" is rejected; an empty one passes.
        if (Kunde.Email.Length > 0 && !Kunde.Email.Contains('@'))
            return "Die E-Mail-Adresse sieht nicht gültig aus.";
        return null;
    }
}
