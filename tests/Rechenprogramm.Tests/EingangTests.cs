/*
 * Tests the import of received e-invoices through EingangRepository. Importieren stores the raw
 * bytes, Alle lists one row per import, Detail parses the stored document and Original returns the
 * exact bytes. The first test feeds back a UBL invoice made from ERechnungTests.Finalisierte, so
 * the parsed totals repeat that example. The second uses the CII text in Cii. It then checks that
 * repeat imports and non-invoice files are refused, and that a paid date set over HTTP or through
 * BezahltSetzen shows in the list and in the backup summary.
 */
using System.Text;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Tests;

public class EingangTests
{
    /// <summary>Eine kleine XRechnung in der CII-Syntax: 2 Positionen zu 19 % und 7 %.</summary>
    private const string Cii = """
        <?xml version="1.0" encoding="UTF-8"?>
        <rsm:CrossIndustryInvoice xmlns:rsm="urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100"
            xmlns:ram="urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100"
            xmlns:udt="urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100">
          <rsm:ExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter>
            <ram:ID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0</ram:ID>
          </ram:GuidelineSpecifiedDocumentContextParameter></rsm:ExchangedDocumentContext>
          <rsm:ExchangedDocument><ram:ID>HL-4711</ram:ID><ram:TypeCode>380</ram:TypeCode>
            <ram:IssueDateTime><udt:DateTimeString format="102">20261201</udt:DateTimeString></ram:IssueDateTime>
          </rsm:ExchangedDocument>
          <rsm:SupplyChainTradeTransaction>
            <ram:IncludedSupplyChainTradeLineItem>
              <ram:AssociatedDocumentLineDocument><ram:LineID>1</ram:LineID></ram:AssociatedDocumentLineDocument>
              <ram:SpecifiedTradeProduct><ram:Name>Schrauben</ram:Name></ram:SpecifiedTradeProduct>
              <ram:SpecifiedLineTradeAgreement><ram:NetPriceProductTradePrice><ram:ChargeAmount>0.50</ram:ChargeAmount></ram:NetPriceProductTradePrice></ram:SpecifiedLineTradeAgreement>
              <ram:SpecifiedLineTradeDelivery><ram:BilledQuantity unitCode="H87">200</ram:BilledQuantity></ram:SpecifiedLineTradeDelivery>
              <ram:SpecifiedLineTradeSettlement>
                <ram:ApplicableTradeTax><ram:TypeCode>VAT</ram:TypeCode><ram:CategoryCode>S</ram:CategoryCode><ram:RateApplicablePercent>19</ram:RateApplicablePercent></ram:ApplicableTradeTax>
                <ram:SpecifiedTradeSettlementLineMonetarySummation><ram:LineTotalAmount>100.00</ram:LineTotalAmount></ram:SpecifiedTradeSettlementLineMonetarySummation>
              </ram:SpecifiedLineTradeSettlement>
            </ram:IncludedSupplyChainTradeLineItem>
            <ram:IncludedSupplyChainTradeLineItem>
              <ram:AssociatedDocumentLineDocument><ram:LineID>2</ram:LineID></ram:AssociatedDocumentLineDocument>
              <ram:SpecifiedTradeProduct><ram:Name>Fachbuch</ram:Name></ram:SpecifiedTradeProduct>
              <ram:SpecifiedLineTradeAgreement><ram:NetPriceProductTradePrice><ram:ChargeAmount>20.00</ram:ChargeAmount></ram:NetPriceProductTradePrice></ram:SpecifiedLineTradeAgreement>
              <ram:SpecifiedLineTradeDelivery><ram:BilledQuantity unitCode="XPP">1</ram:BilledQuantity></ram:SpecifiedLineTradeDelivery>
              <ram:SpecifiedLineTradeSettlement>
                <ram:ApplicableTradeTax><ram:TypeCode>VAT</ram:TypeCode><ram:CategoryCode>S</ram:CategoryCode><ram:RateApplicablePercent>7</ram:RateApplicablePercent></ram:ApplicableTradeTax>
                <ram:SpecifiedTradeSettlementLineMonetarySummation><ram:LineTotalAmount>20.00</ram:LineTotalAmount></ram:SpecifiedTradeSettlementLineMonetarySummation>
              </ram:SpecifiedLineTradeSettlement>
            </ram:IncludedSupplyChainTradeLineItem>
            <ram:ApplicableHeaderTradeAgreement>
              <ram:BuyerReference>04011000-1234-56</ram:BuyerReference>
              <ram:SellerTradeParty><ram:Name>Holzhandel Lang GmbH</ram:Name>
                <ram:PostalTradeAddress><ram:PostcodeCode>80331</ram:PostcodeCode><ram:LineOne>Lagerweg 5</ram:LineOne><ram:CityName>München</ram:CityName><ram:CountryID>DE</ram:CountryID></ram:PostalTradeAddress>
                <ram:SpecifiedTaxRegistration><ram:ID schemeID="VA">DE999999999</ram:ID></ram:SpecifiedTaxRegistration>
              </ram:SellerTradeParty>
              <ram:BuyerTradeParty><ram:Name>Tischlerei Span</ram:Name></ram:BuyerTradeParty>
            </ram:ApplicableHeaderTradeAgreement>
            <ram:ApplicableHeaderTradeSettlement>
              <ram:PaymentReference>HL-4711</ram:PaymentReference>
              <ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode>
              <ram:SpecifiedTradeSettlementPaymentMeans><ram:TypeCode>58</ram:TypeCode>
                <ram:PayeePartyCreditorFinancialAccount><ram:IBANID>DE02120300000000202051</ram:IBANID></ram:PayeePartyCreditorFinancialAccount>
              </ram:SpecifiedTradeSettlementPaymentMeans>
              <ram:ApplicableTradeTax><ram:CalculatedAmount>19.00</ram:CalculatedAmount><ram:TypeCode>VAT</ram:TypeCode><ram:BasisAmount>100.00</ram:BasisAmount><ram:CategoryCode>S</ram:CategoryCode><ram:RateApplicablePercent>19</ram:RateApplicablePercent></ram:ApplicableTradeTax>
              <ram:ApplicableTradeTax><ram:CalculatedAmount>1.40</ram:CalculatedAmount><ram:TypeCode>VAT</ram:TypeCode><ram:BasisAmount>20.00</ram:BasisAmount><ram:CategoryCode>S</ram:CategoryCode><ram:RateApplicablePercent>7</ram:RateApplicablePercent></ram:ApplicableTradeTax>
              <ram:SpecifiedTradePaymentTerms><ram:Description>Zahlbar in 30 Tagen</ram:Description>
                <ram:DueDateDateTime><udt:DateTimeString format="102">20261231</udt:DateTimeString></ram:DueDateDateTime></ram:SpecifiedTradePaymentTerms>
              <ram:SpecifiedTradeSettlementHeaderMonetarySummation>
                <ram:LineTotalAmount>120.00</ram:LineTotalAmount><ram:TaxBasisTotalAmount>120.00</ram:TaxBasisTotalAmount>
                <ram:TaxTotalAmount currencyID="EUR">20.40</ram:TaxTotalAmount><ram:GrandTotalAmount>140.40</ram:GrandTotalAmount>
                <ram:DuePayableAmount>140.40</ram:DuePayableAmount>
              </ram:SpecifiedTradeSettlementHeaderMonetarySummation>
            </ram:ApplicableHeaderTradeSettlement>
          </rsm:SupplyChainTradeTransaction>
        </rsm:CrossIndustryInvoice>
        """;

    [Fact]
    public void EigeneUblRechnungWirdGelesen()
    {
        var firma = Plattform.FirmaMitDaten();
        var (rechnung, kunde) = ERechnungTests.Finalisierte();
        // Encoded without a byte-order mark; the same array is later compared with the stored
        // original, so the import must keep the bytes unchanged.
        var daten = new UTF8Encoding(false).GetBytes(ERechnung.Erzeugen(rechnung, firma, kunde.Email, kunde.Kundennummer, null));

        // Takes a file name and the raw bytes; the name plays no part in the duplicate check, as
        // the second test shows.
        EingangRepository.Importieren("rechnung.xml", daten);

        // Exactly one row, since the company from FirmaMitDaten has no other incoming invoices
        // yet.
        var zeile = Assert.Single(EingangRepository.Alle());
        // Importing our own invoice makes our company the supplier. ImportiertVon is the logged-in
        // user, and an unpaid invoice shows as offen.
        Assert.Equal((firma.Firmenname, rechnung.Rechnungsnummer, 149.91m, "offen", ServerVerbindung.Benutzer),
            (zeile.Lieferant, zeile.Rechnungsnummer, zeile.Brutto, zeile.StatusText, zeile.ImportiertVon));
        // The receipt time is kept in UTC, so it has DateTimeKind.Utc rather than Local.
        Assert.Equal(DateTimeKind.Utc, zeile.EingegangenAm.Kind);
        // Detail is fetched by the row's Id and gives the full parsed document.
        var d = EingangRepository.Detail(zeile.Id);
        Assert.Equal(("Rechnung", "XRechnung, UBL (Invoice)", "Werkstraße 3", "DE123456789", "0301234567"),
            (d.Art, d.Format, d.Lieferant.Strasse, d.Lieferant.UstIdNr, d.Lieferant.Telefon));
        // Bank data, buyer reference K-7 and due date (issue date + 14 days) come back from the
        // generated XML.
        Assert.Equal(("DE89370400440532013000", "COBADEFFXXX", "K-7", rechnung.Rechnungsdatum.AddDays(14)),
            (d.Iban, d.Bic, d.Kaeuferreferenz, d.Faelligkeit));
        // Same breakdown as the exported invoice: 19 % of 99 (90 plus the 9 surcharge) = 18.81,
        // and 7 % of 30 = 2.10.
        Assert.Equal([new EingangSteuer(19, "S", 18.81m, 99m), new EingangSteuer(7, "S", 2.10m, 30m)], d.Steuern);
        // The first line reads back as 2 h at 50 with net 90 after the 10 % discount; HUR becomes
        // h, and the third field is empty.
        Assert.Equal(new EingangPosition("1", "Montage", "", 2, "h", 50m, 19m, 90m), d.Positionen[0]);
        // Net 90 + 30 + 9 = 129, plus tax 20.91, gives 149.91.
        Assert.Equal((129m, 20.91m, 149.91m), (d.Netto, d.Steuer, d.Brutto));
        // Our own UBL output leaves Detail with no hints.
        Assert.Empty(d.Hinweise);
        Assert.Equal(daten, EingangRepository.Original(zeile.Id));
    }

    [Fact]
    public void CiiRechnungDoppelteUndFremdes()
    {
        Plattform.FirmaMitDaten();
        // UTF-8 bytes of the CII text, reused below for the duplicate import.
        var daten = Encoding.UTF8.GetBytes(Cii);
        EingangRepository.Importieren("lang.xml", daten);

        var zeile = Assert.Single(EingangRepository.Alle());
        var d = EingangRepository.Detail(zeile.Id);
        // Format 102 is yyyyMMdd, so 20261201 becomes 1 December 2026.
        Assert.Equal(("Holzhandel Lang GmbH", "HL-4711", new DateTime(2026, 12, 1), "XRechnung, UN/CEFACT CII"),
            (d.Lieferant.Name, d.Nummer, d.Datum, d.Format));
        // Payment reference and due date come from the settlement part, and the buyer reference
        // from the agreement part.
        Assert.Equal(("DE02120300000000202051", "HL-4711", new DateTime(2026, 12, 31), "04011000-1234-56"),
            (d.Iban, d.Zahlungsreferenz, d.Faelligkeit, d.Kaeuferreferenz));
        // Both unit codes, H87 and XPP, are shown as Stk; the prices are the net unit prices 0.50
        // and 20.00.
        Assert.Equal([(200m, "Stk", 0.50m, (decimal?)19m), (1m, "Stk", 20m, 7m)],
            d.Positionen.Select(p => (p.Menge, p.Einheit, p.Einzelpreis, p.Steuersatz)));
        // Net 100 + 20 = 120, tax 19.00 + 1.40 = 20.40, payable 140.40, with one tax entry per
        // rate.
        Assert.Equal((120m, 20.40m, 140.40m, 2), (d.Netto, d.Steuer, d.Zahlbetrag, d.Steuern.Count));

        // The same bytes under another file name are refused as already imported.
        var doppelt = Assert.Throws<ServerFehler>(() => EingangRepository.Importieren("nochmal.xml", daten));
        Assert.Contains("bereits", doppelt.Message);
        // HTML gives a keine XRechnung message, and plain text is refused as well.
        var fremd = Assert.Throws<ServerFehler>(() => EingangRepository.Importieren("x.xml", "<html></html>"u8.ToArray()));
        Assert.Contains("keine XRechnung", fremd.Message);
        Assert.Throws<ServerFehler>(() => EingangRepository.Importieren("x.txt", "Hallo"u8.ToArray()));

        // Mitternacht eines Clients in Deutschland bleibt derselbe Tag, in welcher Zeitzone die Plattform auch läuft.
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/eingang/{zeile.Id}/bezahlt",
            new { bezahltAm = new DateTimeOffset(2026, 12, 5, 0, 0, 0, TimeSpan.FromHours(1)) });
        // Midnight at +01:00 is 23:00 UTC on 4 December, yet the stored paid date is 5 December
        // and the status turns to bezahlt.
        Assert.Equal(("bezahlt", new DateTime(2026, 12, 5)), (EingangRepository.Alle()[0].StatusText, EingangRepository.Alle()[0].BezahltAm));
        // Null clears the paid date again.
        EingangRepository.BezahltSetzen(zeile.Id, null);
        Assert.Null(EingangRepository.Alle()[0].BezahltAm);
        // The one imported invoice counts in the backup summary.
        Assert.Contains("Eingangsrechnungen: 1\n",
            Sicherungsdatei.Zusammenfassung(ServerVerbindung.HolenBytes("/api/sicherung/export")));
    }
}
