/*
 * Company data kept as the single row with Id 1 and printed on invoices; ZahlungszielTage, 14 by
 * default, also supplies the payment term for new invoices.
 */
namespace Rechenprogramm.Models;

/// <summary>Die Firmendaten, die auf jeder Rechnung stehen.</summary>
public class Firma
{
    public int Id { get; set; } = 1;
    public string Firmenname { get; set; } = "";
    public string Inhaber { get; set; } = "";
    public string Strasse { get; set; } = "";
    public string Plz { get; set; } = "";
    public string Ort { get; set; } = "";
    public string Telefon { get; set; } = "";
    public string Email { get; set; } = "";
    public string Steuernummer { get; set; } = "";
    public string UstIdNr { get; set; } = "";
    public string Bank { get; set; } = "";
    public string Iban { get; set; } = "";
    public string Bic { get; set; } = "";
    public int ZahlungszielTage { get; set; } = 14;
}
