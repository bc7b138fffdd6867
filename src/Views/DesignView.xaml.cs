/*
 * Edits the invoice design (letterhead image, image mode, top and bottom margins, sender and
 * footer toggles) and shows a live preview on a sample invoice. On the first Loaded event the
 * design comes from DesignRepository and is copied into the controls. Every text or option change
 * then goes through Geaendert: Uebernehmen writes the inputs into the shared design object, and
 * VorschauAktualisieren renders the sample invoice with it. Saving, whether by button or by the
 * PfeilNavigation callback, checks the margins before writing through DesignRepository.
 */
using Microsoft.Win32;
using Rechenprogramm.Data;
using Rechenprogramm.Hilfen;
using Rechenprogramm.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Rechenprogramm.Views
{
    /// <summary>
    /// Aussehen der Rechnung: Briefkopf-Bild, Verwendung des Bildes, Ränder sowie Absender- und
    /// Fußzeile, mit einer Vorschau an einer Beispielrechnung.
    /// </summary>
    public partial class DesignView : UserControl
    {
        /// <summary>
        /// The preview receives this same instance, so edits reach it without copying; it is
        /// replaced once by the loaded design.
        /// </summary>
        private Rechnungsdesign design = new Rechnungsdesign();
        /// <summary>
        /// Later Loaded events keep unsaved edits and only reload the company data for the preview.
        /// </summary>
        private bool geladen;
        /// <summary>
        /// True while Anzeigen fills the controls, so the TextChanged events this causes are not
        /// reported as user changes.
        /// </summary>
        private bool beimLaden;

        public DesignView()
        {
            InitializeComponent();
            PfeilNavigation.Aktivieren(this, () => Speichern());

            // Registered on the control itself, so TextChanged bubbling up from every text box
            // inside is caught without a handler per box.
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => Geaendert()));

            Loaded += (s, e) =>
            {
                if (!geladen)
                {
                    geladen = true;
                    design = DesignRepository.Laden();
                    Anzeigen();
                }
                // Die Vorschau rechnet immer mit den zuletzt gespeicherten Firmendaten.
                Vorschau.Firma = FirmaRepository.Laden();
                VorschauAktualisieren();
            };
        }

        private void Anzeigen()
        {
            beimLaden = true;
            // Any mode other than "Kopf" shows index 0, which Uebernehmen writes back as "Seite".
            ModusBox.SelectedIndex = design.Modus == "Kopf" ? 1 : 0;
            ObenBox.Text = design.RandOben.ToString("0.#", CultureInfo.CurrentCulture);
            UntenBox.Text = design.RandUnten.ToString("0.#", CultureInfo.CurrentCulture);
            AbsenderBox.IsChecked = design.AbsenderZeigen;
            FussBox.IsChecked = design.FussZeigen;
            BildText.Text = design.Vorhanden
                ? $"Aktuelles Bild: {design.BildDatei}"
                : "Noch kein Briefkopf-Bild gewählt.";
            beimLaden = false;
            StatusText.Text = "";
        }

        /// <summary>Liest die Eingaben ins Modell; gibt false zurück, wenn ein Rand keine Zahl ist.</summary>
        private bool Uebernehmen()
        {
            design.Modus = ModusBox.SelectedIndex == 1 ? "Kopf" : "Seite";
            design.AbsenderZeigen = AbsenderBox.IsChecked == true;
            design.FussZeigen = FussBox.IsChecked == true;

            // Parsing uses the current culture, so under a German culture "12,5" is accepted.
            bool okO = double.TryParse(ObenBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double o);
            bool okU = double.TryParse(UntenBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double u);
            // Both margins must parse and lie within 0 to 150, otherwise neither is written. For
            // example, top "20" and bottom "abc" returns false and RandOben keeps its old value.
            // Mode and toggles are written in every case.
            bool gueltig = okO && okU && o >= 0 && o <= 150 && u >= 0 && u <= 150;
            if (gueltig)
            {
                design.RandOben = o;
                design.RandUnten = u;
            }
            return gueltig;
        }

        private void Geaendert()
        {
            // Also skips TextChanged events raised before the control is loaded.
            if (beimLaden || !IsLoaded) return;
            StatusText.Text = "● Ungespeicherte Änderungen (Strg + Enter zum Speichern)";
            // The result is ignored here, so the preview keeps the last valid margins while a box
            // holds invalid text; the warning only appears on saving.
            Uebernehmen();
            VorschauAktualisieren();
        }

        private void Option_Geaendert(object sender, RoutedEventArgs e) => Geaendert();

        private void VorschauAktualisieren()
        {
            Vorschau.Design = design;
            Vorschau.Aktualisieren(Beispiel());
        }

        private void BildWaehlen_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Briefkopf-Bild wählen",
                Filter = "Bilder (PNG, JPG)|*.png;*.jpg;*.jpeg"
            };
            if (dialog.ShowDialog() != true) return;

            try
            {
                // Prüfen, dass die Datei wirklich als Bild öffnet, bevor sie ins Design kopiert wird.
                var test = new BitmapImage();
                test.BeginInit();
                test.CacheOption = BitmapCacheOption.OnLoad;
                test.UriSource = new Uri(dialog.FileName);
                test.EndInit();

                design.BildDatei = DesignRepository.BildImportieren(dialog.FileName);

                // Im Briefkopf-Modus wird der obere Rand an die Bildhöhe bei 210 mm Breite plus
                // einem kleinen Abstand angepasst.
                if (ModusBox.SelectedIndex == 1 && test.PixelWidth > 0)
                {
                    double seitenhoch = 210.0 * test.PixelHeight / test.PixelWidth;
                    // Setting the text raises TextChanged and thus Geaendert once more before the
                    // explicit call below.
                    ObenBox.Text = Math.Round(seitenhoch + 8).ToString(CultureInfo.CurrentCulture);
                }

                BildText.Text = $"Aktuelles Bild: {design.BildDatei}";
                Geaendert();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Das Bild konnte nicht geladen werden.\n\n" + ex.Message,
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BildEntfernen_Click(object sender, RoutedEventArgs e)
        {
            // Only the model's reference is cleared; the change is stored only on saving.
            design.BildDatei = "";
            BildText.Text = "Noch kein Briefkopf-Bild gewählt.";
            Geaendert();
        }

        private void Speichern_Click(object sender, RoutedEventArgs e) => Speichern();

        private bool Speichern()
        {
            if (!Uebernehmen())
            {
                MessageBox.Show("Bitte bei den Rändern Zahlen zwischen 0 und 150 (Millimeter) eingeben.",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            DesignRepository.Speichern(design);
            // Replaces the unsaved-changes notice.
            StatusText.Text = $"Gespeichert um {DateTime.Now:HH:mm:ss}";
            return true;
        }

        /// <summary>Eine feste Beispielrechnung für die Vorschau.</summary>
        private static Rechnung Beispiel()
        {
            // Today's date is used, so the preview shows the current date with a ten-day payment
            // term.
            var datum = DateTime.Today;
            return new Rechnung
            {
                Rechnungsnummer = "R-2026-0001",
                Status = "Final",
                Rechnungsdatum = datum,
                ZahlungszielTage = 10,
                EmpfaengerName = "Erika Mustermann",
                EmpfaengerStrasse = "Musterweg 1",
                EmpfaengerPlz = "12345",
                EmpfaengerOrt = "Musterstadt",
                Positionen =
                {
                    new RechnungsPosition
                    {
                        // Sample totals: 6.5 h × 50 = 325 plus 2 × 10 = 20, net 345, all at 19 %
                        // tax.
                        Typ = "Arbeitszeit", Leistungstag = datum,
                        Bezeichnung = "Arbeitszeit", Menge = 6.5m, Einheit = "h", Einzelpreis = 50m, Steuersatz = 19m
                    },
                    new RechnungsPosition
                    {
                        Typ = "Ware", Leistungstag = datum,
                        Bezeichnung = "Material", Menge = 2, Einheit = "Stk", Einzelpreis = 10m, Steuersatz = 19m
                    }
                }
            };
        }
    }
}
