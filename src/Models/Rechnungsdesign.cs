namespace Rechenprogramm.Models;

/// <summary>Das Aussehen der Rechnung: Briefkopf-Bild, seine Verwendung, Ränder in mm, Absender- und Fußzeile.</summary>
public class Rechnungsdesign
{
    public int Id { get; set; } = 1;
    /// <summary>"Seite": das Bild ist die ganze Seite; "Kopf": das Bild steht oben als Briefkopf.</summary>
    public string Modus { get; set; } = "Seite";
    public double RandOben { get; set; } = 20;
    public double RandUnten { get; set; } = 20;
    public bool AbsenderZeigen { get; set; } = true;
    public bool FussZeigen { get; set; } = true;
    /// <summary>Name des Bildes in der Tabelle bilder; leer ohne Bild.</summary>
    public string BildDatei { get; set; } = "";
    /// <summary>Ob der Druck standardmäßig mit dem Briefkopf-Bild geschieht.</summary>
    public bool DruckMitBriefkopf { get; set; }

    public bool Vorhanden => !string.IsNullOrWhiteSpace(BildDatei);

    public Rechnungsdesign Kopie() => (Rechnungsdesign)MemberwiseClone();
}
