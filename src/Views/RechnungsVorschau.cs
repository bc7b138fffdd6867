/*
 * Builds an invoice as a FlowDocument from the Rechnung, the Firma and the Rechnungsdesign, and
 * shows it as a stack of white A4 pages. Aktualisieren paginates the document and puts one
 * DocumentPageView per page into the stack. Zoom is a scale on that stack and is changed only by
 * the wheel, double-click and Ctrl+0 handlers, so rebuilding leaves it as it was. ErzeugeDokument
 * is public and reads Firma and Design when it is called, so both must be set before building. Its
 * mitBriefkopf flag only decides whether the letterhead image becomes the page background.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>
/// Die Vorschau einer Rechnung als A4-Seiten, dazu das Dokument für den Druck.
/// Zoom mit Strg + Mausrad; Strg + 0 und Doppelklick zeigen die ganze Seite. Ein Neuaufbau
/// behält den Zoom.
/// </summary>
public class RechnungsVorschau : UserControl
{
    /// <summary>
    /// 210 mm × 96 / 25.4 ≈ 793.7 px and 297 mm × 96 / 25.4 ≈ 1122.5 px.
    /// </summary>
    private const double Breite = 793.7, Hoehe = 1122.5;   // A4 bei 96 dpi
    /// <summary>
    /// Dates and amounts always use German formats, whatever the system culture is: 1234.5 becomes
    /// "1.234,50".
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    private readonly StackPanel seiten = new() { Margin = new Thickness(20) };
    /// <summary>
    /// Used as a LayoutTransform, the scale changes the measured size of the stack, so the scroll
    /// viewer's scroll range follows the zoom.
    /// </summary>
    private readonly ScaleTransform zoom = new(1, 1);
    /// <summary>
    /// Made focusable so keyboard focus can sit inside the control and the control's PreviewKeyDown
    /// sees Ctrl+0.
    /// </summary>
    private readonly ScrollViewer rahmen;

    public Firma Firma { get; set; } = new();
    public Rechnungsdesign Design { get; set; } = new();

    public RechnungsVorschau()
    {
        seiten.LayoutTransform = zoom;
        rahmen = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Brushes.Gainsboro,
            Content = seiten,
            Focusable = true
        };
        Content = rahmen;

        rahmen.PreviewMouseWheel += (_, e) =>
        {
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            // Each notch multiplies or divides by 1.1: from 1.0 to 1.1 to 1.21. Only Ctrl alone
            // zooms; with Shift also held the wheel scrolls normally. Handled keeps the viewer
            // from scrolling as well.
            ZoomSetzen(zoom.ScaleX * (e.Delta > 0 ? 1.1 : 1 / 1.1));
            e.Handled = true;
        };
        rahmen.MouseDoubleClick += (_, _) => GanzeSeiteAnzeigen();
        PreviewKeyDown += (_, e) =>
        {
            // Both the 0 key in the number row and the keypad 0 are accepted.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key is Key.D0 or Key.NumPad0)
            {
                GanzeSeiteAnzeigen();
                e.Handled = true;
            }
        };
    }

    private void ZoomSetzen(double faktor)
    {
        // Every zoom path ends here, so the factor stays between 20 % and 400 %.
        faktor = Math.Clamp(faktor, 0.2, 4);
        zoom.ScaleX = zoom.ScaleY = faktor;
    }

    /// <summary>Zoomt so, dass eine ganze Seite in den sichtbaren Bereich passt.</summary>
    public void GanzeSeiteAnzeigen()
    {
        // Before the viewer has been laid out its viewport is 0, and there is nothing to fit yet.
        if (rahmen.ViewportWidth <= 0 || rahmen.ViewportHeight <= 0) return;
        // The 40 px is twice the stack's 20 px margin. A 700 × 900 viewport gives min(660 / 793.7
        // ≈ 0.83, 860 / 1122.5 ≈ 0.77) ≈ 0.77, so the height decides.
        ZoomSetzen(Math.Min((rahmen.ViewportWidth - 40) / Breite, (rahmen.ViewportHeight - 40) / Hoehe));
        rahmen.ScrollToTop();
    }

    /// <summary>Baut die Seiten neu auf; der Zoom bleibt.</summary>
    public void Aktualisieren(Rechnung rechnung)
    {
        // The preview always shows the letterhead. ComputePageCount runs the pagination now, so
        // PageCount is valid for the loop.
        var paginator = ((IDocumentPaginatorSource)ErzeugeDokument(rechnung, true)).DocumentPaginator;
        paginator.ComputePageCount();
        // Only the page borders are replaced; the zoom transform on the stack is not touched.
        seiten.Children.Clear();
        // All page views share one paginator and differ only in PageNumber.
        for (int i = 0; i < paginator.PageCount; i++)
            seiten.Children.Add(new Border
            {
                Width = Breite,
                Height = Hoehe,
                Background = Brushes.White,
                Margin = new Thickness(0, 0, 0, 20),
                Child = new DocumentPageView { DocumentPaginator = paginator, PageNumber = i }
            });
    }

    /// <summary>
    /// Converts millimetres to 96-dpi pixels: 25 mm ≈ 94.5 px.
    /// </summary>
    private static double Mm(double mm) => mm * 96 / 25.4;

    /// <summary>Das A4-Dokument der Rechnung, mit oder ohne Briefkopf-Bild.</summary>
    public FlowDocument ErzeugeDokument(Rechnung rechnung, bool mitBriefkopf)
    {
        var f = Firma;
        // The totals are computed once, before any block is built, and are passed to Summen.
        var summen = Berechnung.Berechne(rechnung);
        bool storno = rechnung.Status == "Storno";
        var doc = new FlowDocument
        {
            PageWidth = Breite,
            PageHeight = Hoehe,
            ColumnWidth = Breite,
            PagePadding = new Thickness(Mm(25), Mm(Design.RandOben), Mm(20), Mm(Design.RandUnten)),
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12.5,
            Foreground = Brushes.Black,
            Background = mitBriefkopf ? Briefkopf() : null
        };

        // Blank parts of the sender line are dropped, and "Plz Ort" is trimmed, so a missing
        // postcode leaves no leading space; if both are blank that part is dropped too.
        if (Design.AbsenderZeigen)
            doc.Blocks.Add(new Paragraph(new Run(string.Join(" · ", new[] { f.Firmenname, f.Strasse, $"{f.Plz} {f.Ort}".Trim() }
                .Where(t => !string.IsNullOrWhiteSpace(t)))))
            { FontSize = 9, TextDecorations = TextDecorations.Underline, Margin = new Thickness(0, 0, 0, 6) });

        var empfaenger = new Paragraph { Margin = new Thickness(0, 0, 0, 24) };
        // The country line is left out for "Deutschland". Blank lines are skipped, so the
        // recipient block has no empty rows.
        foreach (var zeile in new[] { rechnung.EmpfaengerName, rechnung.EmpfaengerStrasse,
                     $"{rechnung.EmpfaengerPlz} {rechnung.EmpfaengerOrt}".Trim(),
                     rechnung.EmpfaengerLand is "Deutschland" ? "" : rechnung.EmpfaengerLand })
            if (!string.IsNullOrWhiteSpace(zeile))
                empfaenger.Inlines.Add(new Run(zeile + "\n"));
        doc.Blocks.Add(empfaenger);

        var angaben = new Paragraph { TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 0, 0, 12) };
        angaben.Inlines.Add(new Run($"Rechnungsdatum: {rechnung.Rechnungsdatum.ToString("dd.MM.yyyy", De)}\n"));
        // A service date is shown only when both effective dates exist: one date if they are
        // equal, otherwise a range.
        if (rechnung.LeistungVonEffektiv is { } von && rechnung.LeistungBisEffektiv is { } bis)
            angaben.Inlines.Add(new Run(von == bis
                ? $"Leistungsdatum: {von.ToString("dd.MM.yyyy", De)}"
                : $"Leistungszeitraum: {von.ToString("dd.MM.yyyy", De)} – {bis.ToString("dd.MM.yyyy", De)}"));
        doc.Blocks.Add(angaben);

        // The invoice number is appended only when it is not blank.
        doc.Blocks.Add(new Paragraph(new Run((storno ? "Stornorechnung" : "Rechnung")
                + (string.IsNullOrWhiteSpace(rechnung.Rechnungsnummer) ? "" : " " + rechnung.Rechnungsnummer)))
            { FontSize = 20, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8) });
        if (storno)
        {
            // The cancelled invoice is looked up through ERechnung.OriginalZu. Its number and date
            // are read with null-conditional access, so a missing original leaves those places
            // empty.
            var original = ERechnung.OriginalZu(rechnung);
            doc.Blocks.Add(new Paragraph(new Run(
                $"Storno der Rechnung {original?.Rechnungsnummer} vom {original?.Rechnungsdatum.ToString("dd.MM.yyyy", De)}.\n" +
                $"Grund: {rechnung.StornoGrund}")) { Margin = new Thickness(0, 0, 0, 8) });
        }

        doc.Blocks.Add(Positionen(rechnung));
        doc.Blocks.Add(Summen(summen));

        var zahlung = new Paragraph { Margin = new Thickness(0, 16, 0, 0) };
        // A cancellation invoice gets no payment term. A term of 0 days means "sofort"; otherwise
        // 14 days after 01.03. gives "bis 15.03.".
        if (!storno)
            zahlung.Inlines.Add(new Run(rechnung.ZahlungszielTage == 0
                ? "Zahlbar sofort ohne Abzug."
                : $"Zahlbar ohne Abzug bis {rechnung.Rechnungsdatum.AddDays(rechnung.ZahlungszielTage).ToString("dd.MM.yyyy", De)}."));
        // The bank line appears only when an IBAN is set; the BIC is added only when it is
        // present.
        if (!string.IsNullOrWhiteSpace(f.Iban))
            zahlung.Inlines.Add(new Run($"\nBankverbindung: {f.Bank} · IBAN {f.Iban}" + (string.IsNullOrWhiteSpace(f.Bic) ? "" : $" · BIC {f.Bic}")));
        doc.Blocks.Add(zahlung);

        if (Design.FussZeigen)
            doc.Blocks.Add(Fuss(f));
        return doc;
    }

    /// <summary>Das Briefkopf-Bild: als ganze Seite (Modus Seite) oder oben über die Breite (Modus Kopf).</summary>
    private Brush? Briefkopf()
    {
        // With no design image, or no image data, the page has no background.
        if (!Design.Vorhanden || DesignRepository.BildDaten(Design.BildDatei) is not { } daten) return null;
        var bild = new BitmapImage();
        bild.BeginInit();
        // OnLoad reads the whole stream during EndInit. Freeze then makes the image unchangeable,
        // so it can be shared.
        bild.CacheOption = BitmapCacheOption.OnLoad;
        bild.StreamSource = new MemoryStream(daten);
        bild.EndInit();
        bild.Freeze();
        // In "Kopf" mode the image is scaled evenly and sits at the top. In every other mode it is
        // stretched over the whole page, ignoring its aspect ratio.
        return Design.Modus == "Kopf"
            ? new ImageBrush(bild) { Stretch = Stretch.Uniform, AlignmentY = AlignmentY.Top }
            : new ImageBrush(bild) { Stretch = Stretch.Fill };
    }

    private static Table Positionen(Rechnung rechnung)
    {
        var tabelle = new Table { CellSpacing = 0 };
        // The six star widths add up to 9.1, so the description column gets 4 / 9.1 ≈ 44 % of the
        // width.
        foreach (var breite in new[] { 0.5, 4.0, 1.1, 1.3, 0.8, 1.4 })
            tabelle.Columns.Add(new TableColumn { Width = new GridLength(breite, GridUnitType.Star) });
        var gruppe = new TableRowGroup();
        tabelle.RowGroups.Add(gruppe);
        gruppe.Rows.Add(Reihe(true, "Pos.", "Bezeichnung", "Menge", "Einzelpreis", "Rabatt", "Gesamt"));

        int nr = 1;
        // Positions are grouped by service day in ascending date order. The number nr runs on
        // across days: three positions on day one and two on day two are numbered 1–5.
        foreach (var tag in rechnung.Positionen.GroupBy(p => p.Leistungstag.Date).OrderBy(g => g.Key))
        {
            var kopf = new TableRow();
            // The day heading spans all six columns and shows the German weekday, for example
            // "Montag, 03.03.2025".
            kopf.Cells.Add(new TableCell(new Paragraph(new Run(tag.Key.ToString("dddd, dd.MM.yyyy", De)))
                { FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 2) }) { ColumnSpan = 6 });
            gruppe.Rows.Add(kopf);
            foreach (var p in tag)
                gruppe.Rows.Add(Reihe(false, (nr++).ToString(De),
                    p.Bezeichnung + (string.IsNullOrWhiteSpace(p.Beschreibung) ? "" : "\n" + p.Beschreibung),
                    $"{p.Menge.ToString("0.##", De)} {p.Einheit}", p.Einzelpreis.ToString("N2", De),
                    p.RabattProzent == 0 ? "" : p.RabattProzent.ToString("0.##", De) + " %",
                    p.GesamtNetto.ToString("N2", De)));
        }
        return tabelle;
    }

    private static TableRow Reihe(bool kopf, params string[] werte)
    {
        var reihe = new TableRow();
        for (int i = 0; i < werte.Length; i++)
            reihe.Cells.Add(new TableCell(new Paragraph(new Run(werte[i]))
            {
                TextAlignment = i >= 2 ? TextAlignment.Right : TextAlignment.Left,
                FontWeight = kopf ? FontWeights.SemiBold : FontWeights.Normal,
                Margin = new Thickness(2, 2, 2, 2)
            })
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 0, kopf ? 1 : 0.5)
            });
        return reihe;
    }

    /// <summary>
    /// Two columns at 4 : 1.4, text right-aligned next to the amount. The subtotal and surcharge
    /// rows appear only when there is at least one surcharge, followed by the net total, one row
    /// per tax rate and the gross total.
    /// </summary>
    private static Table Summen(Summen s)
    {
        var tabelle = new Table { CellSpacing = 0, Margin = new Thickness(0, 12, 0, 0) };
        tabelle.Columns.Add(new TableColumn { Width = new GridLength(4, GridUnitType.Star) });
        tabelle.Columns.Add(new TableColumn { Width = new GridLength(1.4, GridUnitType.Star) });
        var gruppe = new TableRowGroup();
        tabelle.RowGroups.Add(gruppe);
        void Zeile(string text, decimal betrag, bool fett = false)
        {
            var reihe = new TableRow { FontWeight = fett ? FontWeights.SemiBold : FontWeights.Normal };
            reihe.Cells.Add(new TableCell(new Paragraph(new Run(text)) { TextAlignment = TextAlignment.Right, Margin = new Thickness(2) }));
            reihe.Cells.Add(new TableCell(new Paragraph(new Run(betrag.ToString("N2", De) + " €")) { TextAlignment = TextAlignment.Right, Margin = new Thickness(2) }));
            gruppe.Rows.Add(reihe);
        }
        if (s.Zuschlaege.Count > 0)
        {
            Zeile("Zwischensumme netto", s.ZwischensummeNetto);
            foreach (var z in s.Zuschlaege)
                Zeile($"{z.Zuschlag.Bezeichnung} {z.Zuschlag.Prozent.ToString("0.##", De)} % auf {z.Basis.ToString("N2", De)} €", z.Betrag);
        }
        Zeile("Netto gesamt", s.NettoGesamt, true);
        foreach (var st in s.Steuern)
            Zeile($"Umsatzsteuer {st.Satz.ToString("0.##", De)} % auf {st.Netto.ToString("N2", De)} €", st.Steuer);
        Zeile("Gesamtbetrag brutto", s.BruttoGesamt, true);
        return tabelle;
    }

    /// <summary>
    /// Builds the footer as one table row of three cells: address, contact and tax numbers, bank.
    /// Blank entries are dropped from each cell.
    /// </summary>
    private static Table Fuss(Firma f)
    {
        var tabelle = new Table { CellSpacing = 0, FontSize = 9, Foreground = Brushes.DimGray, Margin = new Thickness(0, 28, 0, 0) };
        string[] spalten =
        [
            string.Join("\n", new[] { f.Firmenname, f.Inhaber, f.Strasse, $"{f.Plz} {f.Ort}".Trim() }.Where(t => !string.IsNullOrWhiteSpace(t))),
            string.Join("\n", new[] { f.Telefon.Length > 0 ? "Tel. " + f.Telefon : "", f.Email,
                f.Steuernummer.Length > 0 ? "St.-Nr. " + f.Steuernummer : "", f.UstIdNr.Length > 0 ? "USt-IdNr. " + f.UstIdNr : "" }
                .Where(t => t.Length > 0)),
            string.Join("\n", new[] { f.Bank, f.Iban.Length > 0 ? "IBAN " + f.Iban : "", f.Bic.Length > 0 ? "BIC " + f.Bic : "" }
                .Where(t => !string.IsNullOrWhiteSpace(t)))
        ];
        var reihe = new TableRow();
        foreach (var text in spalten)
        {
            // Columns are added without a width, so the three cells share the width equally.
            tabelle.Columns.Add(new TableColumn());
            reihe.Cells.Add(new TableCell(new Paragraph(new Run(text))) { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0.5, 0, 0) });
        }
        tabelle.RowGroups.Add(new TableRowGroup { Rows = { reihe } });
        return tabelle;
    }
}
