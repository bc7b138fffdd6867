/*
 * Builds modal WPF input dialogs in code and returns the entered values, or null if the dialog is
 * not confirmed. Fenster creates a window centred on the application's main window, with a
 * StackPanel as its content. Each public method casts that content back to StackPanel and adds its
 * labels and inputs, then calls Knoepfe last so the OK/Abbrechen row sits below them. OK sets
 * DialogResult to true, which closes the window; the cancel button relies on IsCancel, so
 * ShowDialog returns something other than true and the caller gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rechenprogramm.Dienste;

/// <summary>
/// Kleiner modaler Dialog mit Titel, Feldern und OK/Abbrechen.
/// </summary>
public static class EingabeDialog
{
    /// <summary>Fragt mehrere Felder ab (beschriftet, optional maskiert) und liefert sie
    /// in Reihenfolge, oder null bei Abbrechen.</summary>
    public static string[]? Abfragen(string titel, params (string Name, bool Maskiert)[] felder)
    {
        var fenster = Fenster(titel);
        var spalte = (StackPanel)fenster.Content;
        var kontrollen = new List<Control>();
        foreach (var (name, maskiert) in felder)
        {
            spalte.Children.Add(new TextBlock { Text = name, Margin = new Thickness(0, 8, 0, 2) });
            Control eingabe = maskiert ? new PasswordBox() : new TextBox();
            eingabe.MinWidth = 300;
            spalte.Children.Add(eingabe);
            kontrollen.Add(eingabe);
        }
        Knoepfe(fenster, spalte);
        // With no fields there is nothing to focus, and the dialog shows only the buttons.
        kontrollen.FirstOrDefault()?.Focus();
        if (fenster.ShowDialog() != true) return null;
        // Values keep the order of felder, e.g. ("Name", false), ("Kennwort", true) gives [name
        // text, password].
        return kontrollen.Select(b => b is PasswordBox p ? p.Password : ((TextBox)b).Text).ToArray();
    }

    /// <summary>Fragt eine Textauswahl ab, oder null bei Abbrechen.</summary>
    public static string? Auswahl(string titel, string beschriftung, string[] optionen, string aktuell)
    {
        var fenster = Fenster(titel);
        var spalte = (StackPanel)fenster.Content;
        spalte.Children.Add(new TextBlock { Text = beschriftung, Margin = new Thickness(0, 8, 0, 2) });
        var liste = new ComboBox { MinWidth = 300, ItemsSource = optionen, SelectedItem = aktuell };
        spalte.Children.Add(liste);
        Knoepfe(fenster, spalte);
        liste.Focus();
        // OK with no item selected also yields null, indistinguishable from cancelling.
        return fenster.ShowDialog() == true ? liste.SelectedItem as string : null;
    }

    /// <summary>
    /// The window takes its size from its content and cannot be resized.
    /// </summary>
    private static Window Fenster(string titel) => new()
    {
        Title = titel,
        SizeToContent = SizeToContent.WidthAndHeight,
        ResizeMode = ResizeMode.NoResize,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        Owner = Application.Current.MainWindow,
        Content = new StackPanel { Margin = new Thickness(18) }
    };

    private static void Knoepfe(Window fenster, StackPanel spalte)
    {
        var ok = new Button
        {
            Content = "OK", IsDefault = true, Padding = new Thickness(22, 5, 22, 5),
            Margin = new Thickness(0, 0, 8, 0)
        };
        var abbrechen = new Button { Content = "Abbrechen", IsCancel = true, Padding = new Thickness(14, 5, 14, 5) };
        // Only OK needs a handler, because setting DialogResult on a modal window closes it.
        ok.Click += (_, _) => fenster.DialogResult = true;
        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 18, 0, 0)
        };
        zeile.Children.Add(ok);
        zeile.Children.Add(abbrechen);
        spalte.Children.Add(zeile);
    }
}
