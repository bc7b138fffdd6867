/*
 * Lists all cancellation invoices from RechnungenUebersicht.Alle(istStorno: true) in a read-only,
 * single-selection grid. The list is loaded when the view is loaded and again on the
 * "Aktualisieren" button. Enter or a double-click opens the selected row in RechnungAnsicht as a
 * modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Rechenprogramm.Data;

namespace Rechenprogramm.Views;

/// <summary>
/// Die Stornorechnungen: Nummer, stornierte Rechnung, Empfänger, Betrag und Grund.
/// Enter oder Doppelklick öffnet die Ansicht.
/// </summary>
public class StornoView : UserControl
{
    private readonly DataGrid tabelle = new()
    {
        AutoGenerateColumns = false,
        IsReadOnly = true,
        SelectionMode = DataGridSelectionMode.Single,
        CanUserAddRows = false,
        HeadersVisibility = DataGridHeadersVisibility.Column,
        Margin = new Thickness(0, 10, 0, 0)
    };

    public StornoView()
    {
        // Each column binds a RechnungZeile property. The reason uses the nested path
        // "Rechnung.StornoGrund", and date and amount get their format through StringFormat.
        Spalte("Nummer", "Nummer", 1);
        Spalte("Storno zu", "StornoZuNummer", 1);
        Spalte("Datum", "Datum", 1, "dd.MM.yyyy");
        Spalte("Empfänger", "Empfaenger", 2);
        Spalte("Brutto", "Brutto", 1, "N2");
        Spalte("Grund", "Rechnung.StornoGrund", 3);

        var aktualisieren = new Button { Content = "Aktualisieren", Padding = new Thickness(14, 6, 14, 6), HorizontalAlignment = HorizontalAlignment.Left };
        aktualisieren.Click += (_, _) => Laden();
        DockPanel.SetDock(aktualisieren, Dock.Top);
        Content = new DockPanel { Margin = new Thickness(16), Children = { aktualisieren, tabelle } };

        tabelle.MouseDoubleClick += (_, _) => Oeffnen();
        tabelle.PreviewKeyDown += (_, e) =>
        {
            // Only Enter with no modifier opens the row. Handled keeps the DataGrid from moving
            // the selection to the next row.
            if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None) return;
            Oeffnen();
            e.Handled = true;
        };
        Loaded += (_, _) => Laden();
    }

    private void Spalte(string kopf, string pfad, double breite, string? format = null) =>
        tabelle.Columns.Add(new DataGridTextColumn
        {
            Header = kopf,
            Binding = new Binding(pfad) { StringFormat = format },
            Width = new DataGridLength(breite, DataGridLengthUnitType.Star)
        });

    private void Laden() => tabelle.ItemsSource = RechnungenUebersicht.Alle(istStorno: true);

    private void Oeffnen()
    {
        // With no selected row, nothing opens.
        if (tabelle.SelectedItem is not RechnungZeile zeile) return;
        // The view is the owner's window, and ShowDialog blocks until the view closes; the list is
        // not reloaded afterwards.
        new RechnungAnsicht(zeile.Rechnung) { Owner = Window.GetWindow(this) }.ShowDialog();
    }
}
