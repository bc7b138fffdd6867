/*
 * Shows received e-invoices in two panes: a read-only grid of rows from EingangRepository on the
 * left, and on the right a detail panel that is rebuilt from scratch for the selected row. Laden
 * replaces the shared zeilen list, rebinds the grid, updates the summary text, and then selects
 * and shows a row by id. Import_Click and BezahltUmschalten both end by calling Laden, so the grid
 * reflects their changes. Repository failures of type ServerFehler are reported in message boxes
 * or inline in the detail panel and are not passed on.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;
using static Rechenprogramm.Views.TextSeite;

namespace Rechenprogramm.Views;

/// <summary>
/// Die eingegangenen Rechnungen: die von Lieferanten geschickten elektronischen Rechnungen.
///
/// Prinono liest die XRechnung nur ein und zeigt das Ergebnis an. Die Datei wird unverändert
/// gespeichert, denn eine Rechnung muss 8 Jahre lang aufbewahrt werden.
/// </summary>
public class EingangView : UserControl
{
    /// <summary>
    /// Looks up a brush by resource key in the application resources. FindResource throws when the
    /// key is missing, and the field initialisers below call this, so a missing key breaks
    /// construction.
    /// </summary>
    private static Brush Farbe(string name) => (Brush)Application.Current.FindResource(name);

    /// <summary>
    /// Kept as a field because Laden rebinds its ItemsSource and sets its selection later.
    /// </summary>
    private readonly DataGrid liste = new();
    /// <summary>
    /// Anzeigen clears and refills the children of this panel on every call.
    /// </summary>
    private readonly StackPanel detail = new() { Margin = new Thickness(24, 20, 24, 24) };
    /// <summary>
    /// Summary text beside the header buttons; only Laden writes it.
    /// </summary>
    private readonly TextBlock info = new()
    {
        Foreground = Farbe("TextLeise"), VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(14, 0, 0, 0)
    };

    /// <summary>
    /// Replaced as a whole by Laden. Its count decides which empty-state text Anzeigen shows and
    /// whether Loaded starts a load.
    /// </summary>
    private List<EingangZeile> zeilen = [];

    public EingangView()
    {
        // Row 0 holds the header bar at its natural height and row 1 takes the rest. Inside row 1,
        // columns of 5*, 14 px and 6* give the list 5/11 and the detail pane 6/11 of the width
        // left after the 14 px gap.
        Content = new Grid
        {
            Background = Farbe("Hintergrund"),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            },
            Children =
            {
                // ---- Kopf ----
                new DockPanel
                {
                    Margin = new Thickness(24, 18, 24, 12),
                    Children =
                    {
                        new Button
                        {
                            // The refresh button next to this one calls Laden(null), which reloads
                            // and leaves no row selected.
                            Content = "E-Rechnung importieren …",
                            Style = (Style)Application.Current.FindResource("PrimaerKnopf")
                        }.Also(b => b.Click += Import_Click),
                        new Button { Content = "Aktualisieren", Margin = new Thickness(8, 0, 0, 0) }
                            .Also(b => b.Click += (_, _) => Laden(null)),
                        info
                    }
                }.ForRow(0),

                // ---- Inhalt ----
                new Grid
                {
                    Margin = new Thickness(24, 0, 24, 24),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(14) },
                        new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
                    },
                    Children =
                    {
                        liste.Also(l =>
                        {
                            // Columns are declared explicitly below, so properties of EingangZeile
                            // that are not listed never appear.
                            l.AutoGenerateColumns = false;
                            l.IsReadOnly = true;
                            // Single selection matters because SelectionChanged passes only
                            // SelectedItem to Anzeigen.
                            l.SelectionMode = DataGridSelectionMode.Single;
                            l.HeadersVisibility = DataGridHeadersVisibility.Column;
                            l.CanUserAddRows = false;
                            l.CanUserResizeRows = false;
                            l.Columns.Add(Spalte("Lieferant", "Lieferant",
                                new DataGridLength(1, DataGridLengthUnitType.Star)));
                            l.Columns.Add(Spalte("Nummer", "Rechnungsnummer", new DataGridLength(110)));
                            l.Columns.Add(Spalte("Datum", "Rechnungsdatum", new DataGridLength(90), "dd.MM.yyyy"));
                            // N2 shows the gross amount with two decimals and group separators,
                            // and rechts right-aligns it so the amounts line up.
                            l.Columns.Add(Spalte("Brutto", "Brutto", new DataGridLength(95), "N2", rechts: true));
                            l.Columns.Add(Spalte("Status", "StatusText", new DataGridLength(85)));
                            // The cast yields null when nothing is selected, and Anzeigen then
                            // shows the empty-state text.
                            l.SelectionChanged += (_, _) =>
                                Anzeigen(liste.SelectedItem as EingangZeile);
                        }).ForColumn(0),

                        new Border
                        {
                            Background = Farbe("Flaeche"), BorderBrush = Farbe("Rand"),
                            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12),
                            Child = new ScrollViewer
                            {
                                VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = detail
                            }
                        }.ForColumn(2)
                    }
                }.ForRow(1)
            }
        };

        Loaded += (_, _) =>
        {
            // The check runs on every Loaded, which fires each time the control is attached to the
            // visual tree. While the list is empty, whether after a failed load or one that
            // returned no rows, each Loaded starts another load.
            if (zeilen.Count == 0) Laden(null);
        };
    }

    /// <summary>
    /// Builds a text column bound to a property path of the row type. format becomes the binding's
    /// StringFormat, and rechts right-aligns the cell text through an element style.
    /// </summary>
    private static DataGridTextColumn Spalte(string kopf, string pfad, DataGridLength breite,
        string? format = null, bool rechts = false)
    {
        Binding bind = new(pfad);
        if (format != null) bind.StringFormat = format;
        DataGridTextColumn column = new() { Header = kopf, Binding = bind, Width = breite };
        if (rechts)
            column.ElementStyle = new Style(typeof(TextBlock))
            {
                Setters = { new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right) }
            };
        return column;
    }

    /// <summary>
    /// auswahl is the id of the row to select after reloading. A null id, or an id no longer in the
    /// list, leaves nothing selected and shows the empty state.
    /// </summary>
    private void Laden(int? auswahl)
    {
        try
        {
            zeilen = EingangRepository.Alle();
        }
        catch (ServerFehler e)
        {
            // Returning early leaves the previous zeilen, grid binding and detail pane as they
            // were.
            MessageBox.Show(e.Message, "Eingang");
            return;
        }

        liste.ItemsSource = zeilen;
        // A row counts as unpaid when BezahltAm is null. For example, 5 rows with two payment
        // dates give "5 Rechnungen, davon 3 nicht bezahlt". An empty list leaves the text blank.
        int offen = zeilen.Count(z => z.BezahltAm == null);
        info.Text = zeilen.Count == 0 ? "" : $"{zeilen.Count} Rechnungen, davon {offen} nicht bezahlt";

        // The pattern unwraps the nullable id. A null auswahl skips the search entirely.
        EingangZeile? zuAnzeigen = auswahl is { } id
            ? zeilen.FirstOrDefault(z => z.Id == id) : null;
        liste.SelectedItem = zuAnzeigen;
        Anzeigen(zuAnzeigen);
    }

    /// <summary>
    /// Imports every selected file on its own, so a failing file is listed at the end and does not
    /// stop the others.
    /// </summary>
    private void Import_Click(object sender, RoutedEventArgs e)
    {
        OpenFileDialog dialog = new()
        {
            Title = "E-Rechnung auswählen",
            Filter = "E-Rechnung (*.xml)|*.xml|Alle Dateien (*.*)|*.*",
            Multiselect = true
        };
        // ShowDialog returns a nullable bool. Cancel or closing gives something other than true
        // and leaves everything untouched.
        if (dialog.ShowDialog() != true) return;

        int importiert = 0;
        List<string> uebersprungen = [];
        try
        {
            // The wait cursor applies to the whole application. The finally block resets it even
            // if an exception outside the three caught types escapes the loop.
            Mouse.OverrideCursor = Cursors.Wait;
            foreach (string file in dialog.FileNames)
            {
                string name = Path.GetFileName(file);
                // PDFs are rejected by extension before reading. Any other file, including those
                // allowed by the "Alle Dateien" filter, is passed on to the repository.
                if (file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    uebersprungen.Add(name + ": PDF-Dateien (ZUGFeRD) können noch nicht importiert werden. Bitte die XML-Datei (XRechnung) verwenden.");
                    continue;
                }
                try
                {
                    // Only the bare file name and the complete file contents, read into memory,
                    // are handed over.
                    EingangRepository.Importieren(name, File.ReadAllBytes(file));
                    importiert++;
                }
                catch (Exception exc) when (exc is ServerFehler or IOException or UnauthorizedAccessException)
                {
                    // Per-file errors are collected with the file name so the summary can list
                    // them one per bullet.
                    uebersprungen.Add(name + ": " + exc.Message);
                }
            }
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        // Reloads even when nothing was imported, which also clears the selection.
        Laden(null);
        // For example, 2 imports and one skipped PDF produce the count sentence followed by "Nicht
        // importiert:" and one bullet line.
        string meldung = importiert > 0
            ? $"{importiert} E-Rechnung(en) importiert und unverändert gespeichert." : "Es wurde nichts importiert.";
        if (uebersprungen.Count > 0)
            meldung += "\n\nNicht importiert:\n• " + string.Join("\n• ", uebersprungen);
        MessageBox.Show(meldung, "Eingang");
    }

    /// <summary>
    /// Formats with N2 in the current culture. "EUR" or an empty currency code is shown as €, and
    /// any other code as given; under a German culture, 1234.5 in EUR gives "1.234,50 €".
    /// </summary>
    private static string Betrag(decimal wert, string waehrung) =>
        wert.ToString("N2") + " " + (waehrung is "EUR" or "" ? "€" : waehrung);

    /// <summary>
    /// Null gives an empty cell. Otherwise trailing zeros are dropped, so 19.00 gives "19 %" and
    /// 7.50 gives "7.5 %", with the decimal sign of the current culture.
    /// </summary>
    private static string Prozent(decimal? satz) => satz != null ? satz.Value.ToString("0.##") + " %" : "";

    /// <summary>
    /// Every text wraps, takes its colour from a resource key and has no margin unless rand is
    /// given.
    /// </summary>
    private static TextBlock Text(string text, double groesse = 13, bool fett = false,
        string farbe = "Text", Thickness? rand = null) => new()
        {
            Text = text, FontSize = groesse,
            FontWeight = fett ? FontWeights.SemiBold : FontWeights.Normal,
            Foreground = Farbe(farbe), TextWrapping = TextWrapping.Wrap, Margin = rand ?? new Thickness(0)
        };

    /// <summary>
    /// Builds a label-value line with a fixed 170 px label column, so the values of consecutive
    /// lines align.
    /// </summary>
    private static Grid Zeile(string bezeichnung, string wert) => new()
    {
        Margin = new Thickness(0, 2, 0, 2),
        ColumnDefinitions =
        {
            new ColumnDefinition { Width = new GridLength(170) },
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
        },
        Children =
        {
            Text(bezeichnung, farbe: "TextLeise"),
            Text(wert).ForColumn(1)
        }
    };

    private static void ZeileWennDa(Panel ziel, string bezeichnung, string? wert)
    {
        // Null, empty or whitespace values add nothing, so optional fields never produce blank
        // lines.
        if (!string.IsNullOrWhiteSpace(wert)) ziel.Children.Add(Zeile(bezeichnung, wert));
    }

    private static TextBlock Kapitel(string text) =>
        Text(text, groesse: 15, fett: true, farbe: "Akzent", rand: new Thickness(0, 20, 0, 6));

    /// <summary>
    /// Joins street, "postcode place" and country with commas, leaving out empty parts and the
    /// country "DE". For example, "Musterweg 1", "12345", "Musterstadt", "DE" gives "Musterweg 1,
    /// 12345 Musterstadt". The fields must not be null because Length is read.
    /// </summary>
    private static string Adresse(EingangPartei p)
    {
        List<string> teile = [];
        if (p.Strasse.Length > 0) teile.Add(p.Strasse);
        string ortZeile = (p.Plz + " " + p.Ort).Trim();
        if (ortZeile.Length > 0) teile.Add(ortZeile);
        if (p.Land.Length > 0 && p.Land != "DE") teile.Add(p.Land);
        return string.Join(", ", teile);
    }

    private void Anzeigen(EingangZeile? z)
    {
        // Clearing first means every path, including the error return, starts from an empty pane.
        detail.Children.Clear();
        if (z == null)
        {
            detail.Children.Add(Text(zeilen.Count == 0
                ? "Noch keine E-Rechnungen vorhanden.\n\nKlicke oben auf „E-Rechnung importieren …“ und wähle die XML-Datei (XRechnung) aus, die du von einem Lieferanten bekommen hast."
                : "Wähle links eine Rechnung aus.", farbe: "TextLeise"));
            detail.Children.Add(Hinweis());
            return;
        }

        EingangDetail d;
        try
        {
            // The full detail is fetched again on each selection change and is not cached. A
            // failure is shown inline in the "Fehler" colour.
            d = EingangRepository.Detail(z.Id);
        }
        catch (ServerFehler e)
        {
            detail.Children.Add(Text(e.Message, farbe: "Fehler"));
            return;
        }
        string waehrung = d.Waehrung;

        detail.Children.Add(Text(d.Lieferant.Name, groesse: 20, fett: true));
        detail.Children.Add(Text($"{d.Art} {d.Nummer} vom {d.Datum:dd.MM.yyyy}",
            farbe: "TextLeise", rand: new Thickness(0, 2, 0, 8)));

        // ---- Ablage: Original speichern und als bezahlt vormerken ----
        StackPanel aktionen = new()
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 4),
            Children =
            {
                new Button { Content = "Original speichern …" }
                    .Also(b => b.Click += (_, _) => OriginalSpeichern(z)),
                new Button { Content = z.BezahltAm != null ? "Bezahlt zurücknehmen" : "Als bezahlt markieren",
                    Margin = new Thickness(8, 0, 0, 0) }
                    .Also(b => b.Click += (_, _) => BezahltUmschalten(z))
            }
        };
        // Both buttons capture this row. The paid button's label reflects BezahltAm when the pane
        // was built, and it stays current because BezahltUmschalten reloads and rebuilds the pane.
        detail.Children.Add(aktionen);

        // ---- Wer zahlt wann wie viel ----
        detail.Children.Add(Kapitel("Zahlung"));
        StackPanel zahlung = new()
        {
            Children =
            {
                Zeile("Status", z.BezahltAm != null ? $"Bezahlt am {z.BezahltAm:dd.MM.yyyy}" : z.StatusText),
                Zeile("Zu zahlen", Betrag(d.Zahlbetrag, waehrung))
            }
        };
        // The due date line appears only when the file supplies one.
        if (d.Faelligkeit != null) zahlung.Children.Add(Zeile("Fällig am", d.Faelligkeit.Value.ToString("dd.MM.yyyy")));
        ZeileWennDa(zahlung, "Zahlungsbedingungen", d.Zahlungsbedingungen);
        ZeileWennDa(zahlung, "IBAN", d.Iban);
        ZeileWennDa(zahlung, "BIC", d.Bic);
        ZeileWennDa(zahlung, "Verwendungszweck", d.Zahlungsreferenz);
        ZeileWennDa(zahlung, "Ihre Referenz", d.Kaeuferreferenz);
        detail.Children.Add(zahlung);

        // ---- Lieferant ----
        detail.Children.Add(Kapitel("Rechnungssteller"));
        StackPanel lieferant = new();
        lieferant.Children.Add(Zeile("Name", d.Lieferant.Name));
        ZeileWennDa(lieferant, "Anschrift", Adresse(d.Lieferant));
        ZeileWennDa(lieferant, "USt-IdNr.", d.Lieferant.UstIdNr);
        ZeileWennDa(lieferant, "Steuernummer", d.Lieferant.Steuernummer);
        ZeileWennDa(lieferant, "E-Mail", d.Lieferant.Email);
        ZeileWennDa(lieferant, "Telefon", d.Lieferant.Telefon);
        detail.Children.Add(lieferant);

        // The recipient section is added only when the file names a recipient.
        if (d.Empfaenger.Name.Length > 0)
        {
            detail.Children.Add(Kapitel("Rechnungsempfänger laut Datei"));
            StackPanel empfaenger = new();
            empfaenger.Children.Add(Zeile("Name", d.Empfaenger.Name));
            ZeileWennDa(empfaenger, "Anschrift", Adresse(d.Empfaenger));
            ZeileWennDa(empfaenger, "USt-IdNr.", d.Empfaenger.UstIdNr);
            detail.Children.Add(empfaenger);
        }

        // ---- Positionen und Summen ----
        detail.Children.Add(Kapitel("Positionen"));
        detail.Children.Add(Positionen(d));

        detail.Children.Add(Kapitel("Summen"));
        StackPanel summen = new();
        summen.Children.Add(Zeile("Netto", Betrag(d.Netto, waehrung)));
        // One line per tax breakdown, labelled with rate and category, giving the tax amount and
        // the net base it applies to.
        foreach (EingangSteuer st in d.Steuern)
            summen.Children.Add(Zeile($"Umsatzsteuer {st.Satz:0.##} % ({st.Kategorie})",
                Betrag(st.Steuer, waehrung) + " auf " + Betrag(st.Netto, waehrung)));
        // Falls back to a single total tax line only when there is no breakdown. A total of zero
        // with no breakdown shows no tax line at all.
        if (d.Steuern.Count == 0 && d.Steuer != 0)
            summen.Children.Add(Zeile("Umsatzsteuer", Betrag(d.Steuer, waehrung)));
        summen.Children.Add(Zeile("Brutto", Betrag(d.Brutto, waehrung)));
        detail.Children.Add(summen);

        if (d.Hinweise.Count > 0)
        {
            detail.Children.Add(Kapitel("Hinweise des Rechnungsstellers"));
            foreach (string hinweis in d.Hinweise)
                detail.Children.Add(Text(hinweis, rand: new Thickness(0, 0, 0, 4)));
        }

        // Damit man weiß, welche Datei dahintersteht.
        detail.Children.Add(Kapitel("Ablage"));
        StackPanel ablage = new();
        ablage.Children.Add(Zeile("Format", d.Format));
        ZeileWennDa(ablage, "Datei", z.Dateiname);
        // ToLocalTime leaves a value of kind Local unchanged and treats an Unspecified value as
        // UTC.
        ablage.Children.Add(Zeile("Importiert", $"{z.EingegangenAm.ToLocalTime():dd.MM.yyyy HH:mm} von {z.ImportiertVon}"));
        detail.Children.Add(ablage);
        detail.Children.Add(Hinweis());
    }

    /// <summary>
    /// The same notice closes both the empty state and the full detail view.
    /// </summary>
    private static Border Hinweis() => TextSeite.Hinweis(
        "Die Datei wird unverändert gespeichert und kann nicht gelöscht werden, denn Rechnungen müssen 8 Jahre aufbewahrt werden. Prinono liest die Rechnung nur ein und zeigt sie an. Eine amtliche Prüfung der Datei findet nicht statt.");

    /// <summary>Die Positionstabelle der Rechnung.</summary>
    private static FrameworkElement Positionen(EingangDetail d)
    {
        Grid tabelle = new();
        // A negative width marks the star column, so Bezeichnung takes the remaining width and the
        // other five columns keep fixed pixel widths.
        double[] breite = [34, -1, 80, 90, 55, 100];
        foreach (double b in breite)
            tabelle.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = b < 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(b)
            });

        string[] kopf = ["Pos.", "Bezeichnung", "Menge", "Einzelpreis", "USt", "Netto"];
        tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int i = 0; i < kopf.Length; i++)
        {
            TextBlock k = Text(kopf[i], groesse: 12, fett: true, farbe: "TextLeise",
                rand: new Thickness(4, 0, 4, 6));
            // Columns from Menge onward are right-aligned, matching the value cells below.
            if (i >= 2) k.TextAlignment = TextAlignment.Right;
            k.ForRow(0).ForColumn(i).AddTo(tabelle);
        }

        // Position rows start at 1 because row 0 holds the header.
        int zeile = 1;
        foreach (EingangPosition p in d.Positionen)
        {
            tabelle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The description goes on a second line under the name. Trim removes the trailing
            // space when there is no unit, so 2.50 with "h" gives "2.5 h" and 3 with no unit gives
            // "3".
            string[] werte =
            [
                p.Nr, p.Bezeichnung + (p.Beschreibung.Length > 0 ? "\n" + p.Beschreibung : ""),
                $"{p.Menge:0.##} {p.Einheit}".Trim(), p.Einzelpreis.ToString("N2"),
                Prozent(p.Steuersatz), p.GesamtNetto.ToString("N2")
            ];
            for (int i = 0; i < werte.Length; i++)
            {
                TextBlock cell = Text(werte[i], rand: new Thickness(4, 5, 4, 5));
                if (i >= 2) cell.TextAlignment = TextAlignment.Right;
                cell.ForRow(zeile).ForColumn(i).AddTo(tabelle);
            }
            // The border draws a line across all six columns at the top of each position row. It
            // has no background, so the cells beneath it stay visible.
            Border trenner = new() { BorderBrush = Farbe("Rand"), BorderThickness = new Thickness(0, 1, 0, 0) };
            Grid.SetRow(trenner, zeile);
            Grid.SetColumnSpan(trenner, kopf.Length);
            tabelle.Children.Add(trenner);
            zeile++;
        }

        // The table is built even without positions, but in that case only the notice text is
        // returned.
        return d.Positionen.Count == 0
            ? Text("Die Datei enthält keine Positionen.", farbe: "TextLeise")
            : tabelle;
    }

    private void OriginalSpeichern(EingangZeile z)
    {
        // Suggests the stored file name, or otherwise one built from the invoice number. Invalid
        // file name characters become '_', so "RE/17" gives "Eingang_RE_17.xml".
        string rohname = string.IsNullOrWhiteSpace(z.Dateiname)
            ? "Eingang_" + z.Rechnungsnummer + ".xml" : z.Dateiname;
        foreach (char c in Path.GetInvalidFileNameChars()) rohname = rohname.Replace(c, '_');
        // Ensures the suggestion ends in .xml, matching the dialog's only filter.
        if (!rohname.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) rohname += ".xml";

        SaveFileDialog dialog = new() { Title = "Original speichern", Filter = "XML (*.xml)|*.xml", FileName = rohname };
        // The original is fetched only after a target is chosen, so cancelling costs no repository
        // call.
        if (dialog.ShowDialog() != true) return;
        try
        {
            byte[] daten = EingangRepository.Original(z.Id);
            // A null or empty result is treated as an error so no empty file gets written.
            if (daten == null || daten.Length == 0) throw new ServerFehler("Der Server hat keine Datei geliefert.");
            File.WriteAllBytes(dialog.FileName, daten);
            MessageBox.Show("Das Original wurde gespeichert:\n" + dialog.FileName, "Eingang");
        }
        catch (Exception e) when (e is ServerFehler or IOException or UnauthorizedAccessException)
        {
            MessageBox.Show("Das Original konnte nicht gespeichert werden:\n" + e.Message, "Eingang");
        }
    }

    private void BezahltUmschalten(EingangZeile z)
    {
        // Toggles the paid state: an unpaid row becomes paid as of today, and a paid row has its
        // date cleared.
        bool jetztBezahlt = z.BezahltAm == null;
        // Any answer other than Yes, including closing the box, aborts without a change.
        if (MessageBox.Show(jetztBezahlt
            ? $"Rechnung {z.Rechnungsnummer} von {z.Lieferant} über {Betrag(z.Zahlbetrag, z.Waehrung)} als heute bezahlt markieren?"
            : $"Den Bezahlt-Vermerk von Rechnung {z.Rechnungsnummer} wieder entfernen?",
            "Eingang", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        try
        {
            EingangRepository.BezahltSetzen(z.Id, jetztBezahlt ? DateTime.Today : null);
            // Reloading with this id selects the same row again, which rebuilds the detail pane
            // with the new status and button label. After a ServerFehler nothing is reloaded.
            Laden(z.Id);
        }
        catch (ServerFehler e)
        {
            MessageBox.Show(e.Message, "Eingang");
        }
    }
}
