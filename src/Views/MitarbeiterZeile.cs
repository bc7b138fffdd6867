namespace Rechenprogramm.Views;

/// <summary>Ein Konto der Firma, wie die Plattform es unter /api/mitarbeiter liefert.</summary>
public class MitarbeiterZeile
{
    public string Benutzer { get; set; } = "";
    public string Rolle { get; set; } = "";
}
