/*
 * Lists the company's accounts in a read-only grid filled from the server path "/api/mitarbeiter"
 * and lets the user create a new employee account. The list is fetched when the control is loaded
 * and again after each successful creation. Creating an account asks for a name and the password
 * twice, checks these locally, then posts them to the same path. Every failure, local or from the
 * server, ends in one shared warning box.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

/// <summary>
/// Die Zugänge der Firma (nur Chef): alle Konten und „Mitarbeiter anlegen …". Ein Mitarbeiter
/// sieht die Daten der Firma, ändert aber nichts.
/// </summary>
public class MitarbeiterView : UserControl
{
    /// <summary>
    /// Columns are added by hand in the constructor, so only "Benutzer" and "Rolle" appear, and the
    /// grid never edits them.
    /// </summary>
    private readonly DataGrid tabelle = new()
    {
        AutoGenerateColumns = false,
        IsReadOnly = true,
        CanUserAddRows = false,
        HeadersVisibility = DataGridHeadersVisibility.Column,
        Margin = new Thickness(0, 10, 0, 0)
    };

    public MitarbeiterView()
    {
        // The name column is 2 star and the role column 1 star, so the name gets two thirds of the
        // width.
        tabelle.Columns.Add(new DataGridTextColumn { Header = "Benutzer", Binding = new System.Windows.Data.Binding("Benutzer"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
        tabelle.Columns.Add(new DataGridTextColumn { Header = "Rolle", Binding = new System.Windows.Data.Binding("Rolle"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });

        var anlegen = new Button { Content = "Mitarbeiter anlegen …", Padding = new Thickness(14, 6, 14, 6), HorizontalAlignment = HorizontalAlignment.Left };
        anlegen.Click += (_, _) => Anlegen();
        var hinweis = new TextBlock
        {
            Text = "Mitarbeiter melden sich mit eigenem Zugang an. Sie sehen Kunden, Stammdaten und Rechnungen, ändern aber nichts.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = System.Windows.Media.Brushes.Gray,
            Margin = new Thickness(0, 0, 0, 10)
        };
        // Both blocks dock at the top in child order, hint above button; the grid is the last
        // child and fills the rest of the panel.
        DockPanel.SetDock(hinweis, Dock.Top);
        DockPanel.SetDock(anlegen, Dock.Top);
        Content = new DockPanel { Margin = new Thickness(16), Children = { hinweis, anlegen, tabelle } };
        // Fetching in Loaded rather than in the constructor means the list is read again each time
        // the view is loaded into the window.
        Loaded += (_, _) => Laden();
    }

    private void Laden() => tabelle.ItemsSource = ServerVerbindung.Holen<List<MitarbeiterZeile>>("/api/mitarbeiter");

    private void Anlegen()
    {
        // The flag is set only for the two password entries. A null result means the dialog was
        // left without values, and the method ends with no message.
        var werte = EingabeDialog.Abfragen("Mitarbeiter anlegen",
            ("Benutzername", false), ("Passwort (mindestens 10 Zeichen)", true), ("Passwort wiederholen", true));
        if (werte == null) return;
        // The first failing check gives the message. A name of only spaces fails first, whatever
        // the passwords are. The name is trimmed but the password length is counted untrimmed.
        string? fehler = werte[0].Trim().Length == 0 ? "Bitte einen Benutzernamen eingeben."
            : werte[1].Length < 10 ? "Das Passwort muss mindestens 10 Zeichen lang sein."
            : werte[1] != werte[2] ? "Die Passwörter stimmen nicht überein."
            : null;
        if (fehler == null)
        {
            try
            {
                // The trimmed name and the password exactly as typed are sent.
                ServerVerbindung.Senden(HttpMethod.Post, "/api/mitarbeiter", new { benutzer = werte[0].Trim(), passwort = werte[1] });
                // The list is reloaded before the confirmation, so the new account is already in
                // the grid.
                Laden();
                MessageBox.Show($"Der Zugang \"{werte[0].Trim()}\" wurde angelegt.", "Mitarbeiter");
                return;
            }
            catch (ServerFehler e)
            {
                // Only ServerFehler is caught; its message replaces the local one and falls
                // through to the shared warning below.
                fehler = e.Message;
            }
        }
        // Reached only with a non-null message: a failed local check or a server error.
        MessageBox.Show(fehler, "Mitarbeiter", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
