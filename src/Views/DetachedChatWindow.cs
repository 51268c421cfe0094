/*
 * Hosts one conversation in its own window: a chat panel bound to a shell view model, titled by
 * the conversation name. OpenAsync builds that window over a view model it owns, activates it,
 * then starts the view model and selects the conversation. On close the window saves the panel's
 * scroll position and disposes the view model only when it owns it.
 */
namespace DraviNia.Views;

using System;
using DraviNia.Controls;
using DraviNia.Models;
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

public sealed class DetachedChatWindow : Window
{
    private readonly ChatPanelControl _chatPanel;
    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// When false, the caller keeps the view model and it outlives this window.
    /// </summary>
    private readonly bool _ownsViewModel;

    public DetachedChatWindow(ShellViewModel viewModel, ConversationItem conversation, bool ownsViewModel = false)
    {
        _viewModel = viewModel; _ownsViewModel = ownsViewModel;
        // A blank or whitespace name gives just the brand name; "Team" gives "Team - " followed by
        // the brand name.
        Title = string.IsNullOrWhiteSpace(conversation.Name) ? AppBrand.DisplayName : $"{conversation.Name} - {AppBrand.DisplayName}";
        _chatPanel = new ChatPanelControl { ViewModel = viewModel, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        Content = new Grid { Background = Application.Current.Resources["LayerFillColorDefaultBrush"] as Brush, Children = { _chatPanel } };
        InitializeWindow();
        AppLockHost.ProtectWindow(this);
        Closed += DetachedChatWindow_Closed;
        // Close is queued on the window's dispatcher rather than called inside the logout handler.
        viewModel.LogoutRequested += (_, _) => DispatcherQueue.TryEnqueue(Close);
    }

    /// <summary>
    /// Opens the conversation in its own window on a second shell view model over the same session
    /// (detached: it raises no notifications of its own), which the window owns and disposes.
    /// </summary>
    public static async Task OpenAsync(ShellViewModel owner, ConversationItem conversation)
    {
        var viewModel = owner.CreateDetachedChatViewModel();
        // The window is shown before the view model starts loading.
        new DetachedChatWindow(viewModel, conversation, ownsViewModel: true).Activate();
        await viewModel.StartAsync();
        // Prefers the matching ConvId from the newly loaded list and falls back to the passed item
        // when none matches.
        await viewModel.SelectConversationAsync(viewModel.Conversations.FirstOrDefault(item => item.ConvId == conversation.ConvId) ?? conversation);
    }

    /// <summary>
    /// Scroll position is saved before the view model is disposed.
    /// </summary>
    private void DetachedChatWindow_Closed(object sender, WindowEventArgs args) { _chatPanel.PersistConversationScrollPosition(); if (_ownsViewModel) { _viewModel.Dispose(); } }
    /// <summary>
    /// Sets title, icon and a 920 by 720 size through the AppWindow that belongs to this window's
    /// handle.
    /// </summary>
    private void InitializeWindow() { var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this))); appWindow.Title = Title; appWindow.SetIcon(System.IO.Path.Combine(AppContext.BaseDirectory, AppBrand.IconRelativePath)); appWindow.Resize(new Windows.Graphics.SizeInt32(920, 720)); }
}
