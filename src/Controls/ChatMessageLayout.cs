/*
 * Stacks chat items top to bottom at full width and creates elements only for items whose span
 * overlaps the realization rectangle. Each context holds a State with each item's height, keyed by
 * item reference, and the elements realized in the last measure. Measure fills both, arrange
 * places those elements, and item changes drop heights of removed items. Items not yet measured
 * count as 88 high.
 */
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;

namespace DraviNia.Controls;

public sealed class ChatMessageLayout : VirtualizingLayout
{
    protected override void InitializeForContextCore(VirtualizingLayoutContext context) => context.LayoutState = new State();
    protected override void UninitializeForContextCore(VirtualizingLayoutContext context) => context.LayoutState = null;
    protected override void OnItemsChangedCore(VirtualizingLayoutContext context, object source, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
        if (context.LayoutState is State state)
        {
            // Items are matched by reference, so distinct items that compare equal keep separate
            // heights.
            var retained = new HashSet<object>(ReferenceEqualityComparer.Instance);
            for (var index = 0; index < context.ItemCount; index++) retained.Add(context.GetItemAt(index));
            foreach (var item in state.Heights.Keys.Where(item => !retained.Contains(item)).ToArray()) state.Heights.Remove(item);
        }
        InvalidateMeasure();
    }
    protected override Size MeasureOverride(VirtualizingLayoutContext context, Size availableSize)
    {
        var state = (State)context.LayoutState!;
        state.Realized.Clear();
        // An unbounded width falls back to 520, so measure never returns an infinite size.
        var width = double.IsFinite(availableSize.Width) ? Math.Max(0, availableSize.Width) : 520;
        var realization = context.RealizationRect;
        var visibleTop = Math.Max(0, realization.Top);
        var visibleBottom = Math.Max(visibleTop, realization.Bottom);
        double offset = 0;
        context.LayoutOrigin = default;
        for (var index = 0; index < context.ItemCount; index++)
        {
            var item = context.GetItemAt(index);
            var height = state.Heights.GetValueOrDefault(item, 88);
            // && binds tighter than ||. If visibleTop is 1000 and three items sit at offsets 0, 88
            // and 176, none overlaps, but the last one is still realized, so at least one element
            // gets measured.
            if (offset + height >= visibleTop && offset <= visibleBottom || (index == context.ItemCount - 1 && offset < visibleTop))
            {
                var element = context.GetOrCreateElementAt(index);
                element.Measure(new Size(width, double.PositiveInfinity));
                // The 1 floor keeps a realized item from taking zero height.
                height = Math.Max(1, element.DesiredSize.Height);
                state.Heights[item] = height;
                state.Realized.Add((element, new Rect(0, offset, width, height)));
            }
            // Estimated heights still advance the offset, so later items keep their place and the
            // total extent includes unrealized items.
            offset += height;
        }
        return new Size(width, offset);
    }
    protected override Size ArrangeOverride(VirtualizingLayoutContext context, Size finalSize)
    {
        var state = (State)context.LayoutState!;
        // Arrange reuses the rectangles from the last measure.
        foreach (var (element, bounds) in state.Realized) element.Arrange(bounds);
        return finalSize;
    }
    private sealed class State { public readonly Dictionary<object, double> Heights = new(ReferenceEqualityComparer.Instance); public readonly List<(UIElement, Rect)> Realized = []; }
}
