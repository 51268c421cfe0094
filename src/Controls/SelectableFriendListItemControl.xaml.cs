/*
 * A WinUI user control that shows one SelectableFriendItem and refreshes its compiled x:Bind
 * bindings whenever the Friend dependency property gets a new value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class SelectableFriendListItemControl : UserControl
{
    public static readonly DependencyProperty FriendProperty =
        DependencyProperty.Register(
            nameof(Friend),
            typeof(SelectableFriendItem),
            typeof(SelectableFriendListItemControl),
            new PropertyMetadata(null, OnFriendChanged));

    public SelectableFriendListItemControl()
    {
        InitializeComponent();
    }

    public SelectableFriendItem Friend
    {
        get => (SelectableFriendItem)GetValue(FriendProperty);
        set => SetValue(FriendProperty, value);
    }

    /// <summary>
    /// Runs after each change to Friend. Bindings.Update re-evaluates the control's compiled x:Bind
    /// bindings, so the markup shows the new item rather than the value read at load.
    /// </summary>
    private static void OnFriendChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SelectableFriendListItemControl)d).Bindings.Update();
    }
}
