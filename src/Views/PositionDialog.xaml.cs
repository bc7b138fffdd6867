/*
 * Edits one invoice line item in a WPF window whose DataContext is the passed RechnungsPosition.
 * The chosen type decides whether the item is picked from master data, which ArtikelRepository
 * loads per type, or typed as free text. Changing the type after setup and picking an article both
 * write to the model directly, so FelderAktualisieren pushes those values back into the bound
 * controls and InfoAktualisieren redraws the summary card. Saving runs Pruefen and sets
 * DialogResult to true only when it returns no message.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Rechenprogramm.Data;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views
{
    public partial class PositionDialog : Window
    {
        public RechnungsPosition Position { get; }

        /// <summary>
        /// Set to true only at the end of the constructor, so a type change raised while the dialog
        /// is being set up does not wipe the item's existing values; only later changes reset them.
        /// </summary>
        private readonly bool bereit = false;

        public PositionDialog(RechnungsPosition position)
        {
            InitializeComponent();
            Position = position;

            TypBox.ItemsSource = new[] { "Ware", "Arbeitszeit", "Gerät", "Freitext" };
            EinheitBox.ItemsSource = new[] { "Stk", "h", "Tag", "Woche", "m", "m²", "m³", "kg", "l", "pauschal" };
            SteuerBox.ItemsSource = new decimal[] { 19, 7, 0 };

            // The callback runs the same save path as the save button, including validation.
            Hilfen.PfeilNavigation.Aktivieren(this, () => Speichern_Click(this, new RoutedEventArgs()));

            TypBox.SelectionChanged += Typ_Changed;
            DataContext = position;
            // Called directly with the stored type so that the panels, article list and info card
            // match the item even if no selection change fires.
            AnsichtAnpassen(position.Typ);
            bereit = true;

            Loaded += (s, e) =>
            {
                // Focus is moved only for an item without a name; an item being edited keeps its
                // default focus.
                if (!string.IsNullOrWhiteSpace(Position.Bezeichnung)) return;
                if (Position.Typ == "Freitext") BezeichnungBox.Focus();
                else if (StammBox.IsEnabled) StammBox.Focus();
            };
        }

        /// <summary>
        /// Falls back to the stored type while no string is selected in TypBox.
        /// </summary>
        private string AktuellerTyp => TypBox.SelectedItem as string ?? Position.Typ;

        private void Typ_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (TypBox.SelectedItem is not string typ) return;
            AnsichtAnpassen(typ);

            // Switching to Freitext keeps the current values so they can be edited. Any other type
            // starts blank, with unit "Stk" for Ware and "h" otherwise, and 19 % tax.
            if (bereit && typ != "Freitext")
            {
                Position.Bezeichnung = "";
                Position.Beschreibung = "";
                Position.Einheit = typ == "Ware" ? "Stk" : "h";
                Position.Einzelpreis = 0m;
                Position.Steuersatz = 19m;
                StammBox.SelectedItem = null;
                FelderAktualisieren();
                InfoAktualisieren(typ);
            }
        }

        private void AnsichtAnpassen(string typ)
        {
            var freitext = typ == "Freitext";
            StammPanel.Visibility = freitext ? Visibility.Collapsed : Visibility.Visible;
            FreitextPanel.Visibility = freitext ? Visibility.Visible : Visibility.Collapsed;

            // An empty list, whether from Freitext or from no stored articles, disables StammBox.
            // InfoAktualisieren relies on that flag to show the "no entries" hint.
            var liste = freitext ? new List<Artikel>() : ArtikelRepository.Alle(typ);
            StammBox.ItemsSource = liste;
            StammBox.IsEnabled = liste.Count > 0;
            InfoAktualisieren(typ);
        }

        private void Stamm_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection in Typ_Changed also raises this handler. The pattern check
            // then returns without touching the item.
            if (StammBox.SelectedItem is not Artikel a) return;
            Position.Bezeichnung = a.Bezeichnung;
            Position.Beschreibung = a.Beschreibung;
            Position.Einheit = a.Einheit;
            Position.Einzelpreis = a.PreisNetto;
            Position.Steuersatz = a.Steuersatz;
            FelderAktualisieren();
            InfoAktualisieren(AktuellerTyp);
        }

        // Setzt die Eingabefelder nach einer Stammdaten-Übernahme neu aus dem Datensatz.
        private void FelderAktualisieren()
        {
            // The null-conditional skips any control that has no binding on that property.
            BezeichnungBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            BeschreibungBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            EinheitBox.GetBindingExpression(ComboBox.TextProperty)?.UpdateTarget();
            PreisBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            SteuerBox.GetBindingExpression(Selector.SelectedItemProperty)?.UpdateTarget();
        }

        private void InfoAktualisieren(string typ)
        {
            if (typ == "Freitext") { InfoKarte.Visibility = Visibility.Collapsed; return; }
            InfoKarte.Visibility = Visibility.Visible;
            if (string.IsNullOrWhiteSpace(Position.Bezeichnung))
            {
                if (StammBox.IsEnabled)
                {
                    InfoName.Text = "Noch kein Eintrag gewählt";
                    InfoNotiz.Text = "Wähle oben einen Eintrag aus den Stammdaten aus.";
                }
                else
                {
                    // Maps the type to its tab name, for example "Ware" to "Waren" and "Gerät" to
                    // "Geräte". Any other type is used unchanged.
                    var reiter = typ == "Ware" ? "Waren" : typ == "Arbeitszeit" ? "Arbeitszeit" : typ == "Gerät" ? "Geräte" : typ;
                    InfoName.Text = "Keine Einträge vorhanden";
                    InfoNotiz.Text = "Lege sie im Reiter \"" + reiter + "\" an oder verwende Freitext.";
                }
                return;
            }
            InfoName.Text = Position.Bezeichnung;
            // Under a German culture, price 45.5, unit "h" and tax 7 give "45,50 € netto je h · 7
            // % USt". The 0.## format turns 19.00 into "19".
            string infotext = $"{Position.Einzelpreis:N2} € netto je {Position.Einheit} · {Position.Steuersatz:0.##} % USt";
            if (!string.IsNullOrWhiteSpace(Position.Beschreibung))
                infotext += "\n" + Position.Beschreibung;
            InfoNotiz.Text = infotext;
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // Fokus bestätigt alle noch offenen Eingabefelder (Preis, Menge, Rabatt), damit
            // jeder Wert als Zahl in der Position landet und Menge/Rabatt greifen
            SpeichernKnopf.Focus();

            // Null means every check passed. Otherwise only the first failing message is shown and
            // the dialog stays open.
            string fehlt = Pruefen();
            if (fehlt != null)
            {
                MessageBox.Show(fehlt, "Angaben unvollständig", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }

        // Liefert die Fehlermeldung der ersten fehlenden Angabe, sonst null
        private string Pruefen()
        {
            bool freitext = AktuellerTyp == "Freitext";
            if (!TagBox.SelectedDate.HasValue) return "Bitte einen Leistungstag angeben.";
            if (string.IsNullOrWhiteSpace(Position.Bezeichnung))
                return freitext ? "Bitte eine Bezeichnung eingeben." : "Bitte einen Eintrag aus den Stammdaten wählen.";
            // Price and unit are checked only for free text, because an article from master data
            // supplies them.
            if (freitext)
            {
                if (Validation.GetHasError(PreisBox)) return "Bitte einen gültigen Preis eingeben, z. B. 45,50.";
                if (string.IsNullOrWhiteSpace(Position.Einheit)) return "Bitte eine Einheit eingeben.";
                if (Position.Einzelpreis < 0) return "Der Preis darf nicht negativ sein.";
            }
            // Conversion errors are checked before the model values, so text that could not be
            // parsed is reported as such.
            if (Validation.GetHasError(MengeBox)) return "Bitte bei der Menge eine Zahl eingeben, z. B. 6,5.";
            if (Validation.GetHasError(RabattBox)) return "Bitte beim Rabatt eine Zahl eingeben, z. B. 5.";
            // Only zero is rejected, so negative quantities pass. The discount may be anywhere
            // from 0 to 100 inclusive.
            if (Position.Menge == 0) return "Die Menge darf nicht 0 sein.";
            if (Position.RabattProzent < 0 || Position.RabattProzent > 100) return "Der Rabatt muss zwischen 0 und 100 Prozent liegen.";
            return null;
        }
    }
}
