/*
 * Hosts a picker of forward targets bound to a ForwardMessageViewModel. Loading subscribes to the
 * view model's property changes and loads extended targets, and unloading unsubscribes and
 * disposes the view model. List clicks toggle a target and raise SelectionChanged, and alphabet
 * buttons scroll the private list to a letter header.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class ForwardMessageDialog : UserControl
{
    public ForwardMessageDialog(ForwardMessageViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += ForwardMessageDialog_Loaded;
        Unloaded += ForwardMessageDialog_Unloaded;
    }

    public ForwardMessageViewModel ViewModel { get; }

    public event EventHandler? SelectionChanged;

    private async void ForwardMessageDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing the handler before adding it keeps a single subscription if Loaded fires more
        // than once.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        await ViewModel.LoadExtendedTargetsAsync();
    }

    private void ForwardMessageDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        // The view model passed to the constructor is disposed here, so the control ends its
        // lifetime.
        ViewModel.Dispose();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ForwardMessageViewModel.SearchText):
            case nameof(ForwardMessageViewModel.IsBusy):
            case nameof(ForwardMessageViewModel.SelectedSummary):
            case nameof(ForwardMessageViewModel.SelectedTargetCount):
            case nameof(ForwardMessageViewModel.IsRecentEmpty):
            case nameof(ForwardMessageViewModel.IsPrivateEmpty):
            case nameof(ForwardMessageViewModel.IsGroupEmpty):
                // Only these listed properties refresh the compiled bindings; any other property
                // change is ignored.
                Bindings.Update();
                break;
        }
    }

    private void ForwardTargetList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is ForwardTargetItem target)
        {
            ViewModel.ToggleTarget(target);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            return;
        }

        // A group entry whose Target is null toggles nothing and raises no SelectionChanged.
        if (e.ClickedItem is ForwardTargetGroupEntry entry && entry.Target is not null)
        {
            ViewModel.ToggleTarget(entry.Target);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void PrivateAlphabetButton_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag holds the letter; a non-string Tag or no header titled with that letter
        // leaves the list where it is.
        if (sender is not FrameworkElement { Tag: string letter } ||
            ViewModel.PrivateTargetEntries.FirstOrDefault(item => item.IsHeader && item.Title == letter) is not { } header)
        {
            return;
        }

        PrivateTargetListView.ScrollIntoView(header, ScrollIntoViewAlignment.Leading);
    }
}
