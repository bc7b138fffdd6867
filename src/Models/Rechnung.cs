namespace Rechenprogramm.Models;

/// <summary>
/// Eine Rechnung mit Positionen und Zuschlägen. Status: Entwurf → Final → Storniert;
/// eine Stornorechnung hat den Status Storno und zeigt auf ihr Original.
/// </summary>
public class Rechnung
{
    public int Id { get; set; }
    public string? Rechnungsnummer { get; set; }
    public string Status { get; set; } = "Entwurf";
    public DateTime Rechnungsdatum { get; set; } = DateTime.Today;
    public int ZahlungszielTage { get; set; } = 14;

    public int? KundeId { get; set; }
    public string EmpfaengerName { get; set; } = "";
    public string EmpfaengerStrasse { get; set; } = "";
    public string EmpfaengerPlz { get; set; } = "";
    public string EmpfaengerOrt { get; set; } = "";
    public string EmpfaengerLand { get; set; } = "";
    public string EmpfaengerUstIdNr { get; set; } = "";

    public List<RechnungsPosition> Positionen { get; set; } = new();
    public List<Zuschlag> Zuschlaege { get; set; } = new();

    public DateTime? FinalisiertAm { get; set; }
    public DateTime? BezahltAm { get; set; }

    /// <summary>Bei einer Stornorechnung: die Id des Originals und der Grund.</summary>
    public int? StornoZuId { get; set; }
    public string? StornoGrund { get; set; }

    /// <summary>Firmendaten und Design, wie sie beim Finalisieren galten.</summary>
    public Firma? FirmaStand { get; set; }
    public Rechnungsdesign? DesignStand { get; set; }

    public DateTime? LeistungVonEffektiv => Positionen.Count == 0 ? null : Positionen.Min(p => p.Leistungstag).Date;
    public DateTime? LeistungBisEffektiv => Positionen.Count == 0 ? null : Positionen.Max(p => p.Leistungstag).Date;
}

public class RechnungsPosition
{
    public int Id { get; set; }
    /// <summary>Ware, Arbeitszeit, Gerät, Pauschale oder Freitext.</summary>
    public string Typ { get; set; } = "Ware";
    public DateTime Leistungstag { get; set; } = DateTime.Today;
    public string Bezeichnung { get; set; } = "";
    public string Beschreibung { get; set; } = "";
    public decimal Menge { get; set; }
    public string Einheit { get; set; } = "Stk";
    public decimal Einzelpreis { get; set; }
    public decimal RabattProzent { get; set; }
    public decimal Steuersatz { get; set; } = 19m;

    /// <summary>Menge × Preis abzüglich Rabatt, auf Cent gerundet.</summary>
    public decimal GesamtNetto =>
        Math.Round(Menge * Einzelpreis * (1 - RabattProzent / 100m), 2, MidpointRounding.AwayFromZero);
}

/// <summary>Ein Zuschlag in Prozent auf die Positionen der genannten Typen (";"-getrennt).</summary>
public class Zuschlag
{
    public int Id { get; set; }
    public string Bezeichnung { get; set; } = "";
    public decimal Prozent { get; set; }
    public string Typen { get; set; } = "Arbeitszeit";
    public decimal Steuersatz { get; set; } = 19m;
}
