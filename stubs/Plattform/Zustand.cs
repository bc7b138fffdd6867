// Teil des Stand-ins für den Plattform-Server (siehe Program.cs): der gespeicherte Zustand.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Plattform;

/// <summary>
/// Saved state: companies, accounts whose passwords are stored as PBKDF2-SHA256 hashes with a
/// random 16-byte salt and 100,000 rounds, per-company tables of JSON rows by id, and received
/// invoices. Laden gives an empty state when the file is missing.
/// </summary>
public class Mandant
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public bool Aktiv { get; set; } = true;
    public DateTime ErstelltAm { get; set; }
    public string Plan { get; set; } = "Early";
}

public class Konto
{
    public string Benutzer { get; set; } = "";
    public string Rolle { get; set; } = "";
    public Guid? FirmaId { get; set; }
    public string Salz { get; set; } = "";
    public string Hash { get; set; } = "";

    public void PasswortSetzen(string passwort)
    {
        var salz = RandomNumberGenerator.GetBytes(16);
        Salz = Convert.ToBase64String(salz);
        Hash = Convert.ToBase64String(Ableiten(passwort, salz));
    }

    public bool PasswortStimmt(string passwort) =>
        CryptographicOperations.FixedTimeEquals(Ableiten(passwort, Convert.FromBase64String(Salz)),
            Convert.FromBase64String(Hash));

    private static byte[] Ableiten(string passwort, byte[] salz) =>
        Rfc2898DeriveBytes.Pbkdf2(passwort, salz, 100_000, HashAlgorithmName.SHA256, 32);
}

/// <summary>Eine empfangene E-Rechnung: das Original unverändert, dazu wer sie wann importiert hat.</summary>
public class EingangEintrag
{
    public int Id { get; set; }
    public Guid FirmaId { get; set; }
    public string Dateiname { get; set; } = "";
    public byte[] Daten { get; set; } = [];
    public DateTime EingegangenAm { get; set; }
    public string ImportiertVon { get; set; } = "";
    public DateTime? BezahltAm { get; set; }
    public EingangDetail Detail { get; set; } = new();
}

public class Zustand
{
    public List<Mandant> Mandanten { get; set; } = [];
    public List<Konto> Konten { get; set; } = [];
    /// <summary>Je Firma ihre Tabellen, je Tabelle die Zeilen nach Id.</summary>
    public Dictionary<Guid, Dictionary<string, SortedDictionary<int, JsonObject>>> Tabellen { get; set; } = [];
    public List<EingangEintrag> Eingang { get; set; } = [];

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static Zustand Laden(string datei) =>
        File.Exists(datei) ? JsonSerializer.Deserialize<Zustand>(File.ReadAllText(datei), Json) ?? new() : new();

    public void Speichern(string datei) => File.WriteAllText(datei, JsonSerializer.Serialize(this, Json));
}
