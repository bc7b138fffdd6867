/*
 * Handles both login and company registration in one window, switching modes with the registrieren
 * flag. The server address and last user name are prefilled from ServerVerbindung. The entered
 * address is written back before each attempt. Success sets DialogResult, which ends the dialog
 * for the caller.
 */
using System.Windows;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

public partial class AnmeldeFenster : Window
{
    /// <summary>
    /// False means login mode; each press of the switch button flips it.
    /// </summary>
    private bool registrieren;

    public AnmeldeFenster()
    {
        InitializeComponent();
        AdresseBox.Text = ServerVerbindung.Adresse;
        BenutzerBox.Text = ServerVerbindung.LetzterBenutzer;
        Loaded += (_, _) =>
        {
            // With a remembered user name, the cursor starts in the password box.
            if (BenutzerBox.Text.Length > 0) PasswortBox.Focus();
            else BenutzerBox.Focus();
        };
    }

    private void Umschalten_Click(object sender, RoutedEventArgs e)
    {
        registrieren = !registrieren;
        // The four registration-only panels are shown or hidden together.
        var sicht = registrieren ? Visibility.Visible : Visibility.Collapsed;
        FirmaPanel.Visibility = sicht;
        EmailPanel.Visibility = sicht;
        WiederholenPanel.Visibility = sicht;
        EinladungPanel.Visibility = sicht;
        Ueberschrift.Text = registrieren ? "Firma registrieren" : "Anmelden";
        HauptKnopf.Content = registrieren ? "Konto anlegen" : "Anmelden";
        UmschaltKnopf.Content = registrieren ? "Zurück zur Anmeldung" : "Noch kein Konto? Registrieren";
        StatusText.Text = "";
        (registrieren ? FirmaBox : BenutzerBox).Focus();
    }

    private async void Haupt_Click(object sender, RoutedEventArgs e)
    {
        // The user name is trimmed but the password is used exactly as typed.
        var benutzer = BenutzerBox.Text.Trim();
        var passwort = PasswortBox.Password;
        if (benutzer.Length == 0 || passwort.Length == 0)
        {
            StatusText.Text = "Bitte Benutzername und Passwort eingeben.";
            return;
        }
        if (registrieren)
        {
            if (FirmaBox.Text.Trim().Length < 2)
            {
                StatusText.Text = "Bitte einen Firmennamen eingeben.";
                return;
            }
            // Length and repeat checks apply only when registering; login accepts any non-empty
            // password.
            if (passwort.Length < 10)
            {
                StatusText.Text = "Das Passwort muss mindestens 10 Zeichen lang sein.";
                return;
            }
            if (passwort != WiederholenBox.Password)
            {
                StatusText.Text = "Die Passwörter stimmen nicht überein.";
                return;
            }
        }
        // Set before the request so the call goes to the address just entered.
        ServerVerbindung.Adresse = AdresseBox.Text.Trim();
        // Disabled during the await so a second click cannot start another request.
        HauptKnopf.IsEnabled = false;
        StatusText.Text = "Bitte warten …";
        var (ok, fehler) = registrieren
            ? await ServerVerbindung.RegistrierenAsync(FirmaBox.Text.Trim(), benutzer, EmailBox.Text.Trim(), passwort, EinladungBox.Text.Trim())
            : await ServerVerbindung.AnmeldenAsync(benutzer, passwort);
        if (ok)
        {
            DialogResult = true;
            return;
        }
        // On failure the button is re-enabled and the password cleared for a new attempt.
        StatusText.Text = fehler;
        HauptKnopf.IsEnabled = true;
        PasswortBox.Clear();
        PasswortBox.Focus();
    }
}
