using System.Windows.Controls;
using Rechenprogramm.Data;

namespace Rechenprogramm.Views;

// Die Einstellungen als eine eigene, in sich geschlossene Seite.
public partial class EinstellungenView : UserControl
{
    public EinstellungenView()
    {
        InitializeComponent();
        Zeigen("Konto");
    }

    private void Wechseln(object sender, System.Windows.RoutedEventArgs e)
    {
        if (sender is RadioButton rb && rb.Tag is string seite) Zeigen(seite);
    }

    private void Zeigen(string seite)
    {
        Inhalt.ContentTemplate = (System.Windows.DataTemplate)Resources[seite];
        Inhalt.Content = seite;
    }
}
