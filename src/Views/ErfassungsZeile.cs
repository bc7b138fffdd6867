using System.ComponentModel;
using System.Globalization;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

// eine Zeile in der Erfassung: ein Artikel mit Menge und optionalem Rabatt bzw. eigener Beschreibung
public class ErfassungsZeile : INotifyPropertyChanged
{
    /// <summary>
    /// Price, unit and VAT rate for Info always come from this master record; only discount and
    /// description are overridden per row.
    /// </summary>
    public Artikel Artikel { get; }           // die Preise und der Steuersatz aus den Stammdaten
    public decimal RabattProzent { get; private set; } // Rabatt auf dieser Position
    public string Beschreibung { get; private set; }   // Text der Position, vorbelegt aus den Stammdaten

    private string mengeText = "";
    public string MengeText { get => mengeText; set { mengeText = value; Melden(nameof(MengeText)); } }

    private string bereits = "";
    public string Bereits { get => bereits; set { bereits = value; Melden(nameof(Bereits)); } }

    public ErfassungsZeile(Artikel artikel)
    {
        Artikel = artikel;
        Beschreibung = artikel.Beschreibung;
    }

    public string Info
    {
        get
        {
            // Example: 12.5 net, 19 % VAT shows "12,50 € netto je Stk · 19 % USt" in a German
            // culture; "0.##" drops trailing zeros.
            string t = $"{Artikel.PreisNetto:N2} € netto je {Artikel.Einheit} · {Artikel.Steuersatz:0.##} % USt";
            if (RabattProzent != 0) t += $" · Rabatt {RabattProzent:0.##} %";
            return t;
        }
    }

    // Diese Zeile trägt geänderte Optionen → an einem dezenten Punkt erkennbar
    private bool HatOptionen => RabattProzent != 0 || Beschreibung != Artikel.Beschreibung;
    /// <summary>
    /// The extra dot appears only when discount or description differ from the master data, so
    /// re-entering the original text clears it.
    /// </summary>
    public string OptionenSymbol => HatOptionen ? "⚙•" : "⚙";

    /// <summary>
    /// Whitespace-only input counts as empty, so such rows are skipped rather than rejected by
    /// TryMenge.
    /// </summary>
    public bool Leer => string.IsNullOrWhiteSpace(mengeText);

    /// <summary>
    /// Only a sign and the current culture's decimal separator are accepted; thousands separators,
    /// exponents and currency symbols fail. Negative quantities parse.
    /// </summary>
    public bool TryMenge(out decimal menge) =>
        decimal.TryParse(mengeText.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out menge);

    // Die vom Dialog bestätigten Optionen für genau diese Zeile
    public void OptionenSetzen(decimal rabatt, string beschreibung)
    {
        RabattProzent = rabatt;
        Beschreibung = beschreibung;
        // Only Info and OptionenSymbol are announced, as these are the displayed values that
        // depend on the options.
        OptionenMelden();
    }

    // Die Erfassung startet danach unbeleckt für den nächsten Eintrag
    public void Zuruecksetzen()
    {
        // The setter raises the change for MengeText itself; discount and description go through
        // OptionenMelden.
        MengeText = "";
        RabattProzent = 0;
        Beschreibung = Artikel.Beschreibung;
        OptionenMelden();
    }

    private void OptionenMelden()
    {
        Melden(nameof(Info));
        Melden(nameof(OptionenSymbol));
    }

    private void Melden(string name) =>
        PropertyChanged?.Invoke(this, new(name));

    public event PropertyChangedEventHandler? PropertyChanged;
}
