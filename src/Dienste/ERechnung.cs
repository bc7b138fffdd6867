/*
 * Turns a finalised invoice or cancellation invoice into XRechnung XML in UBL syntax, and lists
 * beforehand what the data lacks for that. Pruefen and Erzeugen take the same inputs: the invoice,
 * the company data, the customer mail and, for a cancellation, the original that OriginalZu loads.
 * Pruefen's errors cover the fields Erzeugen writes unchecked, and its hints name the fallbacks
 * Erzeugen applies. Erzeugen builds one nested XElement tree through E and the small builders,
 * takes every total from Berechnung.Berechne, and negates quantities, line amounts and totals for
 * a cancellation so the credit note carries positive values.
 */
using System.Globalization;
using System.Xml.Linq;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Dienste;

/// <summary>
/// E-Rechnung nach XRechnung 3.0 in der UBL-Syntax: eine Rechnung als Invoice (380),
/// eine Stornorechnung als CreditNote (381) mit Verweis auf die Originalrechnung.
/// </summary>
public static class ERechnung
{
    /// <summary>
    /// Every element is created in one of these two namespaces through E, and the root declares
    /// them with the prefixes cac and cbc.
    /// </summary>
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    /// <summary>
    /// Invariant culture keeps a dot as decimal separator in amounts, quantities and dates,
    /// whatever culture the PC uses.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Die Einheiten des Programms als Codes der UN/ECE-Empfehlung 20.</summary>
    public static readonly Dictionary<string, string> Einheitencodes = new()
    {
        ["Stk"] = "H87", ["h"] = "HUR", ["Tag"] = "DAY", ["Woche"] = "WEE", ["m"] = "MTR", ["m²"] = "MTK",
        ["m³"] = "MTQ", ["kg"] = "KGM", ["l"] = "LTR", ["pauschal"] = "LS"
    };

    /// <summary>Das Original einer Stornorechnung, sonst null.</summary>
    public static Rechnung? OriginalZu(Rechnung rechnung) =>
        rechnung.Status == "Storno" && rechnung.StornoZuId is int id ? RechnungenRepository.Laden(id) : null;

    /// <summary>
    /// Was eine XRechnung braucht und den Daten fehlt (Fehler), und was mit einer Vorgabe
    /// gefüllt wird (Hinweise).
    /// </summary>
    public static (List<string> fehler, List<string> hinweise) Pruefen(Rechnung rechnung, Firma firma,
        string kundenmail, Rechnung? original)
    {
        // Errors block the export; hints only describe a fallback that Erzeugen will use.
        var fehler = new List<string>();
        var hinweise = new List<string>();
        static bool Leer(string? text) => string.IsNullOrWhiteSpace(text);

        // The number is written as document ID and PaymentID, and as BuyerReference when there is
        // no customer number, so a draft or a blank number is refused.
        if (rechnung.Status == "Entwurf" || Leer(rechnung.Rechnungsnummer))
            fehler.Add("Die Rechnung ist noch nicht finalisiert und hat keine Rechnungsnummer.");
        // A cancellation needs its original for the BillingReference and the note text.
        if (rechnung.Status == "Storno" && original == null)
            fehler.Add("Die Originalrechnung zu dieser Stornorechnung wurde nicht gefunden.");

        if (Leer(firma.Firmenname)) fehler.Add("Verkäufer: Der Firmenname fehlt (Einstellungen > Firma).");
        if (Leer(firma.Strasse) || Leer(firma.Plz) || Leer(firma.Ort))
            fehler.Add("Verkäufer: Die Anschrift ist unvollständig (Straße, PLZ, Ort).");
        if (Leer(firma.Steuernummer) && Leer(firma.UstIdNr))
            fehler.Add("Verkäufer: Steuernummer oder USt-IdNr. fehlt.");
        // Telephone, mail and IBAN are errors here, although Pflichtpruefung only gives a hint for
        // a missing IBAN; Erzeugen writes them into Contact, EndpointID and PayeeFinancialAccount.
        if (Leer(firma.Telefon)) fehler.Add("Verkäufer: Die Telefonnummer für Rückfragen fehlt.");
        if (Leer(firma.Email)) fehler.Add("Verkäufer: Die E-Mail-Adresse fehlt.");
        if (Leer(firma.Iban)) fehler.Add("Verkäufer: Die IBAN für die Überweisung fehlt.");

        if (Leer(rechnung.EmpfaengerName)) fehler.Add("Käufer: Der Name fehlt.");
        if (Leer(rechnung.EmpfaengerStrasse) || Leer(rechnung.EmpfaengerPlz) || Leer(rechnung.EmpfaengerOrt))
            fehler.Add("Käufer: Die Anschrift ist unvollständig (Straße, PLZ, Ort).");
        // The customer mail is passed in separately, not read from the invoice, and becomes the
        // buyer's EndpointID.
        if (Leer(kundenmail)) fehler.Add("Käufer: Die E-Mail-Adresse fehlt (Einstellungen > Kunden).");
        // Landescode gives an empty string for any name it can't map, e.g. Frankreich; fr or FR
        // passes, and a blank country maps to DE instead of failing.
        if (Landescode(rechnung.EmpfaengerLand) == "")
            fehler.Add($"Käufer: Zum Land „{rechnung.EmpfaengerLand.Trim()}“ fehlt der Ländercode; bitte den zweistelligen Code eintragen (z. B. FR).");

        // Each hint mirrors a fallback in Erzeugen: no Inhaber gives the company name as contact,
        // a blank country gives DE, an unknown unit gives C62.
        if (Leer(firma.Inhaber))
            hinweise.Add("Als Ansprechpartner des Verkäufers steht der Firmenname.");
        if (Leer(rechnung.EmpfaengerLand))
            hinweise.Add("Als Land des Käufers ist Deutschland angenommen.");
        // Unit keys compare exactly, so Stk has a code but stk falls back to C62.
        if (rechnung.Positionen.Any(p => !Einheitencodes.ContainsKey(p.Einheit)))
            hinweise.Add("Einheiten ohne Code stehen als „Einheit“ (C62) in der E-Rechnung.");
        return (fehler, hinweise);
    }

    /// <summary>Die XRechnung als XML-Text. Vorher <see cref="Pruefen"/> aufrufen.</summary>
    public static string Erzeugen(Rechnung rechnung, Firma firma, string kundenmail, string kundennummer,
        Rechnung? original)
    {
        // Only a Storno becomes a credit note; Final and Storniert invoices both go out as Invoice
        // with type 380.
        bool gutschrift = rechnung.Status == "Storno";
        // Eine Gutschrift führt die Beträge positiv, die Stornorechnung hat negative Mengen.
        decimal vorzeichen = gutschrift ? -1m : 1m;
        XNamespace ns = gutschrift
            ? "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2"
            : "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        // This method only formats the sums, so the XML agrees with whatever that calculation
        // yields.
        var summen = Berechnung.Berechne(rechnung);
        // Invoice date plus the payment days; with 0 days the due date is the invoice date itself.
        var faellig = rechnung.Rechnungsdatum.AddDays(rechnung.ZahlungszielTage);

        // XElement skips null content and flattens sequences, which is how optional parts drop out
        // and how surcharges, tax subtotals and lines are inserted; keep the child order when
        // adding elements, since UBL fixes it. For a credit note the due date moves from DueDate
        // to PaymentDueDate inside PaymentMeans. Non-alphanumeric IBAN characters are stripped, so
        // DE12 3456 becomes DE123456.
        var wurzel = new XElement(ns + (gutschrift ? "CreditNote" : "Invoice"),
            new XAttribute(XNamespace.Xmlns + "cac", Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", Cbc),
            Cbc.E("CustomizationID", "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0"),
            Cbc.E("ProfileID", "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0"),
            Cbc.E("ID", rechnung.Rechnungsnummer),
            Cbc.E("IssueDate", Datum(rechnung.Rechnungsdatum)),
            gutschrift ? null : Cbc.E("DueDate", Datum(faellig)),
            Cbc.E(gutschrift ? "CreditNoteTypeCode" : "InvoiceTypeCode", gutschrift ? "381" : "380"),
            gutschrift ? Cbc.E("Note", $"Storno der Rechnung {original?.Rechnungsnummer}. Grund: {rechnung.StornoGrund}") : null,
            Cbc.E("DocumentCurrencyCode", "EUR"),
            Cbc.E("BuyerReference", string.IsNullOrWhiteSpace(kundennummer) ? rechnung.Rechnungsnummer : kundennummer),
            rechnung.LeistungVonEffektiv is { } von && rechnung.LeistungBisEffektiv is { } bis
                ? Cac.E("InvoicePeriod", Cbc.E("StartDate", Datum(von)), Cbc.E("EndDate", Datum(bis)))
                : null,
            original == null ? null
                : Cac.E("BillingReference", Cac.E("InvoiceDocumentReference",
                    Cbc.E("ID", original.Rechnungsnummer), Cbc.E("IssueDate", Datum(original.Rechnungsdatum)))),
            Cac.E("AccountingSupplierParty", Partei(firma.Email, firma.Firmenname, firma.Strasse, firma.Plz,
                firma.Ort, "", Steuer(firma),
                Cac.E("Contact", Cbc.E("Name", string.IsNullOrWhiteSpace(firma.Inhaber) ? firma.Firmenname : firma.Inhaber),
                    Cbc.E("Telephone", firma.Telefon), Cbc.E("ElectronicMail", firma.Email)))),
            Cac.E("AccountingCustomerParty", Partei(kundenmail, rechnung.EmpfaengerName, rechnung.EmpfaengerStrasse,
                rechnung.EmpfaengerPlz, rechnung.EmpfaengerOrt, rechnung.EmpfaengerLand,
                string.IsNullOrWhiteSpace(rechnung.EmpfaengerUstIdNr) ? [] : [SteuerSchema(rechnung.EmpfaengerUstIdNr, "VAT")],
                null)),
            Cac.E("PaymentMeans",
                Cbc.E("PaymentMeansCode", "58"),
                gutschrift ? Cbc.E("PaymentDueDate", Datum(faellig)) : null,
                Cbc.E("PaymentID", rechnung.Rechnungsnummer),
                Cac.E("PayeeFinancialAccount",
                    Cbc.E("ID", new string(firma.Iban.Where(char.IsLetterOrDigit).ToArray())),
                    string.IsNullOrWhiteSpace(firma.Bank) ? null : Cbc.E("Name", firma.Bank),
                    string.IsNullOrWhiteSpace(firma.Bic) ? null : Cac.E("FinancialInstitutionBranch", Cbc.E("ID", firma.Bic)))),
            Cac.E("PaymentTerms", Cbc.E("Note", rechnung.ZahlungszielTage == 0
                ? "Zahlbar sofort ohne Abzug."
                : $"Zahlbar innerhalb von {rechnung.ZahlungszielTage} Tagen ohne Abzug bis {faellig:dd.MM.yyyy}.")),
            summen.Zuschlaege.Select(z => Cac.E("AllowanceCharge",
                Cbc.E("ChargeIndicator", "true"),
                Cbc.E("AllowanceChargeReason", z.Zuschlag.Bezeichnung),
                Cbc.E("MultiplierFactorNumeric", Zahl(z.Zuschlag.Prozent)),
                Betrag("Amount", vorzeichen * z.Betrag),
                Betrag("BaseAmount", vorzeichen * z.Basis),
                Kategorie("TaxCategory", z.Zuschlag.Steuersatz))),
            Cac.E("TaxTotal", Betrag("TaxAmount", vorzeichen * summen.SteuerGesamt),
                summen.Steuern.Select(s => Cac.E("TaxSubtotal",
                    Betrag("TaxableAmount", vorzeichen * s.Netto),
                    Betrag("TaxAmount", vorzeichen * s.Steuer),
                    Kategorie("TaxCategory", s.Satz)))),
            Cac.E("LegalMonetaryTotal",
                Betrag("LineExtensionAmount", vorzeichen * summen.ZwischensummeNetto),
                Betrag("TaxExclusiveAmount", vorzeichen * summen.NettoGesamt),
                Betrag("TaxInclusiveAmount", vorzeichen * summen.BruttoGesamt),
                summen.Zuschlaege.Count == 0 ? null
                    : Betrag("ChargeTotalAmount", vorzeichen * summen.Zuschlaege.Sum(z => z.Betrag)),
                Betrag("PayableAmount", vorzeichen * summen.BruttoGesamt)),
            rechnung.Positionen.Select((p, i) => Zeile(p, i + 1, gutschrift, vorzeichen)));

        // XDocument.ToString leaves out the declaration, so it is written first and the root's
        // indented text appended after a line break.
        return new XDocument(new XDeclaration("1.0", "UTF-8", null), wurzel).Declaration + Environment.NewLine + wurzel;
    }

    private static XElement Zeile(RechnungsPosition p, int nr, bool gutschrift, decimal vorzeichen)
    {
        // Amount before discount, rounded to cents half away from zero: 3 × 10.005 = 30.015 gives
        // 30.02, and -3 × 10.005 gives -30.02.
        var brutto = Math.Round(p.Menge * p.Einzelpreis, 2, MidpointRounding.AwayFromZero);
        // If GesamtNetto is 27.02, the line gets an allowance of 3.00; with no difference no
        // AllowanceCharge is written.
        var rabatt = brutto - p.GesamtNetto;
        // A cancellation line with Menge -2 shows CreditedQuantity 2, while PriceAmount stays the
        // unsigned unit price; the line period is the single Leistungstag as start and end.
        return Cac.E(gutschrift ? "CreditNoteLine" : "InvoiceLine",
            Cbc.E("ID", nr.ToString(Inv)),
            new XElement(Cbc + (gutschrift ? "CreditedQuantity" : "InvoicedQuantity"),
                new XAttribute("unitCode", Einheitencodes.GetValueOrDefault(p.Einheit, "C62")),
                Zahl(vorzeichen * p.Menge)),
            Betrag("LineExtensionAmount", vorzeichen * p.GesamtNetto),
            Cac.E("InvoicePeriod", Cbc.E("StartDate", Datum(p.Leistungstag)), Cbc.E("EndDate", Datum(p.Leistungstag))),
            rabatt == 0 ? null
                : Cac.E("AllowanceCharge", Cbc.E("ChargeIndicator", "false"),
                    Cbc.E("AllowanceChargeReason", $"Rabatt {Zahl(p.RabattProzent)} %"),
                    Betrag("Amount", vorzeichen * rabatt)),
            Cac.E("Item",
                string.IsNullOrWhiteSpace(p.Beschreibung) ? null : Cbc.E("Description", p.Beschreibung),
                Cbc.E("Name", p.Bezeichnung),
                Kategorie("ClassifiedTaxCategory", p.Steuersatz)),
            Cac.E("Price", Betrag("PriceAmount", p.Einzelpreis)));
    }

    /// <summary>
    /// Serves seller and buyer alike: mail as EndpointID with scheme EM, address, zero or more tax
    /// schemes, legal name, and a Contact only when one is passed, which the buyer doesn't. The
    /// seller passes an empty country, which Landescode maps to DE.
    /// </summary>
    private static XElement Partei(string mail, string name, string strasse, string plz, string ort, string land,
        IEnumerable<XElement> steuer, XElement? kontakt) =>
        Cac.E("Party",
            new XElement(Cbc + "EndpointID", new XAttribute("schemeID", "EM"), mail),
            Cac.E("PostalAddress", Cbc.E("StreetName", strasse), Cbc.E("CityName", ort), Cbc.E("PostalZone", plz),
                Cac.E("Country", Cbc.E("IdentificationCode", Landescode(land)))),
            steuer,
            Cac.E("PartyLegalEntity", Cbc.E("RegistrationName", name)),
            kontakt);

    /// <summary>USt-IdNr. (VAT) und Steuernummer (FC) des Verkäufers, soweit vorhanden.</summary>
    private static IEnumerable<XElement> Steuer(Firma firma)
    {
        // Both identifiers can be written, VAT first; with both blank none is written, which
        // Pruefen reports as an error.
        if (!string.IsNullOrWhiteSpace(firma.UstIdNr)) yield return SteuerSchema(firma.UstIdNr, "VAT");
        if (!string.IsNullOrWhiteSpace(firma.Steuernummer)) yield return SteuerSchema(firma.Steuernummer, "FC");
    }

    private static XElement SteuerSchema(string nummer, string schema) =>
        Cac.E("PartyTaxScheme", Cbc.E("CompanyID", nummer), Cac.E("TaxScheme", Cbc.E("ID", schema)));

    /// <summary>Steuerkategorie: S mit Satz, Z bei 0 %.</summary>
    private static XElement Kategorie(string name, decimal satz) =>
        Cac.E(name, Cbc.E("ID", satz == 0 ? "Z" : "S"), Cbc.E("Percent", Zahl(satz)),
            Cac.E("TaxScheme", Cbc.E("ID", "VAT")));

    /// <summary>
    /// Matched after trimming: blank or Deutschland give DE, Österreich AT, Schweiz CH, any two
    /// characters are taken as a code and upper-cased (" fr " gives FR), everything else gives an
    /// empty string.
    /// </summary>
    private static string Landescode(string land) => land.Trim() switch
    {
        "" or "Deutschland" => "DE",
        "Österreich" => "AT",
        "Schweiz" => "CH",
        { Length: 2 } code => code.ToUpperInvariant(),
        _ => ""
    };

    /// <summary>
    /// Always two decimals with currency EUR: 12.5 becomes 12.50, -3 becomes -3.00.
    /// </summary>
    private static XElement Betrag(string name, decimal betrag) =>
        new(Cbc + name, new XAttribute("currencyID", "EUR"), betrag.ToString("0.00", Inv));

    /// <summary>
    /// At most four decimals, trailing zeros dropped: 19 stays 19, 7.50 gives 7.5, 0.12345 gives
    /// 0.1235.
    /// </summary>
    private static string Zahl(decimal wert) => wert.ToString("0.####", Inv);
    private static string Datum(DateTime datum) => datum.ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Lets Cac.E and Cbc.E read like element names; content goes straight to XElement, so nulls,
    /// strings, elements and sequences all work.
    /// </summary>
    private static XElement E(this XNamespace ns, string name, params object?[] inhalt) => new(ns + name, inhalt);
}
