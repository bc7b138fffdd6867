using System.ComponentModel;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

/// <summary>
/// Eine Kachel in der Ware-Erfassung.
///
/// Sie trägt neben der Ware zwei Größen, die sich ändern können:
/// "gerade ist sie im Blitz" und "schon im Warenkorb". Beide melden
/// ihre Änderung, damit die Kachel sie sofort anzeigt.
/// </summary>
public class ErfassungsKachel : INotifyPropertyChanged
{
    private bool blitz;

    /// <summary>Die Ware. Name, Preis und Bild kommen von hier — die Kachel
    /// kopiert sie nicht, sonst stimmten sie nach einem Speichern nicht mehr.</summary>
    public Artikel Artikel { get; }

    public ErfassungsKachel(Artikel artikel) => Artikel = artikel;

    /// <summary>Die Bezeichnung der Ware.</summary>
    public string Name => Artikel.Bezeichnung;

    /// <summary>
    /// N2 gives two decimals with the current culture's separators, so 1234.5 shows as "1.234,50 €
    /// netto · …" under German settings.
    /// </summary>
    public string Info => $"{Artikel.PreisNetto:N2} € netto · {Artikel.Einheit}";

    private string bereits = "";

    /// <summary>Was schon im Warenkorb steht — "" oder "2 Std. im Einsatz".
    /// Die Eigenschaft meldet die Änderung, sonst zeigt die Kachel den
    /// neuen Stand nicht an.</summary>
    public string Bereits
    {
        get => bereits;
        set { bereits = value; Melden(nameof(Bereits)); }
    }

    /// <summary>Ist die Ware gerade in einem laufenden Blitz?</summary>
    public bool Blitz
    {
        // Every assignment raises PropertyChanged, even when the value is unchanged.
        get => blitz;
        set { blitz = value; Melden(nameof(Blitz)); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// With no subscriber nothing is raised, and setting a property still works.
    /// </summary>
    private void Melden(string name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
