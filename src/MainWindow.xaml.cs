using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Hilfen;
using Rechenprogramm.Views;

namespace Rechenprogramm;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Database and schema are created again for each new main window, that is, after every
        // login.
        Datenbank.Erstellen();
        RechnungsSchema.Erstellen();
        InitializeComponent();
        ReiterNachRolle();
        Reiter.SelectionChanged += (_, e) =>
        {
            // SelectionChanged bubbles up from nested tab controls, lists and grids inside the
            // pages. Only a change of the outer Reiter creates a page.
            if (ReferenceEquals(e.OriginalSource, Reiter)) SeiteAnlegen();
        };
        // Der erste sichtbare Reiter wird ausgewählt.
        Reiter.SelectedItem = Reiter.Items.OfType<TabItem>()
            .First(t => t.Visibility == Visibility.Visible);
        // Needed when the selection set above does not change and no event fires. A second call
        // does nothing, because Content is already set.
        SeiteAnlegen();

        // Tastenfolgen sitzen nicht auf dem Reiterkopf, sondern am ganzen Fenster: gefangen
        // werden die Tasten unabhängig davon, wo der Fokus steht.
        PreviewKeyDown += ReiterNavigation;
    }

    /// <summary>
    /// Der Betreiber sieht Admin und Einstellungen, der Chef alles außer Admin, ein Mitarbeiter
    /// Rechnungen, Storno und Einstellungen.
    /// </summary>
    private void ReiterNachRolle()
    {
        var rolle = ServerVerbindung.Rolle;
        static Visibility Sichtbar(bool ja) => ja ? Visibility.Visible : Visibility.Collapsed;
        // Any role other than Admin or Chef gets Rechnungen and Storno. Einstellungen is not
        // touched here and stays visible for all.
        RechnungenTab.Visibility = Sichtbar(rolle != "Admin");
        StornoTab.Visibility = Sichtbar(rolle != "Admin");
        EingangTab.Visibility = Sichtbar(rolle == "Chef");
        AdminTab.Visibility = Sichtbar(rolle == "Admin");
    }

    /// <summary>Legt die Seite des gewählten Reiters an, wenn er zum ersten Mal offen ist.</summary>
    private void SeiteAnlegen()
    {
        // Pages are built once and kept, so their state survives switching tabs.
        if (Reiter.SelectedItem is TabItem { Content: null } reiter)
            reiter.Content = SeiteFuer(reiter);
    }

    /// <summary>
    /// Any tab not listed here, meaning Einstellungen, gets EinstellungenView.
    /// </summary>
    private object SeiteFuer(TabItem reiter) =>
        reiter == RechnungenTab ? new RechnungenView()
        : reiter == StornoTab ? new StornoView()
        : reiter == EingangTab ? new EingangView()
        : reiter == AdminTab ? new AdminView()
        : new EinstellungenView();

    /// <summary>Schließt die Einstellungen – wie das Kreuz im Reiter.</summary>
    private void EinstellungenSchliessen()
    {
        // Zurück zum ersten sichtbaren Reiter: Rechnungen, beim Betreiber Admin.
        var erster = Reiter.Items.OfType<TabItem>().First(t => t.Visibility == Visibility.Visible);
        Reiter.SelectedItem = erster;
        erster.Focus();
    }

    private void Schliessen_Click(object sender, RoutedEventArgs e) =>
        EinstellungenSchliessen();

    /// <summary>
    /// Ein Klick auf den Kopf der schon geöffneten Einstellungen schließt die Seite und
    /// führt zurück zu den Rechnungen.
    /// </summary>
    private void Reiter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject origin)
            return;
        // A first click selects Einstellungen normally. Handled stops the TabControl from
        // reselecting after the close.
        if (KopfReiter(origin) is { } kopf && ReferenceEquals(kopf, EinstellungenTab)
                                           && EinstellungenTab.IsSelected)
        {
            EinstellungenSchliessen();
            e.Handled = true;
        }
    }

    /// <summary>Der Reiterkopf, auf dem dieser Punkt liegt.</summary>
    private static TabItem? KopfReiter(DependencyObject element)
    {
        while (element is not null)
        {
            // Only headers placed in RechtsTabPanel count, so TabItems of nested tab controls are
            // skipped.
            if (element is TabItem item && VisualTreeHelper.GetParent(item) is RechtsTabPanel)
                return item;
            // Text elements such as Run are not Visual, and VisualTreeHelper would throw on them.
            // The logical parent is used instead.
            element = element is Visual
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }
        return null;
    }

    /// <summary>Das Element selbst oder sein nächster Vorfahr vom Typ T.</summary>
    private static T? Vorfahr<T>(DependencyObject? element) where T : DependencyObject
    {
        while (element is not null and not T)
            element = element is Visual
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        return element as T;
    }

    /// <summary>
    /// Tastenfolgen zwischen den Reitern und in den Feldern.
    /// </summary>
    private void ReiterNavigation(object sender, KeyEventArgs e)
    {
        // With Ctrl, Shift or Alt pressed, the keys keep their normal meaning.
        if (Keyboard.Modifiers != ModifierKeys.None)
            return;

        // Die Seite der Einstellungen schließt mit Escape wie das Kreuz.
        if (e.Key == Key.Escape && EinstellungenTab.IsSelected)
        {
            EinstellungenSchliessen();
            e.Handled = true;
            return;
        }

        if (Keyboard.FocusedElement is not DependencyObject fokus)
            return;

        // Nach unten aus dem Reiterkopf in die Seite – der Fokus geht auf ihr erstes Element.
        if (e.Key == Key.Down && fokus is TabItem kopf)
        {
            if (kopf.Content is UIElement seite)
                seite.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            // The key is handled even when the page is not yet a UIElement, so Down never moves
            // the focus to another header.
            e.Handled = true;
            return;
        }

        // Nach oben geht es zurück auf den Kopf des aktiven Reiters.
        if (e.Key != Key.Up)
            return;

        // Aus einem Textfeld springt nur das mit „Erstes" markierte auf den Reiterkopf.
        if (fokus is TextBox { Tag: not "Erstes" })
            return;
        // Eine Auswahlbox fängt den Pfeil selbst auf und wechselt den Eintrag.
        if (fokus is ComboBox)
            return;

        // Von einem Reiterkopf geht es auf den aktiven Reiter der umgebenden Reiterleiste.
        if (fokus is TabItem fokusReiter)
        {
            var control = ItemsControl.ItemsControlFromItemContainer(fokusReiter) as TabControl;
            // The search starts above the header's own TabControl, so it finds the next outer one.
            // For the outermost header nothing is found.
            var reiter = Vorfahr<TabControl>(control is null ? null : VisualTreeHelper.GetParent(control));
            if (reiter?.SelectedItem is TabItem erster)
            {
                erster.Focus();
                e.Handled = true;
            }
            return;
        }

        var innenReiter = Vorfahr<TabControl>(fokus);
        var tabelle = Vorfahr<DataGrid>(fokus);
        // Up moves within the grid from row 1 onwards. It jumps to the header only from row 0 or
        // with no selection (-1).
        if (tabelle is not null && tabelle.SelectedIndex > 0)
            return;

        if (innenReiter?.SelectedItem is TabItem aktiv)
        {
            aktiv.Focus();
            e.Handled = true;
        }
    }
}
