// Stand-in für den Plattform-Server von Prinono: aus den Aufrufen des Programms geschrieben,
// kein Nachbau des echten Servers. Er hält seinen Zustand im Speicher und schreibt ihn nach
// jeder Änderung in eine JSON-Datei (Einstellung Datei), die er beim Start wieder liest.
// Einstellungen: --urls, Datei, Admin:Benutzer, Admin:Passwort, Einladungscode, Updates.
Plattform.Server.Bauen(args).Run();
