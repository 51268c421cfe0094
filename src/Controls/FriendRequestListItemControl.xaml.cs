/*
 * Shows one friend request and lets the user accept or reject it. The control listens to the bound
 * FriendRequestItem's PropertyChanged events and calls Bindings.Update, so what it shows follows
 * changes to the item. That subscription moves to the new item when Request is replaced, is
 * dropped on Unloaded and is restored on Loaded. A button click runs AcceptCommand or
 * RejectCommand with the item as parameter, or, when that command is unset, the matching command
 * on the view model of an enclosing FriendRequestsDialog.
 */
using System;
using System.Windows.Input;
using DraviNia.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace DraviNia.Controls;

public sealed partial class FriendRequestListItemControl : UserControl
{
    public static readonly DependencyProperty RequestProperty = DependencyProperty.Register(
        nameof(Request),
        typeof(FriendRequestItem),
        typeof(FriendRequestListItemControl),
        new PropertyMetadata(null, OnRequestChanged));

    public static readonly DependencyProperty AcceptCommandProperty = DependencyProperty.Register(
        nameof(AcceptCommand),
        typeof(ICommand),
        typeof(FriendRequestListItemControl),
        new PropertyMetadata(null));

    public static readonly DependencyProperty RejectCommandProperty = DependencyProperty.Register(
        nameof(RejectCommand),
        typeof(ICommand),
        typeof(FriendRequestListItemControl),
        new PropertyMetadata(null));

    public FriendRequestListItemControl()
    {
        InitializeComponent();

        Loaded += FriendRequestListItemControl_Loaded;
        Unloaded += FriendRequestListItemControl_Unloaded;
    }

    public FriendRequestItem? Request
    {
        get => (FriendRequestItem?)GetValue(RequestProperty);
        set => SetValue(RequestProperty, value);
    }

    public ICommand? AcceptCommand
    {
        get => (ICommand?)GetValue(AcceptCommandProperty);
        set => SetValue(AcceptCommandProperty, value);
    }

    public ICommand? RejectCommand
    {
        get => (ICommand?)GetValue(RejectCommandProperty);
        set => SetValue(RejectCommandProperty, value);
    }

    /// <summary>
    /// Moves the PropertyChanged handler from the old item to the new one, then refreshes compiled
    /// bindings so a null or replaced item is shown at once.
    /// </summary>
    private static void OnRequestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (FriendRequestListItemControl)d;
        if (e.OldValue is FriendRequestItem oldRequest)
        {
            oldRequest.PropertyChanged -= control.Request_PropertyChanged;
        }

        if (e.NewValue is FriendRequestItem newRequest)
        {
            newRequest.PropertyChanged += control.Request_PropertyChanged;
        }

        control.Bindings.Update();
    }

    /// <summary>
    /// Removing before adding keeps one subscription when the control is loaded again while the
    /// same item is still attached.
    /// </summary>
    private void FriendRequestListItemControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (Request is not null)
        {
            Request.PropertyChanged -= Request_PropertyChanged;
            Request.PropertyChanged += Request_PropertyChanged;
        }
    }

    /// <summary>
    /// Once detached, the unloaded control no longer refreshes when the item changes.
    /// </summary>
    private void FriendRequestListItemControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (Request is not null)
        {
            Request.PropertyChanged -= Request_PropertyChanged;
        }
    }

    /// <summary>
    /// Every property change, whatever its name, refreshes all compiled bindings.
    /// </summary>
    private void Request_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Bindings.Update();
    }

    private void AcceptButton_Click(object sender, RoutedEventArgs e)
    {
        ExecuteRequestCommand(AcceptCommand, static dialog => dialog.ViewModel.AcceptCommand);
    }

    private void RejectButton_Click(object sender, RoutedEventArgs e)
    {
        ExecuteRequestCommand(RejectCommand, static dialog => dialog.ViewModel.RejectCommand);
    }

    /// <summary>
    /// An explicitly set command wins over the dialog fallback. Nothing runs without a Request,
    /// without any command, or when CanExecute rejects the item.
    /// </summary>
    private void ExecuteRequestCommand(ICommand? command, Func<FriendRequestsDialog, ICommand> fallbackCommand)
    {
        if (command is null)
        {
            var parentDialog = FindParentFriendRequestsDialog();
            command = parentDialog is not null ? fallbackCommand(parentDialog) : null;
        }

        if (Request is null || command is null || !command.CanExecute(Request))
        {
            return;
        }

        command.Execute(Request);
    }

    /// <summary>
    /// Walks up the visual tree, starting with this control itself, and returns the nearest
    /// FriendRequestsDialog, or null if there is none.
    /// </summary>
    private FriendRequestsDialog? FindParentFriendRequestsDialog()
    {
        for (DependencyObject? element = this; element is not null; element = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(element))
        {
            if (element is FriendRequestsDialog dialog)
            {
                return dialog;
            }
        }

        return null;
    }
}
