/*
 * Lists the items of one Typ from ArtikelRepository, with archived ones included when the checkbox
 * is set. New and edit open ArtikelDialog and save and reload only when it is confirmed. The
 * archive button's label and enabled state follow the selection. In the grid, Enter edits and
 * Delete archives after a confirmation, restoring the selection afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>Übersicht der Waren oder Arbeitsleistungen mit Anlegen, Bearbeiten und Archivieren.</summary>
public partial class ArtikelView : UserControl
{
    /// <summary>
    /// Must be set before the control loads, since Laden reads it for the query.
    /// </summary>
    public string Typ { get; set; } = "Ware";

    public ArtikelView()
    {
        InitializeComponent();
        Loaded += (_, _) => Laden();
    }

    private Artikel? Gewaehlt => Tabelle.SelectedItem as Artikel;

    private void Laden()
    {
        // Every load queries the repository again, so the filter checkbox takes effect
        // immediately.
        Tabelle.ItemsSource = ArtikelRepository.Alle(Typ, ArchivierteCheck.IsChecked == true);
        ArchivButtonAktualisieren();
    }

    private void ArchivButtonAktualisieren()
    {
        ArchivButton.IsEnabled = Gewaehlt != null;
        // The label shows the action the button will take: restore an archived item, otherwise
        // archive.
        ArchivButton.Content = Gewaehlt?.Archiviert == true ? "Wiederherstellen" : "Archivieren";
    }

    private void Neu_Click(object sender, RoutedEventArgs e)
    {
        // New items start with a unit matching their type: Stk for goods, h for other types.
        var dialog = new ArtikelDialog(new Artikel { Typ = Typ, Einheit = Typ == "Ware" ? "Stk" : "h" })
            { Owner = Window.GetWindow(this) };
        if (dialog.ShowDialog() != true) return;
        ArtikelRepository.Speichern(dialog.Artikel);
        Laden();
    }

    private void Bearbeiten_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt == null) return;
        var dialog = new ArtikelDialog(Gewaehlt.Kopie()) { Owner = Window.GetWindow(this) };
        if (dialog.ShowDialog() != true) return;
        ArtikelRepository.Speichern(dialog.Artikel);
        Laden();
    }

    private void Archiv_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt == null) return;
        // Toggles the archived state without asking, unlike the Delete key path.
        ArtikelRepository.ArchivierenSetzen(Gewaehlt.Id, !Gewaehlt.Archiviert);
        Laden();
    }

    private void Filter_Changed(object sender, RoutedEventArgs e) => Laden();

    private void Tabelle_SelectionChanged(object sender, SelectionChangedEventArgs e) => ArchivButtonAktualisieren();

    /// <summary>
    /// Enter bearbeitet den gewählten Eintrag, Entf archiviert ihn nach Rückfrage.
    /// Ein Eintrag wird nie gelöscht, damit bereits erstellte Rechnungen unverändert bleiben.
    /// </summary>
    private void Tabelle_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // With any modifier held or no selection, the key is left to the grid's normal handling.
        if (Keyboard.Modifiers != ModifierKeys.None || Gewaehlt == null) return;

        if (e.Key == Key.Enter)
        {
            Bearbeiten_Click(sender, e);
            // Marking it handled keeps the grid's own Enter handling from also running.
            e.Handled = true;
            return;
        }
        if (e.Key == Key.Delete)
        {
            Entfernen();
            e.Handled = true;
        }
    }

    private void Entfernen()
    {
        if (Gewaehlt is not Artikel artikel) return;

        if (artikel.Archiviert)
        {
            MessageBox.Show(
                "Dieser Eintrag ist bereits archiviert. Mit \"Wiederherstellen\" holst du ihn zurück.",
                "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var antwort = MessageBox.Show(
            $"\"{artikel.Bezeichnung}\" archivieren?\n\n" +
            "Der Eintrag verschwindet aus der Liste. Bereits erstellte Rechnungen bleiben unverändert. " +
            "Über \"Archivierte anzeigen\" kannst du ihn wiederherstellen.",
            "Eintrag archivieren", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (antwort != MessageBoxResult.Yes) return;

        // Index saved before reloading, because the reload replaces the grid's items.
        int zeile = Tabelle.SelectedIndex;
        ArtikelRepository.ArchivierenSetzen(artikel.Id, true);
        Laden();

        // Nach dem Archivieren die Auswahl an derselben Stelle setzen und den Fokus zurückgeben;
        // bei leerer Liste nichts tun.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // Queued at background priority so it runs after the grid has built rows for the new
            // list. Example: archiving index 4 of five rows leaves four, so Math.Min(4, 3) selects
            // the new last row.
            if (Tabelle.Items.Count == 0) return;
            Tabelle.SelectedIndex = Math.Min(zeile, Tabelle.Items.Count - 1);
            // Sets a current cell in the first column so keyboard navigation continues from the
            // selected row.
            Tabelle.CurrentCell = new DataGridCellInfo(Tabelle.SelectedItem, Tabelle.Columns[0]);
            Tabelle.Focus();
        }), System.Windows.Threading.DispatcherPriority.Background);
    }
}
