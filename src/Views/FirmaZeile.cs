/*
 * Holds one company row for display, deriving a status word and a dotted day-month-year date from
 * stored fields.
 */
namespace Rechenprogramm.Views;

public class FirmaZeile
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public bool Aktiv { get; set; }
    public DateTime ErstelltAm { get; set; }
    public string Status => Aktiv ? "aktiv" : "gesperrt";
    public string Seit => ErstelltAm.ToString("dd.MM.yyyy");
    public string Plan { get; set; } = "";
    public int AnzahlBenutzer { get; set; }
}
