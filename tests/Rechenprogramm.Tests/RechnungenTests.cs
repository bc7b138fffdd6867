/*
 * xUnit tests that run invoices, their calculation, the mandatory-field check, master data and
 * invoice design against the platform server that `Plattform` starts once per process. Each
 * server-bound test first calls `Plattform.FirmaMitDaten`, which registers a fresh firm, resets
 * the cached session data and creates the tables, so tests do not see each other's records. The
 * calculation and check tests work only on in-memory objects and need no login. The assembly turns
 * off test parallelization because `ServerVerbindung` keeps one static session.
 */
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;
using Rechenprogramm.Views;

namespace Rechenprogramm.Tests;

public class RechnungenTests
{
    /// <summary>
    /// Every date comes from this one value, so the year in expected numbers such as R-{Year}-0001
    /// matches the invoice dates.
    /// </summary>
    private static readonly DateTime Heute = DateTime.Today;

    [Fact]
    public void EntwurfWirdGespeichertUndGeladen()
    {
        Plattform.FirmaMitDaten();
        var entwurf = Plattform.Entwurf(Heute);
        entwurf.Zuschlaege.Add(new Zuschlag { Bezeichnung = "Anfahrt", Prozent = 10, Typen = "Arbeitszeit" });

        RechnungenRepository.Speichern(entwurf);
        var geladen = RechnungenRepository.Laden(entwurf.Id)!;

        // `Speichern` writes the new key back into the object it was given.
        Assert.NotEqual(0, entwurf.Id);
        Assert.Equal(("Entwurf", null, "Erika Mustermann"), (geladen.Status, geladen.Rechnungsnummer, geladen.EmpfaengerName));
        // Net per line is quantity × unit price: 2 × 50 = 100 and 3 × 10 = 30.
        Assert.Equal([100m, 30m], geladen.Positionen.Select(p => p.GesamtNetto));
        Assert.Equal("Anfahrt", Assert.Single(geladen.Zuschlaege).Bezeichnung);
        // The draft carries 14 days, but the setting must be 10, the firm's value from
        // `FirmaMitDaten`.
        Assert.Equal(10, EinstellungenRepository.ZahlungszielTage);
    }

    [Fact]
    public void FinalisierenVergibtNummernUndFriertFirmaEin()
    {
        var firma = Plattform.FirmaMitDaten();
        var erste = Plattform.Entwurf(Heute);
        var zweite = Plattform.Entwurf(Heute);
        // Only the second invoice is stored beforehand; the numbers below follow the order of
        // finalization, not the order of saving.
        RechnungenRepository.Speichern(zweite);

        RechnungenRepository.Finalisieren(erste, FirmaRepository.Laden());
        Assert.Equal(Heute, RechnungenRepository.LetztesFinalDatum(Heute.Year));
        RechnungenRepository.Finalisieren(zweite, FirmaRepository.Laden());
        FirmaRepository.Speichern(new Firma { Firmenname = "Neuer Name" });

        var geladen = RechnungenRepository.Laden(erste.Id)!;
        Assert.Equal($"R-{Heute.Year}-0001", geladen.Rechnungsnummer);
        Assert.Equal($"R-{Heute.Year}-0002", RechnungenRepository.Laden(zweite.Id)!.Rechnungsnummer);
        Assert.Equal("Final", geladen.Status);
        Assert.Equal(firma.Firmenname, RechnungenRepository.FirmaDerRechnung(geladen).Firmenname);
        Assert.Equal("Neuer Name", RechnungenRepository.FirmaDerRechnung(Plattform.Entwurf(Heute)).Firmenname);
        Assert.Equal($"R-{Heute.Year}-0003", RechnungenRepository.NaechsteNummer(Heute.Year));
    }

    [Fact]
    public void StornoErzeugtGegenrechnung()
    {
        Plattform.FirmaMitDaten();
        var original = Plattform.Entwurf(Heute.AddDays(-1));
        // The original becomes R-{Year}-0001 and is marked paid before the reversal.
        RechnungenRepository.Finalisieren(original, FirmaRepository.Laden());
        RechnungenRepository.BezahltSetzen(original.Id, Heute);

        var storno = RechnungenRepository.Stornieren(original.Id, "Doppelt berechnet");

        Assert.Equal($"R-{Heute.Year}-0002", storno.Rechnungsnummer);
        // The reversal is dated today, not on the original's date from yesterday.
        Assert.Equal(("Storno", Heute, "Doppelt berechnet"), (storno.Status, storno.Rechnungsdatum, storno.StornoGrund));
        var zeile = Assert.Single(RechnungenUebersicht.Alle(istStorno: true));
        // Gross of the original is 100 + 19 % = 119 plus 30 + 7 % = 32.10, so 151.10. The reversal
        // carries it negated and points to the original's number.
        Assert.Equal((-151.10m, original.Rechnungsnummer, "Stornorechnung"), (zeile.Brutto, zeile.StornoZuNummer, zeile.StatusText));
        var alt = Assert.Single(RechnungenUebersicht.Alle());
        // Without `istStorno` the overview lists only the original. It is now cancelled and keeps
        // its amount and its paid flag.
        Assert.Equal(("Storniert", 151.10m, true), (alt.Status, alt.Brutto, alt.IstBezahlt));
        Assert.Throws<InvalidOperationException>(() => RechnungenRepository.Stornieren(original.Id, "nochmal"));
    }

    [Fact]
    public void RegelnDerRechnungWerdenDurchgesetzt()
    {
        Plattform.FirmaMitDaten();
        var entwurf = Plattform.Entwurf(Heute);
        RechnungenRepository.Speichern(entwurf);
        // Only final invoices can be marked paid, so a draft is rejected.
        var ex = Assert.Throws<InvalidOperationException>(() => RechnungenRepository.BezahltSetzen(entwurf.Id, Heute));
        Assert.Contains("finalisiert", ex.Message);

        RechnungenRepository.Finalisieren(entwurf, FirmaRepository.Laden());
        Assert.Throws<InvalidOperationException>(() => RechnungenRepository.Speichern(entwurf));
        Assert.Throws<InvalidOperationException>(() => RechnungenRepository.Loeschen(entwurf.Id));
        // Auch eine veraltete Kopie als Entwurf ändert die finalisierte Rechnung nicht.
        var veraltet = Plattform.Entwurf(Heute);
        veraltet.Id = entwurf.Id;
        Assert.Throws<InvalidOperationException>(() => RechnungenRepository.Speichern(veraltet));

        var geloescht = Plattform.Entwurf(Heute);
        RechnungenRepository.Speichern(geloescht);
        RechnungenRepository.Loeschen(geloescht.Id);
        // The deleted draft is gone, and the final invoice is still the only one listed.
        Assert.Equal([entwurf.Id], RechnungenRepository.Alle().Select(r => r.Id));
    }

    [Fact]
    public void MitarbeiterLiestNurUndBetreiberSiehtNichts()
    {
        Plattform.FirmaMitDaten();
        var rechnung = Plattform.Entwurf(Heute);
        RechnungenRepository.Speichern(rechnung);
        var name = Plattform.Neu("team");
        // The chef creates an employee account. A second POST with the same name must be refused
        // with `ServerFehler`.
        ServerVerbindung.Senden(HttpMethod.Post, "/api/mitarbeiter", new { benutzer = name, passwort = "team-passwort" });
        var konten = ServerVerbindung.Holen<List<MitarbeiterZeile>>("/api/mitarbeiter");
        Assert.Equal(["Chef", "Mitarbeiter"], konten.Select(k => k.Rolle));
        Assert.Throws<ServerFehler>(() =>
            ServerVerbindung.Senden(HttpMethod.Post, "/api/mitarbeiter", new { benutzer = name, passwort = "team-passwort" }));
        ServerVerbindung.Abmelden();

        var (ok, fehler) = ServerVerbindung.AnmeldenAsync(name, "team-passwort").GetAwaiter().GetResult();
        Assert.True(ok, fehler);
        Assert.Equal("Mitarbeiter", ServerVerbindung.Rolle);
        // After each login, `Datenbank.Erstellen` runs again, in the same order `FirmaMitDaten`
        // uses after registration.
        Datenbank.Erstellen();
        Assert.Equal("Erika Mustermann", Assert.Single(RechnungenUebersicht.Alle()).Empfaenger);
        // The employee can read the overview but gets a server refusal naming the role when
        // writing. Listing accounts is refused too.
        var abgelehnt = Assert.Throws<ServerFehler>(() => RechnungenRepository.Speichern(rechnung));
        Assert.Contains("Mitarbeiter", abgelehnt.Message);
        Assert.Throws<ServerFehler>(() => ServerVerbindung.Holen<List<MitarbeiterZeile>>("/api/mitarbeiter"));

        ServerVerbindung.Abmelden();
        ServerVerbindung.AnmeldenAsync(Plattform.AdminName, Plattform.AdminPasswort).GetAwaiter().GetResult();
        Datenbank.Erstellen();
        // The operator account belongs to no firm, so even reading invoices fails.
        Assert.Throws<ServerFehler>(() => Datenbank.Alle<Rechnung>("rechnungen"));
    }

    [Fact]
    public void BerechnungMitRabattZuschlagUndZweiSaetzen()
    {
        var rechnung = Plattform.Entwurf(Heute);
        rechnung.Positionen[0].RabattProzent = 10;       // 2 h × 50 € − 10 % = 90 €
        rechnung.Positionen.Add(new() { Typ = "Gerät", Bezeichnung = "Bagger", Menge = 1.5m, Einzelpreis = 33.33m });
        rechnung.Zuschlaege.Add(new() { Bezeichnung = "Nacht", Prozent = 25, Typen = "Arbeitszeit;Gerät", Steuersatz = 19 });

        // This needs no server: the `Berechnung.Berechne` result depends only on the invoice
        // object.
        var s = Berechnung.Berechne(rechnung);

        // Each line is rounded before summing: 90 + 30 + 50 = 170, not 169.995.
        Assert.Equal(90m + 30m + 50m, s.ZwischensummeNetto);   // 1,5 × 33,33 = 49,995 → 50,00
        var zuschlag = Assert.Single(s.Zuschlaege);
        // The surcharge base holds only the typed lines after discount: 90 (Arbeitszeit) + 50
        // (Gerät) = 140, and 25 % of that is 35.
        Assert.Equal((140m, 35m), (zuschlag.Basis, zuschlag.Betrag));
        Assert.Equal(205m, s.NettoGesamt);
        // The 19 % base is 90 + 50 + 35 = 175, giving 33.25, and the 7 % base is 30, giving 2.10.
        // This shows that the unset rates of the first and third lines fall into the 19 % group.
        Assert.Equal([new SteuerZeile(19, 175m, 33.25m), new SteuerZeile(7, 30m, 2.10m)], s.Steuern);
        // Tax is 33.25 + 2.10 = 35.35, and gross is 205 + 35.35 = 240.35.
        Assert.Equal((35.35m, 240.35m), (s.SteuerGesamt, s.BruttoGesamt));
    }

    [Fact]
    public void PflichtpruefungNenntFehlerUndHinweise()
    {
        var vollstaendig = new Firma
        {
            Firmenname = "Span", Strasse = "Weg 1", Plz = "12345", Ort = "Ort", Steuernummer = "1", Iban = "DE1"
        };
        // These six firm fields are enough for an invoice dated today to pass.
        Assert.True(Pflichtpruefung.Pruefe(Plattform.Entwurf(Heute), vollstaendig, Heute).Ok);

        var rechnung = Plattform.Entwurf(Heute.AddDays(-3));
        rechnung.EmpfaengerOrt = "";
        rechnung.Positionen[1].Steuersatz = 0;
        // Four faults are built in: a firm with only a name, an empty recipient town, a 0 % line
        // and a date three days before the reference date `Heute`.
        var ergebnis = Pflichtpruefung.Pruefe(rechnung, new Firma { Firmenname = "Span" }, Heute);

        Assert.False(ergebnis.Ok);
        Assert.Equal(4, ergebnis.Fehler.Count);
        Assert.Contains(ergebnis.Fehler, f => f.Contains("Anschrift deiner Firma"));
        Assert.Contains(ergebnis.Fehler, f => f.Contains("Steuernummer"));
        Assert.Contains(ergebnis.Fehler, f => f.Contains("Anschrift des Empfängers"));
        Assert.Contains(ergebnis.Fehler, f => f.Contains("vor dem"));
        // A missing IBAN and a 0 % rate count only as hints, while a missing tax number is an
        // error.
        Assert.Equal(2, ergebnis.Hinweise.Count);   // 0 % und fehlende IBAN
        Assert.Contains("keine Positionen",
            Assert.Single(Pflichtpruefung.Pruefe(new Rechnung { EmpfaengerName = "A", EmpfaengerStrasse = "B",
                EmpfaengerPlz = "C", EmpfaengerOrt = "D" }, vollstaendig, null).Fehler));
    }

    [Fact]
    public void StammdatenWerdenGespeichertArchiviertUndGelistet()
    {
        Plattform.FirmaMitDaten();
        var bohren = new Artikel { Typ = "Arbeitszeit", Bezeichnung = "Bohren", Einheit = "h", Preis = 45m };
        ArtikelRepository.Speichern(bohren);
        ArtikelRepository.Speichern(new Artikel { Typ = "Ware", Bezeichnung = "Dübel", PreisNetto = 0.2m });
        var kunde = new Kunde { Kundenart = "Unternehmen", Firmenname = "Bau AG", Email = "bau@example.org" };
        KundenRepository.Speichern(kunde);

        ArtikelRepository.ArchivierenSetzen(bohren.Id, true);
        KundenRepository.ArchivierenSetzen(kunde.Id, true);

        Assert.Empty(ArtikelRepository.Alle("Arbeitszeit"));
        var archiviert = Assert.Single(ArtikelRepository.Alle("Arbeitszeit", archivierte: true));
        // `Preis` and `PreisNetto` show the same value. `Bohren` set `Preis` and reads back 45 as
        // `PreisNetto`; `Dübel` works the other way round.
        Assert.Equal((45m, true), (archiviert.PreisNetto, archiviert.Archiviert));
        Assert.Equal(0.2m, Assert.Single(ArtikelRepository.Alle("Ware")).Preis);
        // `Alle(false)` hides archived customers, and `Alle(true)` lists them. For a company,
        // `Anzeigename` shows the firm name.
        Assert.Empty(KundenRepository.Alle(false));
        Assert.Equal("Bau AG", Assert.Single(KundenRepository.Alle(true)).Anzeigename);
    }

    [Fact]
    public void DesignMitBriefkopfBildWirdGespeichertUndEingefroren()
    {
        Plattform.FirmaMitDaten();
        var pfad = Path.Combine(Path.GetTempPath(), "briefkopf.png");
        File.WriteAllBytes(pfad, [1, 2, 3]);
        var design = DesignRepository.Laden();
        design.Modus = "Kopf";
        design.BildDatei = DesignRepository.BildImportieren(pfad);
        Assert.Equal(design.BildDatei, DesignRepository.BildImportieren(pfad));   // dasselbe Bild nur einmal
        DesignRepository.Speichern(design);
        DesignRepository.DruckMitBriefkopf = true;
        var rechnung = Plattform.Entwurf(Heute);
        RechnungenRepository.Finalisieren(rechnung, FirmaRepository.Laden());

        // The file keeps its name but gets new content. After the cache reset, importing it yields
        // the new name `briefkopf-2.png` and does not reuse `briefkopf.png`.
        File.WriteAllBytes(pfad, [4, 5]);
        DesignRepository.Zuruecksetzen();
        Assert.Equal("briefkopf-2.png", DesignRepository.BildImportieren(pfad));
        var geladen = DesignRepository.Laden();
        // The saved design and the letterhead print flag are read back from the server after the
        // reset.
        Assert.Equal(("Kopf", "briefkopf.png", true, true), (geladen.Modus, geladen.BildDatei, geladen.Vorhanden, DesignRepository.DruckMitBriefkopf));
        // The stored image still holds the first content.
        Assert.Equal([1, 2, 3], DesignRepository.BildDaten("briefkopf.png"));
        DesignRepository.Speichern(new Rechnungsdesign());
        // Saving a default design later does not change the design frozen into the final invoice.
        Assert.Equal("Kopf", RechnungenRepository.DesignDerRechnung(RechnungenRepository.Laden(rechnung.Id)!).Modus);
    }

    [Fact]
    public void UngespeichertesDesignErreichtKeineRechnung()
    {
        Plattform.FirmaMitDaten();
        var design = DesignRepository.Laden();
        design.Modus = "Kopf";
        var erste = Plattform.Entwurf(Heute);
        // The design is changed only in memory at this point, so the first invoice gets the stored
        // default mode `Seite`.
        RechnungenRepository.Finalisieren(erste, FirmaRepository.Laden());
        DesignRepository.Speichern(design);
        design.RandOben = 99;   // nach dem Speichern geändert, nicht gespeichert
        var zweite = Plattform.Entwurf(Heute);
        RechnungenRepository.Finalisieren(zweite, FirmaRepository.Laden());

        Assert.Equal("Seite", RechnungenRepository.Laden(erste.Id)!.DesignStand!.Modus);
        var stand = RechnungenRepository.Laden(zweite.Id)!.DesignStand!;
        // The second invoice takes the saved design: mode `Kopf` and top margin 20, not the 99
        // that was set after saving.
        Assert.Equal(("Kopf", 20d), (stand.Modus, stand.RandOben));
    }
}
