using System.Windows.Controls;

namespace Rechenprogramm.Views;

/// <summary>
/// Eine Zeile des Summenkastens: links der Bezug, rechts die Euro-Zahl.
/// </summary>
public class SummenZeile
{
    public string Text { get; set; } = "";
    public bool Fett { get; set; }
    /// <summary>
    /// A string, so whoever fills the row formats the amount.
    /// </summary>
    public string Betrag { get; set; } = "";
}
