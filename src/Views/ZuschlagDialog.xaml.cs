/*
 * Dialog that edits a Zuschlag bound through DataContext. It builds one checkbox per fixed Art,
 * pre-checked from the semicolon-separated Typen. On save it validates the input and writes the
 * checked Arten back into Typen before closing with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>Einen Zuschlag anlegen oder ändern: Bezeichnung, Prozent, die Arten, für die er gilt, Steuersatz.</summary>
public partial class ZuschlagDialog : Window
{
    private static readonly string[] Arten = ["Arbeitszeit", "Gerät", "Ware", "Pauschale", "Freitext"];

    public Zuschlag Zuschlag { get; }

    public ZuschlagDialog(Zuschlag zuschlag)
    {
        InitializeComponent();
        Zuschlag = zuschlag;
        SteuerBox.ItemsSource = Artikel.Steuersaetze;
        // "Ware; Gerät;;" becomes ["Ware", "Gerät"]. Names not in Arten get no checkbox and are
        // dropped on save, because Typen is rebuilt from the checkboxes alone.
        var gewaehlt = zuschlag.Typen.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        foreach (var art in Arten)
            TypenPanel.Children.Add(new CheckBox
            {
                Content = art, IsChecked = gewaehlt.Contains(art), Margin = new Thickness(0, 0, 12, 4)
            });
        // The save handler is passed as the action that PfeilNavigation may trigger, so it runs
        // the same checks as the button.
        Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern_Click(this, new RoutedEventArgs()));
        DataContext = zuschlag;
        Loaded += (_, _) => BezeichnungBox.Focus();
    }

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
        // Taking focus away from the text boxes commits their pending bindings, so the checks
        // below read the values just typed.
        SpeichernKnopf.Focus();
        var typen = TypenPanel.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Content).ToList();
        // The first failing check decides the message. The parse error is tested before the range
        // so that the stale Prozent left by unparsable input is not judged. Prozent 0 or 150 gives
        // the range message.
        string? fehler =
            string.IsNullOrWhiteSpace(Zuschlag.Bezeichnung) ? "Bitte eine Bezeichnung eingeben."
            : Validation.GetHasError(ProzentBox) ? "Bitte bei Prozent eine Zahl eingeben, z. B. 25."
            : Zuschlag.Prozent <= 0 || Zuschlag.Prozent > 100 ? "Der Zuschlag muss größer als 0 und höchstens 100 Prozent sein."
            : typen.Count == 0 ? "Bitte mindestens eine Art wählen, für die der Zuschlag gilt."
            : null;
        if (fehler != null)
        {
            MessageBox.Show(fehler, "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The result follows the order of Arten: checking Ware and Arbeitszeit gives
        // "Arbeitszeit;Ware".
        Zuschlag.Typen = string.Join(";", typen);
        DialogResult = true;
    }
}
