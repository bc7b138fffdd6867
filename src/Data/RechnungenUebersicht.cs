/*
 * Builds the invoice list rows: each row pairs a Rechnung with its computed Summen and, for a
 * cancellation invoice, the number of the invoice it cancels; the displayed columns are read-only
 * views of those two.
 */
using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>Eine Zeile der Rechnungsliste mit den fertigen Summen.</summary>
public class RechnungZeile
{
    public required Rechnung Rechnung { get; init; }
    public required Summen Summen { get; init; }
    public string? StornoZuNummer { get; init; }

    public int Id => Rechnung.Id;
    public string Nummer => Rechnung.Rechnungsnummer ?? "";
    public string Empfaenger => Rechnung.EmpfaengerName;
    public decimal Brutto => Summen.BruttoGesamt;
    public string Status => Rechnung.Status;
    public bool IstBezahlt => Rechnung.BezahltAm != null;
    public DateTime Datum => Rechnung.Rechnungsdatum;

    public string StatusText => Rechnung.Status switch
    {
        "Entwurf" => "Entwurf",
        "Storniert" => "Rechnung (storniert)",
        "Storno" => "Stornorechnung",
        _ => "Rechnung"
    };
}

public static class RechnungenUebersicht
{
    /// <summary>Die Rechnungen (oder nur die Stornorechnungen), neueste zuerst.</summary>
    public static List<RechnungZeile> Alle(bool istStorno = false)
    {
        var alle = RechnungenRepository.Alle();
        // The Id-to-number map spans all invoices, including those filtered out below, so a Storno
        // row finds its original's number; an unknown Id yields null.
        var nummern = alle.ToDictionary(r => r.Id, r => r.Rechnungsnummer);
        // istStorno true keeps only Status "Storno", false keeps every other status; on equal
        // dates the higher Id comes first.
        return alle.Where(r => (r.Status == "Storno") == istStorno)
            .OrderByDescending(r => r.Rechnungsdatum).ThenByDescending(r => r.Id)
            .Select(r => new RechnungZeile
            {
                Rechnung = r,
                Summen = Berechnung.Berechne(r),
                StornoZuNummer = r.StornoZuId is int id ? nummern.GetValueOrDefault(id) : null
            }).ToList();
    }
}
