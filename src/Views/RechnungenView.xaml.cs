/*
 * A WPF user control that lists invoices in a grid and handles each one by status. Drafts
 * ("Entwurf") are edited or deleted; all other invoices are viewed, and only those with status
 * "Final" can be cancelled. Every action reads the selected row through Gewaehlt, calls the static
 * repository and then reloads through Laden, which restores the previous selection by Id. Enter
 * and Delete in the grid lead to the open and delete handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rechenprogramm.Data;

namespace Rechenprogramm.Views;

public partial class RechnungenView : UserControl
{
    public RechnungenView()
    {
        InitializeComponent();
        // The list is fetched on Loaded rather than in the constructor, so it is fetched again
        // each time the control is loaded.
        Loaded += (_, _) => Laden();
    }

    /// <summary>
    /// This is null when no row is selected or when the selected item is not a RechnungZeile.
    /// </summary>
    private RechnungZeile? Gewaehlt => Tabelle.SelectedItem as RechnungZeile;

    private void Laden()
    {
        // The Id is captured before ItemsSource is replaced, because a new source drops the
        // selection. If the row is gone, for example after a delete, FirstOrDefault returns null
        // and nothing is selected.
        var merken = Gewaehlt?.Id;
        var liste = RechnungenUebersicht.Alle(false);
        Tabelle.ItemsSource = liste;
        if (merken != null)
        {
            Tabelle.SelectedItem = liste.FirstOrDefault(z => z.Id == merken);
        }
    }

    private void Neu_Click(object sender, RoutedEventArgs e)
    {
        var r = new Models.Rechnung { ZahlungszielTage = EinstellungenRepository.ZahlungszielTage };
        Oeffnen(r);
    }

    private void Oeffnen_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt == null) return;
        var r = RechnungenRepository.Laden(Gewaehlt.Id);
        if (r == null) return;

        // Only drafts open in the editing window; every other status opens the viewing window.
        if (r.Status == "Entwurf")
        {
            Oeffnen(r);
        }
        else
        {
            Ansehen(r);
        }
    }

    private void Oeffnen(Models.Rechnung rechnung)
    {
        var fenster = new RechnungFenster(rechnung) { Owner = Window.GetWindow(this) };
        fenster.ShowDialog();
        // The list is reloaded after every close, whatever the dialog result, so the grid shows
        // whatever the window stored.
        Laden();
        // The status is read from the same instance the window received, so a confirmed dialog
        // that left it non-draft goes straight on to the view.
        if (fenster.DialogResult == true && rechnung.Status != "Entwurf")
        {
            // Gerade finalisiert: direkt zur Ansicht.
            Ansehen(rechnung);
        }
    }

    private void Ansehen(Models.Rechnung rechnung)
    {
        var fenster = new RechnungAnsicht(rechnung) { Owner = Window.GetWindow(this) };
        fenster.ShowDialog();
    }

    private void Loeschen_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt == null) return;
        // The status check uses the grid row, not a fresh load from the repository.
        if (Gewaehlt.Status != "Entwurf")
        {
            MessageBox.Show(
                "Nur Entwürfe können gelöscht werden. Finalisierte Rechnungen werden storniert.",
                "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (MessageBox.Show("Diesen Entwurf wirklich löschen?",
            "Entwurf löschen", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        try
        {
            // The repository can refuse with InvalidOperationException; its message is shown, and
            // the list is reloaded either way.
            RechnungenRepository.Loeschen(Gewaehlt.Id);
        }
        catch (InvalidOperationException ex)
        {
            MessageBox.Show(ex.Message, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        Laden();
    }

    private void Storno_Click(object sender, RoutedEventArgs e)
    {
        // The row is read once, so the dialog and the repository call use values from the same
        // row.
        var gewaehlt = Gewaehlt;
        if (gewaehlt == null) return;
        if (gewaehlt.Status == "Entwurf")
        {
            MessageBox.Show("Entwürfe werden gelöscht, nicht storniert.", "Hinweis",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Any status other than "Entwurf" and "Final" counts as already cancelled.
        if (gewaehlt.Status != "Final")
        {
            MessageBox.Show("Diese Rechnung ist bereits storniert.", "Hinweis",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var dialog = new StornoDialog(gewaehlt.Nummer, gewaehlt.Empfaenger, gewaehlt.Brutto,
            gewaehlt.IstBezahlt) { Owner = Window.GetWindow(this) };
        if (dialog.ShowDialog() != true) return;

        try
        {
            var stornorechnung = RechnungenRepository.Stornieren(
                gewaehlt.Id, dialog.Grund);
            Laden();
            MessageBox.Show(
                $"Stornorechnung {stornorechnung.Rechnungsnummer} wurde erstellt. Du findest sie im Reiter Storno.",
                "Storniert", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // Exceptions of every type end up here, and unlike the success path, the list is not
            // reloaded.
            MessageBox.Show(
                "Das Stornieren ist fehlgeschlagen. Es wurde nichts verändert.\n\n" + ex.Message,
                "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Bezahlt_Click(object sender, RoutedEventArgs e)
    {
        var z = Gewaehlt;
        if (z == null) return;
        if (z.Status == "Entwurf")
        {
            MessageBox.Show("Entwürfe müssen zuerst finalisiert werden.", "Hinweis",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // If wieder is true, the invoice is already paid, so confirming clears the paid date with
        // null; otherwise today's date is set.
        var wieder = z.IstBezahlt;
        var nachricht = wieder
            ? $"Den Zahlungsvermerk von Rechnung {z.Nummer} wirklich zurücknehmen?"
            : $"Ist Rechnung {z.Nummer} über {z.Brutto:N2} € von {z.Empfaenger} wirklich bezahlt?\n\n" +
                "Bitte prüfe den Zahlungseingang auf deinem Konto.";
        // No is passed as the default result, so the default button declines the change.
        if (MessageBox.Show(nachricht,
            wieder ? "Zahlung zurücknehmen" : "Als bezahlt markieren",
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return;

        try
        {
            RechnungenRepository.BezahltSetzen(z.Id, wieder ? null : DateTime.Today);
        }
        catch (InvalidOperationException ex)
        {
            MessageBox.Show(ex.Message, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        Laden();
    }

    private void Tabelle_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only unmodified keys with a row selected are handled; setting Handled keeps the grid
        // from processing Enter or Delete itself.
        if (Keyboard.Modifiers != ModifierKeys.None || Gewaehlt == null) return;
        if (e.Key == Key.Return)
        {
            Oeffnen_Click(sender, e);
            e.Handled = true;
        }
        else if (e.Key == Key.Delete)
        {
            Loeschen_Click(sender, e);
            e.Handled = true;
        }
    }
}
