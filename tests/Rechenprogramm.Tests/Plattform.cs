using Microsoft.AspNetCore.Builder;
using Rechenprogramm.Dienste;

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

    private static readonly WebApplication Server = Starten();
    private static int zaehler;

    private static WebApplication Starten()
    {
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
        ServerVerbindung.Adresse = Adresse;
        ServerVerbindung.Abmelden();
        var firma = Neu("Firma");
        var (ok, fehler) = ServerVerbindung.RegistrierenAsync(firma, Neu("chef"), "chef@example.org",
            "geheim-passwort", Einladung).GetAwaiter().GetResult();
        Assert.True(ok, fehler);
        return firma;
    }
}
