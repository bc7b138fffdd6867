/*
 * Shows a finalised invoice read-only in a preview control and offers three outputs: printing to a
 * chosen printer, PDF through a locally installed PDF print queue, and an XRechnung XML file. The
 * constructor sets the title and status text from the invoice's Status and hands the company and
 * design data from the repositories to the preview. The preview is filled only once the window has
 * loaded. Both print paths end in Ausgeben, which asks the preview for a FlowDocument and sends
 * its paginator to the print dialog. The e-invoice path validates first and writes nothing if any
 * errors come back.
 */
using Microsoft.Win32;
using Rechenprogramm.Data;
using Rechenprogramm.Dienste;
using Rechenprogramm.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Rechenprogramm.Views
{
    // Rechnungsansicht: Vorschau als Dokument, Ausgabe als PDF oder an einen Drucker.

    public partial class RechnungAnsicht : Window
    {
        /// <summary>
        /// The invoice shown here; every handler reads it and none replaces it.
        /// </summary>
        private readonly Rechnung rechnung;

        public RechnungAnsicht(Rechnung rechnung)
        {
            InitializeComponent();
            this.rechnung = rechnung;
            // Only the status "Storno" gets the cancellation-invoice prefix; every other status
            // gets "Rechnung".
            Title = (rechnung.Status == "Storno" ? "Stornorechnung" : "Rechnung") + " " + rechnung.Rechnungsnummer;
            string finalisiertText = rechnung.FinalisiertAm is DateTime a
                ? $" am {a:dd.MM.yyyy HH:mm}" : "";
            string bezahltText = rechnung.BezahltAm is DateTime b ? $" Bezahlt am {b:dd.MM.yyyy}." : "";
            // There are three cases: the cancellation invoice itself, an invoice marked
            // "Storniert", and everything else. Only the last case appends the payment date.
            InfoText.Text = rechnung.Status == "Storno"
                ? "Stornorechnung, erstellt" + finalisiertText + ". Gesperrt."
                : rechnung.Status == "Storniert"
                    ? "Finalisiert" + finalisiertText + ". Wurde storniert, siehe Reiter Storno. Gesperrt."
                    : "Finalisiert" + finalisiertText + ". Gesperrt, nur noch Storno möglich." + bezahltText;
            Vorschau.Firma = RechnungenRepository.FirmaDerRechnung(rechnung);
            Vorschau.Design = RechnungenRepository.DesignDerRechnung(rechnung);
            // The letterhead toggle is shown only when the design has a letterhead, but its
            // checked state is loaded from the stored default either way.
            BriefkopfDruckBox.Visibility = Vorschau.Design.Vorhanden
                ? Visibility.Visible : Visibility.Collapsed;
            BriefkopfDruckBox.IsChecked = DesignRepository.DruckMitBriefkopf;
            Loaded += (s, e) =>
            {
                // Erst nach dem Aufbau messen, sonst passt der Zoom nicht.
                Vorschau.Aktualisieren(rechnung);
                // Queuing at ApplicationIdle runs the fit-to-page step after pending layout work,
                // so it measures the final size.
                Dispatcher.BeginInvoke(new Action(Vorschau.GanzeSeiteAnzeigen), DispatcherPriority.ApplicationIdle);
            };
        }

        // PDF: das erzeugte Dokument wird direkt auf den PDF-Drucker geschickt.
        private void Pdf_Click(object sender, RoutedEventArgs e)
        {
            System.Printing.PrintQueue queue = null;
            // Any failure while querying the print server is swallowed, so queue stays null and
            // the hint below is shown.
            try
            {
                var queues = new System.Printing.LocalPrintServer().GetPrintQueues().ToList();
                // An exact name match wins; otherwise any queue whose name contains "PDF",
                // ignoring case, is taken.
                queue = queues.FirstOrDefault(q => q.Name == "Microsoft Print to PDF")
                        ?? queues.FirstOrDefault(q => q.Name.Contains("PDF", StringComparison.OrdinalIgnoreCase));
            }
            catch { }
            if (queue == null)
            {
                MessageBox.Show(
                    "Es wurde kein PDF-Drucker gefunden. Nutze \"Drucken …\" und wähle dort einen PDF-Drucker.",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The dialog is never shown here because the queue is set directly. PDF output always
            // includes the letterhead, whatever the checkbox says.
            Ausgeben(new PrintDialog { PrintQueue = queue }, true);
        }

        // Drucken: Druckdialog, danach Ausgabe mit oder ohne Briefkopf.
        private void Drucken_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PrintDialog();
            // Nothing prints if the dialog is cancelled; only this path lets the checkbox decide
            // about the letterhead.
            if (dialog.ShowDialog() == true)
                Ausgeben(dialog, BriefkopfDruckBox.IsChecked == true);
        }

        // Der Schalter im Fenster: die Wahl wird als Standard für den nächsten Druck gespeichert.
        private void BriefkopfDruck_Geaendert(object sender, RoutedEventArgs e)
        {
            // Errors while storing the default are ignored, and the checkbox still changes in this
            // window.
            try { DesignRepository.DruckMitBriefkopf = BriefkopfDruckBox.IsChecked == true; }
            catch { }
        }

        // Das Dokument läuft komplett durch den Drucker, es öffnet sich kein Fenster.
        private void Ausgeben(PrintDialog dialog, bool mitBriefkopf)
        {
            try
            {
                FlowDocument dokument = Vorschau.ErzeugeDokument(rechnung, mitBriefkopf);
                string name = (rechnung.Status == "Storno" ? "Stornorechnung" : "Rechnung") + " " + rechnung.Rechnungsnummer;
                // The job name has invalid file-name characters replaced, for example "Rechnung
                // R/17" becomes "Rechnung R_17".
                foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
                dialog.PrintDocument(((IDocumentPaginatorSource)dokument).DocumentPaginator, name);
            }
            catch (Exception ex)
            {
                // Any failure from building or printing the document ends up here as a warning and
                // is not rethrown.
                MessageBox.Show($"Die Ausgabe ist fehlgeschlagen.\n\n{ex.Message}", "Hinweis",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // E-Rechnung: baut die XRechnung aus dem eingefrorenen Stand und speichert sie als XML.
        private void ERechnung_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Firma firma = RechnungenRepository.FirmaDerRechnung(rechnung);
                // Without a customer id no lookup runs; a missing customer leaves the mail and
                // customer number empty.
                Kunde kunde = rechnung.KundeId == null ? null
                    : KundenRepository.Alle(true).FirstOrDefault(k => k.Id == rechnung.KundeId);
                string kundenmail = kunde?.Email ?? "";
                string kundennummer = kunde?.Kundennummer ?? "";
                // The result of OriginalZu is passed to both validation and generation.
                Rechnung original = ERechnung.OriginalZu(rechnung);

                var (fehler, hinweise) = ERechnung.Pruefen(rechnung, firma, kundenmail, original);
                // Any error stops the process before the save dialog, and each error is listed on
                // its own bullet line.
                if (fehler.Count > 0)
                {
                    MessageBox.Show("Die E-Rechnung kann noch nicht erzeugt werden:\n\n• "
                        + string.Join("\n• ", fehler),
                        "E-Rechnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string xml = ERechnung.Erzeugen(rechnung, firma, kundenmail, kundennummer, original);

                string name = "XRechnung_" + rechnung.Rechnungsnummer;
                foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
                var dialog = new SaveFileDialog
                {
                    Title = "E-Rechnung speichern",
                    Filter = "XRechnung (*.xml)|*.xml",
                    FileName = name + ".xml"
                };
                if (dialog.ShowDialog() != true) return;
                // Written as UTF-8 without a byte order mark.
                File.WriteAllText(dialog.FileName, xml, new UTF8Encoding(false));
                string meldung = "Die E-Rechnung wurde gespeichert:\n" + dialog.FileName;
                // Hints do not block anything; they are only appended to the success message after
                // saving.
                if (hinweise.Count > 0)
                    meldung += "\n\nHinweis:\n• " + string.Join("\n• ", hinweise);
                MessageBox.Show(meldung, "E-Rechnung", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Exceptions from lookup, generation or writing are all reported here, so no
                // partial success message is shown.
                MessageBox.Show("Die E-Rechnung konnte nicht erzeugt werden.\n\n" + ex.Message,
                    "E-Rechnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
