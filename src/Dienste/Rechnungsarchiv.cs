/*
 * Writes every non-draft invoice that has a number, regular and storno alike, into a ZIP file.
 * Erstellen collects the rows and checks each invoice: invoices that pass become XRechnung XML
 * files, and failures go into a log. All rows are then written to a semicolon CSV through Liste
 * and Feld. A protocol text with the counts and the log comes last. Schreiben adds each entry, and
 * Dateiname makes invoice numbers usable as entry names.
 */
using System.IO.Compression;
using System.Text;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Dienste;

/// <summary>
/// Baut aus allen Rechnungen ein ZIP für den Steuerberater:
/// jede Rechnung als XRechnung (XML), dazu eine Rechnungsliste (CSV) und ein Protokoll.
/// </summary>
public static class Rechnungsarchiv
{
    /// <summary>
    /// Rechnungen is always Erzeugt plus Fehlend, because every listed row either yields an XML
    /// file or is counted as missing.
    /// </summary>
    public record Ergebnis(int Rechnungen, int Erzeugt, int Fehlend);

    /// <summary>
    /// German formatting gives comma decimals in the CSV, so 1234.5 is written as "1234,50".
    /// </summary>
    private static readonly System.Globalization.CultureInfo De = new("de-DE");

    public static Ergebnis Erstellen(string zielDatei)
    {
        // Sorting is by date, then by number compared ordinally, so numbers on the same day follow
        // character codes rather than numeric value.
        var zeilen = RechnungenUebersicht.Alle()
            .Concat(RechnungenUebersicht.Alle(istStorno: true))
            .Where(z => z.Status != "Entwurf" && !string.IsNullOrWhiteSpace(z.Rechnung.Rechnungsnummer))
            .OrderBy(z => z.Datum).ThenBy(z => z.Nummer, StringComparer.Ordinal)
            .ToList();
        // ToDictionary throws if two customers share an Id.
        var kunden = KundenRepository.Alle(true).ToDictionary(k => k.Id);

        var log = new StringBuilder();
        int erzeugt = 0, fehlend = 0;

        // Opening with ZipArchiveMode.Create fails on an existing file, so an old archive at the
        // target path is removed first.
        if (File.Exists(zielDatei)) File.Delete(zielDatei);
        using (var zip = ZipFile.Open(zielDatei, ZipArchiveMode.Create))
        {
            foreach (var zeile in zeilen)
            {
                var r = zeile.Rechnung;
                // A missing KundeId looks up -1, leaving k null, so an empty email and an empty
                // customer number are passed on.
                kunden.TryGetValue(r.KundeId ?? -1, out var k);
                var firma = RechnungenRepository.FirmaDerRechnung(r);
                var original = ERechnung.OriginalZu(r);
                // Any validation error skips this invoice, and its messages are logged indented
                // under its number. The invoice still appears in the CSV.
                var (fehler, _) = ERechnung.Pruefen(r, firma, k?.Email ?? "", original);
                if (fehler.Count > 0)
                {
                    fehlend++;
                    log.AppendLine($"{r.Rechnungsnummer}: keine E-Rechnung erzeugt");
                    foreach (var meldung in fehler) log.AppendLine($"   - {meldung}");
                    continue;
                }
                // Characters that are invalid in file names become underscores, so "R/2026/1"
                // turns into "R_2026_1".
                var name = Dateiname(r.Rechnungsnummer!);
                // The XML is written without a byte order mark.
                Schreiben(zip, $"XRechnung/{name}.xml",
                    new UTF8Encoding(false).GetBytes(ERechnung.Erzeugen(r, firma, k?.Email ?? "", k?.Kundennummer ?? "", original)));
                erzeugt++;
            }

            // The UTF-8 preamble lets Excel recognise the encoding so umlauts display correctly.
            Schreiben(zip, "Rechnungsliste.csv",
                [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(Liste(zeilen))]);
            // The protocol is written last because it needs the final counts and the collected
            // log.
            Schreiben(zip, "Protokoll.txt", [.. new UTF8Encoding(true).GetPreamble(), .. Encoding.UTF8.GetBytes(
                "Billd Rechnungsarchiv" + Environment.NewLine +
                $"Erstellt am {DateTime.Now:dd.MM.yyyy HH:mm}" + Environment.NewLine +
                $"{zeilen.Count} Rechnungen in der Liste, {erzeugt} E-Rechnungen erzeugt, {fehlend} nicht erzeugt." +
                Environment.NewLine + Environment.NewLine +
                "Hinweise" + Environment.NewLine +
                "- Diese Datei ist nicht verschlüsselt und enthält Kundendaten. Bitte sicher aufbewahren." + Environment.NewLine +
                "- Rechnungen und Buchungsbelege müssen 8 Jahre aufbewahrt werden. Diese Datei ersetzt kein steuerlich anerkanntes Archiv." + Environment.NewLine +
                "- Stornorechnungen sind als Gutschrift (Typ 381) mit Verweis auf die Originalrechnung enthalten." + Environment.NewLine + Environment.NewLine
                + log.ToString())]);
        }

        // The result is built after the archive is disposed, so the file is complete on return.
        return new Ergebnis(zeilen.Count, erzeugt, fehlend);
    }

    /// <summary>
    /// Builds a header and one row of 11 columns per invoice. Missing payment and finalisation
    /// dates stay empty.
    /// </summary>
    static string Liste(List<RechnungZeile> zeilen)
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(";", "Rechnungsnummer", "Art", "Datum", "Empfänger", "Netto", "Steuer", "Brutto",
            "Bezahlt am", "Finalisiert am", "Storno zu", "Grund"));
        foreach (var zeile in zeilen)
        {
            var r = zeile.Rechnung;
            sb.AppendLine(string.Join(";", Feld(r.Rechnungsnummer), Feld(zeile.StatusText),
                r.Rechnungsdatum.ToString("dd.MM.yyyy", De), Feld(r.EmpfaengerName),
                zeile.Summen.NettoGesamt.ToString("0.00", De), zeile.Summen.SteuerGesamt.ToString("0.00", De),
                zeile.Summen.BruttoGesamt.ToString("0.00", De),
                r.BezahltAm?.ToString("dd.MM.yyyy", De) ?? "",
                r.FinalisiertAm?.ToString("dd.MM.yyyy HH:mm", De) ?? "",
                Feld(zeile.StornoZuNummer), Feld(r.StornoGrund)));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Ein Feld für die CSV-Datei (Trenner Semikolon): Zeilenumbrüche werden zu Leerzeichen,
    /// ein Formelzeichen am Anfang bekommt ein Apostroph davor, damit Excel es als Text liest,
    /// und Felder mit Semikolon oder Anführungszeichen werden in Anführungszeichen gesetzt.
    /// </summary>
    private static string Feld(string? text)
    {
        var t = (text ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
        if (t.Length > 0 && "=+-@".Contains(t[0])) t = "'" + t;
        // For example, a;"b" becomes "a;""b""".
        if (t.Contains(';') || t.Contains('"')) t = "\"" + t.Replace("\"", "\"\"") + "\"";
        return t;
    }

    private static string Dateiname(string name)
    {
        foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        return name;
    }

    private static void Schreiben(ZipArchive zip, string name, byte[] daten)
    {
        // Disposing the entry stream closes the entry before the next CreateEntry, since Create
        // mode allows only one open entry at a time.
        using var eintrag = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        eintrag.Write(daten);
    }
}
