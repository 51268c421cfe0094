/*
 * Shows a view model's group members and toggles a member's selection when it is clicked. The
 * control subscribes to the view model's PropertyChanged only while loaded, and it refreshes its
 * compiled bindings on each change.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class RemoveGroupMembersDialog : UserControl {
    public RemoveGroupMembersDialog(RemoveGroupMembersViewModel viewModel) {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += RemoveGroupMembersDialog_Loaded;
        Unloaded += RemoveGroupMembersDialog_Unloaded;
    }

    public RemoveGroupMembersViewModel ViewModel { get; }

    private void RemoveGroupMembersDialog_Loaded(object sender, RoutedEventArgs e) {
        // Removing before adding keeps a repeated Loaded event from attaching the handler twice.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    private void RemoveGroupMembersDialog_Unloaded(object sender, RoutedEventArgs e) {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // This refreshes every x:Bind binding at once, whichever property changed.
        Bindings.Update();
    }

    private void MemberListView_ItemClick(object sender, ItemClickEventArgs e) {
        // Clicked items of any other type are ignored.
        if (e.ClickedItem is SelectableGroupMemberItem member) {
            member.IsSelected = !member.IsSelected;
        }
    }
}
