// Teil des Stand-ins für den Plattform-Server (siehe Program.cs): liest eine XRechnung
// in der UBL-Syntax (Invoice, CreditNote) oder der CII-Syntax (CrossIndustryInvoice).
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Plattform;

public class EingangPartei
{
    public string Name { get; set; } = "";
    public string Strasse { get; set; } = "";
    public string Plz { get; set; } = "";
    public string Ort { get; set; } = "";
    public string Land { get; set; } = "";
    public string UstIdNr { get; set; } = "";
    public string Steuernummer { get; set; } = "";
    public string Email { get; set; } = "";
    public string Telefon { get; set; } = "";
}

public record EingangPosition(string Nr, string Bezeichnung, string Beschreibung, decimal Menge, string Einheit,
    decimal Einzelpreis, decimal? Steuersatz, decimal GesamtNetto);

public record EingangSteuer(decimal Satz, string Kategorie, decimal Steuer, decimal Netto);

public class EingangDetail
{
    public EingangPartei Lieferant { get; set; } = new();
    public EingangPartei Empfaenger { get; set; } = new();
    public string Art { get; set; } = "";
    public string Nummer { get; set; } = "";
    public DateTime? Datum { get; set; }
    public string Waehrung { get; set; } = "EUR";
    public decimal Zahlbetrag { get; set; }
    public DateTime? Faelligkeit { get; set; }
    public string Zahlungsbedingungen { get; set; } = "";
    public string Iban { get; set; } = "";
    public string Bic { get; set; } = "";
    public string Zahlungsreferenz { get; set; } = "";
    public string Kaeuferreferenz { get; set; } = "";
    public List<EingangPosition> Positionen { get; set; } = [];
    public decimal Netto { get; set; }
    public List<EingangSteuer> Steuern { get; set; } = [];
    public decimal Steuer { get; set; }
    public decimal Brutto { get; set; }
    public List<string> Hinweise { get; set; } = [];
    public string Format { get; set; } = "";
}

public static class XRechnungLeser
{
    /// <summary>UN/ECE-Einheitencodes, angezeigt als die Einheiten des Programms.</summary>
    private static readonly Dictionary<string, string> Einheiten = new()
    {
        ["H87"] = "Stk", ["C62"] = "Stk", ["XPP"] = "Stk", ["HUR"] = "h", ["DAY"] = "Tag", ["WEE"] = "Woche",
        ["MTR"] = "m", ["MTK"] = "m²", ["MTQ"] = "m³", ["KGM"] = "kg", ["LTR"] = "l", ["LS"] = "pauschal"
    };

    private static readonly Dictionary<string, string> Arten = new()
    {
        ["380"] = "Rechnung", ["381"] = "Gutschrift", ["384"] = "Korrekturrechnung", ["326"] = "Teilrechnung",
        ["389"] = "Gutschriftsverfahren", ["875"] = "Teilschlussrechnung", ["877"] = "Schlussrechnung"
    };

    /// <summary>Liest die Datei; wirft eine Ablehnung, wenn sie keine XRechnung ist.</summary>
    public static EingangDetail Lesen(byte[] daten)
    {
        XElement wurzel;
        try
        {
            using var strom = new MemoryStream(daten);
            wurzel = XDocument.Load(strom).Root!;
        }
        catch (XmlException)
        {
            throw new Ablehnung(400, "Die Datei ist keine XML-Datei und damit keine XRechnung.");
        }

        var d = wurzel.Name.LocalName switch
        {
            "Invoice" or "CreditNote" when wurzel.Name.NamespaceName.StartsWith("urn:oasis:names:specification:ubl:") => Ubl(wurzel),
            "CrossIndustryInvoice" => Cii(wurzel),
            _ => throw new Ablehnung(400, "Die Datei ist keine XRechnung (weder UBL noch CII).")
        };
        if (d.Nummer.Length == 0)
            throw new Ablehnung(400, "Die Datei enthält keine Rechnungsnummer.");
        if (d.Lieferant.Name.Length == 0)
            d.Hinweise.Add("Der Name des Rechnungsstellers fehlt.");
        if (d.Netto + d.Steuer != d.Brutto)
            d.Hinweise.Add("Netto und Umsatzsteuer ergeben zusammen nicht den Bruttobetrag.");
        return d;
    }

    private static EingangDetail Ubl(XElement r)
    {
        bool gutschrift = r.Name.LocalName == "CreditNote";
        var d = new EingangDetail
        {
            Format = gutschrift ? "XRechnung, UBL (CreditNote)" : "XRechnung, UBL (Invoice)",
            Nummer = Text(r, "ID"),
            Art = Art(Text(r, gutschrift ? "CreditNoteTypeCode" : "InvoiceTypeCode"), gutschrift),
            Datum = Datum(Text(r, "IssueDate")),
            Faelligkeit = Datum(Text(r, "DueDate")) ?? Datum(Text(r, "PaymentMeans", "PaymentDueDate")),
            Waehrung = Text(r, "DocumentCurrencyCode"),
            Kaeuferreferenz = Text(r, "BuyerReference"),
            Lieferant = UblPartei(Kind(r, "AccountingSupplierParty", "Party")),
            Empfaenger = UblPartei(Kind(r, "AccountingCustomerParty", "Party")),
            Iban = Text(r, "PaymentMeans", "PayeeFinancialAccount", "ID"),
            Bic = Text(r, "PaymentMeans", "PayeeFinancialAccount", "FinancialInstitutionBranch", "ID"),
            Zahlungsreferenz = Text(r, "PaymentMeans", "PaymentID"),
            Zahlungsbedingungen = Text(r, "PaymentTerms", "Note"),
            Netto = Zahl(Text(r, "LegalMonetaryTotal", "TaxExclusiveAmount")),
            Brutto = Zahl(Text(r, "LegalMonetaryTotal", "TaxInclusiveAmount")),
            Zahlbetrag = Zahl(Text(r, "LegalMonetaryTotal", "PayableAmount")),
        };
        var steuern = Kinder(r, "TaxTotal").FirstOrDefault(t => Kinder(t, "TaxSubtotal").Any()) ?? Kind(r, "TaxTotal");
        d.Steuer = Zahl(Text(steuern, "TaxAmount"));
        d.Steuern = Kinder(steuern, "TaxSubtotal").Select(s => new EingangSteuer(
            Zahl(Text(s, "TaxCategory", "Percent")), Text(s, "TaxCategory", "ID"),
            Zahl(Text(s, "TaxAmount")), Zahl(Text(s, "TaxableAmount")))).ToList();
        d.Positionen = Kinder(r, gutschrift ? "CreditNoteLine" : "InvoiceLine").Select(z =>
        {
            var menge = Kind(z, gutschrift ? "CreditedQuantity" : "InvoicedQuantity");
            return new EingangPosition(Text(z, "ID"), Text(z, "Item", "Name"), Text(z, "Item", "Description"),
                Zahl(menge?.Value), Einheit(menge), Zahl(Text(z, "Price", "PriceAmount")),
                ZahlOderNichts(Text(z, "Item", "ClassifiedTaxCategory", "Percent")),
                Zahl(Text(z, "LineExtensionAmount")));
        }).ToList();
        if (!Text(r, "CustomizationID").Contains("xrechnung", StringComparison.OrdinalIgnoreCase))
            d.Hinweise.Add("Die Datei ist eine E-Rechnung nach EN 16931, aber keine XRechnung.");
        return d;
    }

    private static EingangPartei UblPartei(XElement? p) => new()
    {
        Name = Text(p, "PartyLegalEntity", "RegistrationName") is { Length: > 0 } name ? name : Text(p, "PartyName", "Name"),
        Strasse = Text(p, "PostalAddress", "StreetName"),
        Plz = Text(p, "PostalAddress", "PostalZone"),
        Ort = Text(p, "PostalAddress", "CityName"),
        Land = Text(p, "PostalAddress", "Country", "IdentificationCode"),
        UstIdNr = Kinder(p, "PartyTaxScheme").Where(s => Text(s, "TaxScheme", "ID") == "VAT").Select(s => Text(s, "CompanyID")).FirstOrDefault() ?? "",
        Steuernummer = Kinder(p, "PartyTaxScheme").Where(s => Text(s, "TaxScheme", "ID") != "VAT").Select(s => Text(s, "CompanyID")).FirstOrDefault() ?? "",
        Email = Text(p, "Contact", "ElectronicMail") is { Length: > 0 } mail ? mail : Text(p, "EndpointID"),
        Telefon = Text(p, "Contact", "Telephone"),
    };

    private static EingangDetail Cii(XElement r)
    {
        var dokument = Kind(r, "ExchangedDocument");
        var handel = Kind(r, "SupplyChainTradeTransaction");
        var vereinbarung = Kind(handel, "ApplicableHeaderTradeAgreement");
        var abrechnung = Kind(handel, "ApplicableHeaderTradeSettlement");
        var summen = Kind(abrechnung, "SpecifiedTradeSettlementHeaderMonetarySummation");
        var d = new EingangDetail
        {
            Format = "XRechnung, UN/CEFACT CII",
            Nummer = Text(dokument, "ID"),
            Art = Art(Text(dokument, "TypeCode"), false),
            Datum = Datum(Text(dokument, "IssueDateTime", "DateTimeString")),
            Kaeuferreferenz = Text(vereinbarung, "BuyerReference"),
            Lieferant = CiiPartei(Kind(vereinbarung, "SellerTradeParty")),
            Empfaenger = CiiPartei(Kind(vereinbarung, "BuyerTradeParty")),
            Waehrung = Text(abrechnung, "InvoiceCurrencyCode"),
            Zahlungsreferenz = Text(abrechnung, "PaymentReference"),
            Iban = Text(abrechnung, "SpecifiedTradeSettlementPaymentMeans", "PayeePartyCreditorFinancialAccount", "IBANID"),
            Bic = Text(abrechnung, "SpecifiedTradeSettlementPaymentMeans", "PayeeSpecifiedCreditorFinancialInstitution", "BICID"),
            Zahlungsbedingungen = Text(abrechnung, "SpecifiedTradePaymentTerms", "Description"),
            Faelligkeit = Datum(Text(abrechnung, "SpecifiedTradePaymentTerms", "DueDateDateTime", "DateTimeString")),
            Netto = Zahl(Text(summen, "TaxBasisTotalAmount")),
            Steuer = Zahl(Text(summen, "TaxTotalAmount")),
            Brutto = Zahl(Text(summen, "GrandTotalAmount")),
            Zahlbetrag = Zahl(Text(summen, "DuePayableAmount")),
            Steuern = Kinder(abrechnung, "ApplicableTradeTax").Select(s => new EingangSteuer(
                Zahl(Text(s, "RateApplicablePercent")), Text(s, "CategoryCode"),
                Zahl(Text(s, "CalculatedAmount")), Zahl(Text(s, "BasisAmount")))).ToList(),
            Positionen = Kinder(handel, "IncludedSupplyChainTradeLineItem").Select(z =>
            {
                var menge = Kind(z, "SpecifiedLineTradeDelivery", "BilledQuantity");
                return new EingangPosition(Text(z, "AssociatedDocumentLineDocument", "LineID"),
                    Text(z, "SpecifiedTradeProduct", "Name"), Text(z, "SpecifiedTradeProduct", "Description"),
                    Zahl(menge?.Value), Einheit(menge),
                    Zahl(Text(z, "SpecifiedLineTradeAgreement", "NetPriceProductTradePrice", "ChargeAmount")),
                    ZahlOderNichts(Text(z, "SpecifiedLineTradeSettlement", "ApplicableTradeTax", "RateApplicablePercent")),
                    Zahl(Text(z, "SpecifiedLineTradeSettlement", "SpecifiedTradeSettlementLineMonetarySummation", "LineTotalAmount")));
            }).ToList()
        };
        if (!Text(r, "ExchangedDocumentContext", "GuidelineSpecifiedDocumentContextParameter", "ID")
                .Contains("xrechnung", StringComparison.OrdinalIgnoreCase))
            d.Hinweise.Add("Die Datei ist eine E-Rechnung nach EN 16931, aber keine XRechnung.");
        return d;
    }

    private static EingangPartei CiiPartei(XElement? p) => new()
    {
        Name = Text(p, "Name"),
        Strasse = Text(p, "PostalTradeAddress", "LineOne"),
        Plz = Text(p, "PostalTradeAddress", "PostcodeCode"),
        Ort = Text(p, "PostalTradeAddress", "CityName"),
        Land = Text(p, "PostalTradeAddress", "CountryID"),
        UstIdNr = Kinder(p, "SpecifiedTaxRegistration").Where(s => (string?)Kind(s, "ID")?.Attribute("schemeID") == "VA").Select(s => Text(s, "ID")).FirstOrDefault() ?? "",
        Steuernummer = Kinder(p, "SpecifiedTaxRegistration").Where(s => (string?)Kind(s, "ID")?.Attribute("schemeID") == "FC").Select(s => Text(s, "ID")).FirstOrDefault() ?? "",
        Email = Text(p, "DefinedTradeContact", "EmailURIUniversalCommunication", "URIID") is { Length: > 0 } mail
            ? mail : Text(p, "URIUniversalCommunication", "URIID"),
        Telefon = Text(p, "DefinedTradeContact", "TelephoneUniversalCommunication", "CompleteNumber"),
    };

    // ---- Hilfen: Kinder nach lokalem Namen, damit beide Syntaxen ohne Präfixe lesbar bleiben ----

    private static IEnumerable<XElement> Kinder(XElement? e, string name) =>
        e?.Elements().Where(k => k.Name.LocalName == name) ?? [];

    private static XElement? Kind(XElement? e, params string[] pfad)
    {
        foreach (var name in pfad)
            e = Kinder(e, name).FirstOrDefault();
        return e;
    }

    private static string Text(XElement? e, params string[] pfad) => Kind(e, pfad)?.Value.Trim() ?? "";

    private static string Art(string code, bool gutschrift) =>
        Arten.GetValueOrDefault(code) ?? (gutschrift ? "Gutschrift" : "Rechnung");

    private static string Einheit(XElement? menge) =>
        (string?)menge?.Attribute("unitCode") is { } code ? Einheiten.GetValueOrDefault(code, code) : "";

    private static decimal Zahl(string? text) => ZahlOderNichts(text) ?? 0m;

    private static decimal? ZahlOderNichts(string? text) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var wert) ? wert : null;

    /// <summary>Ein Datum als yyyy-MM-dd (UBL) oder yyyyMMdd (CII, Format 102).</summary>
    private static DateTime? Datum(string text) =>
        DateTime.TryParseExact(text, ["yyyy-MM-dd", "yyyyMMdd"], CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var datum) ? datum : null;
}
