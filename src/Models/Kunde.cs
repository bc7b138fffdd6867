/*
 * Customer master data; Kundenart decides whether the display name is the company name or the
 * person's name.
 */
namespace Rechenprogramm.Models;

public class Kunde
{
    public int Id { get; set; }
    /// <summary>"Privat" oder "Unternehmen".</summary>
    public string Kundenart { get; set; } = "Privat";
    public string Kundennummer { get; set; } = "";
    public string Firmenname { get; set; } = "";
    public string Anrede { get; set; } = "";
    public string Vorname { get; set; } = "";
    public string Nachname { get; set; } = "";
    public string Strasse { get; set; } = "";
    public string Plz { get; set; } = "";
    public string Ort { get; set; } = "";
    public string Land { get; set; } = "Deutschland";
    public string UstIdNr { get; set; } = "";
    public string Email { get; set; } = "";
    public bool Archiviert { get; set; }

    /// <summary>
    /// Any Kundenart other than "Unternehmen" uses the person form; with only a Nachname N it gives
    /// "N", and with both names empty the trim leaves an empty string.
    /// </summary>
    public string Anzeigename => Kundenart == "Unternehmen"
        ? Firmenname
        : $"{Nachname}, {Vorname}".Trim(' ', ',');
}
