using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>
/// Prüft vor dem Finalisieren die Pflichtangaben einer Rechnung nach § 14 Abs. 4 UStG.
/// Fehler verhindern das Finalisieren, Hinweise nicht.
/// </summary>
public static class Pflichtpruefung
{
    public record Ergebnis(List<string> Fehler, List<string> Hinweise)
    {
        public bool Ok => Fehler.Count == 0;
    }

    public static Ergebnis Pruefe(Rechnung rechnung, Firma firma, DateTime? letztesFinalDatum)
    {
        var fehler = new List<string>();
        var hinweise = new List<string>();
        static bool Leer(string? text) => string.IsNullOrWhiteSpace(text);

        // Name und Anschrift des leistenden Unternehmers (Nr. 1)
        if (Leer(firma.Firmenname))
            fehler.Add("Der Name deiner Firma fehlt (Einstellungen > Firma).");
        if (Leer(firma.Strasse) || Leer(firma.Plz) || Leer(firma.Ort))
            fehler.Add("Die Anschrift deiner Firma ist unvollständig (Straße, PLZ, Ort).");
        // Steuernummer oder USt-IdNr. (Nr. 2)
        if (Leer(firma.Steuernummer) && Leer(firma.UstIdNr))
            fehler.Add("Steuernummer oder USt-IdNr. deiner Firma fehlt.");

        // Name und Anschrift des Leistungsempfängers (Nr. 1)
        if (Leer(rechnung.EmpfaengerName))
            fehler.Add("Der Name des Empfängers fehlt.");
        if (Leer(rechnung.EmpfaengerStrasse) || Leer(rechnung.EmpfaengerPlz) || Leer(rechnung.EmpfaengerOrt))
            fehler.Add("Die Anschrift des Empfängers ist unvollständig (Straße, PLZ, Ort).");

        // Menge und Art der Leistung (Nr. 5)
        if (rechnung.Positionen.Count == 0)
            fehler.Add("Die Rechnung hat keine Positionen.");
        if (rechnung.Positionen.Any(p => Leer(p.Bezeichnung)))
            fehler.Add("Mindestens eine Position hat keine Bezeichnung.");

        // Die Nummern eines Jahres folgen der zeitlichen Reihenfolge.
        if (letztesFinalDatum is { } letztes && rechnung.Rechnungsdatum.Date < letztes.Date)
            fehler.Add($"Das Rechnungsdatum liegt vor dem {letztes:dd.MM.yyyy}, dem Datum der letzten " +
                       "finalisierten Rechnung dieses Jahres. Bitte ein späteres Datum wählen.");

        if (rechnung.Rechnungsdatum.Date > DateTime.Today)
            hinweise.Add($"Das Rechnungsdatum {rechnung.Rechnungsdatum:dd.MM.yyyy} liegt in der Zukunft.");
        if (rechnung.LeistungBisEffektiv is { } bis && bis > rechnung.Rechnungsdatum.Date)
            hinweise.Add("Mindestens ein Leistungstag liegt nach dem Rechnungsdatum.");
        // Hinweis auf eine Steuerbefreiung (Nr. 8)
        if (rechnung.Positionen.Any(p => p.Steuersatz == 0))
            hinweise.Add("Positionen ohne Umsatzsteuer (0 %): Der Grund der Steuerbefreiung muss auf der Rechnung stehen, " +
                         "etwa in der Beschreibung.");
        if (Leer(firma.Iban))
            hinweise.Add("Ohne IBAN steht keine Bankverbindung auf der Rechnung.");

        return new Ergebnis(fehler, hinweise);
    }
}
