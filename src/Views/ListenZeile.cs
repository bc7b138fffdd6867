/*
 * Wraps one invoice position together with its day header and a hint, for display as a list row.
 * The text properties format the position's values. MengeSetzen writes a new quantity into the
 * position and notifies the bound views. The day total in TagInfo is not touched here;
 * TagInfo.Neuberechnen recomputes it.
 */
using System.ComponentModel;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

// eine Zeile in der Liste der Leistungstage
public class ListenZeile : INotifyPropertyChanged
{
    public RechnungsPosition Position { get; }
    public TagInfo Tag { get; }
    public string Hinweis { get; }

    public ListenZeile(RechnungsPosition position, TagInfo tag, string hinweis)
    {
        Position = position;
        Tag = tag;
        Hinweis = hinweis;
    }

    public string Bezeichnung => Position.Bezeichnung;
    public string Einheit => Position.Einheit;

    public string PreisText => Position.Einzelpreis.ToString("N2") + " €";
    public string RabattText => Position.RabattProzent.ToString("0.##") + " %";
    public string GesamtText => Position.GesamtNetto.ToString("N2") + " €";

    /// <summary>
    /// True only for the types "Arbeitszeit" and "Gerät".
    /// </summary>
    public bool IstStundenzeile => Position.Typ == "Arbeitszeit" || Position.Typ == "Gerät";
    /// <summary>
    /// A quantity of exactly 0 counts as not yet entered, so an explicit 0 also shows as open and
    /// empty.
    /// </summary>
    public bool Offen => Position.Menge == 0;  // noch keine Menge eingetragen

    // leer, solange noch keine Menge eingetragen ist
    public string MengeText => Position.Menge == 0 ? "" : Position.Menge.ToString("0.##");

    public void MengeSetzen(decimal menge)
    {
        Position.Menge = menge;
        // GesamtText and Offen are notified along with MengeText, so bound views re-read the total
        // and the open state after the quantity changes.
        foreach (string name in new[] { nameof(MengeText), nameof(GesamtText), nameof(Offen) })
            PropertyChanged?.Invoke(this, new(name));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
