namespace Rechenprogramm.Dienste;

/// <summary>Name und Kennzeichen des Programms, wie sie in Fenstern erscheinen.</summary>
public static class Marke
{
    public const string Name = "Prinono";

    /// <summary>Wer angemeldet ist, für den Kopf des Hauptfensters.</summary>
    public static string AngemeldetText => ServerVerbindung.IstAdmin
        ? $"{ServerVerbindung.Benutzer} · Betreiber"
        : $"{ServerVerbindung.Benutzer} · {ServerVerbindung.Firma} · {ServerVerbindung.Rolle}";
}
