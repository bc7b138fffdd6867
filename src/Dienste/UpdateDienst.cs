using System.Windows;
using Velopack;

namespace Rechenprogramm.Dienste;

/// <summary>
/// Updates über Velopack: der Feed liegt unter der Adresse der Plattform. Ein gefundenes Update
/// wird geladen, übernommen und das Programm neu gestartet.
/// </summary>
public static class UpdateDienst
{
    /// <summary>Sucht nach Updates; nur bei <paramref name="manuell"/> gibt es eine Rückmeldung.</summary>
    public static async Task PruefenAsync(bool manuell)
    {
        try
        {
            var manager = new UpdateManager(ServerVerbindung.Adresse.TrimEnd('/') + "/updates");
            if (!manager.IsInstalled)
            {
                if (manuell)
                    MessageBox.Show("Dieses Programm ist nicht installiert, daher gibt es keine automatischen Updates.",
                        "Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var update = await manager.CheckForUpdatesAsync();
            if (update == null)
            {
                if (manuell)
                    MessageBox.Show($"Du hast die neueste Version ({ServerVerbindung.ClientVersion.ToString(3)}).",
                        "Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            await manager.DownloadUpdatesAsync(update);
            manager.ApplyUpdatesAndRestart(update);
        }
        catch (Exception e)
        {
            if (manuell)
                MessageBox.Show("Die Suche nach Updates ist fehlgeschlagen.\n\n" + e.Message,
                    "Updates", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
