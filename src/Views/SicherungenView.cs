/*
 * Builds a scrollable page with three cards: one creates an encrypted backup, one checks an
 * existing backup, and one exports an invoice archive as a ZIP. Creating checks both password
 * boxes, asks for a target file, fetches export bytes from the server and encrypts them with the
 * password. It then writes the file and reopens it with the same password to summarise it before
 * reporting success. Checking only decrypts and summarises a chosen file. A per-company time of
 * the last backup from this PC lives in a JSON file under local application data: LetzteMerken
 * writes it after a successful backup, and LetzteAnzeigen reads it to fill the info card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Rechenprogramm.Dienste;

namespace Rechenprogramm.Views;

/// <summary>Sicherungen erstellen und prüfen, Rechnungsarchiv erstellen.</summary>
public class SicherungenView : UserControl
{
    /// <summary>
    /// Looks up a brush in the application resources by key; the cast requires the resource to be a
    /// Brush.
    /// </summary>
    private static Brush Farbe(string name) => (Brush)Application.Current.FindResource(name);

    /// <summary>
    /// Password and its repetition for creating a backup; both are cleared only after a backup has
    /// been created and checked.
    /// </summary>
    private readonly PasswordBox pw1 = new PasswordBox();
    private readonly PasswordBox pw2 = new PasswordBox();
    /// <summary>
    /// Password for checking a file; it is never cleared by this class.
    /// </summary>
    private readonly PasswordBox pwPruefen = new PasswordBox();
    /// <summary>
    /// Text of the info card, rebuilt completely by each LetzteAnzeigen call.
    /// </summary>
    private readonly TextBlock letzte = new TextBlock { TextWrapping = TextWrapping.Wrap };

    public SicherungenView()
    {
        // Neu returns the element that becomes Content at the end and, via out, the panel every
        // section below is appended to, top to bottom.
        var scroll = TextSeite.Neu(out var stapel);

        stapel.Children.Add(TextSeite.Titel("Sicherungen"));
        stapel.Children.Add(TextSeite.Untertitel(
            "Speichere alle Daten deiner Firma selbst, verschlüsselt und unter deiner Kontrolle."));

        var infoKarte = Karte();
        infoKarte.Child = letzte;
        stapel.Children.Add(infoKarte);
        // Fills the info card once on construction; Erstellen_Click refreshes it after each
        // successful backup.
        LetzteAnzeigen();

        // --- Erstellen -----------------------------------------------------
        stapel.Children.Add(TextSeite.Ueberschrift("Sicherung erstellen"));
        stapel.Children.Add(TextSeite.Absatz(
            "Die Sicherung enthält deine Firmendaten, das Design, Kunden, Waren und Arbeitszeiten, " +
            "alle Rechnungen (auch Entwürfe und stornierte) und die Briefkopf-Bilder. " +
            "Sie wird mit deinem Passwort verschlüsselt, bevor sie gespeichert wird."));

        var erstellKarte = Karte();
        var stapel1 = new StackPanel();
        // The 12-character minimum in this label is enforced in Erstellen_Click, not by the box.
        stapel1.Children.Add(Beschriftung("Passwort für die Sicherung (mindestens 12 Zeichen)"));
        stapel1.Children.Add(pw1);
        stapel1.Children.Add(Beschriftung("Passwort wiederholen"));
        stapel1.Children.Add(pw2);
        var erstellenKnopf = new Button
        {
            Content = "Sicherung erstellen …",
            Style = (Style)Application.Current.FindResource("PrimaerKnopf"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 14, 0, 0)
        };
        erstellenKnopf.Click += Erstellen_Click;
        stapel1.Children.Add(erstellenKnopf);
        erstellKarte.Child = stapel1;
        stapel.Children.Add(erstellKarte);

        stapel.Children.Add(TextSeite.Hinweis(
            "Wichtig: Dieses Passwort kennt nur du. Es wird nirgends gespeichert, auch der Betreiber von Prinono kann es nicht wiederherstellen. " +
            "Ohne das Passwort ist die Sicherung unbrauchbar. Bewahre es getrennt von der Datei auf, zum Beispiel in einem Passwortmanager."));

        // --- Prüfen --------------------------------------------------------
        stapel.Children.Add(TextSeite.Ueberschrift("Sicherung prüfen"));
        stapel.Children.Add(TextSeite.Absatz(
            "Eine Sicherung ist erst sicher, wenn du sie öffnen kannst. Prüfe deine Datei hier regelmäßig: " +
            "Es wird nichts verändert, du siehst nur, was darin steckt."));

        var pruefKarte = Karte();
        var stapel2 = new StackPanel();
        stapel2.Children.Add(Beschriftung("Passwort der Sicherung"));
        stapel2.Children.Add(pwPruefen);
        var pruefenKnopf = new Button
        {
            Content = "Datei auswählen und prüfen …",
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 14, 0, 0)
        };
        pruefenKnopf.Click += Pruefen_Click;
        stapel2.Children.Add(pruefenKnopf);
        pruefKarte.Child = stapel2;
        stapel.Children.Add(pruefKarte);

        // --- Rechnungsarchiv ----------------------------------------------
        stapel.Children.Add(TextSeite.Ueberschrift("Rechnungsarchiv"));
        stapel.Children.Add(TextSeite.Absatz(
            "Eine ZIP-Datei mit den E-Rechnungen (XRechnung) aller finalisierten Rechnungen und einer Rechnungsliste " +
            "für Excel und deinen Steuerberater. Entwürfe sind nicht enthalten."));

        var archivKarte = Karte();
        var stapel3 = new StackPanel();
        var archivKnopf = new Button
        {
            Content = "Rechnungsarchiv erstellen …",
            HorizontalAlignment = HorizontalAlignment.Left
        };
        archivKnopf.Click += Archiv_Click;
        stapel3.Children.Add(archivKnopf);
        archivKarte.Child = stapel3;
        stapel.Children.Add(archivKarte);

        stapel.Children.Add(TextSeite.Hinweis(
            "Das Archiv ist nicht verschlüsselt und enthält Kundendaten. Bewahre es an einem sicheren Ort auf und " +
            "gib es nur an Berechtigte weiter, zum Beispiel an deinen Steuerberater."));

        // --- Hinweise ------------------------------------------------------
        stapel.Children.Add(TextSeite.Ueberschrift("Gut zu wissen"));
        stapel.Children.Add(TextSeite.Hinweis(
            "Aufbewahrung: Rechnungen und Buchungsbelege müssen nach aktueller Rechtslage 8 Jahre unverändert und " +
            "auswertbar aufbewahrt werden. Diese Pflicht liegt bei deiner Firma. Eine Sicherungsdatei ersetzt kein " +
            "steuerlich anerkanntes Archiv. Lass dich dazu von deinem Steuerberater beraten."));
        stapel.Children.Add(TextSeite.Absatz(
            "Empfehlung: Sichere mindestens einmal im Monat und bewahre die Datei an zwei verschiedenen Orten auf, " +
            "zum Beispiel auf einem USB-Stick und in einer Cloud deiner Wahl. Weil die Datei verschlüsselt ist, " +
            "darfst du sie dort ablegen."));
        stapel.Children.Add(TextSeite.Absatz(
            "Zusätzlich sichert der Betreiber die Daten auf dem Server. Rhythmus, Aufbewahrungsdauer und Speicherort " +
            "stehen im Auftragsverarbeitungsvertrag. Das ersetzt deine eigene Sicherung nicht."));
        stapel.Children.Add(TextSeite.Absatz(
            "Wiederherstellen: Wende dich bei Datenverlust über „Hilfe & Kontakt“ an den Support. Eine Wiederherstellung " +
            "wird gemeinsam und mit Prüfung durchgeführt, damit nichts versehentlich überschrieben wird."));

        Content = scroll;
    }

    private void Erstellen_Click(object sender, RoutedEventArgs e)
    {
        // Only p1 is length-checked; because p2 must equal p1, it meets the minimum too.
        string p1 = pw1.Password, p2 = pw2.Password;
        if (p1.Length < 12)
        {
            MessageBox.Show("Das Passwort ist zu kurz. Bitte mindestens 12 Zeichen verwenden.", "Sicherung");
            return;
        }
        if (p1 != p2)
        {
            MessageBox.Show("Die beiden Passwörter stimmen nicht überein.", "Sicherung");
            return;
        }

        // Keeps only letters, digits, '-' and '_' of the company name for the file name, e.g.
        // "Müller & Co." becomes "MüllerCo"; if nothing is left, "Firma" is used instead.
        var firma = new string(ServerVerbindung.Firma.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Sicherung speichern",
            Filter = "Prinono-Sicherung (*.billdsicherung)|*.billdsicherung",
            FileName = $"Prinono-Sicherung_{(firma.Length > 0 ? firma : "Firma")}_{DateTime.Now:yyyy-MM-dd}.billdsicherung"
        };
        // ShowDialog returns bool?, so both cancel and null end the handler before anything is
        // fetched.
        if (dialog.ShowDialog() != true) return;

        // Only the exception types in the filter below are caught and shown; any other exception
        // propagates, while finally still resets the cursor.
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // An empty or null answer is turned into a ServerFehler so it reaches the same error
            // message as other server failures.
            byte[] daten = ServerVerbindung.HolenBytes("/api/sicherung/export");
            if (daten == null || daten.Length == 0)
                throw new ServerFehler("Der Server hat keine Daten geliefert.");
            // The plain export bytes are only held in memory; only the encrypted result is written
            // to disk.
            byte[] datei = Sicherungsdatei.Verschluesseln(daten, p1);
            File.WriteAllBytes(dialog.FileName, datei);

            // Gegenprüfung: die gerade geschriebene Datei mit demselben Passwort wieder öffnen.
            string zusammenfassung = Sicherungsdatei.Zusammenfassung(Sicherungsdatei.Entschluesseln(File.ReadAllBytes(dialog.FileName), p1));

            // The time is recorded only after the reread and decryption succeeded; if that check
            // throws, the written file stays but no time is remembered.
            LetzteMerken();
            LetzteAnzeigen();
            // On failure the boxes keep their content, so the user can retry without retyping.
            pw1.Clear(); pw2.Clear();
            // The cursor is reset before the modal message box so it does not show a wait cursor;
            // finally covers the paths that end without this line.
            Mouse.OverrideCursor = null;
            MessageBox.Show($"Die Sicherung wurde erstellt und gegengeprüft.\n\n{zusammenfassung}\n\nGespeichert unter:\n{dialog.FileName}", "Sicherung");
        }
        catch (Exception ex) when (ex is ServerFehler || ex is SicherungsFehler || ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
        {
            Mouse.OverrideCursor = null;
            MessageBox.Show("Die Sicherung konnte nicht erstellt werden:\n" + ex.Message, "Sicherung");
        }
        finally { Mouse.OverrideCursor = null; }
    }

    private void Pruefen_Click(object sender, RoutedEventArgs e)
    {
        // Only an empty password is rejected here; whether it is correct is decided by decrypting
        // the file.
        if (pwPruefen.Password.Length == 0)
        {
            MessageBox.Show("Bitte zuerst das Passwort der Sicherung eingeben.", "Sicherung prüfen");
            return;
        }
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Sicherung auswählen",
            Filter = "Prinono-Sicherung (*.billdsicherung)|*.billdsicherung"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Reads and decrypts the file in memory and summarises it; nothing is written and the
            // memo of the last backup is not touched.
            string zusammenfassung = Sicherungsdatei.Zusammenfassung(
                Sicherungsdatei.Entschluesseln(File.ReadAllBytes(dialog.FileName), pwPruefen.Password));
            Mouse.OverrideCursor = null;
            MessageBox.Show($"Die Sicherung ist in Ordnung und lässt sich öffnen.\n\n{zusammenfassung}", "Sicherung prüfen");
        }
        catch (Exception ex) when (ex is SicherungsFehler || ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
        {
            Mouse.OverrideCursor = null;
            // Errors are shown with their own message only, without the prefix used when creating.
            MessageBox.Show(ex.Message, "Sicherung prüfen");
        }
        finally { Mouse.OverrideCursor = null; }
    }

    /// <summary>
    /// Needs no password, because the archive is written unencrypted.
    /// </summary>
    private void Archiv_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Rechnungsarchiv speichern",
            Filter = "ZIP-Datei (*.zip)|*.zip",
            FileName = $"Prinono-Rechnungsarchiv_{DateTime.Now:yyyy-MM-dd}.zip"
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Erstellen writes the ZIP to the chosen path and returns the counts shown below.
            var ergebnis = Rechnungsarchiv.Erstellen(dialog.FileName);
            Mouse.OverrideCursor = null;
            string meldung = $"Das Rechnungsarchiv wurde erstellt.\n\n{ergebnis.Rechnungen} Rechnungen in der Liste\n{ergebnis.Erzeugt} E-Rechnungen erzeugt";
            // The line about missing e-invoices appears only when some are missing, e.g. 10
            // listed, 8 generated and 2 missing give three count lines.
            if (ergebnis.Fehlend > 0) meldung += $"\n{ergebnis.Fehlend} ohne E-Rechnung (Gründe stehen in der Datei Protokoll.txt im Archiv)";
            meldung += "\n\nGespeichert unter:\n" + dialog.FileName;
            MessageBox.Show(meldung, "Rechnungsarchiv");
        }
        catch (Exception ex) when (ex is ServerFehler || ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException)
        {
            Mouse.OverrideCursor = null;
            MessageBox.Show("Das Rechnungsarchiv konnte nicht erstellt werden:\n" + ex.Message, "Rechnungsarchiv");
        }
        finally { Mouse.OverrideCursor = null; }
    }

    /// <summary>Wann wurde von diesem PC aus zuletzt eine Sicherung erstellt, getrennt nach Firma?</summary>
    private static string Merkdatei => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinono", "sicherungen.json");

    /// <summary>
    /// Returns an empty dictionary when the file is missing, unreadable, invalid JSON or the
    /// literal null; every exception is swallowed, so the info card can always be drawn.
    /// </summary>
    private static Dictionary<string, DateTime> Gemerkt()
    {
        try
        {
            if (File.Exists(Merkdatei))
                return JsonSerializer.Deserialize<Dictionary<string, DateTime>>(File.ReadAllText(Merkdatei)) ?? new();
        }
        catch { }
        return new Dictionary<string, DateTime>();
    }

    /// <summary>
    /// Read-modify-write keyed by the unfiltered ServerVerbindung.Firma: entries of other companies
    /// are kept, and the same company overwrites its previous time.
    /// </summary>
    private static void LetzteMerken()
    {
        try
        {
            var alle = Gemerkt();
            alle[ServerVerbindung.Firma] = DateTime.Now;
            // Creates the Prinono folder on first use, because WriteAllText does not create
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(Merkdatei)!);
            File.WriteAllText(Merkdatei, JsonSerializer.Serialize(alle));
        }
        catch { }
    }

    private void LetzteAnzeigen()
    {
        // Clearing first keeps repeated calls from appending a second copy of the text.
        letzte.Inlines.Clear();
        letzte.Inlines.Add(new Run("Letzte Sicherung von diesem PC aus") { Foreground = Farbe("TextLeise") });
        letzte.Inlines.Add(new LineBreak());
        if (Gemerkt().TryGetValue(ServerVerbindung.Firma, out var wann))
        {
            // The cast truncates toward zero: 30.9 days give 30 and no warning, while 31 days or
            // more add the warning line.
            int tage = (int)(DateTime.Now - wann).TotalDays;
            // Shows the stored local time, since it was recorded with DateTime.Now.
            letzte.Inlines.Add(new Run(wann.ToString("dd.MM.yyyy HH:mm")) { FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = Farbe("Text") });
            if (tage > 30)
            {
                letzte.Inlines.Add(new LineBreak());
                letzte.Inlines.Add(new Run($"Das ist {tage} Tage her. Bitte neu sichern.") { Foreground = Farbe("Warnung") });
            }
        }
        else
        {
            letzte.Inlines.Add(new Run("Noch keine Sicherung erstellt") { FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = Farbe("Warnung") });
        }
    }

    /// <summary>
    /// Returns a new Border on each call, because a WPF element can have only one parent.
    /// </summary>
    private static Border Karte() => new()
    {
        Style = (Style)Application.Current.FindResource("Karte"),
        Margin = new Thickness(0, 6, 0, 8)
    };

    /// <summary>
    /// Label placed above each password box, using the muted text colour.
    /// </summary>
    private static TextBlock Beschriftung(string text) => new()
    {
        Text = text,
        Foreground = Farbe("TextLeise"),
        Margin = new Thickness(0, 8, 0, 4)
    };
}
