using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Views;

namespace Rechenprogramm;

public partial class App : Application
{
    [STAThread]
    static void Main(string[] args)
    {
        // Muss als erstes laufen.
        Velopack.VelopackApp.Build().Run();
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        // The language is set before any window exists, so bindings format numbers and dates with
        // the user's culture rather than en-US. OverrideMetadata may run only once per type.
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(
                CultureInfo.CurrentCulture.IetfLanguageTag)));
        base.OnStartup(e);

        // Fehler des Servers steigen bis hierher durch – hier werden sie angezeigt statt das
        // Programm abstürzen zu lassen.
        DispatcherUnhandledException += (_, ex) =>
        {
            if (ex.Exception is ServerFehler fehler)
            {
                MessageBox.Show(fehler.Message, "Server",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                // Only ServerFehler is caught here. Any other exception stays unhandled and still
                // ends the program.
                ex.Handled = true;
            }
        };

        // Das Hauptfenster wird nicht von selbst zum Programmende.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // Ein Update wird übernommen, bevor die Anmeldung erscheint.
        await UpdateDienst.PruefenAsync(false);

        if (!Sitzung())
            Shutdown();
    }

    /// <summary>
    /// Einmal anmelden, ein Hauptfenster – nach einer Abmeldung beginnt eine neue Sitzung
    /// mit einem neuen Hauptfenster.
    /// </summary>
    private bool Sitzung()
    {
        // A cancelled login returns false, and the caller then shuts down, because
        // OnExplicitShutdown never ends the program by itself.
        if (new AnmeldeFenster().ShowDialog() != true)
            return false;
        var fenster = new MainWindow { Title = "Prinono", Tag = Marke.AngemeldetText };
        fenster.Closed += (_, _) =>
        {
            // Closing the window by hand ends the program. During Abmelden the flag suppresses
            // this so that a new session can follow.
            if (!abmeldend) Shutdown();
        };
        MainWindow = fenster;
        fenster.Show();
        return true;
    }

    private bool abmeldend;

    /// <summary>Schließt das Hauptfenster, die Sitzung wird abgemeldet.</summary>
    public void Abmelden()
    {
        // The flag must be set before Close and reset after it. Otherwise the old window's Closed
        // handler would shut down, or the next window's close would not.
        abmeldend = true;
        var alt = MainWindow;
        MainWindow = null;
        ServerVerbindung.Abmelden();
        FirmaRepository.Zuruecksetzen();
        DesignRepository.Zuruecksetzen();
        alt?.Close();
        abmeldend = false;
        if (!Sitzung())
            Shutdown();
    }
}
