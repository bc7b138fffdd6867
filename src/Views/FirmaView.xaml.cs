/*
 * Shows the company data as text boxes and saves it on request. The data is loaded once, on the
 * first Loaded event. While code fills the boxes, the beimLaden flag is set, so those changes are
 * not reported as user edits. Saving checks the payment term and the IBAN, builds a Firma and
 * hands it to the repository. It then writes the normalised IBAN, VAT ID and BIC back into the
 * boxes. Speichern is also handed to the arrow-navigation helper as a callback.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Rechenprogramm.Data;

namespace Rechenprogramm.Views;

// Firmendaten – Eintrag in den Einstellungen
public partial class FirmaView : UserControl
{
    /// <summary>
    /// Loaded can fire again when the control is re-added to the visual tree; this flag stops a
    /// reload from overwriting edits that have not been saved.
    /// </summary>
    private bool geladen;
    /// <summary>
    /// Set while code assigns text to the boxes, so the TextChanged handler does not show the
    /// unsaved-changes notice for those assignments.
    /// </summary>
    private bool beimLaden;

    public FirmaView()
    {
        InitializeComponent();
        Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern());

        // Jede Eingabe in den Feldern ändert nur die Statusmeldung – gespeichert wird erst auf Anweisung
        AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) =>
        {
            // The handler is registered on the UserControl itself, so it catches the bubbling
            // TextChanged of every TextBox inside it.
            if (!beimLaden) StatusText.Text = "● Ungespeicherte Änderungen (Strg + Enter zum Speichern)";
        }));

        Loaded += (s, e) =>
        {
            if (geladen) return;
            geladen = true;
            Anzeigen(FirmaRepository.Laden());
        };
    }

    private void Anzeigen(Models.Firma f)
    {
        beimLaden = true;
        FirmenBox.Text = f.Firmenname;
        InhaberBox.Text = f.Inhaber;
        StrasseBox.Text = f.Strasse;
        PlzBox.Text = f.Plz;
        OrtBox.Text = f.Ort;
        TelefonBox.Text = f.Telefon;
        EmailBox.Text = f.Email;
        SteuernummerBox.Text = f.Steuernummer;
        UstIdBox.Text = f.UstIdNr;
        BankBox.Text = f.Bank;
        IbanBox.Text = f.Iban;
        BicBox.Text = f.Bic;
        ZielBox.Text = f.ZahlungszielTage.ToString();
        beimLaden = false;
        StatusText.Text = "";
    }

    /// <summary>
    /// The success flag from Speichern is not needed here and is discarded.
    /// </summary>
    private void Speichern_Click(object sender, RoutedEventArgs e) => Speichern();

    // Prüfen und speichern.
    // Meldet bei Erfolg die Speicherzeit, sonst steht der Cursor im fehlerhaften Feld.
    private bool Speichern()
    {
        // int.TryParse rejects text such as "30,5" or "abc". The range check rejects "-1" and
        // "400"; "0" and "365" pass.
        if (!int.TryParse(ZielBox.Text.Trim(), out int ziel) || ziel < 0 || ziel > 365)
        {
            Warnen("Bitte beim Zahlungsziel eine ganze Zahl zwischen 0 und 365 eingeben.");
            // Selecting the text lets the user overwrite the bad value at once.
            ZielBox.Focus(); ZielBox.SelectAll();
            return false;
        }

        // Leer ist erlaubt – die IBAN steht aber auf jeder Rechnung, daher wird sie geprüft
        string iban = IbanBox.Text.Trim();
        // An empty IBAN skips the check and is later stored as an empty string.
        string? fehler = iban.Length > 0 ? IbanFehler(iban) : null;
        if (fehler is not null)
        {
            Warnen(fehler);
            IbanBox.Focus(); IbanBox.SelectAll();
            return false;
        }

        // Only the VAT ID and BIC are trimmed and upper-cased, and only the IBAN is regrouped; all
        // other fields are stored exactly as typed.
        var f = new Models.Firma
        {
            Firmenname = FirmenBox.Text,
            Inhaber = InhaberBox.Text,
            Strasse = StrasseBox.Text,
            Plz = PlzBox.Text,
            Ort = OrtBox.Text,
            Telefon = TelefonBox.Text,
            Email = EmailBox.Text,
            Steuernummer = SteuernummerBox.Text,
            UstIdNr = UstIdBox.Text.Trim().ToUpperInvariant(),
            Bank = BankBox.Text,
            Iban = iban.Length > 0 ? IbanFormatieren(iban) : "",
            Bic = BicBox.Text.Trim().ToUpperInvariant(),
            ZahlungszielTage = ziel,
        };
        FirmaRepository.Speichern(f);

        // So wie gespeichert steht es auch in den Feldern – die Eingabe wurde ggf. vereinheitlicht
        beimLaden = true;
        // These writes happen under beimLaden, so the normalised values are not counted as new
        // edits.
        IbanBox.Text = f.Iban;
        UstIdBox.Text = f.UstIdNr;
        BicBox.Text = f.Bic;
        beimLaden = false;

        StatusText.Text = $"Gespeichert um {DateTime.Now:HH:mm:ss}";
        return true;
    }

    // IBAN ohne Leer- und Sonderzeichen, in Großbuchstaben; auf der Rechnung in Vierergruppen
    private static string IbanBereinigen(string iban) =>
        new string(iban.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

    /// <summary>
    /// Example: "ab12 34-5678 9" is cleaned to "AB123456789" and then split into "AB12 3456 789".
    /// Math.Min shortens the last group.
    /// </summary>
    private static string IbanFormatieren(string iban)
    {
        string o = IbanBereinigen(iban);
        var gruppen = new List<string>();
        for (int i = 0; i < o.Length; i += 4)
            gruppen.Add(o.Substring(i, Math.Min(4, o.Length - i)));
        return string.Join(" ", gruppen);
    }

    // null, wenn die IBAN stimmt; sonst die Fehlermeldung. Geprüft werden Länge, Aufbau und Prüfziffer.
    private static string? IbanFehler(string iban)
    {
        // char.IsLetterOrDigit also keeps non-ASCII letters such as umlauts. The character check
        // further down rejects them.
        string o = IbanBereinigen(iban);
        if (o.Length is < 15 or > 34)
            return $"Die IBAN hat {o.Length} Stellen (erkannt: {o}). Eine deutsche IBAN hat 22.";
        if (o.StartsWith("DE") && o.Length != 22)
            return $"Eine deutsche IBAN hat 22 Stellen, erkannt wurden {o.Length} ({o}).";
        if (!o.All(c => c is >= '0' and <= '9' or >= 'A' and <= 'Z'))
            return "Die IBAN enthält ungültige Zeichen.";
        // The length check above guarantees at least 15 characters, so indexes 0 to 3 exist.
        if (o[0] is not (>= 'A' and <= 'Z') || o[1] is not (>= 'A' and <= 'Z')
            || o[2] is not (>= '0' and <= '9') || o[3] is not (>= '0' and <= '9'))
            return "Die IBAN muss mit zwei Buchstaben (Land) und zwei Ziffern beginnen.";

        // This is the ISO 7064 mod 97 check used for IBANs. The first four characters move to the
        // end, letters count as A=10 to Z=35, and the number is valid when its remainder by 97 is
        // 1.
        string umgestellt = o[4..] + o[..4];
        int rest = 0;
        foreach (char c in umgestellt)
        {
            int wert = c <= '9' ? c - '0' : c - 'A' + 10;
            // A digit adds one decimal place and a letter value adds two, hence ×10 or ×100. For
            // example, 'B' gives (rest·100+11)%97. Taking the remainder at each step keeps rest
            // below 97, so a 34-character number never overflows int.
            rest = wert < 10 ? (rest * 10 + wert) % 97 : (rest * 100 + wert) % 97;
        }
        return rest == 1 ? null
            : $"Die Prüfziffer stimmt nicht (erkannt: {o}). Vermutlich ein Tippfehler.";
    }

    /// <summary>
    /// Shows a modal box with one OK button and a warning icon.
    /// </summary>
    private static void Warnen(string text) =>
        MessageBox.Show(text, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
}
