/*
 * Reads, saves and archives entries of the artikel table through Datenbank; lists are filtered by
 * type and archive flag and sorted by name, and no method here removes a row.
 */
using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>Waren, Arbeitszeiten, Geräte und Pauschalen. Einträge werden archiviert, nie gelöscht.</summary>
public static class ArtikelRepository
{
    public static List<Artikel> Alle(string typ, bool archivierte = false) =>
        Datenbank.Alle<Artikel>("artikel")
            .Where(a => a.Typ == typ && (archivierte || !a.Archiviert))
            .OrderBy(a => a.Bezeichnung, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>
    /// A new entry with Id 0 is appended and takes the Id the platform assigns, so the next save
    /// replaces that row instead of adding another.
    /// </summary>
    public static void Speichern(Artikel artikel) =>
        artikel.Id = Datenbank.Speichern("artikel", artikel.Id, artikel);

    public static void ArchivierenSetzen(int id, bool archiviert) =>
        Datenbank.Aendern<Artikel>("artikel", id, x => x.Archiviert = archiviert);
}
