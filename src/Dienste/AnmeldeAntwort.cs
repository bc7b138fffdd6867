namespace Rechenprogramm.Dienste;

/// <summary>
/// Antwort der Plattform auf eine Anmeldung.
/// </summary>
public record AnmeldeAntwort(string Token, string Benutzer, string Rolle, string Firma);

/// <summary>
/// Fehlerantwort der Plattform.
/// </summary>
public record FehlerAntwort(string Fehler);
