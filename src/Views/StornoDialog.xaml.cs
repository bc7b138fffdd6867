/*
 * Asks for confirmation before a cancellation, showing the number, recipient and gross amount, and
 * a paid notice only when bezahlt is true. The dialog closes with true only after a non-blank
 * reason has been entered, and it keeps that reason trimmed in Grund.
 */
using System.Windows;

namespace Rechenprogramm.Views;

/// <summary>Rückfrage vor dem Storno; der Grund ist Pflicht.</summary>
public partial class StornoDialog : Window
{
    public string Grund { get; private set; } = "";

    public StornoDialog(string nummer, string empfaenger, decimal brutto, bool bezahlt)
    {
        InitializeComponent();
        FrageText.Text = $"Rechnung {nummer} an {empfaenger} über {brutto:N2} € stornieren?";
        BezahltText.Visibility = bezahlt ? Visibility.Visible : Visibility.Collapsed;
        Loaded += (_, _) => GrundBox.Focus();
    }

    private void Stornieren_Click(object sender, RoutedEventArgs e)
    {
        // A reason of only spaces counts as missing; focus goes back to the box.
        if (string.IsNullOrWhiteSpace(GrundBox.Text))
        {
            MessageBox.Show("Bitte einen Grund für das Storno angeben.", "Angaben unvollständig",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            GrundBox.Focus();
            return;
        }
        Grund = GrundBox.Text.Trim();
        DialogResult = true;
    }
}
