using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rechenprogramm.Hilfen;

/// <summary>
/// Navigation mit Enter und Pfeiltasten in Eingabefeldern.
///
/// Enter springt wie Tab zum nächsten Element, öffnet geschlossene
/// Kombinationsfelder und schaltet Kontrollkästchen um. Pfeil hoch und
/// Pfeil runter springen zum vorigen bzw. nächsten Element, in mehrzeiligen
/// Textfeldern erst am ersten bzw. letzten Zeilenrand. Ein neu erreichtes
/// Textfeld wird markiert.
///
/// Strg+Enter übernimmt die wartende Eingabe des fokussierten Textfelds
/// und ruft den übergebenen Vorgang <c>speichern</c> auf.
/// </summary>
public static class PfeilNavigation
{
    /// <summary>Aktiviert die Navigation im gegebenen Fenster.
    /// <paramref name="speichern"/> ist der Vorgang hinter Strg+Enter.</summary>
    public static void Aktivieren(UIElement fenster, Action? speichern = null) =>
        fenster.PreviewKeyDown += (_, e) =>
        {
            // Strg+Enter speichert das geöffnete Fenster, in den Texteingaben zuerst
            // auch deren wartende Änderung
            if (speichern != null && e.Key == Key.Enter
                && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Pushes the text into the binding source before saving. A binding that updates
                // only on lost focus would otherwise save the old value.
                if (Keyboard.FocusedElement is TextBox eintrag)
                    eintrag.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                speichern();
                e.Handled = true;
                return;
            }
            TasteGedrueckt(e);
        };

    private static void TasteGedrueckt(KeyEventArgs e)
    {
        // Keys with any modifier, such as Shift+arrow, keep their normal behaviour.
        if (Keyboard.Modifiers != ModifierKeys.None) return;
        // Behandelt werden nur Textfelder, Auswahllisten, Kontrollkästchen und Knöpfe
        if (Keyboard.FocusedElement is not FrameworkElement aktuell
            || aktuell is not (TextBox or ComboBox or CheckBox or Button))
            return;
        // Eigene Navigation der Ansicht geht vor
        if (HatEigeneNavigation(aktuell)) return;
        // The text box inside an editable ComboBox has the ComboBox as TemplatedParent. Decisions
        // are made for the ComboBox, but focus moves from the element that really holds it.
        var schrittFuer = aktuell;
        if (aktuell is TextBox eintrag && eintrag.TemplatedParent is ComboBox combo)
            schrittFuer = combo;

        if (e.Key == Key.Enter) EnterBehandeln(schrittFuer, aktuell, e);
        else if (e.Key == Key.Up || e.Key == Key.Down) PfeilBehandeln(schrittFuer, aktuell, e);
    }

    /// <summary>Elemente mit dem Tag <c>"Erfassung"</c> oder innerhalb der Vorlage
    /// eines solchen Elements bringen ihre Navigation selbst mit.</summary>
    private static bool HatEigeneNavigation(FrameworkElement element) =>
        element.Tag is "Erfassung" || element.TemplatedParent is FrameworkElement { Tag: "Erfassung" };

    private static void EnterBehandeln(FrameworkElement aktuell, FrameworkElement fokus, KeyEventArgs e)
    {
        // Kontrollkästchen schalten um, geschlossene Auswahllisten öffnen sich
        if (aktuell is CheckBox kontrollkaestchen)
        {
            // An indeterminate state (null) counts as unchecked and becomes checked.
            kontrollkaestchen.IsChecked = !kontrollkaestchen.IsChecked.GetValueOrDefault();
            e.Handled = true;
        }
        else if (aktuell is ComboBox liste && !liste.IsDropDownOpen)
        {
            // Enter on an open list is not handled here, so the ComboBox takes the selection
            // itself. Enter on a Button is also left unhandled and triggers it.
            liste.IsDropDownOpen = true;
            e.Handled = true;
        }
        // Enter im mehrzeiligen Textfeld bleibt ein Zeilenumbruch
        else if (aktuell is TextBox { AcceptsReturn: false })
        {
            Springen(fokus, FocusNavigationDirection.Next);
            e.Handled = true;
        }
    }

    private static void PfeilBehandeln(FrameworkElement aktuell, FrameworkElement fokus, KeyEventArgs e)
    {
        // Eine geöffnete Auswahlliste bewegt sich mit den Pfeiltasten ungestört
        if (aktuell is ComboBox { IsDropDownOpen: true }) return;

        // In einem mehrzeiligen Textfeld gehören die Pfeile den Zeilen – erst am
        // ersten bzw. letzten Zeilenrand wird gesprungen
        if (aktuell is TextBox { AcceptsReturn: true } feld)
        {
            // Line of the caret, counted from 0. The last line is LineCount - 1.
            var zeile = feld.GetLineIndexFromCharacterIndex(feld.CaretIndex);
            if ((e.Key == Key.Up && zeile > 0)
                || (e.Key == Key.Down && zeile < feld.LineCount - 1)) return;
        }

        // Previous and Next follow tab order, not screen position.
        var richtung = e.Key == Key.Up
            ? FocusNavigationDirection.Previous
            : FocusNavigationDirection.Next;
        Springen(fokus, richtung);
        e.Handled = true;
    }

    /// <summary>Das neue Fokusziel markiert seinen Inhalt: Tippen ersetzt ihn,
    /// und sichtbar ist der aktive Wert.</summary>
    private static void Springen(FrameworkElement von, FocusNavigationDirection richtung)
    {
        // Only text boxes get their content selected. Other targets just receive focus.
        von.MoveFocus(new TraversalRequest(richtung));
        if (Keyboard.FocusedElement is TextBox ziel) ziel.SelectAll();
    }
}
