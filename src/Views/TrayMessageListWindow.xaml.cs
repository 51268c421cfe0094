using DraviNia.Services;
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;

namespace DraviNia.Views;

/// <summary>
/// The tray's list of new messages, opened by a click on the tray icon and hidden when it loses
/// the focus. A clicked item leaves the list and asks for its conversation (ConversationRequested).
/// </summary>
public sealed partial class TrayMessageListWindow : Window
{
    public TrayMessageListWindow(TrayMessageListViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Title = AppBrand.DisplayName;
        TrayIcon.MakePopup(AppWindow);
        Activated += (_, args) =>
        {
            if (args.WindowActivationState == WindowActivationState.Deactivated)
                Hide();
        };
    }

    public TrayMessageListViewModel ViewModel { get; }

    public event Action<long>? ConversationRequested;

    public void ShowAt(PointInt32 anchor)
    {
        TrayIcon.PlaceNear(AppWindow, anchor, 320, 52 + 60 * ViewModel.Messages.Count);
        Activate();
    }

    public void Hide() => AppWindow.Hide();

    private void MessageList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not TrayMessagePopupItem item)
            return;
        ViewModel.RemoveMessage(item);
        Hide();
        ConversationRequested?.Invoke(item.ConversationId);
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.Clear();
        Hide();
    }
}
