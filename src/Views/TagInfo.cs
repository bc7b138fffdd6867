/*
 * Holds the date of a day header and its net total. Neuberechnen sets the total from the rows it
 * is given, and the formatted header is then refreshed.
 */
using System.ComponentModel;
using System.Linq;
using Rechenprogramm.Models;

namespace Rechenprogramm.Views;

// eine Tagesüberschrift mit der Tagessumme
public class TagInfo : INotifyPropertyChanged
{
    public DateTime Datum { get; }
    public decimal Summe { get; private set; }

    /// <summary>
    /// The time of day is dropped, so the comparison in Neuberechnen matches rows by calendar day
    /// only.
    /// </summary>
    public TagInfo(DateTime datum) { Datum = datum.Date; }

    public string Kopf => $"{Datum:dddd, dd.MM.yyyy}  –  Tagessumme netto: {Summe:N2} €";

    // Die Tagessumme ist alles, was zu diesem Datum gehört.
    public void Neuberechnen(IEnumerable<ListenZeile> zeilen)
    {
        // Rows of other days may be passed in; only those with the same date count. With no
        // matching rows the total is 0.
        Summe = zeilen.Where(z => z.Position.Leistungstag.Date == Datum)
                      .Sum(z => z.Position.GesamtNetto);
        // Only Kopf is notified; Summe raises no change event of its own.
        PropertyChanged?.Invoke(this, new(nameof(Kopf)));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
