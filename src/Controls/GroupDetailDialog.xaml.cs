/*
 * Shows a group's details from its view model and opens sub-dialogs for inviting, removing and
 * managing members, the group QR code and the avatar. Loaded subscribes to the view model, loads
 * it and then loads the avatar, and Unloaded undoes this. Each sub-dialog goes through
 * ShowInsteadAsync, which raises CloseRequested before queueing the new dialog. Profile, avatar
 * preview, search, clear and close actions are passed to the host as events rather than handled
 * here.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using DraviNia.ViewModels;
using Windows.System;

namespace DraviNia.Controls;

/// <summary>
/// A group's details: name, notice, members with their management actions, and the dialogs for
/// inviting, removing and managing members, the group QR code and avatar. WinUI shows one
/// ContentDialog at a time, so each of those asks the host to close this one first.
/// </summary>
public sealed partial class GroupDetailDialog : UserControl
{
    /// <summary>
    /// Owned by this dialog and disposed in Unloaded.
    /// </summary>
    private readonly AvatarCacheService _avatarCache = new();
    /// <summary>
    /// Belongs to the most recent avatar load; each new load cancels the one before it.
    /// </summary>
    private CancellationTokenSource? _avatarLoadCts;

    public GroupDetailDialog(GroupDetailViewModel viewModel)
    {
        ViewModel = viewModel;
        InviteMembersCommand = new AsyncRelayCommand(InviteMembersAsync);
        RemoveMembersCommand = new AsyncRelayCommand(RemoveMembersAsync);
        ManageMembersCommand = new AsyncRelayCommand(ManageMembersAsync);
        ShowQrCodeCommand = new AsyncRelayCommand(ShowQrCodeAsync);
        ShowGroupAvatarCommand = new AsyncRelayCommand(ShowGroupAvatarAsync);
        // The commands are assigned before InitializeComponent, so they already exist when the
        // markup is built.
        InitializeComponent();
        Loaded += GroupDetailDialog_Loaded;
        Unloaded += GroupDetailDialog_Unloaded;
    }

    public GroupDetailViewModel ViewModel { get; }
    public AsyncRelayCommand InviteMembersCommand { get; }
    public AsyncRelayCommand RemoveMembersCommand { get; }
    public AsyncRelayCommand ManageMembersCommand { get; }
    public AsyncRelayCommand ShowQrCodeCommand { get; }
    public AsyncRelayCommand ShowGroupAvatarCommand { get; }

    public event EventHandler? CloseRequested;
    public event EventHandler? SearchMessagesRequested;
    public event EventHandler? ClearMessagesRequested;
    public event EventHandler<long>? MemberProfileRequested;
    public event EventHandler<string>? AvatarPreviewRequested;

    private async void GroupDetailDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a repeated Loaded from subscribing the handler twice.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        await ViewModel.LoadAsync();
        // Called directly because loading may leave AvatarUrl unchanged, in which case the
        // PropertyChanged path never runs.
        await SyncAvatarAsync();
        Focus(FocusState.Programmatic);
    }

    private void GroupDetailDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        // Cancelling stops an in-flight load from setting the picture after the dialog has gone.
        _avatarLoadCts?.Cancel();
        _avatarCache.Dispose();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GroupDetailViewModel.AvatarUrl))
            _ = SyncAvatarAsync();
    }

    /// <summary>Only the newest load may set the picture.</summary>
    private async Task SyncAvatarAsync()
    {
        _avatarLoadCts?.Cancel();
        _avatarLoadCts = new CancellationTokenSource();
        var token = _avatarLoadCts.Token;
        var avatarUrl = ViewModel.AvatarUrl;
        // Clearing first stops the previous avatar from showing while the new one loads.
        GroupAvatarPicture.ProfilePicture = null;
        try
        {
            var image = await _avatarCache.GetAvatarAsync(avatarUrl, token);
            // Both checks are needed: the token rejects a load replaced by a newer one, and the
            // URL check rejects a result for a URL that changed during the await.
            if (!token.IsCancellationRequested && avatarUrl == ViewModel.AvatarUrl)
                GroupAvatarPicture.ProfilePicture = image;
        }
        catch
        {
            // A failed load leaves the initial.
        }
    }

    /// <summary>Item templates cannot reach this dialog's view model, so each member row gets its commands and rights here.</summary>
    private void MemberList_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Containers are reused as the list scrolls, so each row is given the commands and the
        // current rights every time its content changes.
        if (args.ItemContainer.ContentTemplateRoot is not GroupMemberListItemControl row)
            return;
        row.SetAdminCommand = ViewModel.SetAdminCommand;
        row.RemoveAdminCommand = ViewModel.RemoveAdminCommand;
        row.MuteCommand = ViewModel.MuteCommand;
        row.UnmuteCommand = ViewModel.UnmuteCommand;
        row.TransferOwnerCommand = ViewModel.TransferOwnerCommand;
        row.CurrentUserId = ViewModel.CurrentUserId;
        row.CurrentMemberRole = ViewModel.MyRole;
        row.CanManageAdmins = ViewModel.CanManageAdmins;
        row.CanManageMembers = ViewModel.CanManageMembers;
        row.CanTransferOwnership = ViewModel.IsOwner;
    }

    private async Task InviteMembersAsync()
    {
        var content = new InviteGroupMembersDialog(new InviteGroupMembersViewModel(ViewModel.ShellViewModel, ViewModel.GroupId, ViewModel.Members));
        // The form stays open while SubmitAsync returns false.
        await ShowFormAsync(content, "邀请成员", "邀请", () => content.ViewModel.SubmitAsync());
    }

    private async Task RemoveMembersAsync()
    {
        var content = new RemoveGroupMembersDialog(new RemoveGroupMembersViewModel(ViewModel));
        await ShowFormAsync(content, "移出成员", "移出", () => content.ViewModel.SubmitAsync());
    }

    private async Task ManageMembersAsync()
    {
        var content = new GroupManageMembersDialog(ViewModel);
        var dialog = new ContentDialog { Title = "管理员设置", Content = content, CloseButtonText = "关闭" };
        // The member manager closes only its own dialog, which then lets
        // ContentDialogQueue.ShowAsync finish.
        content.CloseRequested += (_, _) => dialog.Hide();
        content.MemberProfileRequested += (_, userId) =>
        {
            // The manager is hidden before the profile request is raised, because only one
            // ContentDialog can show at a time.
            dialog.Hide();
            MemberProfileRequested?.Invoke(this, userId);
        };
        await ShowInsteadAsync(dialog);
    }

    private async Task ShowQrCodeAsync()
    {
        var content = new QrCodeDialog(new QrCodeViewModel(new QrCodeService(), new FilePickerService(), "群二维码",
            $"dravinia://group/{ViewModel.GroupId}", $"group-qrcode-{ViewModel.GroupId}", ViewModel.DisplayName,
            ViewModel.Detail?.AllowQrJoin == false ? "该群已关闭扫码入群" : "扫一扫二维码，加入群聊"));
        var dialog = new ContentDialog { Title = "群二维码", Content = content };
        content.EnableCloseAction(dialog.Hide);
        await ShowInsteadAsync(dialog);
    }

    private async Task ShowGroupAvatarAsync()
    {
        var dialog = new ContentDialog { Title = "群头像", Content = new GroupAvatarDialog(new GroupAvatarViewModel(ViewModel)), CloseButtonText = "关闭" };
        await ShowInsteadAsync(dialog);
    }

    /// <summary>A form whose primary button submits; a false result keeps it open.</summary>
    private async Task ShowFormAsync(UIElement content, string title, string primaryText, Func<Task<bool>> submitAsync)
    {
        var dialog = new ContentDialog
        {
            Title = title,
            Content = content,
            PrimaryButtonText = primaryText,
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
        };
        // The deferral holds the dialog open until the submit finishes. Setting Cancel to true
        // when the submit returns false keeps the form open for another try.
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            var deferral = args.GetDeferral();
            try
            {
                args.Cancel = !await submitAsync();
            }
            finally
            {
                deferral.Complete();
            }
        };
        await ShowInsteadAsync(dialog);
    }

    /// <summary>Closes this dialog and shows the other once it is gone (the dialog queue waits for it).</summary>
    private async Task ShowInsteadAsync(ContentDialog dialog)
    {
        // A ContentDialog needs a XamlRoot to show, so it reuses this control's root.
        dialog.XamlRoot = XamlRoot;
        // The host is asked to close this dialog first, so the queued dialog can open once it has
        // gone.
        CloseRequested?.Invoke(this, EventArgs.Empty);
        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async void LeaveButton_Click(object sender, RoutedEventArgs e)
    {
        // The confirmation flyout is closed before the possibly slow command runs.
        LeaveButton.Flyout?.Hide();
        await EndMembershipAsync(ViewModel.LeaveCommand);
    }

    private async void DissolveButton_Click(object sender, RoutedEventArgs e)
    {
        DissolveButton.Flyout?.Hide();
        await EndMembershipAsync(ViewModel.DissolveCommand);
    }

    /// <summary>A null Detail afterwards means the user is out of the group, so the dialog closes.</summary>
    private async Task EndMembershipAsync(AsyncRelayCommand command)
    {
        // A command that cannot run returns without doing anything, and CloseRequested is not
        // raised.
        if (!command.CanExecute(null))
            return;
        await command.ExecuteAsync(null);
        // A Detail that is still set, for example after a failed leave, keeps the dialog open.
        if (ViewModel.Detail is null)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void GroupMember_ProfileRequested(object? sender, GroupMemberItem member)
    {
        // Members with a UserId of 0 or below do not open a profile.
        if (member.UserId > 0)
            MemberProfileRequested?.Invoke(this, member.UserId);
    }

    private void GroupAvatarPicture_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // With no avatar URL the tap is left unhandled and no preview opens.
        if (string.IsNullOrWhiteSpace(ViewModel.AvatarUrl))
            return;
        AvatarPreviewRequested?.Invoke(this, ViewModel.AvatarUrl);
        // Marking the tap handled stops it from reaching parent elements.
        e.Handled = true;
    }

    private void SearchMessagesButton_Click(object sender, RoutedEventArgs e) => SearchMessagesRequested?.Invoke(this, EventArgs.Empty);

    private void ClearMessagesButton_Click(object sender, RoutedEventArgs e) => ClearMessagesRequested?.Invoke(this, EventArgs.Empty);

    private void CloseButton_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Escape)
            return;
        // The Escape key is marked handled before closing, so it is not processed further.
        e.Handled = true;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
