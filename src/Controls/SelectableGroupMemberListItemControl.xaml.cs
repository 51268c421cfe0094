/*
 * Refreshes the control's compiled bindings whenever Member is replaced, so the row shows the
 * newly assigned item.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

/// <summary>A member row with a tick box, for picking members to remove; the list's item click ticks it.</summary>
public sealed partial class SelectableGroupMemberListItemControl : UserControl
{
    public static readonly DependencyProperty MemberProperty =
        DependencyProperty.Register(
            nameof(Member),
            typeof(SelectableGroupMemberItem),
            typeof(SelectableGroupMemberListItemControl),
            new PropertyMetadata(null, OnMemberChanged));

    public SelectableGroupMemberListItemControl()
    {
        InitializeComponent();
    }

    public SelectableGroupMemberItem Member
    {
        get => (SelectableGroupMemberItem)GetValue(MemberProperty);
        set => SetValue(MemberProperty, value);
    }

    /// <summary>
    /// Bindings.Update re-reads every x:Bind path from the current Member; without it, one-time
    /// bindings would keep showing the first item's values.
    /// </summary>
    private static void OnMemberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SelectableGroupMemberListItemControl)d).Bindings.Update();
    }
}
