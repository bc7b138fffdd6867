namespace Rechenprogramm.Dienste;

/// <summary>Angaben zum Zugang und zum Support.</summary>
public static class Lizenz
{
    /// <summary>Die Support-Adresse; noch keine, bis der Kontakt per E-Mail eingerichtet ist.</summary>
    public static string SupportEmail => "";
}
