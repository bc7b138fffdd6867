using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>
/// Die Rechnungen auf der Plattform und ihre Regeln: nur Entwürfe werden gespeichert, gelöscht
/// oder finalisiert; Nummern R-{Jahr}-{NNNN} lückenlos je Jahr, vergeben beim Finalisieren und
/// jeder Stornorechnung; bezahlt nur bei Final, Storniert oder Storno.
/// </summary>
public static class RechnungenRepository
{
    private const string Tabelle = "rechnungen";

    public static List<Rechnung> Alle() => Datenbank.Alle<Rechnung>(Tabelle);

    public static Rechnung? Laden(int id) => Datenbank.Eine<Rechnung>(Tabelle, id);

    /// <summary>Wirft, wenn die Rechnung (so wie sie auf der Plattform steht) kein Entwurf ist.</summary>
    private static void NurEntwurf(Rechnung rechnung, string was)
    {
        // For a stored invoice the stored status decides, so a copy edited in memory cannot pass
        // as a draft. A new invoice (Id 0) has nothing stored yet, so its own status counts. Both
        // must be "Entwurf".
        var status = rechnung.Id == 0 ? rechnung.Status : Datenbank.Eine<Rechnung>(Tabelle, rechnung.Id).Status;
        if (status != "Entwurf" || rechnung.Status != "Entwurf")
            throw new InvalidOperationException(
                $"Nur Entwürfe können {was} werden. Finalisierte Rechnungen werden storniert.");
    }

    public static void Speichern(Rechnung rechnung)
    {
        NurEntwurf(rechnung, "geändert");
        rechnung.Id = Datenbank.Speichern(Tabelle, rechnung.Id, rechnung);
    }

    public static void Loeschen(int id)
    {
        NurEntwurf(Datenbank.Eine<Rechnung>(Tabelle, id), "gelöscht");
        Datenbank.Loeschen(Tabelle, id);
    }

    public static void BezahltSetzen(int id, DateTime? bezahltAm)
    {
        var rechnung = Datenbank.Eine<Rechnung>(Tabelle, id);
        if (rechnung.Status == "Entwurf")
            throw new InvalidOperationException("Entwürfe müssen zuerst finalisiert werden.");
        // Only the date part is kept. Null removes the paid mark again.
        rechnung.BezahltAm = bezahltAm?.Date;
        Datenbank.Ersetzen(Tabelle, id, rechnung);
    }

    /// <summary>Die Nummer, die die nächste finalisierte Rechnung oder Stornorechnung des Jahres bekommt.</summary>
    public static string NaechsteNummer(int jahr)
    {
        var praefix = $"R-{jahr}-";
        // A suffix that is not an integer counts as 0 and never raises the maximum. With no number
        // in the year the result is the number ending 0001.
        var hoechste = Alle()
            .Select(r => r.Rechnungsnummer)
            .Where(n => n != null && n.StartsWith(praefix))
            .Select(n => int.TryParse(n![praefix.Length..], out var i) ? i : 0)
            .DefaultIfEmpty(0).Max();
        // For example, a highest suffix of 7 gives "-0008". The format "0000" only pads, so 9999
        // is followed by "10000".
        return $"{praefix}{hoechste + 1:0000}";
    }

    /// <summary>Das Rechnungsdatum der spätesten finalisierten Rechnung des Jahres, sonst null.</summary>
    public static DateTime? LetztesFinalDatum(int jahr) =>
        Alle().Where(r => r.Status != "Entwurf" && r.Rechnungsdatum.Year == jahr)
            .Select(r => (DateTime?)r.Rechnungsdatum.Date).Max();

    /// <summary>Vergibt die Nummer und friert Firmendaten und Design in die Rechnung ein.</summary>
    public static void Finalisieren(Rechnung rechnung, Firma firma)
    {
        NurEntwurf(rechnung, "finalisiert");
        // These are the draft values, kept so the catch block can restore them if saving fails.
        var entwurf = (rechnung.Rechnungsnummer, rechnung.FinalisiertAm, rechnung.FirmaStand, rechnung.DesignStand);
        // The year comes from the invoice date, not from today.
        rechnung.Rechnungsnummer = NaechsteNummer(rechnung.Rechnungsdatum.Year);
        rechnung.Status = "Final";
        rechnung.FinalisiertAm = DateTime.Now;
        rechnung.FirmaStand = firma;
        rechnung.DesignStand = DesignRepository.Laden();
        try
        {
            rechnung.Id = Datenbank.Speichern(Tabelle, rechnung.Id, rechnung);
        }
        catch
        {
            // Nichts gesperrt: die Rechnung bleibt ein Entwurf.
            rechnung.Status = "Entwurf";
            (rechnung.Rechnungsnummer, rechnung.FinalisiertAm, rechnung.FirmaStand, rechnung.DesignStand) = entwurf;
            throw;
        }
    }

    /// <summary>
    /// Storniert eine finalisierte Rechnung: eine neue Stornorechnung mit negierten Mengen, heute
    /// datiert, mit Grund und eigener Nummer; das Original wird Storniert.
    /// </summary>
    public static Rechnung Stornieren(int id, string grund)
    {
        if (string.IsNullOrWhiteSpace(grund))
            throw new InvalidOperationException("Bitte einen Grund für das Storno angeben.");
        var original = Datenbank.Eine<Rechnung>(Tabelle, id);
        if (original.Status != "Final")
            throw new InvalidOperationException(original.Status == "Entwurf"
                ? "Entwürfe werden gelöscht, nicht storniert."
                : "Diese Rechnung ist bereits storniert.");

        // Eine eigene Kopie des Originals, aus der die Stornorechnung wird.
        var storno = Datenbank.Eine<Rechnung>(Tabelle, id);
        foreach (var p in storno.Positionen) p.Menge = -p.Menge;
        // Id 0 together with Hinzufuegen stores the storno as a new record instead of overwriting
        // the original.
        storno.Id = 0;
        storno.Status = "Storno";
        storno.Rechnungsdatum = DateTime.Today;
        // The storno is dated today, so it takes the next number of the current year.
        storno.Rechnungsnummer = NaechsteNummer(DateTime.Today.Year);
        storno.FinalisiertAm = DateTime.Now;
        storno.BezahltAm = null;
        storno.StornoZuId = original.Id;
        storno.StornoGrund = grund.Trim();
        storno.FirmaStand = FirmaRepository.Laden();
        storno.DesignStand = DesignRepository.Laden();
        // The storno is stored before the original is marked. If marking fails, the catch block
        // deletes the storno again.
        storno.Id = Datenbank.Hinzufuegen(Tabelle, storno);

        original.Status = "Storniert";
        try
        {
            Datenbank.Ersetzen(Tabelle, id, original);
        }
        catch
        {
            // Bleibt das Original final, gilt auch die Stornorechnung nicht.
            Datenbank.Loeschen(Tabelle, storno.Id);
            throw;
        }
        return storno;
    }

    /// <summary>Die Firmendaten der Rechnung: eingefroren, beim Entwurf die aktuellen.</summary>
    public static Firma FirmaDerRechnung(Rechnung rechnung) =>
        rechnung.Status == "Entwurf" ? FirmaRepository.Laden() : rechnung.FirmaStand ?? FirmaRepository.Laden();

    /// <summary>
    /// This follows the same rule as FirmaDerRechnung: a non-draft without a frozen design falls
    /// back to the current one.
    /// </summary>
    public static Rechnungsdesign DesignDerRechnung(Rechnung rechnung) =>
        rechnung.Status == "Entwurf" ? DesignRepository.Laden() : rechnung.DesignStand ?? DesignRepository.Laden();
}
