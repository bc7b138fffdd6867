/*
 * Client access to received e-invoices over the platform's /api/eingang endpoints: list, upload,
 * read the parsed detail, fetch the stored original bytes and set the payment date. The records
 * mirror the JSON the platform returns. Nothing is cached here, so each call goes to the server.
 */
using System.Net.Http;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Data;

/// <summary>Eine empfangene E-Rechnung in der Liste.</summary>
public record EingangZeile(int Id, string Lieferant, string Rechnungsnummer, DateTime? Rechnungsdatum,
    decimal Brutto, decimal Zahlbetrag, string Waehrung, DateTime? BezahltAm, string StatusText,
    string Dateiname, DateTime EingegangenAm, string ImportiertVon);

public record EingangPartei(string Name, string Strasse, string Plz, string Ort, string Land, string UstIdNr,
    string Steuernummer, string Email, string Telefon);

/// <summary>
/// Steuersatz is nullable, so a line can come without a rate.
/// </summary>
public record EingangPosition(string Nr, string Bezeichnung, string Beschreibung, decimal Menge, string Einheit,
    decimal Einzelpreis, decimal? Steuersatz, decimal GesamtNetto);

public record EingangSteuer(decimal Satz, string Kategorie, decimal Steuer, decimal Netto);

/// <summary>Eine empfangene E-Rechnung, wie die Plattform sie gelesen hat.</summary>
public record EingangDetail(EingangPartei Lieferant, EingangPartei Empfaenger, string Art, string Nummer,
    DateTime? Datum, string Waehrung, decimal Zahlbetrag, DateTime? Faelligkeit, string Zahlungsbedingungen,
    string Iban, string Bic, string Zahlungsreferenz, string Kaeuferreferenz, List<EingangPosition> Positionen,
    decimal Netto, List<EingangSteuer> Steuern, decimal Steuer, decimal Brutto, List<string> Hinweise,
    string Format);

/// <summary>
/// Die von Lieferanten empfangenen E-Rechnungen (XRechnung). Die Plattform liest sie, bewahrt das
/// Original unverändert auf und lehnt Doppeltes ab; Fehler kommen als ServerFehler.
/// </summary>
public static class EingangRepository
{
    public static List<EingangZeile> Alle() => ServerVerbindung.Holen<List<EingangZeile>>("/api/eingang");

    /// <summary>
    /// The file bytes travel as a Base64 string in a JSON object with the fields dateiname and
    /// daten.
    /// </summary>
    public static void Importieren(string dateiname, byte[] daten) =>
        ServerVerbindung.Senden(HttpMethod.Post, "/api/eingang",
            new { dateiname, daten = Convert.ToBase64String(daten) });

    public static EingangDetail Detail(int id) => ServerVerbindung.Holen<EingangDetail>($"/api/eingang/{id}");

    /// <summary>
    /// Returns the raw bytes of the original file rather than parsed JSON.
    /// </summary>
    public static byte[] Original(int id) => ServerVerbindung.HolenBytes($"/api/eingang/{id}/original");

    /// <summary>
    /// Sends the date, or null, as the bezahltAm field of the request body.
    /// </summary>
    public static void BezahltSetzen(int id, DateTime? bezahltAm) =>
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/eingang/{id}/bezahlt", new { bezahltAm });
}
