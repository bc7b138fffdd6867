using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rechenprogramm.Hilfen;

/// <summary>
/// Panel, das alle Kinder in der Reihenfolge der XAML nebeneinander anordnet,
/// das letzte rechtsbündig. Die Pfeiltasten kreisen innerhalb des Panels,
/// der Tabulator betritt es nur einmal.
/// </summary>
public class RechtsTabPanel : Panel
{
    static RechtsTabPanel()
    {
        // Cycle: arrow keys wrap from the last child to the first. Once: Tab enters the panel at
        // one element and then leaves it.
        KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(RechtsTabPanel),
            new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(RechtsTabPanel),
            new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        double breite = 0, hoehe = 0;
        foreach (UIElement child in InternalChildren)
        {
            // Infinite width lets each child report its natural width.
            child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
            breite += child.DesiredSize.Width;
            hoehe = Math.Max(hoehe, child.DesiredSize.Height);
        }
        return new Size(breite, hoehe);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var anzahl = InternalChildren.Count;
        double x = 0;
        for (var i = 0; i < anzahl; i++)
        {
            var child = InternalChildren[i];
            var breite = child.DesiredSize.Width;
            // das letzte bündig am rechten Rand, ohne ins vorhergehende hineinzulaufen
            if (i == anzahl - 1 && anzahl > 1) x = Math.Max(x, finalSize.Width - breite);
            child.Arrange(new Rect(x, 0, breite, finalSize.Height));
            x += breite;
        }
        return finalSize;
    }
}
