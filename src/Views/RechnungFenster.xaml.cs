/*
 * Edits one draft invoice in a WPF window: the customer and recipient, the invoice date and
 * payment term, positions grouped by service day, surcharges, the totals and a live preview, and
 * from here it is saved or finalized. Nearly every change follows one path: the Rechnung model is
 * changed, a closure that reverses the change is pushed onto the undo stack, the unsaved flag is
 * set, and Aktualisieren runs, which re-sorts the positions, rebuilds the grouped grid rows and
 * the totals, and schedules the preview. Quantity cells are the exception; MengeUebernehmen
 * commits them in place and recomputes the day info and totals without rebuilding the grid. The
 * embedded capture area (Erfassung) sends article clicks and day changes back through the events
 * and callbacks wired in the constructor.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Rechenprogramm.Data;
using Rechenprogramm.Hilfen;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

public partial class RechnungFenster : Window
{
    /// <summary>
    /// German culture is used to parse quantities, so the comma is the decimal separator.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");
    /// <summary>
    /// Hour input is checked after every keystroke: at most two digits, then optionally a comma and
    /// at most one digit. Partial input such as "" or "7," must also match.
    /// </summary>
    private static readonly Regex StundenEingabe = new(@"^\d{0,2}(,\d?)?$");
    /// <summary>
    /// Other quantities allow up to six digits and up to two decimal places, for example
    /// "123456,75". Partial forms such as "5," also pass.
    /// </summary>
    private static readonly Regex MengenEingabe = new(@"^\d{0,6}(,\d{0,2})?$");

    private readonly Rechnung rechnung;
    /// <summary>
    /// Each entry reverses one user step, which may cover several positions, and Ctrl+Z pops and
    /// runs the newest one. The closures read rechnung.Positionen when they run, so they act on
    /// whatever list Aktualisieren assigned last.
    /// </summary>
    private readonly Stack<Action> rueckgaengig = new();
    /// <summary>
    /// True while there are unsaved changes. A successful save or finalize clears it, and so does
    /// Loaded. OnClosing checks it.
    /// </summary>
    private bool geaendert;
    /// <summary>
    /// Rows built by the last Aktualisieren. MengeUebernehmen uses them to recompute the day groups
    /// without rebuilding the grid.
    /// </summary>
    private List<ListenZeile> listenZeilen = new();
    /// <summary>
    /// Debounces the preview. Each VorschauPlanen restarts the 200 ms interval, so a burst of edits
    /// refreshes the preview once, 200 ms after the last edit.
    /// </summary>
    private readonly DispatcherTimer vorschauTimer;

    public RechnungFenster(Rechnung rechnung)
    {
        InitializeComponent();
        this.rechnung = rechnung;
        Title = "Rechnung – Entwurf";
        DataContext = rechnung;

        vorschauTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        vorschauTimer.Tick += (_, _) =>
        {
            // Stopping here makes each scheduled refresh run only once.
            vorschauTimer.Stop();
            Vorschau.Aktualisieren(rechnung);
        };

        // Kundenliste; der gespeicherte Kunde ist vorausgewählt.
        var kunden = KundenRepository.Alle(false);
        KundenBox.ItemsSource = kunden;
        // The saved customer is preselected before SelectionChanged is subscribed, so opening the
        // window does not overwrite the stored recipient fields with customer master data.
        KundenBox.SelectedItem = kunden.FirstOrDefault(k => k.Id == rechnung.KundeId);
        KundenBox.SelectionChanged += Kunde_Changed;
        Vorschau.Firma = FirmaRepository.Laden();
        Vorschau.Design = DesignRepository.Laden();

        // Tastatur-Navigation; Strg + Enter speichert.
        PfeilNavigation.Aktivieren(this, StrgEnter);

        // A window-level preview handler for F3 and Ctrl+Z, so both keys work wherever the focus
        // is.
        PreviewKeyDown += FensterTaste;

        // The due date depends on the invoice date, so a date change refreshes both the due text
        // and the preview.
        DatumBox.SelectedDateChanged += (_, _) =>
        {
            geaendert = true;
            FaelligAktualisieren();
            VorschauPlanen();
        };
        // This only refreshes the due text; the generic TextChanged handler below already marks
        // the change and schedules the preview.
        ZielBox.TextChanged += (_, _) => FaelligAktualisieren();

        // Jede Texteingabe im Fenster markiert die Rechnung als geändert und plant die Vorschau.
        AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(TextGeaendert));

        // A delegate instead of the list itself, because Aktualisieren replaces
        // rechnung.Positionen with a newly sorted list; the capture area always reads the current
        // list.
        Erfassung.PositionenQuelle = () => rechnung.Positionen;
        // The capture area starts on the latest service day already on the invoice, or on today
        // when the invoice has no positions.
        Erfassung.Leistungstag = rechnung.Positionen.Count > 0
            ? rechnung.Positionen.Max(p => p.Leistungstag).Date
            : DateTime.Today;
        Erfassung.ArtikelGeklickt += ArtikelHinzufuegen;
        Erfassung.OptionenGewuenscht += ArtikelOptionen;
        Erfassung.StundenGewuenscht += ErsteOffeneStundenFokussieren;
        Erfassung.TagAbschliessenGewuenscht += TagAbschliessen;
        // This is assigned, not subscribed: the capture area calls it before leaving a day and
        // switches only when it returns true.
        Erfassung.TagWechselPruefung = TagWechselPruefen;

        Loaded += (_, _) =>
        {
            // Setting up bindings and controls can raise text and date change events that set
            // geaendert. Resetting it once the window is loaded means that merely opening an
            // invoice does not count as an unsaved change. New invoices (Id 0) start in the
            // customer box.
            geaendert = false;
            if (rechnung.Id == 0) KundenBox.Focus();
        };

        // Sets up the first display: the due date, then the rows, the totals and a first preview.
        FaelligAktualisieren();
        Aktualisieren();
    }

    private void StrgEnter()
    {
        Speichern();
    }

    private void FensterTaste(object sender, KeyEventArgs e)
    {
        // F3 springt zur ersten offenen Stundenzeile, auch wenn der Fokus noch woanders steht.
        if (e.Key == Key.F3 && Keyboard.Modifiers == ModifierKeys.None)
        {
            // F3 is checked before Ctrl+Z and is marked handled, so the focused control does not
            // also react to it.
            ErsteOffeneStundenFokussieren();
            e.Handled = true;
            return;
        }
        if (e.Key != Key.Z || Keyboard.Modifiers != ModifierKeys.Control) return;
        if (Keyboard.FocusedElement is TextBox) return;   // TextBox hat ihren eigenen Rückgängig-Schritt
        if (rueckgaengig.Count == 0) return;
        // Undo actions change only the model, so the whole view is rebuilt afterwards. An undo
        // counts as a change even when it returns to the saved state.
        rueckgaengig.Pop()();
        geaendert = true;
        Aktualisieren();
        StatusText.Text = "Rückgängig gemacht";
        e.Handled = true;
    }

    private void ErfassungUmschalten_Click(object sender, RoutedEventArgs e)
    {
        // Hiding the capture area moves the focus to the grid, so it does not stay on a collapsed
        // control. Showing the area focuses its first field.
        if (ErfassungBox.Visibility == Visibility.Visible)
        {
            ErfassungBox.Visibility = Visibility.Collapsed;
            PositionenTabelle.Focus();
        }
        else
        {
            ErfassungBox.Visibility = Visibility.Visible;
            Erfassung.ErstesFeldFokussieren();
        }
    }

    // ---- Vorschau aktualisieren ---------------------------------------------------------

    private void TextGeaendert(object sender, TextChangedEventArgs e)
    {
        // Mengenfelder und der Erfassungsbereich führen ihre Änderungen selbst nach.
        if (e.OriginalSource is TextBox box && box.Tag is string tag && tag == "Menge") return;
        if (e.OriginalSource is DependencyObject src && ErfassungBox.IsAncestorOf(src)) return;
        // Any other text change, such as in the recipient or payment-term fields, sets the unsaved
        // flag and schedules the preview but does not rebuild the grid.
        geaendert = true;
        VorschauPlanen();
    }

    private void VorschauPlanen()
    {
        vorschauTimer.Stop();
        vorschauTimer.Start();
    }

    // ---- Erfassungsbereich: F3-Stundeneintrag und Artikelstamm --------------------------

    private static bool IstStundenTyp(string typ) => typ is "Arbeitszeit" or "Gerät";

    /// <summary>
    /// Builds a position from the article for the given day with no discount. The article's price,
    /// tax rate and texts are taken over as they are at this moment.
    /// </summary>
    private static RechnungsPosition NeueAusArtikel(Artikel a, DateTime tag, decimal menge) => new()
    {
        Typ = a.Typ,
        Leistungstag = tag.Date,
        Bezeichnung = a.Bezeichnung,
        Beschreibung = a.Beschreibung,
        Menge = menge,
        Einheit = a.Einheit,
        Einzelpreis = a.PreisNetto,
        RabattProzent = 0m,
        Steuersatz = a.Steuersatz,
    };

    /// <summary>
    /// Artikel aus dem Artikelstamm für jeden gewählten Tag übernehmen – zusammen als eine
    /// Rückgängig-Aktion. Gleiche Waren am selben Tag erhöhen die vorhandene Menge; Stunden- und
    /// Geräteartikel bekommen immer eine neue Zeile mit Menge 0, die Stunden trägt man per F3 ein.
    /// </summary>
    private void ArtikelHinzufuegen(Artikel artikel, List<DateTime> tage)
    {
        var aktionen = new List<Action>();
        // For hour and device articles the merge step is skipped, and every day gets its own row
        // with quantity 0. That row counts as open until hours are entered.
        bool hinzufuegen = IstStundenTyp(artikel.Typ);
        foreach (var tag in tage)
        {
            if (!hinzufuegen)
            {
                // A goods article is merged only into a row of the same day that matches it in
                // type, name, description, price and tax rate and has no discount. For example,
                // adding the same article twice for one day gives one row with Menge 2. If that
                // row's price was edited, a second row with Menge 1 appears instead.
                var vorhanden = rechnung.Positionen.FirstOrDefault(p =>
                    p.Leistungstag.Date == tag.Date && p.Typ == artikel.Typ
                    && p.Bezeichnung == artikel.Bezeichnung && p.Einzelpreis == artikel.PreisNetto
                    && p.Steuersatz == artikel.Steuersatz && p.RabattProzent == 0
                    && p.Beschreibung == artikel.Beschreibung);
                if (vorhanden is not null)
                {
                    vorhanden.Menge += 1;
                    // The undo subtracts exactly this +1, even if the quantity was changed in the
                    // meantime.
                    aktionen.Add(() => { vorhanden.Menge -= 1; });
                    continue;
                }
            }

            var neu = NeueAusArtikel(artikel, tag, hinzufuegen ? 0m : 1m);
            rechnung.Positionen.Add(neu);
            aktionen.Add(() => rechnung.Positionen.Remove(neu));
        }

        // The whole batch becomes one stack entry. It runs the single reversals newest first, so
        // one Ctrl+Z undoes every selected day.
        rueckgaengig.Push(() =>
        {
            for (int i = aktionen.Count - 1; i >= 0; i--) aktionen[i]();
        });
        geaendert = true;
        Aktualisieren();
        // One day gives "für" followed by that date; three days give "für 3 Tage".
        var zusatz = tage.Count == 1 ? $"für {tage[0]:dd.MM.yyyy}" : $"für {tage.Count} Tage";
        StatusText.Text = hinzufuegen
            ? artikel.Bezeichnung + " " + zusatz + " hinzugefügt – Stunden mit F3 eintragen · Strg + Z macht es rückgängig"
            : artikel.Bezeichnung + " " + zusatz + " hinzugefügt · Strg + Z macht es rückgängig";
    }

    /// <summary>
    /// Einen Artikel einmalig angepasst übernehmen, ohne den Artikel zu ändern. Der Dialog bearbeitet
    /// eine Kopie; übernommen wird sie nur mit OK und nur in diese Rechnung.
    /// </summary>
    private void ArtikelOptionen(Artikel artikel, List<DateTime> tage)
    {
        // The dialog edits a new position built from the article, never the article itself. Hour
        // and device articles start at quantity 0 and others at 1, dated on the first selected
        // day.
        var dialog = new PositionAnpassenDialog(
            NeueAusArtikel(artikel, tage[0], IstStundenTyp(artikel.Typ) ? 0m : 1m),
            artikel.Bezeichnung + " – einmalig ändern", tage.Count == 1)
        { Owner = this };
        if (dialog.ShowDialog() != true) return;

        // Mehrere Tage: dieselbe Position an jedem Tag.
        var neue = new List<RechnungsPosition>();
        foreach (var tag in tage)
        {
            // Each day gets its own copy, so the positions are separate objects and the undo can
            // remove exactly these by reference.
            var position = Kopie(dialog.Position);
            // With one day, the date chosen in the dialog is kept. With several days, each copy
            // takes its day from the selection.
            position.Leistungstag = tage.Count == 1 ? dialog.Position.Leistungstag : tag.Date;
            neue.Add(position);
        }
        rechnung.Positionen.AddRange(neue);
        rueckgaengig.Push(() => { foreach (var p in neue) rechnung.Positionen.Remove(p); });
        geaendert = true;
        Aktualisieren();
        StatusText.Text = dialog.Position.Bezeichnung + " (einmalig geändert) hinzugefügt · Strg + Z macht es rückgängig";
        Erfassung.BereitsAktualisieren();
    }

    /// <summary>
    /// Every position of that day with quantity 0 counts as open, whatever its type.
    /// </summary>
    private int OffeneStunden(DateTime tag) => rechnung.Positionen.Count(p =>
        p.Leistungstag.Date == tag.Date && p.Menge == 0);

    /// <summary>
    /// Tageswechsel des Erfassungsbereichs: fehlen am bisherigen Tag noch Stunden, wird nachgefragt.
    /// </summary>
    private bool TagWechselPruefen(DateTime alterTag)
    {
        // When nothing is open, the capture area switches without asking. Otherwise the user's
        // answer decides, and up to four distinct position names are listed as examples.
        var offen = rechnung.Positionen.Where(p => p.Leistungstag.Date == alterTag.Date && p.Menge == 0).ToList();
        if (offen.Count == 0) return true;
        var beispiele = string.Join(", ", offen.Select(p => p.Bezeichnung).Distinct().Take(4));
        return MessageBox.Show(this,
            $"Am {alterTag:dd.MM.yyyy} fehlen noch bei {offen.Count} Position(en) die Stunden ({beispiele}).\n\nTag trotzdem wechseln?",
            "Tag wechseln", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
    }

    /// <summary>Tag abschließen: neuen Tag wählen, danach im ersten Feld der Erfassung weiter.</summary>
    private void TagAbschliessen()
    {
        // The dialog gets a summary of the day being closed: the number of positions, their net
        // sum and how many are still open. Cancelling leaves the capture area on the same day.
        var alterTag = Erfassung.Leistungstag;
        var anTag = rechnung.Positionen.Where(p => p.Leistungstag.Date == alterTag.Date).ToList();
        var dialog = new TagWechselDialog(alterTag, anTag.Count, anTag.Sum(p => p.GesamtNetto), OffeneStunden(alterTag))
        { Owner = this };
        if (dialog.ShowDialog() != true) return;
        Erfassung.TagSetzen(dialog.NeuerTag);
        StatusText.Text = $"Weiter mit {dialog.NeuerTag:dddd, dd.MM.yyyy}";
        Erfassung.ErstesFeldFokussieren();
    }

    private void Menge_Loaded(object sender, RoutedEventArgs e)
    {
        // Den Tastenhandler nur einmal anhängen und auch für bereits behandelte Tasten aufrufen.
        if (sender is not TextBox box) return;
        // Removing the handler first stops it from being attached twice when the cell is loaded
        // again. handledEventsToo lets keys reach it even when another handler has already marked
        // them handled.
        box.RemoveHandler(PreviewKeyDownEvent, new KeyEventHandler(Menge_PreviewKeyDown));
        box.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(Menge_PreviewKeyDown), handledEventsToo: true);
    }

    private void Menge_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is not TextBox box) return;
        if (box.DataContext is not ListenZeile zeile) return;
        // Focusing a quantity cell also selects its row, so GewaehltePosition matches the row
        // being typed in.
        PositionenTabelle.SelectedItem = zeile;
        // SelectAll is deferred to Input priority, so it runs after the focus change, including a
        // mouse click that places the caret, has finished.
        Dispatcher.BeginInvoke(() => box.SelectAll(), DispatcherPriority.Input);
    }

    private void Menge_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Leaving the field commits its text just like Enter does, but without moving the focus.
        if (sender is TextBox box && box.DataContext is ListenZeile zeile)
            MengeUebernehmen(box, zeile);
    }

    private void Menge_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox box) return;
        if (box.DataContext is not ListenZeile zeile) return;
        // Every keystroke is swallowed here, and accepted characters are inserted by hand below,
        // so the text only ever holds input that passed the checks. A dot is treated as a comma.
        e.Handled = true;
        var eingabe = e.Text.Replace('.', ',');
        if (eingabe.Length != 1 || (!char.IsDigit(eingabe[0]) && eingabe[0] != ','))
        {
            return;
        }

        // The candidate text is what the box would hold after the current selection is replaced by
        // the new character.
        var neu = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, eingabe);
        bool fertig = false;
        if (neu == ",") neu = "0,";   // ein führendes Komma wird zu "0,"
        if (zeile.IstStundenzeile)
        {
            if (!StundenEingabe.IsMatch(neu)) return;     // höchstens zwei Stellen vor und eine nach dem Komma
            // The limit of 24 matches the daily maximum enforced in MengeUebernehmen. "24" still
            // gets a comma so a decimal can follow, and "24,5" then passes the pattern here but is
            // refused when it is committed.
            if (neu.Length == 2 && !neu.Contains(','))
            {
                if (int.Parse(neu, CultureInfo.InvariantCulture) <= 24) neu += ",";   // "12" wird "12,"
                else { neu = $"{neu[0]}," + neu[1]; fertig = true; }        // "38" wird "3,8"
            }
            // Eine Stelle nach dem Komma schließt die Eingabe ab.
            else if (neu.Length >= 3 && neu[^2] == ',') fertig = true;
        }
        else if (!MengenEingabe.IsMatch(neu)) return;

        // SetCurrentValue changes the shown text while keeping the Text binding in place. The
        // caret then goes to the end, because the whole text was replaced.
        box.SetCurrentValue(TextBox.TextProperty, neu);
        box.CaretIndex = box.Text.Length;
        // A finished hour value is committed at once and the focus jumps to the next hours row, so
        // hours can be typed row after row without Enter. For example, typing 7, a comma and 5
        // commits 7,5.
        if (fertig && MengeUebernehmen(box, zeile)) ZurNaechstenStundenzeile(zeile);
    }

    private void Menge_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not TextBox tb) return;
        if (tb.DataContext is not ListenZeile zeile) return;
        if (e.Key == Key.Space) { e.Handled = true; return; }   // Leerzeichen gehören nicht in eine Menge
        // Escape on an edited text restores the committed value and consumes the key. When the
        // text is unchanged, the key passes on.
        if (e.Key == Key.Escape && tb.Text != zeile.MengeText)
        {
            tb.SetCurrentValue(TextBox.TextProperty, zeile.MengeText);
            tb.SelectAll();
            e.Handled = true;
            return;
        }
        if (e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None) return;
        e.Handled = true;
        if (!MengeUebernehmen(tb, zeile)) return;
        // The focus moves only after a successful commit, and the move is deferred until the
        // commit's updates have settled. Hours rows jump to the next hours row; other rows move to
        // the next row.
        Dispatcher.BeginInvoke(() =>
        {
            if (zeile.IstStundenzeile) ZurNaechstenStundenzeile(zeile);
            else NaechsteZeileFokussieren(zeile);
        }, DispatcherPriority.Input);
    }

    private bool MengeUebernehmen(TextBox tb, ListenZeile zeile)
    {
        // A trailing comma is dropped, so "12," commits as 12. An empty field commits as 0, which
        // makes the row open again.
        string txt = tb.Text.Trim().TrimEnd(',');
        decimal m = 0m;
        // Only digits and a decimal comma are parsed, with no sign and no thousands separator.
        // Invalid text reverts to the committed value and returns false, so callers do not move
        // the focus.
        if (txt.Length > 0 && !decimal.TryParse(txt, NumberStyles.AllowDecimalPoint, De, out m))
        {
            tb.SetCurrentValue(TextBox.TextProperty, zeile.MengeText);   // unzulässige Eingabe verwerfen
            return false;
        }
        // Hours above 24 are refused the same way, with a status message.
        if (zeile.IstStundenzeile && m > 24)
        {
            StatusText.Text = "Pro Tag sind höchstens 24 Stunden möglich.";
            tb.SetCurrentValue(TextBox.TextProperty, zeile.MengeText);
            return false;
        }

        // An unchanged value gets no undo entry and no recalculation, but its text is still
        // normalized below.
        if (m != zeile.Position.Menge)
        {
            var position = zeile.Position;
            decimal alt = position.Menge;
            zeile.MengeSetzen(m);
            // The undo writes the model directly. FensterTaste rebuilds the grid afterwards, so
            // the row object is not needed for it.
            rueckgaengig.Push(() => position.Menge = alt);
            geaendert = true;
            // Every day group is recomputed from the current rows instead of calling
            // Aktualisieren, which would replace the grid's rows under the field being edited.
            foreach (var tag in listenZeilen.Select(z => z.Tag).Distinct())
                tag.Neuberechnen(listenZeilen);
            SummenAktualisieren();
            VorschauPlanen();
            Erfassung.BereitsAktualisieren();
        }
        // Reformats the text into the row's own display form of the quantity.
        tb.SetCurrentValue(TextBox.TextProperty, zeile.MengeText);
        return true;
    }

    private void ZurNaechstenStundenzeile(ListenZeile aktuell)
    {
        var zeilen = PositionenTabelle.Items.OfType<ListenZeile>().ToList();
        int i = zeilen.IndexOf(aktuell);
        // Prefers the next hours row below the current one, whether open or not. After the last
        // one it wraps to the first still-open hours row other than the current one. For example,
        // with hours rows A, B and C, finishing C while A is open focuses A.
        var naechste = zeilen.Skip(i + 1).FirstOrDefault(z => z.IstStundenzeile)
                       ?? zeilen.FirstOrDefault(z => z.IstStundenzeile && z.Offen && z != aktuell);
        if (naechste is null) { StatusText.Text = "Alle Stunden eingetragen."; return; }
        FokusMenge(naechste);
        // The status tells whether any hours row is still open, not whether the focused row is.
        StatusText.Text = zeilen.Any(z => z.IstStundenzeile && z.Offen)
            ? "Weiter mit der nächsten Zeile …" : "Alle Stunden eingetragen.";
    }

    private void NaechsteZeileFokussieren(ListenZeile aktuell)
    {
        var zeilen = PositionenTabelle.Items.OfType<ListenZeile>().ToList();
        int i = zeilen.IndexOf(aktuell);
        // After the last row the focus stays where it is.
        if (i + 1 < zeilen.Count) FokusMenge(zeilen[i + 1]);
    }

    private void ErsteOffeneStundenFokussieren()
    {
        var zeilen = PositionenTabelle.Items.OfType<ListenZeile>().ToList();
        // Falls back to the first hours row even when it is filled, so F3 still lands somewhere
        // whenever any hours row exists.
        var ziel = zeilen.FirstOrDefault(z => z.IstStundenzeile && z.Offen)
                   ?? zeilen.FirstOrDefault(z => z.IstStundenzeile);
        if (ziel is null)
        {
            StatusText.Text =
                "Es gibt noch keine Zeilen mit Stunden. Klicke links auf eine Arbeitszeit oder ein Gerät.";
            return;
        }
        FokusMenge(ziel);
    }

    /// <summary>
    /// Die Zeile sichtbar machen und ihr Mengenfeld fokussieren. Ist das Feld noch nicht erzeugt,
    /// wird es nach dem Laden einmal erneut versucht.
    /// </summary>
    private void FokusMenge(ListenZeile zeile, bool nochmal = true)
    {
        // Scrolling and updating the layout first make a virtualized grid create the row
        // container. Without this, ContainerFromItem returns null for rows that are off screen.
        PositionenTabelle.ScrollIntoView(zeile);
        PositionenTabelle.UpdateLayout();
        if (PositionenTabelle.ItemContainerGenerator.ContainerFromItem(zeile) is DataGridRow reihe)
        {
            var feld = MengeFeldIn(reihe);
            if (feld is not null)
            {
                // The field gets both logical and keyboard focus, and its text is selected so that
                // typing replaces the value.
                feld.Focus();
                Keyboard.Focus(feld);
                feld.SelectAll();
                return;
            }
        }
        // One retry runs at Loaded priority, after pending layout work. The retry passes false, so
        // it cannot loop.
        if (nochmal)
            Dispatcher.BeginInvoke(() => FokusMenge(zeile, nochmal: false), DispatcherPriority.Loaded);
    }

    /// <summary>
    /// A depth-first search of the visual tree for the first TextBox tagged "Menge". It returns
    /// null when the row has none.
    /// </summary>
    private static TextBox? MengeFeldIn(DependencyObject eltern)
    {
        int n = VisualTreeHelper.GetChildrenCount(eltern);
        for (int i = 0; i < n; i++)
        {
            var kind = VisualTreeHelper.GetChild(eltern, i);
            if (kind is TextBox tb && tb.Tag is "Menge") return tb;
            var gefunden = MengeFeldIn(kind);
            if (gefunden is not null) return gefunden;
        }
        return null;
    }

    /// <summary>Sucht nach oben, ob die Quelle in einem Textfeld liegt.</summary>
    private static bool InTextBox(object? quelle)
    {
        // Walks visual parents for visual elements and logical parents otherwise, because content
        // elements such as text runs have no visual parent. It returns true as soon as any
        // ancestor is a TextBox.
        for (var o = quelle as DependencyObject; o is not null;
             o = o is Visual or System.Windows.Media.Media3D.Visual3D
                 ? VisualTreeHelper.GetParent(o)
                 : LogicalTreeHelper.GetParent(o))
            if (o is TextBox) return true;
        return false;
    }

    private void Kunde_Changed(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection leaves the invoice unchanged.
        if (KundenBox.SelectedItem is not Kunde kunde) return;
        rechnung.KundeId = kunde.Id;
        // Companies use the company name. People use the salutation, first name and last name, and
        // Trim removes the outer spaces left by empty parts.
        rechnung.EmpfaengerName = kunde.Kundenart == "Unternehmen"
            ? kunde.Firmenname
            : $"{kunde.Anrede} {kunde.Vorname} {kunde.Nachname}".Trim();
        rechnung.EmpfaengerStrasse = kunde.Strasse;
        rechnung.EmpfaengerPlz = kunde.Plz;
        rechnung.EmpfaengerOrt = kunde.Ort;
        rechnung.EmpfaengerLand = kunde.Land;
        rechnung.EmpfaengerUstIdNr = kunde.UstIdNr;
        // Die Empfängerfelder neu aus der Rechnung lesen.
        foreach (var box in new[] { NameBox, StrasseBox, PlzBox, OrtBox, LandBox })
            box.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
        // Choosing a customer counts as a change but gets no undo entry.
        geaendert = true;
        VorschauPlanen();
    }

    private void FaelligAktualisieren()
    {
        // The due date is the invoice date plus ZielBox read as whole days; for example, 14 gives
        // the date two weeks later. With no date, or text that is not an integer, the line stays
        // empty.
        if (DatumBox.SelectedDate is { } datum
            && int.TryParse(ZielBox.Text, out int tage))
            FaelligText.Text = $"fällig am {datum.AddDays(tage):dd.MM.yyyy}";
        else
            FaelligText.Text = "";
    }

    // ---- Ansicht ------------------------------------------------------------------------

    // Reihenfolge innerhalb eines Tages: Arbeitszeit, Gerät, Ware, Pauschale, Freitext;
    // unbekannte Typen ans Ende.
    private static int TypRang(string typ) => typ switch
    {
        "Arbeitszeit" => 0,
        "Gerät"       => 1,
        "Ware"        => 2,
        "Pauschale"   => 3,
        "Freitext"    => 4,
        _             => 5,
    };

    /// <summary>
    /// Replaces rechnung.Positionen with a new sorted list, so code that holds the old list object
    /// would not see later changes. The undo closures and PositionenQuelle read the property again
    /// each time. Within a day, for example, a Ware row comes after every Arbeitszeit and Gerät row
    /// whatever its name, and names compare without case.
    /// </summary>
    private void Aktualisieren()
    {
        // Sortierung nach Leistungstag, dann Art und erst danach Bezeichnung.
        rechnung.Positionen = rechnung.Positionen
            .OrderBy(p => p.Leistungstag.Date).ThenBy(p => TypRang(p.Typ))
            .ThenBy(p => p.Bezeichnung, StringComparer.CurrentCultureIgnoreCase).ToList();
        // Steuersatz-Hinweis nur bei gemischten Sätzen und nicht am Satz mit dem größten Nettoanteil.
        var saetze = rechnung.Positionen.Select(p => p.Steuersatz).Distinct().ToList();
        // The rate with the largest net sum counts as the standard and gets no hint. For example,
        // with 19 % on 800 € net and 7 % on 40 € net, only the 7 % rows are marked. With a single
        // rate, no row gets a hint.
        decimal standard = saetze.Count > 1
            ? rechnung.Positionen.GroupBy(p => p.Steuersatz).OrderByDescending(g => g.Sum(p => p.GesamtNetto)).First().Key
            : 0m;

        // Zeilen nach Leistungstag gruppieren; jeder Tag berechnet seine Angaben aus seinen Zeilen.
        var zuTag = new Dictionary<DateTime, TagInfo>();
        var zeilen = new List<ListenZeile>();
        foreach (var position in rechnung.Positionen)
        {
            var tag = position.Leistungstag.Date;
            // One TagInfo per calendar day, shared by all rows of that day.
            if (!zuTag.TryGetValue(tag, out var info)) zuTag[tag] = info = new TagInfo(tag);
            var steuerHinweis = saetze.Count > 1 && position.Steuersatz != standard
                ? $"{position.Steuersatz:0.##} % USt" : "";
            zeilen.Add(new ListenZeile(position, info, steuerHinweis));
        }
        // Day info is computed only after all rows exist, because each day needs all of its rows.
        foreach (var tag in zuTag.Values) tag.Neuberechnen(zeilen);
        listenZeilen = zeilen;
        // Grouping by the Tag property makes the grid show one group per service day, in the
        // sorted order.
        var ansicht = new ListCollectionView(zeilen);
        ansicht.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ListenZeile.Tag)));
        PositionenTabelle.ItemsSource = ansicht;
        // Each surcharge is shown as one text line; types stored as "Ware;Gerät" appear as "Ware,
        // Gerät".
        ZuschlagListe.ItemsSource = rechnung.Zuschlaege
            .Select(z => $"{z.Bezeichnung}: {z.Prozent:0.##} % auf {z.Typen.Replace(";", ", ")}").ToList();

        var von = rechnung.LeistungVonEffektiv;
        var bis = rechnung.LeistungBisEffektiv;
        // Without effective dates, the text says the period follows from the positions. A single
        // day shows as one date, and otherwise a range is shown.
        if (von is null || bis is null)
            LeistungText.Text = "Leistungszeitraum: (ergibt sich aus den Positionen)";
        else if (von.Value.Date == bis.Value.Date)
            LeistungText.Text = $"Leistungsdatum: {von.Value:dd.MM.yyyy}";
        else
            LeistungText.Text = $"Leistungszeitraum: {von.Value:dd.MM.yyyy} – {bis.Value:dd.MM.yyyy}";

        Erfassung.BereitsAktualisieren();
        SummenAktualisieren();
        VorschauPlanen();
    }

    private void SummenAktualisieren()
    {
        // Amounts use the current culture's number format with two decimals.
        static string Euro(decimal betrag) => betrag.ToString("N2") + " €";
        var s = Berechnung.Berechne(rechnung);
        var zeilen = new List<SummenZeile>();
        // The subtotal and surcharge lines appear only when there are surcharges; otherwise the
        // list starts with the net total. Each tax rate gets its own line.
        if (s.Zuschlaege.Count > 0)
        {
            zeilen.Add(new() { Text = "Zwischensumme netto", Betrag = Euro(s.ZwischensummeNetto) });
            foreach (var z in s.Zuschlaege)
                zeilen.Add(new() { Text = $"+ {z.Zuschlag.Bezeichnung} {z.Zuschlag.Prozent:0.##} % auf {Euro(z.Basis)}", Betrag = Euro(z.Betrag) });
        }
        zeilen.Add(new() { Text = "Netto gesamt", Betrag = Euro(s.NettoGesamt), Fett = true });
        foreach (var st in s.Steuern)
            zeilen.Add(new() { Text = $"Umsatzsteuer {st.Satz:0.##} % auf {Euro(st.Netto)}", Betrag = Euro(st.Steuer) });
        zeilen.Add(new() { Text = "Gesamtbetrag brutto", Betrag = Euro(s.BruttoGesamt), Fett = true });
        SummenListe.ItemsSource = zeilen;
    }

    // ---- Positionen ---------------------------------------------------------------------

    private RechnungsPosition? GewaehltePosition => (PositionenTabelle.SelectedItem as ListenZeile)?.Position;

    private void NeuePosition_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's Tag carries the position type. Anything else falls back to Ware.
        string typ = (sender as Button)?.Tag as string ?? "Ware";
        // Ausgangspunkt ist das Tagesdatum des Erfassungsbereichs; auf dem Dialog lässt sich's für den einzelnen Posten ändern
        var tag = Erfassung.Leistungstag;
        if (typ == "Pauschale")
        {
            // Lump sums go through the adjust dialog with unit "pauschal" and quantity 1. Other
            // types use PositionDialog, with unit h for hour types and Stk otherwise.
            var pauschale = new PositionAnpassenDialog(
                new RechnungsPosition { Typ = "Pauschale", Einheit = "pauschal", Menge = 1m, Leistungstag = tag },
                "Einmalige Pauschale", true)
            { Owner = this };
            if (pauschale.ShowDialog() == true)
            {
                var neuePauschale = pauschale.Position;
                rechnung.Positionen.Add(neuePauschale);
                rueckgaengig.Push(() => rechnung.Positionen.Remove(neuePauschale));
                geaendert = true;
                Aktualisieren();
                // Only a new lump sum is selected again here.
                PositionAuswaehlen(neuePauschale);
            }
            return;
        }

        var neu = new RechnungsPosition { Typ = typ, Einheit = IstStundenTyp(typ) ? "h" : "Stk", Leistungstag = tag };
        var dialog = new PositionDialog(neu) { Owner = this };
        if (dialog.ShowDialog() != true) return;

        var position = dialog.Position;
        rechnung.Positionen.Add(position);
        rueckgaengig.Push(() => rechnung.Positionen.Remove(position));
        geaendert = true;
        Aktualisieren();
    }

    private void PositionBearbeiten_Click(object sender, RoutedEventArgs e)
    {
        // Ein Doppelklick in ein Mengenfeld öffnet keinen Dialog.
        if (e is MouseButtonEventArgs && InTextBox(e.OriginalSource)) return;
        // Enter in the grid also calls this method, with key event args, so the TextBox check
        // above applies only to mouse double-clicks.
        var pos = GewaehltePosition;
        if (pos is null) return;
        // The dialog edits a copy, so cancelling leaves the original untouched.
        var dialog = new PositionAnpassenDialog(Kopie(pos), "Position bearbeiten", true) { Owner = this };
        if (dialog.ShowDialog() == true)
        {
            int i = rechnung.Positionen.IndexOf(pos);
            var neu = dialog.Position;
            // The new object takes the old one's index. Its order is then fixed again by the sort
            // in Aktualisieren.
            rechnung.Positionen[i] = neu;
            // Rückgängig setzt das alte Objekt wieder ein; frühere Schritte beziehen sich auf dieses.
            rueckgaengig.Push(() => rechnung.Positionen[rechnung.Positionen.IndexOf(neu)] = pos);
            geaendert = true;
            Aktualisieren();
            PositionAuswaehlen(dialog.Position);
        }
    }

    private void PositionLoeschen_Click(object sender, RoutedEventArgs e) => PositionLoeschen();

    /// <summary>
    /// Löscht die gewählte Position mit Rückgängig-Möglichkeit; Entf-Taste und Knopf rufen dasselbe.
    /// Danach wird die Nachbarposition gewählt.
    /// </summary>
    private void PositionLoeschen()
    {
        var position = GewaehltePosition;
        if (position is null) return;
        // The neighbour is chosen before removal: the next position, or the previous one when the
        // last is deleted. This keeps the selection near the deleted row.
        int i = rechnung.Positionen.IndexOf(position);
        RechnungsPosition? naechste = null;
        if (i + 1 < rechnung.Positionen.Count) naechste = rechnung.Positionen[i + 1];
        else if (i > 0) naechste = rechnung.Positionen[i - 1];

        rechnung.Positionen.Remove(position);
        // Add appends at the end, and the sort in Aktualisieren puts the position back in its
        // place.
        rueckgaengig.Push(() => rechnung.Positionen.Add(position));
        geaendert = true;
        Aktualisieren();
        PositionAuswaehlen(naechste);
        StatusText.Text = "\"" + position.Bezeichnung + "\" gelöscht – Strg + Z macht es rückgängig";
    }

    /// <summary>
    /// Eine Position in der neu aufgebauten Tabelle auswählen; fehlt sie, wird die letzte Zeile gewählt.
    /// </summary>
    private void PositionAuswaehlen(RechnungsPosition? position)
    {
        // Deferred to Background priority, so the grid has generated rows for the new ItemsSource
        // before one is selected. A null or missing position selects the last row.
        Dispatcher.BeginInvoke(() =>
        {
            var zeilen = PositionenTabelle.Items.OfType<ListenZeile>().ToList();
            if (zeilen.Count == 0) { PositionenTabelle.Focus(); return; }
            var zeile = zeilen.FirstOrDefault(z => z.Position == position) ?? zeilen.Last();
            PositionenTabelle.SelectedItem = zeile;
            // Setting CurrentCell to the first column makes keyboard navigation continue from this
            // row.
            PositionenTabelle.CurrentCell = new(zeile, PositionenTabelle.Columns[0]);
            PositionenTabelle.ScrollIntoView(zeile);
            PositionenTabelle.Focus();
        }, DispatcherPriority.Background);
    }

    private void Positionen_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Tasten in einem Textfeld gehören dem Feld.
        if (e.OriginalSource is TextBox) return;
        // Only unmodified keys are handled here, so Ctrl shortcuts reach the window.
        if (Keyboard.Modifiers != ModifierKeys.None) return;

        if (e.Key == Key.Return && GewaehltePosition is not null)
        {
            PositionBearbeiten_Click(sender, e);
            e.Handled = true;
        }
        else if (e.Key == Key.Delete && GewaehltePosition is not null)
        {
            PositionLoeschen();
            e.Handled = true;
        }
        else if (e.Key == Key.Up && PositionenTabelle.SelectedIndex <= 0)
        {
            // Up on the first row and Down on the last row leave the grid for the previous or next
            // control.
            PositionenTabelle.MoveFocus(new(FocusNavigationDirection.Previous));
            e.Handled = true;
        }
        else if (e.Key == Key.Down && PositionenTabelle.SelectedIndex >= PositionenTabelle.Items.Count - 1)
        {
            PositionenTabelle.MoveFocus(new(FocusNavigationDirection.Next));
            e.Handled = true;
        }
    }

    /// <summary>
    /// A field-by-field copy that includes Id, so an edited copy put in place of the original keeps
    /// the same Id.
    /// </summary>
    private static RechnungsPosition Kopie(RechnungsPosition p) => new()
    {
        Id = p.Id,
        Typ = p.Typ,
        Leistungstag = p.Leistungstag,
        Bezeichnung = p.Bezeichnung,
        Beschreibung = p.Beschreibung,
        Menge = p.Menge,
        Einheit = p.Einheit,
        Einzelpreis = p.Einzelpreis,
        RabattProzent = p.RabattProzent,
        Steuersatz = p.Steuersatz,
    };

    // ---- Zuschläge ----------------------------------------------------------------------

    private void ZuschlagNeu_Click(object sender, RoutedEventArgs e)
    {
        // A new surcharge starts from an empty object; cancelling adds nothing.
        var dialog = new ZuschlagDialog(new()) { Owner = this };

        if (dialog.ShowDialog() == true)
        {
            var zuschlag = dialog.Zuschlag;
            rechnung.Zuschlaege.Add(zuschlag);
            rueckgaengig.Push(() => rechnung.Zuschlaege.Remove(zuschlag));
            geaendert = true;
            Aktualisieren();
        }
    }

    private void ZuschlagBearbeiten_Click(object sender, RoutedEventArgs e)
    {
        int index = ZuschlagListe.SelectedIndex;
        if (index < 0) return;
        var alt = rechnung.Zuschlaege[index];
        // The dialog edits a copy of the selected surcharge, so cancelling leaves it unchanged.
        // The list index maps straight to rechnung.Zuschlaege because the list is built from it in
        // order.
        var dialog = new ZuschlagDialog(new()
        {
            Id = alt.Id, Bezeichnung = alt.Bezeichnung, Prozent = alt.Prozent,
            Typen = alt.Typen, Steuersatz = alt.Steuersatz,
        }) { Owner = this };
        if (dialog.ShowDialog() == true)
        {
            var neu = dialog.Zuschlag;
            rechnung.Zuschlaege[index] = neu;
            rueckgaengig.Push(() => rechnung.Zuschlaege[rechnung.Zuschlaege.IndexOf(neu)] = alt);
            geaendert = true;
            Aktualisieren();
        }
    }

    private void ZuschlagEntfernen_Click(object sender, RoutedEventArgs e) => ZuschlagEntfernen();

    private void ZuschlagEntfernen()
    {
        int index = ZuschlagListe.SelectedIndex;
        if (index < 0) return;
        var zuschlag = rechnung.Zuschlaege[index];
        rechnung.Zuschlaege.RemoveAt(index);
        // The undo puts the surcharge back at its old index, clamped to the current count.
        rueckgaengig.Push(() => rechnung.Zuschlaege.Insert(Math.Min(index, rechnung.Zuschlaege.Count), zuschlag));
        geaendert = true;
        Aktualisieren();
        if (ZuschlagListe.Items.Count > 0)
        {
            // Selects the surcharge that moved into the removed slot, or the new last one.
            ZuschlagListe.SelectedIndex = Math.Min(index, ZuschlagListe.Items.Count - 1);
            ZuschlagListe.Focus();
        }
        StatusText.Text = "Zuschlag \"" + zuschlag.Bezeichnung + "\" entfernt – Strg + Z macht es rückgängig";
    }

    private void Zuschlag_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Enter edits and Delete removes the selected surcharge; keys with modifiers pass through.
        if (Keyboard.Modifiers != ModifierKeys.None) return;
        if (e.Key == Key.Return && ZuschlagListe.SelectedIndex >= 0)
        {
            ZuschlagBearbeiten_Click(sender, e);
            e.Handled = true;
        }
        else if (e.Key == Key.Delete && ZuschlagListe.SelectedIndex >= 0)
        {
            ZuschlagEntfernen();
            e.Handled = true;
        }
    }

    // ---- Speichern / Finalisieren -------------------------------------------------------

    private void Speichern_Click(object sender, RoutedEventArgs e) => Speichern();

    /// <summary>Speichert. Rückgabe: false, wenn nicht gespeichert wurde.</summary>
    private bool Speichern()
    {
        // Fokuswechsel, damit eine laufende Eingabe in einer TextBox ins Modell übernommen wird
        SpeichernKnopf.Focus();
        // The checks run before anything is written: a date is required, and the payment term must
        // have no binding error and be 0 or more.
        if (DatumBox.SelectedDate is null)
        {
            Warnen("Bitte ein Rechnungsdatum angeben.");
            return false;
        }
        if (Validation.GetHasError(ZielBox) || rechnung.ZahlungszielTage < 0)
        {
            Warnen("Bitte beim Zahlungsziel eine ganze Zahl (0 oder größer) eingeben.");
            return false;
        }
        try
        {
            // When the repository refuses the save with InvalidOperationException, a warning is
            // shown and geaendert stays set. Other exception types are not caught here.
            RechnungenRepository.Speichern(rechnung);
        }
        catch (InvalidOperationException ex)
        {
            Warnen(ex.Message);
            return false;
        }
        geaendert = false;
        StatusText.Text = $"Entwurf gespeichert um {DateTime.Now:HH:mm:ss}";
        return true;
    }

    private void Finalisieren_Click(object sender, RoutedEventArgs e) => Finalisieren();

    private void Finalisieren()
    {
        // Any position with quantity 0 blocks finalizing, not only hours rows. The focus then goes
        // to the first hours row, open ones first, if one exists.
        int offen = rechnung.Positionen.Count(p => p.Menge == 0);
        if (offen > 0)
        {
            Warnen($"Bei {offen} Position(en) fehlt noch die Menge bzw. die Stunden. Bitte erst eintragen (F3).");
            ErsteOffeneStundenFokussieren();
            return;
        }
        // Saving first makes the stored draft match the window before the checks and the final
        // step. A failed save stops here.
        if (!Speichern()) return;

        var firma = FirmaRepository.Laden();
        int jahr = rechnung.Rechnungsdatum.Year;
        // The check gets the invoice, the company data and the latest final date for the invoice's
        // year. Any error blocks finalizing; hints are only shown in the confirmation below.
        var pruef = Pflichtpruefung.Pruefe(rechnung, firma, RechnungenRepository.LetztesFinalDatum(jahr));
        if (!pruef.Ok)
        {
            MessageBox.Show("Die Rechnung kann noch nicht finalisiert werden:\n\n• " + string.Join("\n• ", pruef.Fehler),
                "Pflichtangaben fehlen", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var summen = Berechnung.Berechne(rechnung);
        string empfänger = string.IsNullOrWhiteSpace(rechnung.EmpfaengerName) ? "(ohne Empfänger)" : rechnung.EmpfaengerName;
        // The confirmation shows the number the repository reports as next for that year. No is
        // the default button, so pressing Enter answers No.
        var text = $"Rechnung an {empfänger} über {summen.BruttoGesamt:N2} € brutto finalisieren?\n\n" +
                   $"Rechnungsnummer: {RechnungenRepository.NaechsteNummer(jahr)}\n" +
                   $"Rechnungsdatum: {rechnung.Rechnungsdatum:dd.MM.yyyy}\n";
        if (pruef.Hinweise.Count > 0)
            text += "\nBitte beachten:\n• " + string.Join("\n• ", pruef.Hinweise) + "\n";
        text += "\nNach dem Finalisieren kann die Rechnung nicht mehr geändert werden, nur noch " +
                "storniert. Hast du die Vorschau rechts geprüft?";
        if (MessageBox.Show(text, "Rechnung finalisieren", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) != MessageBoxResult.Yes) return;
        try
        {
            // Only a successful Finalisieren clears geaendert and sets DialogResult, which closes
            // the window without the unsaved-changes question.
            RechnungenRepository.Finalisieren(rechnung, firma);
        }
        catch (Exception ex)
        {
            Warnen("Das Finalisieren ist fehlgeschlagen. Es wurde nichts gesperrt.\n\n" + ex.Message);
            return;
        }
        geaendert = false;
        DialogResult = true;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Without unsaved changes, the window closes without asking. Cancel keeps it open, Yes
        // closes only if the save succeeds, and No closes and discards the changes.
        if (!geaendert) return;
        var frage = MessageBox.Show("Die Rechnung hat ungespeicherte Änderungen. Jetzt speichern?",
            "Rechnung schließen", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (frage == MessageBoxResult.Cancel) { e.Cancel = true; return; }
        if (frage == MessageBoxResult.Yes && !Speichern()) e.Cancel = true;
    }

    /// <summary>
    /// Warnings are shown without an owner window.
    /// </summary>
    private static void Warnen(string text) =>
        MessageBox.Show(text, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
}
