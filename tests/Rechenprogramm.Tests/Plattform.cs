using Microsoft.AspNetCore.Builder;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rechenprogramm.Tests;

/// <summary>
/// Startet den Stand-in der Plattform einmal im Prozess auf 127.0.0.1 mit einem freien Port
/// und einer eigenen Datei; die Tests legen jeweils ihre eigene Firma an.
/// </summary>
public static class Plattform
{
    public const string Einladung = "TEST-EINLADUNG";
    public const string AdminName = "betreiber";
    public const string AdminPasswort = "betreiber-passwort";

    /// <summary>
    /// Built on first use of this class and kept for the whole run; each test needs its own firm
    /// because all tests share this server and the static ServerVerbindung.
    /// </summary>
    private static readonly WebApplication Server = Starten();
    /// <summary>
    /// Counter for Neu: it keeps names apart within a run, and the cut to 20 characters still
    /// leaves part of the GUID.
    /// </summary>
    private static int zaehler;

    private static WebApplication Starten()
    {
        // Port 0 lets the system pick a free port; Adresse reads the port actually bound from
        // Urls.
        var app = global::Plattform.Server.Bauen([
            "--urls", "http://127.0.0.1:0",
            "--Datei", Path.Combine(Path.GetTempPath(), $"plattform-{Guid.NewGuid():N}.json"),
            "--Admin:Benutzer", AdminName, "--Admin:Passwort", AdminPasswort,
            "--Einladungscode", Einladung,
            "--Logging:LogLevel:Default", "Warning"]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static string Adresse => Server.Urls.First();

    /// <summary>Ein neuer, eindeutiger Name für Firmen und Benutzer eines Tests.</summary>
    public static string Neu(string vorsilbe) => $"{vorsilbe}{Interlocked.Increment(ref zaehler)}-{Guid.NewGuid():N}"[..20];

    /// <summary>Registriert eine neue Firma und ist danach als ihr Chef angemeldet.</summary>
    public static string NeueFirma()
    {
        // NeueFirma is the reset point after tests that moved Adresse elsewhere.
        ServerVerbindung.Adresse = Adresse;
        // Wie App.Abmelden: Verbindung und Zwischenspeicher der Sitzung zurücksetzen.
        ServerVerbindung.Abmelden();
        // The cached firm and design of the previous test's firm must not reach the new one.
        FirmaRepository.Zuruecksetzen();
        DesignRepository.Zuruecksetzen();
        var firma = Neu("Firma");
        var (ok, fehler) = ServerVerbindung.RegistrierenAsync(firma, Neu("chef"), "chef@example.org",
            "geheim-passwort", Einladung).GetAwaiter().GetResult();
        Assert.True(ok, fehler);
        return firma;
    }

    /// <summary>Eine neue Firma mit Tabellen (wie MainWindow) und vollständigen Firmendaten.</summary>
    public static Firma FirmaMitDaten()
    {
        NeueFirma();
        // Tables must exist before FirmaRepository.Speichern and the repositories can write.
        Datenbank.Erstellen();
        RechnungsSchema.Erstellen();
        // Payment term 10 days, so tests can tell it from the 14 days of Entwurf.
        var firma = new Firma
        {
            Firmenname = "Tischlerei Span", Inhaber = "Jana Span", Strasse = "Werkstraße 3", Plz = "12345",
            Ort = "Holzhausen", Telefon = "0301234567", Email = "info@span.example", Steuernummer = "123/456/78901",
            UstIdNr = "DE123456789", Bank = "Testbank", Iban = "DE89 3704 0044 0532 0130 00", Bic = "COBADEFFXXX",
            ZahlungszielTage = 10
        };
        FirmaRepository.Speichern(firma);
        return firma;
    }

    /// <summary>Ein Entwurf an einen Kunden: 2 Stunden zu 50 € (19 %), 3 Stück zu 10 € (7 %).</summary>
    public static Rechnung Entwurf(DateTime datum) => new()
    {
        Rechnungsdatum = datum,
        ZahlungszielTage = 14,
        EmpfaengerName = "Erika Mustermann", EmpfaengerStrasse = "Musterweg 1", EmpfaengerPlz = "54321",
        EmpfaengerOrt = "Musterstadt", EmpfaengerLand = "Deutschland",
        Positionen =
        {
            new() { Typ = "Arbeitszeit", Leistungstag = datum, Bezeichnung = "Montage", Menge = 2, Einheit = "h", Einzelpreis = 50m },
            new() { Typ = "Ware", Leistungstag = datum, Bezeichnung = "Buch", Menge = 3, Einheit = "Stk", Einzelpreis = 10m, Steuersatz = 7m },
        }
    };
}
