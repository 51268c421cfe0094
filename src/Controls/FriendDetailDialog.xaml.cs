/*
 * Code-behind for a friend detail card. It loads a FriendDetailViewModel when the control is
 * loaded, then keeps the x:Bind bindings, the action-button grid and the avatar image in step with
 * the view model's PropertyChanged events. Actions run the view model's async commands, and
 * several of them then raise CloseRequested, which the dialog built by CreateHostDialog answers by
 * hiding itself. Search, clear and avatar preview are only raised as events for the owner to
 * handle. Avatars come through a cache this control owns, and a cancellation source lets a newer
 * load replace an older one.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using DraviNia.Services;
using DraviNia.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace DraviNia.Controls;

public sealed partial class FriendDetailDialog : UserControl
{
    /// <summary>
    /// Owned by this control and disposed in the Unloaded handler.
    /// </summary>
    private readonly AvatarCacheService _avatarCache = new();
    /// <summary>
    /// Source for the avatar load in progress; each new load cancels and replaces it, so only the
    /// latest request may set the picture.
    /// </summary>
    private CancellationTokenSource _avatarLoadCts;

    public FriendDetailDialog(FriendDetailViewModel viewModel)
    {
        // ViewModel is assigned before InitializeComponent, so the compiled bindings find it
        // already set.
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += FriendDetailDialog_Loaded;
        Unloaded += FriendDetailDialog_Unloaded;
    }

    public FriendDetailViewModel ViewModel { get; }

    public event EventHandler CloseRequested;
    public event EventHandler SearchMessagesRequested;
    public event EventHandler ClearMessagesRequested;
    public event EventHandler<string> AvatarPreviewRequested;

    /// <summary>
    /// The card's host: a ContentDialog with both buttons disabled, so the card's close request is
    /// what hides it. Its theme resources are overridden on this dialog only, so the card fills it
    /// edge to edge at a fixed 360 width. WinUI allows only one open ContentDialog at a time, so it
    /// is shown through ContentDialogQueue.
    /// </summary>
    public ContentDialog CreateHostDialog(XamlRoot xamlRoot)
    {
        var dialog = new ContentDialog
        {
            Content = this,
            Padding = new Thickness(0),
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["SolidBackgroundFillColorBaseBrush"],
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            XamlRoot = xamlRoot
        };
        dialog.Resources["ContentDialogPadding"] = new Thickness(0);
        dialog.Resources["ContentDialogContentMargin"] = new Thickness(0);
        dialog.Resources["ContentDialogMinWidth"] = 360d;
        dialog.Resources["ContentDialogMaxWidth"] = 360d;
        // The lambda captures this dialog, so a close request from the close button, Escape or a
        // finished command hides it.
        CloseRequested += (_, _) => dialog.Hide();
        return dialog;
    }

    private async void FriendDetailDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a single subscription if Loaded fires more than once.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // The layout and avatar sync run after LoadAsync so they see the loaded details. Focus is
        // taken last, once the content is in place, so keyboard input goes to the card.
        await ViewModel.LoadAsync();
        SyncActionLayout();
        await SyncFriendAvatarImageSourceAsync();
        Focus(FocusState.Programmatic);
    }

    private void FriendDetailDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        _avatarLoadCts?.Cancel();
        _avatarLoadCts?.Dispose();
        _avatarLoadCts = null;
        _avatarCache.Dispose();
    }

    /// <summary>
    /// True only while Bindings.Update runs in ViewModel_PropertyChanged.
    /// </summary>
    private bool _isUpdatingSettings;

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Bindings.Update pushes view-model values into the pin and mute switches. The flag lets
        // their Toggled handlers tell that change apart from a user toggle, so they don't run the
        // command again.
        _isUpdatingSettings = true;
        Bindings.Update();
        _isUpdatingSettings = false;
        SyncActionLayout();
        // Only avatar-related properties restart the avatar load; any other change just refreshes
        // the bindings and the layout.
        if (e.PropertyName is nameof(FriendDetailViewModel.AvatarUrl) or nameof(FriendDetailViewModel.Detail) or nameof(FriendDetailViewModel.Initial))
            _ = SyncFriendAvatarImageSourceAsync();
    }

    private void SyncActionLayout()
    {
        // The six action buttons in a fixed order. Visibility, set by the bindings, decides which
        // of them take grid cells.
        var buttons = new FrameworkElement[] { SendMessageActionButton, RemarkButton, BlockFriendActionButton, DeleteFriendActionButton, UnblockFriendActionButton, AddFriendActionButton };
        var visibleButtons = buttons.Where(button => button.Visibility == Visibility.Visible).ToList();
        // Every button is reset first, so the span, width and centering left by the single
        // add-friend layout don't carry over.
        foreach (var button in buttons) { Grid.SetColumnSpan(button, 1); button.Width = double.NaN; button.HorizontalAlignment = HorizontalAlignment.Stretch; }

        // When add-friend is the only visible action, it spans all four columns of row 0 at a
        // width of 118, centered.
        if (visibleButtons.Count == 1 && visibleButtons[0] == AddFriendActionButton)
        {
            Grid.SetRow(AddFriendActionButton, 0);
            Grid.SetColumn(AddFriendActionButton, 0);
            Grid.SetColumnSpan(AddFriendActionButton, 4);
            AddFriendActionButton.Width = 118;
            AddFriendActionButton.HorizontalAlignment = HorizontalAlignment.Center;
            return;
        }

        // Otherwise the visible buttons fill a four-column grid row by row. For example, with five
        // visible buttons, index 4 goes to row 1, column 0.
        for (var index = 0; index < visibleButtons.Count; index++)
        {
            Grid.SetRow(visibleButtons[index], index / 4);
            Grid.SetColumn(visibleButtons[index], index % 4);
        }
    }

    private async void PinSwitch_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingSettings || !ViewModel.TogglePinCommand.CanExecute(null))
            return;
        await ViewModel.TogglePinCommand.ExecuteAsync(null);
    }

    private async void MuteSwitch_Toggled(object sender, RoutedEventArgs e)
    {
        if (_isUpdatingSettings || !ViewModel.ToggleMuteCommand.CanExecute(null))
            return;
        await ViewModel.ToggleMuteCommand.ExecuteAsync(null);
    }

    private async Task SyncFriendAvatarImageSourceAsync()
    {
        // The previous load is cancelled before this one starts, so a slow earlier response can't
        // overwrite a newer one.
        _avatarLoadCts?.Cancel();
        _avatarLoadCts?.Dispose();
        _avatarLoadCts = new CancellationTokenSource();
        var cancellationToken = _avatarLoadCts.Token;
        // The URL is captured before the await. The picture is set only if this load was not
        // superseded and the view model's URL has not changed meanwhile.
        var targetAvatarUrl = ViewModel.AvatarUrl;
        // Cleared first so the previous picture does not stay while the new one loads.
        FriendAvatarPicture.ProfilePicture = null;
        try
        {
            var avatarSource = await _avatarCache.GetAvatarAsync(targetAvatarUrl, cancellationToken);
            if (!cancellationToken.IsCancellationRequested && targetAvatarUrl == ViewModel.AvatarUrl)
                FriendAvatarPicture.ProfilePicture = avatarSource;
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // Any other failure leaves the picture empty. Cancellation is ignored because a newer
            // load now owns the picture.
            FriendAvatarPicture.ProfilePicture = null;
        }
    }

    private void RemarkFlyout_Opened(object sender, object e)
    {
        RemarkTextBox.Focus(FocusState.Programmatic);
        RemarkTextBox.SelectAll();
    }

    private void CloseRemarkFlyout_Click(object sender, RoutedEventArgs e)
    {
        RemarkButton.Flyout?.Hide();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private async void SendMessageButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.SendMessageCommand.CanExecute(null))
            return;
        await ViewModel.SendMessageCommand.ExecuteAsync(null);
        // The card closes after the send command finishes.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private async void DeleteFriendButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.DeleteFriendCommand.CanExecute(null))
            return;
        // The button's flyout is hidden before the await, so it doesn't stay open while the
        // command runs.
        DeleteFriendActionButton.Flyout?.Hide();
        await ViewModel.DeleteFriendCommand.ExecuteAsync(null);
        // The card closes only if the delete cleared Detail; otherwise it stays open.
        if (ViewModel.Detail is null)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private async void BlockFriendButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.BlockFriendCommand.CanExecute(null))
            return;
        await ViewModel.BlockFriendCommand.ExecuteAsync(null);
        // Blocking counts as done when the view model now offers unblock; if not, the card stays
        // open.
        if (ViewModel.CanUnblockFriend)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private async void UnblockFriendButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.UnblockFriendCommand.CanExecute(null))
            return;
        await ViewModel.UnblockFriendCommand.ExecuteAsync(null);
        // Mirrors the block case: the card closes only once block is offered again.
        if (ViewModel.CanBlockFriend)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void SearchMessagesButton_Click(object sender, RoutedEventArgs e)
    {
        SearchMessagesRequested?.Invoke(this, EventArgs.Empty);
    }

    private void ClearMessagesButton_Click(object sender, RoutedEventArgs e)
    {
        ClearMessagesRequested?.Invoke(this, EventArgs.Empty);
    }

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Escape)
            return;
        // Marked handled so the Escape key stops routing to parent elements.
        e.Handled = true;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void FriendAvatarPicture_Tapped(object sender, TappedRoutedEventArgs e)
    {
        var avatarUrl = ViewModel.AvatarUrl;
        // A blank URL means there is nothing to preview, so the tap is left unhandled.
        if (string.IsNullOrWhiteSpace(avatarUrl))
            return;
        AvatarPreviewRequested?.Invoke(this, avatarUrl);
        e.Handled = true;
    }

    private void FriendAvatarPicture_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // The hand cursor appears under the same condition as the Tapped check, so it shows only
        // when a tap would do something.
        if (!string.IsNullOrWhiteSpace(ViewModel.AvatarUrl))
            ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
    }

    private void FriendAvatarPicture_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        ProtectedCursor = null;
    }

    private void AccountLabelChip_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // The tap copies the user id to the clipboard and shows the chip's attached flyout as
        // feedback. A blank id does nothing.
        var userId = ViewModel.CopyableUserId;
        if (string.IsNullOrWhiteSpace(userId))
            return;

        DataPackage dataPackage = new();
        dataPackage.SetText(userId);
        Clipboard.SetContent(dataPackage);
        FlyoutBase.ShowAttachedFlyout(AccountLabelChip);
        e.Handled = true;
    }

    private void AccountLabelChip_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // The cursor follows CanShowAccountLabel, not the CopyableUserId check that the tap uses.
        if (ViewModel.CanShowAccountLabel)
            ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
    }

    private void AccountLabelChip_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        ProtectedCursor = null;
    }
}
