/*
 * Lays out all children in one row: children without the Rechts flag go left to right from the
 * left edge, and flagged children are packed against the right edge in their child order. Measure
 * gives each child unlimited width and the available height, then reports the summed widths and
 * the largest height. Arrange first totals the widths of the right-hand children to find where
 * they start.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rechenprogramm.Hilfen;

/// <summary>
/// Panel mit linksbündigen Reitern und rechts angehängten Kindern
/// (angehängte Eigenschaft <c>Rechts</c>). Measure wie ein waagrechtes
/// StackPanel, Arrange teilt auf.
/// </summary>
public class ReiterPanel : Panel
{
    /// <summary>
    /// AffectsParentMeasure and AffectsParentArrange make a change of the flag relayout the panel.
    /// </summary>
    public static readonly DependencyProperty RechtsProperty =
        DependencyProperty.RegisterAttached(
            "Rechts", typeof(bool), typeof(ReiterPanel),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsParentMeasure
                | FrameworkPropertyMetadataOptions.AffectsParentArrange));

    public static bool GetRechts(DependencyObject d) => (bool)d.GetValue(RechtsProperty);
    public static void SetRechts(DependencyObject d, bool wert) => d.SetValue(RechtsProperty, wert);

    protected override Size MeasureOverride(Size verfuegbar)
    {
        double breite = 0, hoehe = 0;
        foreach (UIElement child in InternalChildren)
        {
            child.Measure(new Size(double.PositiveInfinity, verfuegbar.Height));
            breite += child.DesiredSize.Width;
            hoehe = Math.Max(hoehe, child.DesiredSize.Height);
        }
        return new Size(breite, hoehe);
    }

    protected override Size ArrangeOverride(Size groesse)
    {
        double rechts = 0;
        foreach (UIElement child in InternalChildren)
            if (GetRechts(child)) rechts += child.DesiredSize.Width;

        // For example, with a width of 500 and right children 80 and 40 wide, rx is 380, so they
        // land at 380 and 460; if the panel is too narrow, rx stays at 0 and may overlap left
        // children.
        double links = 0, rx = Math.Max(0, groesse.Width - rechts);
        foreach (UIElement child in InternalChildren)
        {
            var breite = child.DesiredSize.Width;
            if (GetRechts(child)) { child.Arrange(new Rect(rx, 0, breite, groesse.Height)); rx += breite; }
            else { child.Arrange(new Rect(links, 0, breite, groesse.Height)); links += breite; }
        }
        return groesse;
    }
}
