/*
 * Builds a static legal-notice page in code by filling one vertical column with a title, a
 * subtitle, a highlighted note and nine numbered sections, then showing the page as this control's
 * content. The TextSeite helpers make each visual element. The private Abschnitt helper turns one
 * section's text into a heading plus paragraphs. Nothing is loaded or changed later, so the page
 * stays as it was built.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rechenprogramm.Views;

/// <summary>
/// Die Rechtlichen Hinweise als eigene Seite.
///
/// Wichtig: Die Texte unten sind ein ENTWURF. Sie ersetzen keine
/// anwaltliche Prüfung und enthalten Lücken, die vor dem Veröffentlichen
/// geschlossen werden müssen (Anbieter, Speicherort).
/// </summary>
public class RechtlichesView : UserControl
{
    /// <summary>
    /// All content is built once in the constructor. The order of the Add calls is the order on
    /// screen.
    /// </summary>
    public RechtlichesView()
    {
        // TextSeite.Neu returns the page and also hands out the StackPanel column through out.
        // Every later element is added to that column. The page itself only becomes visible when
        // it is assigned to Content at the end.
        var seite = TextSeite.Neu(out var spalte);
        spalte.Children.Add(TextSeite.Titel("Rechtliches"));
        spalte.Children.Add(TextSeite.Untertitel("Datenschutz, Verantwortung und Haftung."));

        // The note is added before the numbered sections, so it appears directly under the
        // subtitle and above section 1.
        spalte.Children.Add(TextSeite.Hinweis(
            "ENTWURF: Diese Texte sind noch nicht rechtlich geprüft. Bevor " +
            "Billd an Dritte weitergegeben wird, müssen sie von einer " +
            "Rechtsanwältin oder einem Rechtsanwalt geprüft und um die " +
            "Angaben des Anbieters ergänzt werden."));

        // Section numbers are part of the title strings and are not counted by code. Inserting or
        // moving a section means renumbering the following titles by hand.
        Abschnitt(spalte, "1. Anbieter",
            "Name, Anschrift, E-Mail-Adresse und gegebenenfalls " +
            "Umsatzsteuer-Identifikationsnummer des Anbieters werden vor der " +
            "Veröffentlichung ergänzt.");

        Abschnitt(spalte, "2. Entwicklungsstand",
            "Billd befindet sich in der Entwicklung. Funktionen können sich " +
            "ändern, und Fehler sind trotz sorgfältiger Arbeit nicht " +
            "ausgeschlossen.");

        // The two '\n' characters in this text split it into three paragraphs in Abschnitt:
        // account data, business data and technical data. Each is shown as its own block under one
        // heading.
        Abschnitt(spalte, "3. Datenschutz – welche Daten gespeichert werden",
            "Konto: Benutzername, Firmenname, Rolle und dein Passwort " +
            "(nur in verschlüsselter Form, nicht lesbar).\n" +
            "Geschäftsdaten: Kunden, Waren, Arbeitszeiten, Geräte, " +
            "Rechnungen, Firmenangaben sowie Logo und Bilder, die du hochlädst.\n" +
            "Technische Daten: Zeitpunkte von Anmeldungen und Serverprotokolle, " +
            "soweit für den sicheren Betrieb nötig.");

        Abschnitt(spalte, "4. Datenschutz – Zweck und Weitergabe",
            "Die Daten werden ausschließlich verwendet, um dir die " +
            "Rechnungserstellung bereitzustellen. Sie werden nicht verkauft. " +
            "Eine Weitergabe erfolgt nur an Dienstleister, die im Auftrag des " +
            "Anbieters den Server betreiben. Der Standort des Servers wird vor " +
            "der Veröffentlichung ergänzt.");

        Abschnitt(spalte, "5. Datenschutz – Rollen und Auftragsverarbeitung",
            "Für die Daten deiner Kundinnen und Kunden, die du in Billd " +
            "erfasst, bist du als Betrieb verantwortlich. Der Anbieter " +
            "verarbeitet sie in deinem Auftrag. Einen entsprechenden Vertrag " +
            "zur Auftragsverarbeitung stellt der Anbieter bereit.");

        Abschnitt(spalte, "6. Datenschutz – Speicherdauer und deine Rechte",
            "Rechnungen und Buchungsbelege müssen nach derzeitigem Stand in " +
            "der Regel acht Jahre aufbewahrt werden. Bis dahin können sie " +
            "nicht gelöscht werden. Darüber hinaus hast du das Recht auf " +
            "Auskunft, Berichtigung, Löschung (soweit keine " +
            "Aufbewahrungspflicht entgegensteht), Einschränkung der " +
            "Verarbeitung, Datenübertragbarkeit und Widerspruch sowie das " +
            "Recht auf Beschwerde bei einer Datenschutz-Aufsichtsbehörde.");

        Abschnitt(spalte, "7. Verantwortung für Rechnungsinhalte",
            "Du bist für die inhaltliche Richtigkeit und Vollständigkeit " +
            "deiner Rechnungen selbst verantwortlich, auch wenn Billd bei den " +
            "Pflichtangaben unterstützt. Billd ersetzt keine Steuer- oder " +
            "Rechtsberatung. Eine Zusicherung, dass eine Rechnung vom " +
            "Finanzamt oder von Kunden anerkannt wird, kann nicht gegeben " +
            "werden. Lass bei Unsicherheiten deine Steuerberaterin oder deinen " +
            "Steuerberater prüfen.");

        Abschnitt(spalte, "8. Haftung",
            "Der Anbieter haftet unbeschränkt bei Vorsatz und grober " +
            "Fahrlässigkeit, bei Verletzung von Leben, Körper und Gesundheit " +
            "sowie nach dem Produkthaftungsgesetz. Bei leichter Fahrlässigkeit " +
            "haftet der Anbieter nur bei der Verletzung wesentlicher " +
            "Vertragspflichten und beschränkt auf den vorhersehbaren, typischen " +
            "Schaden. Im Übrigen ist die Haftung ausgeschlossen, soweit das " +
            "gesetzlich zulässig ist.");

        Abschnitt(spalte, "9. Verfügbarkeit und Datensicherung",
            "Der Dienst kann bei Wartung oder Störungen zeitweise nicht " +
            "erreichbar sein. Der Anbieter bemüht sich um regelmäßige " +
            "Sicherungen, eine vollständige Wiederherstellung kann aber nicht " +
            "zugesichert werden. Bewahre wichtige Rechnungen deshalb zusätzlich " +
            "selbst auf.");

        // The page is assigned only after the column holds every element.
        Content = seite;
    }

    /// <summary>
    /// Adds one heading, then one paragraph per piece of text. For example, section 3 becomes a
    /// heading plus three paragraphs, and text without '\n' becomes a single paragraph. Empty text
    /// or a trailing '\n' still yields an empty paragraph, because Split returns an empty string
    /// for it.
    /// </summary>
    private static void Abschnitt(StackPanel spalte, string titel, string text)
    {
        spalte.Children.Add(TextSeite.Ueberschrift(titel));
        // Absätze innerhalb eines Abschnitts mit Zeilenumbruch trennen.
        foreach (var absatz in text.Split('\n'))
            spalte.Children.Add(TextSeite.Absatz(absatz));
    }
}
