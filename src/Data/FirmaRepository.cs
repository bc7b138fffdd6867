using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>Die Firmendaten (eine Zeile, Id 1), zwischengespeichert bis zur Abmeldung.</summary>
public static class FirmaRepository
{
    private static Firma? geladen;

    public static Firma Laden() => geladen ??= Datenbank.Alle<Firma>("firma").FirstOrDefault() ?? new Firma();

    public static void Speichern(Firma firma)
    {
        firma.Id = 1;
        Datenbank.Ersetzen("firma", 1, firma);
        geladen = firma;
    }

    public static void Zuruecksetzen() => geladen = null;
}

public static class EinstellungenRepository
{
    /// <summary>Das Zahlungsziel der Firma, Vorgabe für neue Rechnungen.</summary>
    public static int ZahlungszielTage => FirmaRepository.Laden().ZahlungszielTage;
}
