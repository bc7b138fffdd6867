/*
 * Closes a working day: shows its date, the number of positions with their net sum, and a warning
 * only when positions still lack hours. It proposes the next weekday as the new day. NeuerTag is
 * set, without time of day, only when confirmed with a date chosen.
 */
using System.Windows;

namespace Rechenprogramm.Views;

/// <summary>Tag abschließen: Zusammenfassung des Tages, Warnung bei fehlenden Stunden, der nächste Tag.</summary>
public partial class TagWechselDialog : Window
{
    public DateTime NeuerTag { get; private set; }

    public TagWechselDialog(DateTime alterTag, int anzahl, decimal summe, int offen)
    {
        InitializeComponent();
        TagText.Text = $"{alterTag:dddd, dd.MM.yyyy}";
        ZusammenfassungText.Text = anzahl == 0
            ? "An diesem Tag ist noch nichts erfasst."
            : $"{anzahl} Position(en), zusammen {summe:N2} € netto.";
        WarnungText.Text = offen > 0 ? $"Bei {offen} Position(en) fehlen noch die Stunden." : "";
        WarnungText.Visibility = offen > 0 ? Visibility.Visible : Visibility.Collapsed;

        // Vorschlag: der nächste Werktag.
        var naechster = alterTag.Date.AddDays(1);
        while (naechster.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) naechster = naechster.AddDays(1);
        NeuBox.SelectedDate = naechster;
        Loaded += (_, _) => NeuBox.Focus();
    }

    private void Weiter_Click(object sender, RoutedEventArgs e)
    {
        // The date picker can be cleared, so a missing date is caught here.
        if (NeuBox.SelectedDate is not { } tag)
        {
            MessageBox.Show("Bitte den nächsten Tag wählen.", "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        NeuerTag = tag.Date;
        DialogResult = true;
    }
}
