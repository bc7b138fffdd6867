/*
 * Lists customers sorted by display name, culture-aware and case-insensitive, hiding archived ones
 * unless asked; saves new or existing rows and flips the archive flag by load, change and replace.
 */
using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

public static class KundenRepository
{
    public static List<Kunde> Alle(bool archivierte) =>
        Datenbank.Alle<Kunde>("kunden")
            .Where(k => archivierte || !k.Archiviert)
            .OrderBy(k => k.Anzeigename, StringComparer.CurrentCultureIgnoreCase).ToList();

    public static void Speichern(Kunde kunde) =>
        kunde.Id = Datenbank.Speichern("kunden", kunde.Id, kunde);

    public static void ArchivierenSetzen(int id, bool archiviert) =>
        Datenbank.Aendern<Kunde>("kunden", id, x => x.Archiviert = archiviert);
}
