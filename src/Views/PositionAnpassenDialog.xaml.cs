/*
 * Edits one invoice position through a dialog whose DataContext is the passed object itself, so
 * the bound fields write into the caller's position and no copy is kept. Saving, by button or by
 * the arrow-navigation shortcut, runs the checks in Pruefen. The first failing check is shown and
 * the dialog stays open. Only when every check passes does DialogResult become true.
 */
using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>
/// Eine Position einmalig anpassen: Text, Menge, Preis, Rabatt und Steuersatz, bei einem
/// einzelnen Tag auch den Leistungstag. Bearbeitet wird die übergebene Position.
/// </summary>
public partial class PositionAnpassenDialog : Window
{
    public RechnungsPosition Position { get; }

    public PositionAnpassenDialog(RechnungsPosition position, string titel, bool einTag)
    {
        InitializeComponent();
        Position = position;
        Title = titel;
        // Pruefen checks TagPanel.IsVisible, so a service day is required only when the dialog was
        // opened with einTag.
        TagPanel.Visibility = einTag ? Visibility.Visible : Visibility.Collapsed;
        EinheitBox.ItemsSource = Artikel.Einheiten;
        SteuerBox.ItemsSource = Artikel.Steuersaetze;
        // The callback calls Speichern_Click directly, so the keyboard shortcut goes through the
        // same checks as the button.
        Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern_Click(this, new RoutedEventArgs()));
        DataContext = position;
        // A position without a description starts in the description box; otherwise it starts in
        // the quantity box.
        Loaded += (_, _) =>
        {
            if (string.IsNullOrWhiteSpace(position.Bezeichnung)) BezeichnungBox.Focus();
            else MengeBox.Focus();
        };
    }

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
        // Fokus bestätigt die noch offenen Eingabefelder.
        SpeichernKnopf.Focus();
        // When a check fails, the message is shown and the method returns, so the dialog stays
        // open with the entries kept.
        var fehler = Pruefen();
        if (fehler != null)
        {
            MessageBox.Show(fehler, "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Setting DialogResult closes a dialog opened with ShowDialog and reports true to the
        // caller.
        DialogResult = true;
    }

    private string? Pruefen()
    {
        if (TagPanel.IsVisible && !TagBox.SelectedDate.HasValue) return "Bitte einen Leistungstag angeben.";
        if (string.IsNullOrWhiteSpace(Position.Bezeichnung)) return "Bitte eine Bezeichnung eingeben.";
        // Conversion errors are checked before the value checks below. A box whose text cannot be
        // converted leaves the position's old value in place, so the value checks alone would pass
        // on stale numbers.
        if (Validation.GetHasError(MengeBox)) return "Bitte bei der Menge eine Zahl eingeben, z. B. 6,5.";
        if (Validation.GetHasError(PreisBox)) return "Bitte einen gültigen Preis eingeben, z. B. 45,50.";
        if (Validation.GetHasError(RabattBox)) return "Bitte beim Rabatt eine Zahl eingeben, z. B. 5.";
        if (string.IsNullOrWhiteSpace(Position.Einheit)) return "Bitte eine Einheit eingeben.";
        if (Position.Einzelpreis < 0) return "Der Preis darf nicht negativ sein.";
        // Stunden dürfen offen bleiben: sie werden später mit F3 eingetragen.
        if (Position.Menge == 0 && Position.Typ is not ("Arbeitszeit" or "Gerät")) return "Die Menge darf nicht 0 sein.";
        // Both ends are allowed: 0 and 100 percent pass, and 100.5 fails.
        if (Position.RabattProzent < 0 || Position.RabattProzent > 100) return "Der Rabatt muss zwischen 0 und 100 Prozent liegen.";
        return null;
    }
}
