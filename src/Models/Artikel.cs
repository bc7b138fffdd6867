using System.Text.Json.Serialization;

namespace Rechenprogramm.Models;

/// <summary>Ein Eintrag der Stammdaten: Ware, Arbeitszeit, Gerät oder Pauschale.</summary>
public class Artikel
{
    public static readonly string[] Einheiten = ["Stk", "h", "Tag", "Woche", "m", "m²", "m³", "kg", "l", "pauschal"];
    public static readonly decimal[] Steuersaetze = [19m, 7m, 0m];

    public int Id { get; set; }
    public string Typ { get; set; } = "Ware";
    public string Bezeichnung { get; set; } = "";
    public string Beschreibung { get; set; } = "";
    public string Einheit { get; set; } = "Stk";
    /// <summary>Der Nettopreis je Einheit; die Dialoge binden ihn als Preis.</summary>
    public decimal Preis { get; set; }
    public decimal Steuersatz { get; set; } = 19m;
    public bool Archiviert { get; set; }

    /// <summary>Derselbe Wert wie <see cref="Preis"/>.</summary>
    [JsonIgnore]
    public decimal PreisNetto { get => Preis; set => Preis = value; }

    public Artikel Kopie() => (Artikel)MemberwiseClone();
}
