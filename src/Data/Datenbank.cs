using System.Net.Http;
using System.Text.Json;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Data;

/// <summary>
/// Die Tabellen der Firma auf der Plattform und die Aufrufe, die alle Repositories teilen.
/// </summary>
public static class Datenbank
{
    /// <summary>Legt die Tabellen der Firma an, falls sie fehlen. Der Betreiber hat keine.</summary>
    public static void Erstellen()
    {
        if (ServerVerbindung.IstAdmin) return;
        foreach (var tabelle in new[] { "firma", "design", "bilder", "kunden", "artikel" })
            TabelleAnlegen(tabelle);
    }

    internal static void TabelleAnlegen(string tabelle) =>
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/datenbank/{tabelle}", null);

    public static List<T> Alle<T>(string tabelle) => ServerVerbindung.Holen<List<T>>($"/api/datenbank/{tabelle}");

    public static T Eine<T>(string tabelle, int id) => ServerVerbindung.Holen<T>($"/api/datenbank/{tabelle}/{id}");

    /// <summary>Fügt eine Zeile an; die Plattform vergibt die Id.</summary>
    public static int Hinzufuegen(string tabelle, object zeile)
    {
        using var antwort = JsonDocument.Parse(ServerVerbindung.Senden(HttpMethod.Post, $"/api/datenbank/{tabelle}", zeile));
        return antwort.RootElement.GetProperty("id").GetInt32();
    }

    public static void Ersetzen(string tabelle, int id, object zeile) =>
        ServerVerbindung.Senden(HttpMethod.Put, $"/api/datenbank/{tabelle}/{id}", zeile);

    /// <summary>Eine neue Zeile (Id 0) wird angefügt, eine vorhandene ersetzt; zurück kommt die Id.</summary>
    public static int Speichern(string tabelle, int id, object zeile)
    {
        if (id == 0) return Hinzufuegen(tabelle, zeile);
        Ersetzen(tabelle, id, zeile);
        return id;
    }

    /// <summary>Lädt eine Zeile, ändert sie und schreibt sie zurück.</summary>
    public static void Aendern<T>(string tabelle, int id, Action<T> aenderung) where T : notnull
    {
        var zeile = Eine<T>(tabelle, id);
        aenderung(zeile);
        Ersetzen(tabelle, id, zeile);
    }

    public static void Loeschen(string tabelle, int id) =>
        ServerVerbindung.Senden(HttpMethod.Delete, $"/api/datenbank/{tabelle}/{id}", null);
}

/// <summary>Die Tabelle der Rechnungen.</summary>
public static class RechnungsSchema
{
    public static void Erstellen()
    {
        if (!ServerVerbindung.IstAdmin) Datenbank.TabelleAnlegen("rechnungen");
    }
}
