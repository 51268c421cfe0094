/*
 * Shows the shell's group list and opens a group's chat through the shell view model when one is
 * clicked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

/// <summary>The shell's group list, in titled sections; clicking a group opens its chat.</summary>
public sealed partial class GroupListPanelControl : UserControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(ShellViewModel), typeof(GroupListPanelControl), new PropertyMetadata(null));

    public GroupListPanelControl()
    {
        InitializeComponent();
    }

    public ShellViewModel ViewModel
    {
        get => (ShellViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private async void GroupList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicks on anything other than a GroupItem, or clicks made while no ViewModel is set, are
        // ignored.
        if (e.ClickedItem is Models.GroupItem group && ViewModel != null)
            await ViewModel.OpenGroupChatAsync(group);
    }
}
