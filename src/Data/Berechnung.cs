/*
 * Computes invoice totals: the net sum of positions, each surcharge on the positions of its named
 * types, VAT grouped per rate over positions and surcharges together, and the gross total; the
 * records carry these pieces for display.
 */
using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

public record ZuschlagBetrag(Zuschlag Zuschlag, decimal Basis, decimal Betrag);
public record SteuerZeile(decimal Satz, decimal Netto, decimal Steuer);

public record Summen(
    decimal ZwischensummeNetto,
    List<ZuschlagBetrag> Zuschlaege,
    decimal NettoGesamt,
    List<SteuerZeile> Steuern,
    decimal SteuerGesamt,
    decimal BruttoGesamt);

/// <summary>Die Summen einer Rechnung: netto, Zuschläge, Umsatzsteuer je Satz und brutto.</summary>
public static class Berechnung
{
    private static decimal Cent(decimal betrag) => Math.Round(betrag, 2, MidpointRounding.AwayFromZero);

    public static Summen Berechne(Rechnung rechnung)
    {
        var positionen = rechnung.Positionen;
        var zwischensumme = positionen.Sum(p => p.GesamtNetto);

        // Ein Zuschlag gilt für die Positionen, deren Typ er nennt, zu seinem eigenen Steuersatz.
        var zuschlaege = rechnung.Zuschlaege.Select(z =>
        {
            var typen = z.Typen.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            // Only positions whose Typ exactly matches a listed type count; "Arbeitszeit; Gerät"
            // splits into two trimmed entries, and an empty Typen string gives a basis of 0.
            var basis = positionen.Where(p => typen.Contains(p.Typ)).Sum(p => p.GesamtNetto);
            // Example: a basis of 333.33 at 7.5 % is 24.999750, which rounds to 25.00.
            return new ZuschlagBetrag(z, basis, Cent(basis * z.Prozent / 100m));
        }).ToList();

        var steuern = positionen.Select(p => (p.Steuersatz, Netto: p.GesamtNetto))
            .Concat(zuschlaege.Select(z => (z.Zuschlag.Steuersatz, Netto: z.Betrag)))
            .GroupBy(x => x.Steuersatz)
            .Select(g => new SteuerZeile(g.Key, g.Sum(x => x.Netto), Cent(g.Sum(x => x.Netto) * g.Key / 100m)))
            .OrderByDescending(s => s.Satz)
            .ToList();

        var netto = zwischensumme + zuschlaege.Sum(z => z.Betrag);
        var steuer = steuern.Sum(s => s.Steuer);
        return new Summen(zwischensumme, zuschlaege, netto, steuern, steuer, netto + steuer);
    }
}
