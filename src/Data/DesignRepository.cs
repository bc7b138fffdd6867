using Rechenprogramm.Models;

namespace Rechenprogramm.Data;

/// <summary>
/// Das Rechnungsdesign (eine Zeile, Id 1) und die Briefkopf-Bilder (Tabelle bilder),
/// zwischengespeichert bis zur Abmeldung.
/// </summary>
public static class DesignRepository
{
    private record Bild(int Id, string Name, byte[] Daten);

    private static Rechnungsdesign? geladen;
    private static readonly Dictionary<string, byte[]> Bilder = new();

    /// <summary>Eine Kopie des gespeicherten Designs: Änderungen gelten erst mit Speichern.</summary>
    public static Rechnungsdesign Laden() =>
        (geladen ??= Datenbank.Alle<Rechnungsdesign>("design").FirstOrDefault() ?? new Rechnungsdesign()).Kopie();

    public static void Speichern(Rechnungsdesign design)
    {
        design.Id = 1;
        Datenbank.Ersetzen("design", 1, design);
        geladen = design.Kopie();
    }

    /// <summary>Ob der Druck mit dem Briefkopf-Bild geschieht; wird mit dem Design gespeichert.</summary>
    public static bool DruckMitBriefkopf
    {
        get => Laden().DruckMitBriefkopf;
        set
        {
            var design = Laden();
            design.DruckMitBriefkopf = value;
            Speichern(design);
        }
    }

    /// <summary>
    /// Legt das Bild als Zeile der Tabelle bilder ab und gibt seinen Namen zurück. Dasselbe Bild
    /// wird nicht doppelt abgelegt; ein anderes Bild gleichen Namens bekommt eine Nummer.
    /// </summary>
    public static string BildImportieren(string pfad)
    {
        var daten = File.ReadAllBytes(pfad);
        var vorhanden = Datenbank.Alle<Bild>("bilder");
        if (vorhanden.FirstOrDefault(b => b.Daten.AsSpan().SequenceEqual(daten)) is { } gleich)
            return gleich.Name;
        var name = Path.GetFileName(pfad);
        for (int i = 2; vorhanden.Any(b => b.Name == name); i++)
            name = $"{Path.GetFileNameWithoutExtension(pfad)}-{i}{Path.GetExtension(pfad)}";
        Datenbank.Hinzufuegen("bilder", new Bild(0, name, daten));
        Bilder[name] = daten;
        return name;
    }

    /// <summary>Die Bytes des Bildes für die Vorschau; null, wenn es kein Bild dieses Namens gibt.</summary>
    public static byte[]? BildDaten(string name)
    {
        if (!Bilder.TryGetValue(name, out var daten)
            && Datenbank.Alle<Bild>("bilder").FirstOrDefault(b => b.Name == name) is { } bild)
            Bilder[name] = daten = bild.Daten;
        return daten;
    }

    public static void Zuruecksetzen()
    {
        geladen = null;
        Bilder.Clear();
    }
}
