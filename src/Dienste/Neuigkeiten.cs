namespace Rechenprogramm.Dienste;

/// <summary>
/// Ein Punkt des Entwicklungsplans.
/// </summary>
public record PlanPunkt(string Status, string Titel, string Beschreibung, string[] Punkte);

/// <summary>
/// Ein abgeschlossener Entwicklungsstand: Version, Monat, Thema, was neu ist und was besser wurde.
/// </summary>
public record Veroeffentlichung(string Version, string Monat, string Titel, string[] Neu, string[] Verbessert);

/// <summary>
/// Was es im Programm und auf der Plattform gibt und was als Nächstes kommt.
/// </summary>
public static class Neuigkeiten
{
    /// <summary>Abgeschlossene Entwicklungsstände, neueste zuerst.</summary>
    public static readonly Veroeffentlichung[] Versionen =
    [
        new("1.3.0",
            "November 2026",
            "E-Rechnungen empfangen",
            [
                "Neuer Reiter Eingang (für Chefs): E-Rechnungen von Lieferanten als XML importieren (XRechnung, auch mehrere Dateien auf einmal)",
                "Die Rechnung wird lesbar angezeigt: Rechnungssteller, Zahlungsdaten, Positionen und Summen",
                "Das Original wird unverändert und unlöschbar aufbewahrt (8 Jahre Aufbewahrungspflicht) und lässt sich jederzeit wieder speichern",
                "Rechnungen als bezahlt markieren, doppelte Importe werden erkannt",
                "Eingangsrechnungen sind in der Firmensicherung enthalten",
            ],
            [
                "Konto: Überschrift aufgeräumt",
            ]),
        new("1.2.0",
            "Oktober 2026",
            "E-Rechnung, Sicherungen und Feinschliff",
            [
                "E-Rechnung: finalisierte Rechnungen als XRechnung (XML) speichern, auch Stornorechnungen (als Gutschrift mit Verweis auf die Originalrechnung)",
                "Neuer Reiter Sicherungen (für Chefs): verschlüsselte Sicherung aller Firmendaten, das Passwort kennt nur die Firma",
                "Rechnungsarchiv: alle Rechnungen als E-Rechnungen mit Rechnungsliste für Excel und den Steuerberater in einer ZIP-Datei",
                "Sicherungsdateien lassen sich auf Gültigkeit prüfen",
            ],
            [
                "Neues Kalenderfeld mit größerem, übersichtlicherem Kalender",
                "Gruppen im Rechnungsfenster als helle Karten",
                "Stunden in der Liste: Enter springt zuverlässig in die nächste Zeile",
                "Texte überarbeitet",
            ]),
        new("1.1.0",
            "Oktober 2026",
            "Billd: neues Design und schnellere Erfassung",
            [
                "Neuer Name, neues Logo, einheitliches helles Design in der ganzen Anwendung",
                "Einstellungen mit Menü links: Konto, Firma, Mitarbeiter, Stammdaten, Steuerung, Updates, Hilfe & Kontakt und Rechtliches",
                "Schnellerfassung mit Kacheln: ein Klick auf einen Stammdateneintrag legt die Position an",
                "Plus an jeder Kachel: Preis, Text, Menge oder Rabatt nur für diesen Eintrag ändern",
                "Stunden direkt in der Liste eintragen (Format NN,N, danach springt der Cursor weiter, F3 zur ersten offenen Zeile)",
                "Pauschalen: feste Pauschalen in den Stammdaten und einmalige Pauschalen per Knopf",
                "Tag abschließen mit Zusammenfassung und Warnung bei fehlenden Stunden",
                "Neuer Reiter Steuerung mit allen Tastenkürzeln",
            ],
            [
                "Vorschau: Zoom mit dem Mausrad, ganze Seite mit Strg + 0 oder Doppelklick, Zoom bleibt beim Tippen erhalten",
                "Hinweisfenster im einheitlichen Billd-Design",
                "Reiter werden erst beim Öffnen geladen",
            ]),
        new("1.0.0",
            "Oktober 2026",
            "Die erste Version",
            [
                "Rechnungen erstellen mit Live-Vorschau, Zuschlägen und Rückgängig-Funktion",
                "Stammdaten für Kunden, Waren, Arbeitszeit und Geräte",
                "Finalisieren mit Pflichtprüfung und lückenloser Rechnungsnummer, Storno, Bezahlt-Vermerk",
                "Konten mit Rollen (Chef, Mitarbeiter), Daten liegen sicher auf dem Server",
                "Installer und automatische Updates",
            ],
            []),
    ];

    /// <summary>Die nächsten Schritte, der Reihe nach.</summary>
    public static readonly PlanPunkt[] Ausblick =
    [
        new("In Arbeit",
            "Feinschliff und Test im Alltag",
            "Billd wird im echten Betrieb ausprobiert. Fehler und Wünsche fließen direkt in die nächsten Updates.",
            [
                "Tag löschen, Feiertage",
                "Weitere Verbesserungen aus dem Alltag",
            ]),
        new("Als Nächstes",
            "E-Rechnung ausbauen",
            "Die XRechnung ist da. Als Nächstes folgen die Sonderfälle und weitere Formate.",
            [
                "Steuerschuld des Leistungsempfängers (§ 13b UStG) für Bauleistungen",
                "ZUGFeRD (PDF mit eingebetteter E-Rechnung) erzeugen und importieren",
                "Eigene PDF-Erstellung mit festem Ordner und Dateiname „Rechnung R-JAHR-NR“",
                "Prüfung der Pflichtangaben zusätzlich auf dem Server",
                "Suche und Filter bei Eingangsrechnungen",
            ]),
        new("Geplant",
            "Startklar für Testfirmen",
            "Alles, was nötig ist, damit weitere Betriebe Billd sicher ausprobieren können.",
            [
                "Datenschutz, Auftragsverarbeitung und Nutzungsbedingungen rechtlich geprüft",
                "Hosting in der EU mit automatischen Sicherungen",
                "Signierter Installer ohne Warnmeldung von Windows",
                "Geschlossener, kostenfreier Test mit einer Testfirma",
            ]),
        new("Später",
            "Baustellen und Regiezettel",
            "Aufträge nach Baustellen ordnen und die tägliche Arbeit direkt festhalten.",
            [
                "Baustelle mit Kunde, Leistungsadresse und Status",
                "Regiezettel je Baustelle und Tag mit Arbeitszeit, Geräten, Waren, Unterschrift und Fotos",
                "Baustellenverantwortliche, die Regiezettel schreiben dürfen",
            ]),
        new("Später",
            "Handy-App",
            "Billd für unterwegs, zuerst als installierbare Web-App.",
            [
                "Regiezettel auf der Baustelle schreiben, Kundenunterschrift am Display",
                "Mitarbeiter tragen ihre Stunden selbst ein",
                "Offline erfassen und später automatisch abgleichen",
            ]),
        new("Später",
            "Rechnung live aus Regiezetteln",
            "Die Rechnung entsteht aus den freigegebenen Regiezetteln und wächst mit der Baustelle.",
            [
                "Entwurfsrechnung je Baustelle zieht neue Regiezettel automatisch nach",
                "Nach dem Finalisieren sind die Regiezettel als abgerechnet gesperrt",
            ]),
        new("Später",
            "Tarife und Abrechnung",
            "Unterschiedliche Pläne für unterschiedlich große Betriebe.",
            [
                "Tarife mit unterschiedlichem Funktionsumfang",
                "Bezahlung und Kündigung im Programm",
            ]),
        new("Zum Schluss",
            "Öffentlicher Start",
            "Wenn alles rund läuft, öffnet sich Billd für alle Handwerksbetriebe.",
            [
                "Website, Dokumentation und Support",
                "Endgültige Rechtstexte und Preise",
            ]),
    ];
}
