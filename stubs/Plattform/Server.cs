// Teil des Stand-ins für den Plattform-Server (siehe Program.cs): die Aufrufe.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

namespace Plattform;

public record Registrierung(string? Firma, string? Benutzer, string? Email, string? Passwort, string? Einladungscode);
public record Anmeldung(string? Benutzer, string? Passwort);
public record MandantAenderung(string? Plan, bool? Aktiv);
public record EingangImport(string? Dateiname, string? Daten);
public record Bezahlt(DateTimeOffset? BezahltAm);

public static class Server
{
    private static readonly string[] Plaene = ["Early", "Basic", "Pro", "VIP"];

    public static WebApplication Bauen(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNameCaseInsensitive = true);
        var app = builder.Build();
        var einstellungen = app.Configuration;
        var datei = einstellungen["Datei"] ?? "plattform.json";
        var zustand = Zustand.Laden(datei);
        var sitzungen = new Dictionary<string, Konto>();
        var sperre = new SemaphoreSlim(1, 1);

        Konto? admin = null;
        if (einstellungen["Admin:Benutzer"] is { Length: > 0 } adminName
            && einstellungen["Admin:Passwort"] is { Length: > 0 } adminPasswort)
        {
            admin = new Konto { Benutzer = adminName, Rolle = "Admin" };
            admin.PasswortSetzen(adminPasswort);
        }

        // Die Releases für UpdateDienst (Velopack), wie `vpk pack` sie schreibt: nur lesend; ohne Ordner nichts.
        var updates = Path.GetFullPath(einstellungen["Updates"] ?? "updates");
        if (Directory.Exists(updates))
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(updates), RequestPath = "/updates", ServeUnknownFileTypes = true
            });

        // Jeder Aufruf läuft unter der Sperre: der Zustand ist eine Datei, keine Datenbank.
        app.Use(async (kontext, weiter) =>
        {
            await sperre.WaitAsync();
            try { await weiter(kontext); }
            finally { sperre.Release(); }
        });

        Mandant? FirmaVon(Konto k) => zustand.Mandanten.FirstOrDefault(m => m.Id == k.FirmaId);

        IResult Antwort(Konto k)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            sitzungen[token] = k;
            return Results.Ok(new { token, benutzer = k.Benutzer, rolle = k.Rolle, firma = FirmaVon(k)?.Name ?? "" });
        }

        void Speichern() => zustand.Speichern(datei);

        // Wer ruft an? Ohne gültige Anmeldung, mit gesperrter Firma oder falscher Rolle: Ablehnung.
        Konto Wer(HttpContext http, params string[] rollen)
        {
            var kopf = http.Request.Headers.Authorization.ToString();
            if (!kopf.StartsWith("Bearer ") || !sitzungen.TryGetValue(kopf[7..], out var konto))
                throw new Ablehnung(401, "Bitte melde dich an.");
            var firma = FirmaVon(konto);
            if (firma is { Aktiv: false })
                throw new Ablehnung(403, "Deine Firma ist gesperrt. Bitte wende dich an den Betreiber.");
            if (rollen.Length > 0 && !rollen.Contains(konto.Rolle))
                throw new Ablehnung(403, konto.Rolle == "Mitarbeiter"
                    ? "Als Mitarbeiter kannst du nichts ändern. Änderungen nimmt der Chef vor."
                    : "Dafür fehlt deinem Konto die Berechtigung.");
            return konto;
        }

        app.Use(async (kontext, weiter) =>
        {
            try { await weiter(kontext); }
            catch (Ablehnung a)
            {
                kontext.Response.StatusCode = a.Status;
                await kontext.Response.WriteAsJsonAsync(new { fehler = a.Message });
            }
        });

        app.MapPost("/api/registrieren", (Registrierung r) =>
        {
            var firma = r.Firma?.Trim() ?? "";
            var benutzer = r.Benutzer?.Trim() ?? "";
            if (einstellungen["Einladungscode"] is { Length: > 0 } code && r.Einladungscode?.Trim() != code)
                throw new Ablehnung(403, "Der Einladungscode stimmt nicht.");
            if (firma.Length < 2 || benutzer.Length == 0)
                throw new Ablehnung(400, "Bitte Firma und Benutzername angeben.");
            if ((r.Passwort?.Length ?? 0) < 10)
                throw new Ablehnung(400, "Das Passwort muss mindestens 10 Zeichen lang sein.");
            if (BenutzerVergeben(zustand, admin, benutzer))
                throw new Ablehnung(409, "Dieser Benutzername ist schon vergeben.");
            var mandant = new Mandant { Id = Guid.NewGuid(), Name = firma, Email = r.Email?.Trim() ?? "", ErstelltAm = DateTime.UtcNow };
            var konto = new Konto { Benutzer = benutzer, Rolle = "Chef", FirmaId = mandant.Id };
            konto.PasswortSetzen(r.Passwort!);
            zustand.Mandanten.Add(mandant);
            zustand.Konten.Add(konto);
            Speichern();
            return Antwort(konto);
        });

        app.MapPost("/api/anmelden", (Anmeldung a) =>
        {
            var name = a.Benutzer?.Trim() ?? "";
            var konto = admin != null && Gleich(admin.Benutzer, name)
                ? admin
                : zustand.Konten.FirstOrDefault(k => Gleich(k.Benutzer, name));
            if (konto == null || !konto.PasswortStimmt(a.Passwort ?? ""))
                throw new Ablehnung(401, "Benutzername oder Passwort ist falsch.");
            if (FirmaVon(konto) is { Aktiv: false })
                throw new Ablehnung(403, "Deine Firma ist gesperrt. Bitte wende dich an den Betreiber.");
            return Antwort(konto);
        });

        app.MapPost("/api/abmelden", (HttpContext http) =>
        {
            Wer(http);
            sitzungen.Remove(http.Request.Headers.Authorization.ToString()[7..]);
            return Results.NoContent();
        });

        app.MapGet("/api/admin/mandanten", (HttpContext http) =>
        {
            Wer(http, "Admin");
            return zustand.Mandanten.Select(m => new
            {
                m.Id, m.Name, m.Aktiv, m.ErstelltAm, m.Plan,
                AnzahlBenutzer = zustand.Konten.Count(k => k.FirmaId == m.Id)
            });
        });

        app.MapPut("/api/admin/mandanten/{id:guid}", (HttpContext http, Guid id, MandantAenderung a) =>
        {
            Wer(http, "Admin");
            var m = zustand.Mandanten.FirstOrDefault(m => m.Id == id)
                    ?? throw new Ablehnung(404, "Diese Firma gibt es nicht.");
            if (a.Plan != null)
                m.Plan = Plaene.Contains(a.Plan) ? a.Plan : throw new Ablehnung(400, $"Den Plan \"{a.Plan}\" gibt es nicht.");
            if (a.Aktiv is bool aktiv)
                m.Aktiv = aktiv;
            Speichern();
            return Results.NoContent();
        });

        app.MapGet("/api/mitarbeiter", (HttpContext http) =>
        {
            var chef = Wer(http, "Chef");
            return zustand.Konten.Where(k => k.FirmaId == chef.FirmaId).Select(k => new { k.Benutzer, k.Rolle });
        });

        app.MapPost("/api/mitarbeiter", (HttpContext http, Anmeldung a) =>
        {
            var chef = Wer(http, "Chef");
            var benutzer = a.Benutzer?.Trim() ?? "";
            if (benutzer.Length == 0)
                throw new Ablehnung(400, "Bitte einen Benutzernamen angeben.");
            if ((a.Passwort?.Length ?? 0) < 10)
                throw new Ablehnung(400, "Das Passwort muss mindestens 10 Zeichen lang sein.");
            if (BenutzerVergeben(zustand, admin, benutzer))
                throw new Ablehnung(409, "Dieser Benutzername ist schon vergeben.");
            var konto = new Konto { Benutzer = benutzer, Rolle = "Mitarbeiter", FirmaId = chef.FirmaId };
            konto.PasswortSetzen(a.Passwort!);
            zustand.Konten.Add(konto);
            Speichern();
            return Results.NoContent();
        });

        // Die Daten einer Firma: lesen darf jedes Konto der Firma, ändern nur der Chef.
        Dictionary<string, SortedDictionary<int, JsonObject>> Daten(HttpContext http, bool aendern)
        {
            var konto = aendern ? Wer(http, "Chef") : Wer(http);
            if (konto.FirmaId is not Guid firma)
                throw new Ablehnung(403, "Der Betreiber sieht keine Daten der Firmen.");
            return zustand.Tabellen.TryGetValue(firma, out var tabellen) ? tabellen : zustand.Tabellen[firma] = [];
        }

        SortedDictionary<int, JsonObject> Tabelle(HttpContext http, string name, bool aendern) =>
            Daten(http, aendern).TryGetValue(name, out var tabelle) ? tabelle
                : throw new Ablehnung(404, $"Die Tabelle \"{name}\" gibt es nicht.");

        app.MapPut("/api/datenbank/{tabelle:regex(^[a-z]+$)}", (HttpContext http, string tabelle) =>
        {
            if (Daten(http, false).TryAdd(tabelle, []))
                Speichern();
            return Results.NoContent();
        });

        app.MapGet("/api/datenbank/{tabelle}", (HttpContext http, string tabelle) =>
            Results.Json(Tabelle(http, tabelle, false).Values));

        app.MapGet("/api/datenbank/{tabelle}/{id:int}", (HttpContext http, string tabelle, int id) =>
            Tabelle(http, tabelle, false).TryGetValue(id, out var zeile)
                ? Results.Json(zeile)
                : throw new Ablehnung(404, "Diesen Eintrag gibt es nicht."));

        app.MapPost("/api/datenbank/{tabelle}", (HttpContext http, string tabelle, JsonObject zeile) =>
        {
            var zeilen = Tabelle(http, tabelle, true);
            var id = zeilen.Count == 0 ? 1 : zeilen.Keys.Max() + 1;
            zeile["id"] = id;
            zeilen[id] = zeile;
            Speichern();
            return Results.Ok(new { id });
        });

        app.MapPut("/api/datenbank/{tabelle}/{id:int}", (HttpContext http, string tabelle, int id, JsonObject zeile) =>
        {
            zeile["id"] = id;
            Tabelle(http, tabelle, true)[id] = zeile;
            Speichern();
            return Results.NoContent();
        });

        app.MapDelete("/api/datenbank/{tabelle}/{id:int}", (HttpContext http, string tabelle, int id) =>
        {
            if (Tabelle(http, tabelle, true).Remove(id))
                Speichern();
            return Results.NoContent();
        });

        // Empfangene E-Rechnungen: nur für den Chef; nichts löscht ein Original.
        EingangEintrag Eingang(HttpContext http, int id)
        {
            var chef = Wer(http, "Chef");
            return zustand.Eingang.FirstOrDefault(e => e.Id == id && e.FirmaId == chef.FirmaId)
                   ?? throw new Ablehnung(404, "Diese Eingangsrechnung gibt es nicht.");
        }

        app.MapGet("/api/eingang", (HttpContext http) =>
        {
            var chef = Wer(http, "Chef");
            return zustand.Eingang.Where(e => e.FirmaId == chef.FirmaId).OrderByDescending(e => e.EingegangenAm)
                .Select(e => new
                {
                    e.Id, Lieferant = e.Detail.Lieferant.Name, Rechnungsnummer = e.Detail.Nummer,
                    Rechnungsdatum = e.Detail.Datum, e.Detail.Brutto, e.Detail.Zahlbetrag, e.Detail.Waehrung,
                    e.BezahltAm, e.Dateiname, e.EingegangenAm, e.ImportiertVon,
                    StatusText = e.BezahltAm != null ? "bezahlt"
                        : e.Detail.Faelligkeit < DateTime.Today ? "überfällig" : "offen"
                });
        });

        app.MapGet("/api/eingang/{id:int}", (HttpContext http, int id) => Eingang(http, id).Detail);

        app.MapGet("/api/eingang/{id:int}/original", (HttpContext http, int id) =>
            Results.File(Eingang(http, id).Daten, "application/xml"));

        app.MapPost("/api/eingang", (HttpContext http, EingangImport import) =>
        {
            var chef = Wer(http, "Chef");
            byte[] daten;
            try { daten = Convert.FromBase64String(import.Daten ?? ""); }
            catch (FormatException) { throw new Ablehnung(400, "Die Datei ist nicht lesbar übertragen worden."); }
            var detail = XRechnungLeser.Lesen(daten);
            var frueher = zustand.Eingang.FirstOrDefault(e => e.FirmaId == chef.FirmaId
                && (e.Daten.AsSpan().SequenceEqual(daten)
                    || (e.Detail.Nummer == detail.Nummer && e.Detail.Lieferant.Name == detail.Lieferant.Name)));
            if (frueher != null)
                throw new Ablehnung(409, $"Die Rechnung {detail.Nummer} von {detail.Lieferant.Name} wurde bereits am " +
                                         $"{frueher.EingegangenAm.ToLocalTime():dd.MM.yyyy} importiert.");
            var eintrag = new EingangEintrag
            {
                Id = zustand.Eingang.Count == 0 ? 1 : zustand.Eingang.Max(e => e.Id) + 1,
                FirmaId = chef.FirmaId!.Value, Dateiname = import.Dateiname ?? "", Daten = daten,
                EingegangenAm = DateTime.UtcNow, ImportiertVon = chef.Benutzer, Detail = detail
            };
            zustand.Eingang.Add(eintrag);
            Speichern();
            return Results.Ok(new { id = eintrag.Id });
        });

        app.MapPut("/api/eingang/{id:int}/bezahlt", (HttpContext http, int id, Bezahlt b) =>
        {
            Eingang(http, id).BezahltAm = b.BezahltAm?.Date;
            Speichern();
            return Results.NoContent();
        });

        app.MapGet("/api/sicherung/export", (HttpContext http) =>
        {
            var tabellen = Daten(http, true);   // nur der Chef
            var chef = Wer(http);
            return Results.Json(new
            {
                firma = FirmaVon(chef)!.Name,
                erstelltAm = DateTime.UtcNow,
                tabellen = tabellen.ToDictionary(t => t.Key, t => t.Value.Values),
                eingang = zustand.Eingang.Where(e => e.FirmaId == chef.FirmaId).Select(e => new
                {
                    e.Id, e.Dateiname, e.EingegangenAm, e.ImportiertVon, e.BezahltAm, original = e.Daten
                })
            });
        });

        return app;
    }

    private static bool Gleich(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static bool BenutzerVergeben(Zustand zustand, Konto? admin, string name) =>
        (admin != null && Gleich(admin.Benutzer, name)) || zustand.Konten.Any(k => Gleich(k.Benutzer, name));
}

/// <summary>Eine Ablehnung: wird zu einer 4xx-Antwort mit {"fehler": "…"}.</summary>
public class Ablehnung(int status, string meldung) : Exception(meldung)
{
    public int Status { get; } = status;
}
