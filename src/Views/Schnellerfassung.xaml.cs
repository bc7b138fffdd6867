using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>
/// Die Schnellerfassung neben der Rechnung: eine Kachel je aktivem Stammdateneintrag, ein Klick legt
/// ihn für den gewählten Tag (oder die gewählten Tage) an, das Plus öffnet die einmaligen Optionen.
/// </summary>
public partial class Schnellerfassung : UserControl
{
    private static readonly string[] Typen = ["Arbeitszeit", "Gerät", "Ware", "Pauschale"];

    private List<ErfassungsKachel> kacheln = [];
    private DateTime leistungstag = DateTime.Today;
    private bool setzend;

    /// <summary>Ein Eintrag wurde angeklickt: Artikel und die gewählten Tage.</summary>
    public event Action<Artikel, List<DateTime>>? ArtikelGeklickt;
    /// <summary>Das Plus einer Kachel: den Eintrag einmalig angepasst übernehmen.</summary>
    public event Action<Artikel, List<DateTime>>? OptionenGewuenscht;
    public event Action? StundenGewuenscht;
    public event Action? TagAbschliessenGewuenscht;

    /// <summary>Wird vor einem Tageswechsel mit dem bisherigen Tag gefragt; false behält den Tag.</summary>
    public Func<DateTime, bool>? TagWechselPruefung { get; set; }

    /// <summary>Die Positionen der Rechnung, aus denen „bereits erfasst" berechnet wird.</summary>
    public Func<List<RechnungsPosition>>? PositionenQuelle { get; set; }

    public Schnellerfassung()
    {
        InitializeComponent();
        TagSetzen(DateTime.Today);
        Loaded += (_, _) =>
        {
            if (kacheln.Count > 0) return;
            kacheln = Typen.SelectMany(t => ArtikelRepository.Alle(t)).Select(a => new ErfassungsKachel(a)).ToList();
            var ansicht = new ListCollectionView(kacheln);
            ansicht.GroupDescriptions.Add(new PropertyGroupDescription("Artikel.Typ"));
            Kacheln.ItemsSource = ansicht;
            BereitsAktualisieren();
        };
    }

    /// <summary>Der Tag der Erfassung (bei mehreren gewählten Tagen der erste).</summary>
    public DateTime Leistungstag
    {
        get => leistungstag;
        set => TagSetzen(value);
    }

    /// <summary>Setzt den Tag ohne Rückfrage.</summary>
    public void TagSetzen(DateTime tag)
    {
        setzend = true;
        leistungstag = tag.Date;
        Kalender.SelectedDates.Clear();
        Kalender.SelectedDates.Add(leistungstag);
        Kalender.DisplayDate = leistungstag;
        setzend = false;
        TageAnzeigen();
        BereitsAktualisieren();
    }

    private List<DateTime> Tage =>
        Kalender.SelectedDates.Count == 0 ? [leistungstag] : Kalender.SelectedDates.Select(d => d.Date).Order().ToList();

    private void Kalender_SelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (setzend || Kalender.SelectedDates.Count == 0) return;
        var neu = Tage[0];
        if (neu != leistungstag && TagWechselPruefung?.Invoke(leistungstag) == false)
        {
            Dispatcher.BeginInvoke(() => TagSetzen(leistungstag), DispatcherPriority.Background);
            return;
        }
        leistungstag = neu;
        TageAnzeigen();
        BereitsAktualisieren();
        // Der Kalender hält sonst die Maus fest; ein Klick auf eine Kachel braucht sonst zwei Klicks.
        Mouse.Capture(null);
    }

    private void TageAnzeigen()
    {
        var tage = Tage;
        TageText.Text = tage.Count == 1
            ? $"Erfassung für {tage[0]:dddd, dd.MM.yyyy}"
            : $"Erfassung für {tage.Count} Tage ({tage[0]:dd.MM.} – {tage[^1]:dd.MM.yyyy})";
    }

    /// <summary>Zeigt auf jeder Kachel, was der Tag schon davon enthält.</summary>
    public void BereitsAktualisieren()
    {
        var positionen = PositionenQuelle?.Invoke() ?? [];
        foreach (var kachel in kacheln)
        {
            var gleiche = positionen.Where(p => p.Leistungstag.Date == leistungstag && p.Typ == kachel.Artikel.Typ
                                                && p.Bezeichnung == kachel.Artikel.Bezeichnung).ToList();
            kachel.Bereits = gleiche.Count == 0 ? ""
                : $"bereits {gleiche.Sum(p => p.Menge):0.##} {kachel.Artikel.Einheit}"
                  + (gleiche.Any(p => p.Menge == 0) ? " · Stunden fehlen" : "");
        }
    }

    public void ErstesFeldFokussieren() =>
        Dispatcher.BeginInvoke(() => Kacheln.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)),
            DispatcherPriority.Input);

    private void Kachel_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not ErfassungsKachel kachel) return;
        ArtikelGeklickt?.Invoke(kachel.Artikel, Tage);
        kachel.Blitz = true;
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            kachel.Blitz = false;
        };
        timer.Start();
        BereitsAktualisieren();
    }

    private void Optionen_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is ErfassungsKachel kachel)
            OptionenGewuenscht?.Invoke(kachel.Artikel, Tage);
    }

    private void Stunden_Click(object sender, RoutedEventArgs e) => StundenGewuenscht?.Invoke();

    private void TagAbschliessen_Click(object sender, RoutedEventArgs e) => TagAbschliessenGewuenscht?.Invoke();
}
