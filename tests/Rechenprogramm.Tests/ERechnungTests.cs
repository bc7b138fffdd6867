/*
 * Checks the e-invoice output. ERechnung.Pruefen must accept a finalized invoice before
 * ERechnung.Erzeugen turns it into UBL XML: an Invoice when no original is passed, and a
 * CreditNote pointing to the original for a storno. Finalisierte builds the shared example, whose
 * totals are traced below. Other tests check the error list from Pruefen, the zip archive from
 * Rechnungsarchiv and the password-encrypted backup from Sicherungsdatei.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;

namespace Rechenprogramm.Tests;

public class ERechnungTests
{
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    /// <summary>
    /// Taken once, so the expected due and reference dates use the same day as the invoices.
    /// </summary>
    private static readonly DateTime Heute = DateTime.Today;

    /// <summary>Eine finalisierte Rechnung an einen Kunden mit E-Mail, mit Rabatt und Zuschlag.</summary>
    internal static (Rechnung, Kunde) Finalisierte(string email = "kunde@example.org")
    {
        var kunde = new Kunde { Vorname = "Erika", Nachname = "Mustermann", Email = email, Kundennummer = "K-7" };
        KundenRepository.Speichern(kunde);
        // The draft's first position is 2 h at 50 at 19 %, and the second is 30 net at 7 %, as the
        // asserted XML shows.
        var rechnung = Plattform.Entwurf(Heute);
        rechnung.KundeId = kunde.Id;
        // 10 % off 2 × 50 leaves 90 for the first position.
        rechnung.Positionen[0].RabattProzent = 10;
        // The surcharge applies to the Arbeitszeit position only: 10 % of 90 = 9, taxed at 19 %.
        rechnung.Zuschlaege.Add(new Zuschlag { Bezeichnung = "Anfahrt", Prozent = 10, Typen = "Arbeitszeit" });
        // Pruefen reports drafts as not finalized, so this step is what lets the XML be built.
        RechnungenRepository.Finalisieren(rechnung, FirmaRepository.Laden());
        return (rechnung, kunde);
    }

    /// <summary>
    /// Takes the first match anywhere below the root and throws if the element is absent.
    /// </summary>
    private static string Wert(XElement wurzel, XName name) => wurzel.Descendants(name).First().Value;

    [Fact]
    public void RechnungUndStornoAlsXRechnung()
    {
        var firma = Plattform.FirmaMitDaten();
        var (rechnung, kunde) = Finalisierte();
        Assert.Null(ERechnung.OriginalZu(rechnung));
        var (fehler, _) = ERechnung.Pruefen(rechnung, firma, kunde.Email, null);
        Assert.Empty(fehler);

        // A null original selects the Invoice form.
        var xml = XElement.Parse(ERechnung.Erzeugen(rechnung, firma, kunde.Email, kunde.Kundennummer, null));

        Assert.Equal("Invoice", xml.Name.LocalName);
        Assert.Equal("380", Wert(xml, Cbc + "InvoiceTypeCode"));
        Assert.Equal(rechnung.Rechnungsnummer, Wert(xml, Cbc + "ID"));
        Assert.Equal("K-7", Wert(xml, Cbc + "BuyerReference"));
        // The due date is 14 days after the invoice date.
        Assert.Equal(Heute.AddDays(14).ToString("yyyy-MM-dd"), Wert(xml, Cbc + "DueDate"));
        Assert.Equal("DE89370400440532013000", xml.Descendants(Cac + "PayeeFinancialAccount").Elements(Cbc + "ID").Single().Value);
        // 90 + 30 netto, Zuschlag 9 → 19 % auf 99 = 18,81, 7 % auf 30 = 2,10
        var summe = xml.Element(Cac + "LegalMonetaryTotal")!;
        // Compared by element order: line total 120, tax-exclusive 120 + 9 = 129, tax-inclusive
        // 129 + 20.91 = 149.91, charge total 9, payable 149.91. The 10 % discount sits in the
        // line, so no allowance total is expected.
        Assert.Equal(["120.00", "129.00", "149.91", "9.00", "149.91"], summe.Elements().Select(e => e.Value));
        Assert.Equal("20.91", xml.Element(Cac + "TaxTotal")!.Element(Cbc + "TaxAmount")!.Value);
        Assert.Equal(["18.81", "2.10"], xml.Descendants(Cac + "TaxSubtotal").Select(t => t.Element(Cbc + "TaxAmount")!.Value));
        // UN/ECE unit codes: HUR for the hours, H87 for pieces.
        Assert.Equal(["HUR", "H87"], xml.Descendants(Cbc + "InvoicedQuantity").Select(q => q.Attribute("unitCode")!.Value));

        // Stornieren returns a new document with its own number, and OriginalZu links it back to
        // the cancelled invoice.
        var storno = RechnungenRepository.Stornieren(rechnung.Id, "Falscher Kunde");
        var original = ERechnung.OriginalZu(storno);
        Assert.Equal(rechnung.Rechnungsnummer, original!.Rechnungsnummer);
        var gutschrift = XElement.Parse(ERechnung.Erzeugen(storno, firma, kunde.Email, kunde.Kundennummer, original));

        Assert.Equal("CreditNote", gutschrift.Name.LocalName);
        Assert.Equal("381", Wert(gutschrift, Cbc + "CreditNoteTypeCode"));
        Assert.Equal(storno.Rechnungsnummer, Wert(gutschrift, Cbc + "ID"));
        var verweis = gutschrift.Descendants(Cac + "InvoiceDocumentReference").Single();
        // The reference holds the original's number and issue date, in that element order.
        Assert.Equal([rechnung.Rechnungsnummer, Heute.ToString("yyyy-MM-dd")], verweis.Elements().Select(e => e.Value));
        // Credit note amounts and quantities stay positive, not negated.
        Assert.Equal("149.91", Wert(gutschrift, Cbc + "PayableAmount"));
        Assert.Equal("2", gutschrift.Descendants(Cbc + "CreditedQuantity").First().Value);
    }

    [Fact]
    public void PruefenNenntFehlendeAngaben()
    {
        var storno = new Rechnung { Status = "Storno", Rechnungsnummer = "R-2026-0009", EmpfaengerName = "A" };

        var (fehler, hinweise) = ERechnung.Pruefen(storno, new Firma { Firmenname = "Span" }, "", null);

        // A storno with no original, a company with only a name and no buyer e-mail together yield
        // eight errors and two hints.
        Assert.Equal(8, fehler.Count);
        Assert.Contains(fehler, f => f.Contains("Originalrechnung"));
        Assert.Contains(fehler, f => f.Contains("IBAN"));
        Assert.Contains(fehler, f => f.StartsWith("Käufer: Die E-Mail"));
        Assert.Equal(2, hinweise.Count);
        // A default Rechnung counts as a draft, and the country name is quoted back in the error.
        var (entwurf, _) = ERechnung.Pruefen(new Rechnung { EmpfaengerLand = "Frankreich" }, new Firma(), "", null);
        Assert.Contains(entwurf, f => f.Contains("nicht finalisiert"));
        Assert.Contains(entwurf, f => f.Contains("„Frankreich“"));
    }

    [Fact]
    public void ArchivEnthaeltXmlListeUndProtokoll()
    {
        Plattform.FirmaMitDaten();
        var (mitMail, _) = Finalisierte();
        var (ohneMail, _) = Finalisierte(email: "");
        // A draft is added next to the two finalized invoices, one of which has no buyer e-mail.
        RechnungenRepository.Speichern(Plattform.Entwurf(Heute));
        var ziel = Path.Combine(Path.GetTempPath(), $"archiv-{Guid.NewGuid():N}.zip");

        var ergebnis = Rechnungsarchiv.Erstellen(ziel);

        Assert.Equal(new Rechnungsarchiv.Ergebnis(2, 1, 1), ergebnis);
        using var zip = ZipFile.OpenRead(ziel);
        string Lesen(string name) => new StreamReader(zip.GetEntry(name)!.Open(), Encoding.UTF8).ReadToEnd();
        Assert.Equal("Invoice", XElement.Parse(Lesen($"XRechnung/{mitMail.Rechnungsnummer}.xml")).Name.LocalName);
        // Without a buyer e-mail Pruefen fails, so no XML is written and Protokoll.txt gives the
        // reason instead.
        Assert.Null(zip.GetEntry($"XRechnung/{ohneMail.Rechnungsnummer}.xml"));
        var liste = Lesen("Rechnungsliste.csv").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(3, liste.Length);
        // Rows are semicolon-separated with decimal commas.
        Assert.Contains(liste, z => z.StartsWith(mitMail.Rechnungsnummer + ";Rechnung;") && z.Contains(";149,91;"));
        var protokoll = Lesen("Protokoll.txt");
        Assert.Contains($"{ohneMail.Rechnungsnummer}: keine E-Rechnung erzeugt", protokoll);
        Assert.Contains("Käufer: Die E-Mail-Adresse fehlt", protokoll);
    }

    [Fact]
    public void SicherungWirdVerschluesseltGeprueftUndAbgelehnt()
    {
        Plattform.FirmaMitDaten();
        Finalisierte();
        var daten = ServerVerbindung.HolenBytes("/api/sicherung/export");

        var datei = Sicherungsdatei.Verschluesseln(daten, "sicherungs-passwort");

        // The customer name from the export must not appear in the encrypted bytes.
        Assert.DoesNotContain("Erika", Encoding.UTF8.GetString(datei));
        Assert.Equal(daten, Sicherungsdatei.Entschluesseln(datei, "sicherungs-passwort"));
        // Zusammenfassung reads the unencrypted export and counts its records per kind.
        var text = Sicherungsdatei.Zusammenfassung(daten);
        Assert.Contains($"Firma: {ServerVerbindung.Firma}", text);
        Assert.Contains("Kunden: 1\n", text);
        Assert.Contains("Rechnungen: 1\n", text);
        Assert.Contains("Eingangsrechnungen: 0\n", text);

        var falsch = Assert.Throws<SicherungsFehler>(() => Sicherungsdatei.Entschluesseln(datei, "anderes-passwort"));
        Assert.Contains("Passwort ist falsch", falsch.Message);
        // Flipping the lowest bit of the last byte must make decryption fail even with the right
        // password.
        datei[^1] ^= 1;
        Assert.Throws<SicherungsFehler>(() => Sicherungsdatei.Entschluesseln(datei, "sicherungs-passwort"));
        // Plain export bytes are not recognized as an encrypted backup file.
        var fremd = Assert.Throws<SicherungsFehler>(() => Sicherungsdatei.Entschluesseln(daten, "sicherungs-passwort"));
        Assert.Contains("keine Prinono-Sicherung", fremd.Message);
    }
}
