/*
 * Drives login, registration and the admin company list through the static ServerVerbindung, whose
 * session fields carry over between calls. Each test therefore creates a company with
 * Plattform.NeueFirma, reads the chef's name and only then logs out. Results come back as an (ok,
 * message) pair with German text. Data calls without a session throw ServerFehler.
 */
using Microsoft.AspNetCore.Builder;
using Rechenprogramm.Dienste;
using Rechenprogramm.Views;

namespace Rechenprogramm.Tests;

public class AnmeldungTests
{
    /// <summary>
    /// Blocks on the async call so the tests stay synchronous; the tuple is the success flag and
    /// the user-facing error text.
    /// </summary>
    private static (bool, string) Anmelden(string benutzer, string passwort) =>
        ServerVerbindung.AnmeldenAsync(benutzer, passwort).GetAwaiter().GetResult();

    /// <summary>
    /// Only company, user name and invitation vary; e-mail and password are fixed.
    /// </summary>
    private static (bool, string) Registrieren(string firma, string benutzer, string einladung) =>
        ServerVerbindung.RegistrierenAsync(firma, benutzer, "x@example.org", "geheim-passwort", einladung)
            .GetAwaiter().GetResult();

    [Fact]
    public void RegistrierenUndAnmelden()
    {
        var firma = Plattform.NeueFirma();
        // Read before Abmelden, which empties the session, as the assertion on Rolle shows.
        var chef = ServerVerbindung.Benutzer;
        ServerVerbindung.Abmelden();
        Assert.Equal("", ServerVerbindung.Rolle);

        var (ok, fehler) = Anmelden(chef, "geheim-passwort");

        Assert.True(ok, fehler);
        Assert.Equal("Chef", ServerVerbindung.Rolle);
        Assert.Equal(firma, ServerVerbindung.Firma);
        // LetzterBenutzer keeps the name of the last login after the session was cleared and
        // rebuilt.
        Assert.Equal(chef, ServerVerbindung.LetzterBenutzer);
        Assert.False(ServerVerbindung.IstAdmin);
    }

    [Fact]
    public void AblehnungenKommenAlsDeutscheMeldung()
    {
        Plattform.NeueFirma();
        var chef = ServerVerbindung.Benutzer;
        ServerVerbindung.Abmelden();

        var (ok, fehler) = Anmelden(chef, "falsches-passwort");
        Assert.False(ok);
        Assert.Equal("Benutzername oder Passwort ist falsch.", fehler);

        (ok, fehler) = Registrieren(Plattform.Neu("Firma"), chef, Plattform.Einladung);
        Assert.False(ok);
        Assert.Contains("schon vergeben", fehler);

        (ok, fehler) = Registrieren(Plattform.Neu("Firma"), Plattform.Neu("neu"), "falsch");
        Assert.False(ok);
        Assert.Contains("Einladungscode", fehler);

        // Ohne Anmeldung lehnt die Plattform jeden Datenaufruf als ServerFehler ab.
        Assert.Throws<ServerFehler>(() => ServerVerbindung.Holen<List<FirmaZeile>>("/api/admin/mandanten"));

        // A scheme-less address yields the unreachable message rather than an exception.
        ServerVerbindung.Adresse = "localhost:5080";   // ohne http://
        Assert.Equal((false, "Der Server unter localhost:5080 ist nicht erreichbar."), Anmelden(chef, "geheim-passwort"));

        // Ein Server, der die Anmeldung mit 200, aber ohne JSON beantwortet (etwa eine Anmeldeseite im WLAN).
        using var fremd = WebApplication.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning"]);
        fremd.MapPost("/api/anmelden", () => "<html>Willkommen</html>");
        fremd.StartAsync().GetAwaiter().GetResult();
        ServerVerbindung.Adresse = fremd.Urls.First();
        Assert.Equal((false, "Die Antwort des Servers ist unlesbar."), Anmelden(chef, "geheim-passwort"));
    }

    [Fact]
    public void AdminAendertPlanUndSperrtFirma()
    {
        var name = Plattform.NeueFirma();
        var chef = ServerVerbindung.Benutzer;
        ServerVerbindung.Abmelden();
        var (ok, fehler) = Anmelden(Plattform.AdminName, Plattform.AdminPasswort);
        Assert.True(ok, fehler);
        Assert.True(ServerVerbindung.IstAdmin);

        FirmaZeile Zeile() => ServerVerbindung.Holen<List<FirmaZeile>>("/api/admin/mandanten").Single(f => f.Name == name);
        var zeile = Zeile();
        // A new company starts on the Early plan, active, with one user.
        Assert.Equal(("Early", true, 1, "aktiv"), (zeile.Plan, zeile.Aktiv, zeile.AnzahlBenutzer, zeile.Status));

        // Each PUT carries one field, and the second leaves the plan set by the first untouched.
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/admin/mandanten/{zeile.Id}", new { plan = "Pro" });
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/admin/mandanten/{zeile.Id}", new { aktiv = false });
        zeile = Zeile();
        Assert.Equal(("Pro", "gesperrt"), (zeile.Plan, zeile.Status));
        Assert.Throws<ServerFehler>(() =>
            ServerVerbindung.Senden(HttpMethod.Put, $"/api/admin/mandanten/{zeile.Id}", new { plan = "Gold" }));

        ServerVerbindung.Abmelden();
        (ok, fehler) = Anmelden(chef, "geheim-passwort");
        Assert.False(ok);
        Assert.Contains("gesperrt", fehler);
    }
}
