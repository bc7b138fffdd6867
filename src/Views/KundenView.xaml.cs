/*
 * Customer list view: Laden fetches customers from KundenRepository, including archived ones when
 * the checkbox is set, and every action reloads the whole list afterwards. Edits go through
 * KundenDialog on the selected object; archiving toggles a flag instead of deleting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>Die Kunden mit Anlegen, Bearbeiten und Archivieren; gelöscht wird nie.</summary>
public partial class KundenView : UserControl
{
    public KundenView()
    {
        InitializeComponent();
        Loaded += (_, _) => Laden();
    }

    private Kunde? Gewaehlt => Tabelle.SelectedItem as Kunde;

    private void Laden()
    {
        Tabelle.ItemsSource = KundenRepository.Alle(ArchivierteCheck.IsChecked == true);
        ArchivButtonAktualisieren();
    }

    private void ArchivButtonAktualisieren()
    {
        ArchivButton.IsEnabled = Gewaehlt != null;
        // The label follows the selection: an archived customer can be restored, any other
        // archived.
        ArchivButton.Content = Gewaehlt?.Archiviert == true ? "Wiederherstellen" : "Archivieren";
    }

    private void Neu_Click(object sender, RoutedEventArgs e) => Bearbeiten(new Kunde());

    private void Bearbeiten_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt != null) Bearbeiten(Gewaehlt);
    }

    private void Bearbeiten(Kunde kunde)
    {
        // Der Dialog bearbeitet den Eintrag selbst; ohne Speichern wird die Liste neu geladen.
        var dialog = new KundenDialog(kunde) { Owner = Window.GetWindow(this) };
        // A new Kunde with Id 0 is appended and receives its Id; an existing one replaces its row.
        if (dialog.ShowDialog() == true)
            KundenRepository.Speichern(dialog.Kunde);
        Laden();
    }

    private void Archiv_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt == null) return;
        // Toggles the flag: an archived customer is restored, an active one archived.
        KundenRepository.ArchivierenSetzen(Gewaehlt.Id, !Gewaehlt.Archiviert);
        Laden();
    }

    private void Filter_Changed(object sender, RoutedEventArgs e) => Laden();

    private void Tabelle_SelectionChanged(object sender, SelectionChangedEventArgs e) => ArchivButtonAktualisieren();

    /// <summary>Enter bearbeitet, Entf archiviert nach Rückfrage.</summary>
    private void Tabelle_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // With any modifier held or nothing selected, the key is left unhandled.
        if (Keyboard.Modifiers != ModifierKeys.None || Gewaehlt is not Kunde kunde) return;
        if (e.Key == Key.Enter)
        {
            Bearbeiten(kunde);
            e.Handled = true;
        }
        else if (e.Key == Key.Delete && !kunde.Archiviert)
        {
            // Marked handled before the question, so the key goes no further even if the user
            // answers No; Delete on an archived customer is ignored here.
            e.Handled = true;
            if (MessageBox.Show($"\"{kunde.Anzeigename}\" archivieren?\n\nBereits erstellte Rechnungen bleiben unverändert.",
                    "Kunde archivieren", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            KundenRepository.ArchivierenSetzen(kunde.Id, true);
            Laden();
        }
    }
}
