/*
 * Holds the session with the platform and routes every HTTP request through Schicken, which adds
 * the Bearer token, sends the body as JSON and turns connection failures and rejected requests
 * into ServerFehler with a German message. A successful Anmelden stores token, user, firm and role
 * in static state that IstAdmin and all data calls read; Abmelden clears it. Address and last user
 * are read once from a JSON file under local application data and written back after each
 * successful login.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Rechenprogramm.Dienste;

/// <summary>
/// Ein Fehler der Plattform (Ablehnung oder keine Verbindung), mit einer deutschen Meldung.
/// </summary>
public class ServerFehler(string message) : Exception(message);

/// <summary>
/// Die Verbindung zur Plattform: Anmeldung und die Aufrufe, über die alle Daten laufen.
/// Adresse und letzter Benutzer bleiben auf diesem PC gespeichert.
/// </summary>
public static class ServerVerbindung
{
    /// <summary>
    /// Web defaults: camelCase property names and case-insensitive reading, for requests and
    /// responses alike.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// One client for all calls; after 30 seconds a request is cancelled and reported as not
    /// reachable.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };

    private record Gemerkt(string Adresse, string LetzterBenutzer);

    private static string Merkdatei => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinono", "verbindung.json");

    /// <summary>
    /// Read once when the type is first used; Adresse and LetzterBenutzer start from it.
    /// </summary>
    private static readonly Gemerkt Start = Lesen();

    public static string Adresse { get; set; } = Start.Adresse;
    public static string LetzterBenutzer { get; private set; } = Start.LetzterBenutzer;

    /// <summary>
    /// Null until a login succeeds; while set, every request carries it as Bearer token.
    /// </summary>
    private static string? token;
    public static string Benutzer { get; private set; } = "";
    public static string Firma { get; private set; } = "";
    public static string Rolle { get; private set; } = "";
    public static bool IstAdmin => Rolle == "Admin";

    public static Version ClientVersion =>
        typeof(ServerVerbindung).Assembly.GetName().Version ?? new Version(0, 0, 0);

    public static Task<(bool, string)> AnmeldenAsync(string benutzer, string passwort) =>
        Anmelden("/api/anmelden", new { benutzer, passwort });

    public static Task<(bool, string)> RegistrierenAsync(string firma, string benutzer, string email,
        string passwort, string einladung) =>
        Anmelden("/api/registrieren", new { firma, benutzer, email, passwort, einladungscode = einladung });

    /// <summary>
    /// Schicken blocks, so it runs via Task.Run; session state is set only after the response
    /// parsed, so a failed login leaves the previous values.
    /// </summary>
    private static async Task<(bool, string)> Anmelden(string pfad, object body)
    {
        try
        {
            using var antwort = await Task.Run(() => Schicken(HttpMethod.Post, pfad, body));
            var a = await antwort.Content.ReadFromJsonAsync<AnmeldeAntwort>(Json)
                    ?? throw new ServerFehler("Der Server hat keine Anmeldung geliefert.");
            token = a.Token;
            Benutzer = a.Benutzer;
            Rolle = a.Rolle;
            Firma = a.Firma;
            LetzterBenutzer = a.Benutzer;
            // Stores the current Adresse too, so an address persists only once a login with it
            // worked.
            Merken();
            return (true, "");
        }
        catch (ServerFehler e)
        {
            // Failures come back as (false, message) instead of an exception, for the caller to
            // show.
            return (false, e.Message);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException)
        {
            return (false, "Die Antwort des Servers ist unlesbar.");
        }
    }

    /// <summary>Meldet ab; ein Fehler dabei hält niemanden auf.</summary>
    public static void Abmelden()
    {
        // Without a token the server call is skipped; its ServerFehler is ignored and local state
        // is cleared either way.
        if (token != null)
        {
            try { Schicken(HttpMethod.Post, "/api/abmelden", null).Dispose(); }
            catch (ServerFehler) { }
        }
        token = null;
        Benutzer = Firma = Rolle = "";
    }

    public static T Holen<T>(string pfad)
    {
        using var antwort = Schicken(HttpMethod.Get, pfad, null);
        try
        {
            // A JSON null body counts as no data, and malformed JSON also reaches callers as
            // ServerFehler.
            return JsonSerializer.Deserialize<T>(antwort.Content.ReadAsStream(), Json)
                   ?? throw new ServerFehler("Der Server hat keine Daten geliefert.");
        }
        catch (JsonException)
        {
            throw new ServerFehler("Die Antwort des Servers ist unlesbar.");
        }
    }

    public static byte[] HolenBytes(string pfad)
    {
        using var antwort = Schicken(HttpMethod.Get, pfad, null);
        using var daten = new MemoryStream();
        antwort.Content.ReadAsStream().CopyTo(daten);
        return daten.ToArray();
    }

    /// <summary>Schickt einen Aufruf und gibt den Text der Antwort zurück.</summary>
    public static string Senden(HttpMethod methode, string pfad, object? body)
    {
        // Returns the raw body, which Datenbank.Hinzufuegen parses for the new id.
        using var antwort = Schicken(methode, pfad, body);
        return new StreamReader(antwort.Content.ReadAsStream()).ReadToEnd();
    }

    // Synchron gelesen: die Aufrufe kommen vom UI-Thread, ein Warten auf async-Fortsetzungen
    // dort würde hängen bleiben.
    private static HttpResponseMessage Schicken(HttpMethod methode, string pfad, object? body)
    {
        // On success the response is returned undisposed; each caller disposes it with using.
        HttpResponseMessage antwort;
        try
        {
            // Eine falsch geschriebene Adresse ist eine Verbindung, die nicht zustande kommt.
            var anfrage = new HttpRequestMessage(methode, Adresse.TrimEnd('/') + pfad);
            if (token != null)
                anfrage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                anfrage.Content = JsonContent.Create(body, body.GetType(), options: Json);
            antwort = Client.Send(anfrage);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or InvalidOperationException
                                      or UriFormatException or NotSupportedException)
        {
            throw new ServerFehler($"Der Server unter {Adresse} ist nicht erreichbar.");
        }
        if (antwort.IsSuccessStatusCode)
            return antwort;
        using (antwort)
        {
            string? fehler = null;
            // The platform's message comes from the JSON field Fehler; if the body is missing or
            // shaped otherwise, the message falls back to the status code, e.g. (404).
            try { fehler = JsonSerializer.Deserialize<FehlerAntwort>(antwort.Content.ReadAsStream(), Json)?.Fehler; }
            catch (Exception e) when (e is JsonException or NotSupportedException or HttpRequestException) { }
            throw new ServerFehler(fehler ?? $"Der Server hat die Anfrage abgelehnt ({(int)antwort.StatusCode}).");
        }
    }

    /// <summary>Ohne gespeicherte Adresse: die Plattform auf diesem PC, wie die README sie startet.</summary>
    private static Gemerkt Lesen()
    {
        try
        {
            if (File.Exists(Merkdatei)
                && JsonSerializer.Deserialize<Gemerkt>(File.ReadAllText(Merkdatei), Json) is { } gemerkt)
                return gemerkt;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { }
        // Used when the file is missing, unreadable or holds null: the local address and no
        // remembered user.
        return new("http://127.0.0.1:5080", "");
    }

    private static void Merken()
    {
        try
        {
            // Write failures are ignored, so a login never fails over a profile folder that can't
            // be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Merkdatei)!);
            File.WriteAllText(Merkdatei, JsonSerializer.Serialize(new Gemerkt(Adresse, LetzterBenutzer), Json));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
