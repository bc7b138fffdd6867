/*
 * Edits the passed Artikel directly through data binding, so the caller reads the Artikel property
 * after ShowDialog returns true. Saving closes the dialog only when Pruefen finds nothing missing
 * or invalid.
 */
using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>
/// Anlegen oder Bearbeiten einer Ware oder Arbeitsleistung.
/// </summary>
public partial class ArtikelDialog : Window
{
    public ArtikelDialog(Artikel artikel)
    {
        InitializeComponent();
        EinheitBox.ItemsSource = Artikel.Einheiten;
        SteuersatzBox.ItemsSource = Artikel.Steuersaetze;
        // The registered callback runs the same check-and-close as the save button.
        Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern_Click(this, new RoutedEventArgs()));
        Artikel = artikel;
        // Id 0 marks an item not yet saved, so the title says "anlegen".
        Title = artikel.Typ + (artikel.Id == 0 ? " anlegen" : " bearbeiten");
        DataContext = artikel;
    }

    public Artikel Artikel { get; }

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
        // Checked first because a failed price conversion leaves Preis at its previous value, so
        // only the binding error shows the bad input.
        if (Validation.GetHasError(PreisBox))
            return "Bitte einen gültigen Preis eingeben, z. B. 45,50.";
        if (string.IsNullOrWhiteSpace(Artikel.Bezeichnung))
            return "Bitte eine Bezeichnung eingeben.";
        if (string.IsNullOrWhiteSpace(Artikel.Einheit))
            return "Bitte eine Einheit eingeben.";
        if (Artikel.Preis < 0)
            return "Der Preis darf nicht negativ sein.";
        return null;
    }
}
