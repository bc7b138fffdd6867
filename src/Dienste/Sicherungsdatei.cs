/*
 * Encrypts and decrypts backup files and summarizes their JSON content. Verschluesseln writes
 * header, random salt, nonce, GCM tag and ciphertext in that order, and Entschluesseln reads the
 * same offsets back, so layout and constants must stay in step. The header is passed as associated
 * data, so it is authenticated but stays readable.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Rechenprogramm.Dienste;

/// <summary>Eine Sicherungsdatei ist keine, das Passwort ist falsch oder die Datei beschädigt.</summary>
public class SicherungsFehler(string message) : Exception(message);

/// <summary>
/// Verschlüsselte Sicherungsdatei: Kopf „PRINONO-SICHERUNG 1“, Salz, Nonce, Prüfwert und die mit
/// AES-GCM verschlüsselten Daten. Der Schlüssel wird mit PBKDF2 aus dem Passwort abgeleitet.
/// </summary>
public static class Sicherungsdatei
{
    private static readonly byte[] Kopf = Encoding.ASCII.GetBytes("PRINONO-SICHERUNG 1\n");
    /// <summary>
    /// Changing any of these makes existing backups unreadable, since Entschluesseln slices by the
    /// same lengths and derives the key with the same round count.
    /// </summary>
    private const int Runden = 200_000, SalzLaenge = 16, NonceLaenge = 12, TagLaenge = 16;

    /// <summary>
    /// Derives a 32-byte AES-256 key with PBKDF2-SHA256; the fresh salt per file gives a different
    /// key even for the same password.
    /// </summary>
    private static byte[] Schluessel(string passwort, byte[] salz) =>
        Rfc2898DeriveBytes.Pbkdf2(passwort, salz, Runden, HashAlgorithmName.SHA256, 32);

    public static byte[] Verschluesseln(byte[] daten, string passwort)
    {
        var salz = RandomNumberGenerator.GetBytes(SalzLaenge);
        var nonce = RandomNumberGenerator.GetBytes(NonceLaenge);
        var tag = new byte[TagLaenge];
        var geheim = new byte[daten.Length];
        using var aes = new AesGcm(Schluessel(passwort, salz), TagLaenge);
        aes.Encrypt(nonce, daten, geheim, tag, Kopf);
        return [.. Kopf, .. salz, .. nonce, .. tag, .. geheim];
    }

    public static byte[] Entschluesseln(byte[] datei, string passwort)
    {
        int start = Kopf.Length;
        // The minimum is the header plus 16 + 12 + 16 bytes; an empty ciphertext is accepted, as
        // produced by encrypting empty data.
        if (datei.Length < start + SalzLaenge + NonceLaenge + TagLaenge || !datei.AsSpan(0, start).SequenceEqual(Kopf))
            throw new SicherungsFehler("Diese Datei ist keine Prinono-Sicherung.");
        var salz = datei.AsSpan(start, SalzLaenge);
        var nonce = datei.AsSpan(start + SalzLaenge, NonceLaenge);
        var tag = datei.AsSpan(start + SalzLaenge + NonceLaenge, TagLaenge);
        var geheim = datei.AsSpan(start + SalzLaenge + NonceLaenge + TagLaenge);
        var daten = new byte[geheim.Length];
        try
        {
            using var aes = new AesGcm(Schluessel(passwort, salz.ToArray()), TagLaenge);
            aes.Decrypt(nonce, geheim, tag, daten, Kopf);
        }
        catch (AuthenticationTagMismatchException)
        {
            // A wrong password and altered bytes both fail the tag check and cannot be told apart.
            throw new SicherungsFehler("Das Passwort ist falsch oder die Datei ist beschädigt.");
        }
        return daten;
    }

    /// <summary>Was die Sicherung enthält: Firma, Stand und wie viele Einträge welcher Art.</summary>
    public static string Zusammenfassung(byte[] daten)
    {
        using var dokument = JsonDocument.Parse(daten);
        var wurzel = dokument.RootElement;
        // A table missing under tabellen counts as 0, while a missing firma, erstelltAm or eingang
        // property throws.
        int Anzahl(string tabelle) =>
            wurzel.GetProperty("tabellen").TryGetProperty(tabelle, out var zeilen) ? zeilen.GetArrayLength() : 0;
        var firma = wurzel.GetProperty("firma").GetString();
        var stand = wurzel.GetProperty("erstelltAm").GetDateTime().ToLocalTime();
        return $"Firma: {firma}\nStand: {stand:dd.MM.yyyy HH:mm}\n" +
               $"Kunden: {Anzahl("kunden")}\n" +
               $"Waren, Arbeitszeiten, Geräte und Pauschalen: {Anzahl("artikel")}\n" +
               $"Rechnungen: {Anzahl("rechnungen")}\n" +
               $"Eingangsrechnungen: {wurzel.GetProperty("eingang").GetArrayLength()}\n" +
               $"Briefkopf-Bilder: {Anzahl("bilder")}";
    }
}
