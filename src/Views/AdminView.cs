/*
 * Builds an operator panel entirely in code: a read-only grid of companies fetched from the
 * server, plus buttons to refresh, change a company's plan, or lock and unlock it. The list loads
 * when the control is loaded and again after each change, and only while ServerVerbindung.IstAdmin
 * is true. Both change buttons are enabled only while a row is selected. Each sends a PUT to the
 * selected company's address with a body holding one field, then reloads the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

/// <summary>
/// Betreiber-Ansicht: alle Firmen anzeigen, ihren Plan ändern, sie sperren oder freigeben.
/// Rechnungen und Kundendaten der Firmen sind hier nicht sichtbar.
/// </summary>
public class AdminView : UserControl
{
    /// <summary>
    /// Choices offered in the plan dialog; the selected company's current plan is passed in as the
    /// preselected value.
    /// </summary>
    private static readonly string[] Plaene = ["Early", "Basic", "Pro", "VIP"];

    private readonly DataGrid tabelle;
    private readonly Button plan;
    private readonly Button sperren;

    public AdminView()
    {
        // Read-only with no new-row line, so the grid only displays data; single selection lets
        // Gewaehlt stand for exactly one row.
        tabelle = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            SelectionMode = DataGridSelectionMode.Single,
            CanUserAddRows = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            Margin = new Thickness(0, 10, 0, 0)
        };
        plan = Knopf("Plan ändern…");
        sperren = Knopf("Sperren / Freigeben");
        // Columns bind by property name to FirmaZeile; star widths share the space 2+1+1+1+1 = 6,
        // so the company name gets a third of the width.
        Spalte("Firma", "Name", 2);
        Spalte("Plan", "Plan", 1);
        Spalte("Konten", "AnzahlBenutzer", 1);
        Spalte("Status", "Status", 1);
        Spalte("Registriert am", "Seit", 1);

        var aktualisieren = Knopf("Aktualisieren");
        aktualisieren.Click += (_, _) => Laden();
        plan.Click += Plan_Click;
        sperren.Click += Sperren_Click;

        var leiste = new StackPanel { Orientation = Orientation.Horizontal };
        leiste.Children.Add(aktualisieren);
        leiste.Children.Add(plan);
        leiste.Children.Add(sperren);

        var hinweis = new TextBlock
        {
            Text = "Du bist als Betreiber angemeldet. Hier siehst du alle Firmen, aber keine ihrer Rechnungen oder Kundendaten.",
            Foreground = Brushes.Gray,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // Both top-docked children stack in insertion order; the grid, added last, fills the
        // remaining space.
        DockPanel.SetDock(hinweis, Dock.Top);
        DockPanel.SetDock(leiste, Dock.Top);

        Content = new DockPanel
        {
            Margin = new Thickness(16),
            Children = { hinweis, leiste, tabelle }
        };

        tabelle.SelectionChanged += (_, _) => Schalter();
        // Loaded can fire each time the control is shown again, which refreshes the list then too.
        Loaded += (_, _) => Laden();
        // No row is selected yet, so this starts with both change buttons disabled.
        Schalter();
    }

    private static Button Knopf(string text) => new()
    {
        Content = text,
        Padding = new Thickness(14, 6, 14, 6),
        Margin = new Thickness(0, 0, 8, 0)
    };

    private void Spalte(string kopf, string eigenschaft, double breite) =>
        tabelle.Columns.Add(new DataGridTextColumn
        {
            Header = kopf,
            Binding = new System.Windows.Data.Binding(eigenschaft),
            Width = new DataGridLength(breite, DataGridLengthUnitType.Star)
        });

    /// <summary>
    /// Null when nothing is selected or the item is not a FirmaZeile.
    /// </summary>
    private FirmaZeile? Gewaehlt => tabelle.SelectedItem as FirmaZeile;

    private void Schalter()
    {
        plan.IsEnabled = Gewaehlt != null;
        sperren.IsEnabled = Gewaehlt != null;
    }

    private void Laden()
    {
        // Non-operators never request the list, so the grid stays empty for them.
        if (!ServerVerbindung.IstAdmin) return;
        tabelle.ItemsSource = ServerVerbindung.Holen<List<FirmaZeile>>("/api/admin/mandanten");
        // The new list replaces the items the selection referred to, so the button state is
        // recomputed.
        Schalter();
    }

    private void Plan_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt is not FirmaZeile zeile) return;
        var neu = EingabeDialog.Auswahl($"Plan für {zeile.Name}", "Plan", Plaene, zeile.Plan);
        // Null means the dialog was cancelled; picking the current plan again sends nothing.
        if (neu == null || neu == zeile.Plan) return;
        ServerVerbindung.Senden(System.Net.Http.HttpMethod.Put, $"/api/admin/mandanten/{zeile.Id}", new { plan = neu });
        Laden();
    }

    private void Sperren_Click(object sender, RoutedEventArgs e)
    {
        if (Gewaehlt is not FirmaZeile zeile) return;
        var frage = zeile.Aktiv
            ? $"Firma \"{zeile.Name}\" sperren? Niemand aus dieser Firma kann sich dann anmelden."
            : $"Firma \"{zeile.Name}\" wieder freigeben?";
        if (MessageBox.Show(frage, "Firma", MessageBoxButton.OKCancel, MessageBoxImage.Question)
            != MessageBoxResult.OK) return;
        // Sends the negation of the current state, so the same button locks an active company and
        // unlocks a locked one.
        ServerVerbindung.Senden(System.Net.Http.HttpMethod.Put, $"/api/admin/mandanten/{zeile.Id}", new { aktiv = !zeile.Aktiv });
        Laden();
    }
}
