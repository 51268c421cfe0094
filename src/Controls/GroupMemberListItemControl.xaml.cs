/*
 * Shows one group member as a list row, with an avatar, a role label and management actions that
 * the host binds to commands. Permission flags, the current user's id and role, and the member's
 * own capability flags combine into computed CanShow properties; because those raise no change
 * notifications, every input change calls Bindings.Update so the compiled bindings read them
 * again. While loaded, the control listens to the member's PropertyChanged, and it reloads the
 * avatar through a per-control cache whenever the member or its Avatar changes. A newer load
 * cancels the one before it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Services;

namespace DraviNia.Controls
{
    public sealed partial class GroupMemberListItemControl : UserControl
    {
        /// <summary>
        /// Changing Member re-points the PropertyChanged subscription, refreshes bindings and
        /// starts a new avatar load, all in OnMemberChanged.
        /// </summary>
        public static readonly DependencyProperty MemberProperty =
            DependencyProperty.Register(nameof(Member), typeof(GroupMemberItem), typeof(GroupMemberListItemControl), new PropertyMetadata(null, OnMemberChanged));
        public static readonly DependencyProperty SetAdminCommandProperty =
            DependencyProperty.Register(nameof(SetAdminCommand), typeof(System.Windows.Input.ICommand), typeof(GroupMemberListItemControl), new PropertyMetadata(null));
        public static readonly DependencyProperty RemoveAdminCommandProperty =
            DependencyProperty.Register(nameof(RemoveAdminCommand), typeof(System.Windows.Input.ICommand), typeof(GroupMemberListItemControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MuteCommandProperty =
            DependencyProperty.Register(nameof(MuteCommand), typeof(System.Windows.Input.ICommand), typeof(GroupMemberListItemControl), new PropertyMetadata(null));
        public static readonly DependencyProperty UnmuteCommandProperty =
            DependencyProperty.Register(nameof(UnmuteCommand), typeof(System.Windows.Input.ICommand), typeof(GroupMemberListItemControl), new PropertyMetadata(null));
        public static readonly DependencyProperty TransferOwnerCommandProperty =
            DependencyProperty.Register(nameof(TransferOwnerCommand), typeof(System.Windows.Input.ICommand), typeof(GroupMemberListItemControl), new PropertyMetadata(null));
        /// <summary>
        /// Each permission and identity input shares OnActionStateChanged, so any change
        /// re-evaluates the computed CanShow properties that depend on it.
        /// </summary>
        public static readonly DependencyProperty CanManageAdminsProperty =
            DependencyProperty.Register(nameof(CanManageAdmins), typeof(bool), typeof(GroupMemberListItemControl), new PropertyMetadata(false, OnActionStateChanged));
        public static readonly DependencyProperty CanManageMembersProperty =
            DependencyProperty.Register(nameof(CanManageMembers), typeof(bool), typeof(GroupMemberListItemControl), new PropertyMetadata(false, OnActionStateChanged));
        public static readonly DependencyProperty CanTransferOwnershipProperty =
            DependencyProperty.Register(nameof(CanTransferOwnership), typeof(bool), typeof(GroupMemberListItemControl), new PropertyMetadata(false, OnActionStateChanged));
        public static readonly DependencyProperty CurrentUserIdProperty =
            DependencyProperty.Register(nameof(CurrentUserId), typeof(long), typeof(GroupMemberListItemControl), new PropertyMetadata(0L, OnActionStateChanged));
        public static readonly DependencyProperty CurrentMemberRoleProperty =
            DependencyProperty.Register(nameof(CurrentMemberRole), typeof(int), typeof(GroupMemberListItemControl), new PropertyMetadata(0, OnActionStateChanged));
        public static readonly DependencyProperty UseInlineManagementActionsProperty =
            DependencyProperty.Register(nameof(UseInlineManagementActions), typeof(bool), typeof(GroupMemberListItemControl), new PropertyMetadata(false, OnActionStateChanged));

        /// <summary>
        /// Each control has its own cache, which Unloaded disposes.
        /// </summary>
        private readonly AvatarCacheService _avatarCache = new();
        /// <summary>
        /// Token source for the avatar load in flight; SyncAvatarAsync replaces it and Unloaded
        /// clears it, so only the newest load can set the picture.
        /// </summary>
        private CancellationTokenSource? _avatarLoadCts;
        /// <summary>
        /// Kept apart from Member because Unloaded drops the subscription while Member stays set;
        /// it records which instance currently holds the handler.
        /// </summary>
        private GroupMemberItem? _observedMember;

        /// <summary>
        /// Raised from the avatar button, and only when a Member is set.
        /// </summary>
        public event EventHandler<GroupMemberItem>? MemberProfileRequested;

        public GroupMemberListItemControl()
        {
            InitializeComponent();
            Loaded += GroupMemberListItemControl_Loaded;
            Unloaded += GroupMemberListItemControl_Unloaded;
        }

        public GroupMemberItem? Member
        {
            get => (GroupMemberItem?)GetValue(MemberProperty);
            set => SetValue(MemberProperty, value);
        }

        public System.Windows.Input.ICommand? SetAdminCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(SetAdminCommandProperty);
            set => SetValue(SetAdminCommandProperty, value);
        }

        public System.Windows.Input.ICommand? RemoveAdminCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(RemoveAdminCommandProperty);
            set => SetValue(RemoveAdminCommandProperty, value);
        }

        public System.Windows.Input.ICommand? MuteCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(MuteCommandProperty);
            set => SetValue(MuteCommandProperty, value);
        }

        public System.Windows.Input.ICommand? UnmuteCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(UnmuteCommandProperty);
            set => SetValue(UnmuteCommandProperty, value);
        }

        public System.Windows.Input.ICommand? TransferOwnerCommand
        {
            get => (System.Windows.Input.ICommand?)GetValue(TransferOwnerCommandProperty);
            set => SetValue(TransferOwnerCommandProperty, value);
        }

        public bool CanManageAdmins
        {
            get => (bool)GetValue(CanManageAdminsProperty);
            set => SetValue(CanManageAdminsProperty, value);
        }

        public bool CanManageMembers
        {
            get => (bool)GetValue(CanManageMembersProperty);
            set => SetValue(CanManageMembersProperty, value);
        }

        public bool CanTransferOwnership
        {
            get => (bool)GetValue(CanTransferOwnershipProperty);
            set => SetValue(CanTransferOwnershipProperty, value);
        }

        public long CurrentUserId
        {
            get => (long)GetValue(CurrentUserIdProperty);
            set => SetValue(CurrentUserIdProperty, value);
        }

        public int CurrentMemberRole
        {
            get => (int)GetValue(CurrentMemberRoleProperty);
            set => SetValue(CurrentMemberRoleProperty, value);
        }

        public bool UseInlineManagementActions
        {
            get => (bool)GetValue(UseInlineManagementActionsProperty);
            set => SetValue(UseInlineManagementActionsProperty, value);
        }

        /// <summary>
        /// Promote, demote and transfer are hidden on the user's own row. All three also need both
        /// the host's permission flag and the member's own capability flag.
        /// </summary>
        public bool CanShowSetAdmin => CanManageAdmins && !IsSelf && (Member?.CanPromoteToAdmin ?? false);
        public bool CanShowRemoveAdmin => CanManageAdmins && !IsSelf && (Member?.CanDemoteAdmin ?? false);
        /// <summary>
        /// Mute and unmute additionally pass through CanModerateMember, which compares the current
        /// user's role with the member's role.
        /// </summary>
        public bool CanShowMute => CanManageMembers && CanModerateMember && (Member?.CanMute ?? false);
        public bool CanShowUnmute => CanManageMembers && CanModerateMember && (Member?.CanUnmute ?? false);
        public bool CanShowTransferOwner => CanTransferOwnership && !IsSelf && (Member?.CanTransferOwner ?? false);
        /// <summary>
        /// With no action available, both the inline and the overflow variants stay hidden;
        /// otherwise UseInlineManagementActions picks exactly one of them.
        /// </summary>
        public bool HasAnyActions => CanShowSetAdmin || CanShowRemoveAdmin || CanShowMute || CanShowUnmute || CanShowTransferOwner;
        public bool CanShowInlineActions => UseInlineManagementActions && HasAnyActions;
        public bool CanShowOverflowActions => !UseInlineManagementActions && HasAnyActions;

        public string RoleDisplayText => FormatRoleDisplayText(Member);

        /// <summary>
        /// A CurrentUserId of zero, the default, or below never counts as self. For example, with
        /// id 0 and a member whose UserId is 0, the row is not treated as the user's own.
        /// </summary>
        private bool IsSelf =>
            CurrentUserId > 0 && Member?.UserId == CurrentUserId;

        private bool CanModerateMember
        {
            get
            {
                if (Member == null || IsSelf)
                {
                    return false;
                }

                // Role 2 may moderate anyone not also role 2, and role 1 only role-0 members; any
                // other current role cannot. Examples: current 2 and member 1 gives true, current
                // 1 and member 1 gives false, current 0 always gives false.
                return CurrentMemberRole switch
                {
                    2 => Member.Role != 2,
                    1 => Member.Role == 0,
                    _ => false
                };
            }
        }

        private static string FormatRoleDisplayText(GroupMemberItem? member)
        {
            // A null member still gets the plain member label, so the bound text is never null.
            if (member == null)
            {
                return "成员";
            }

            // A negative UserId gets its own label, checked before Role, so that row's Role and
            // IsMuted are ignored.
            if (member.UserId < 0)
            {
                return "所有人";
            }

            // Role 1 and role 2 each have a fixed label. Every other role gets the plain label,
            // with a muted suffix only when IsMuted is set.
            return member.Role switch
            {
                1 => "管理员",
                2 => "群主",
                _ => member.IsMuted ? "成员 · 已禁言" : "成员"
            };
        }

        /// <summary>
        /// Unloaded stops observing the member, so loading again observes it again and refreshes
        /// the bindings for what changed meanwhile.
        /// </summary>
        private async void GroupMemberListItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ObserveMember does nothing when the same instance is still observed, so a Loaded
            // that follows no Unloaded does not subscribe twice.
            ObserveMember(Member);
            Bindings.Update();
            // Loading again after an unload restarts the avatar load that Unloaded cancelled.
            await SyncAvatarAsync();
        }

        /// <summary>
        /// Detaches from the member's PropertyChanged so the item does not keep this control alive,
        /// then cancels any pending avatar load. Disposing the cache cancels only its pending loads,
        /// so a later Loaded can load the avatar again.
        /// </summary>
        private void GroupMemberListItemControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ObserveMember(null);
            // Cancel first, so a load awaiting the cache sees the token cancelled and leaves the
            // picture alone.
            _avatarLoadCts?.Cancel();
            _avatarLoadCts?.Dispose();
            _avatarLoadCts = null;
            _avatarCache.Dispose();
        }

        private static void OnMemberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (GroupMemberListItemControl)d;
            // A null or non-GroupMemberItem value detaches from the old member without attaching
            // to anything.
            control.ObserveMember(e.NewValue as GroupMemberItem);
            control.Bindings.Update();
            // Not awaited, because a property-changed callback cannot await; SyncAvatarAsync
            // handles its own cancellation and failures inside its try.
            _ = control.SyncAvatarAsync();
        }

        private static void OnActionStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GroupMemberListItemControl)d).Bindings.Update();
        }

        private async Task SyncAvatarAsync()
        {
            // Cancelling the earlier load makes the latest call the only one allowed to set the
            // picture.
            _avatarLoadCts?.Cancel();
            _avatarLoadCts?.Dispose();
            _avatarLoadCts = new CancellationTokenSource();
            var token = _avatarLoadCts.Token;
            // The URL is captured before the await so it can be compared with the member's current
            // Avatar afterwards.
            var avatarUrl = Member?.Avatar;

            // Cleared at once so the previous member's picture is not shown while the new one
            // loads.
            MemberAvatarPicture.ProfilePicture = null;

            try
            {
                var bitmap = await _avatarCache.GetAvatarAsync(avatarUrl, token);
                // A newer SyncAvatarAsync or an Unloaded may have cancelled this token while the
                // cache was working; in that case the result is dropped.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Second guard: if the Avatar URL changed during the await, this bitmap belongs to
                // the old URL and is discarded.
                if (avatarUrl != Member?.Avatar)
                {
                    return;
                }

                MemberAvatarPicture.ProfilePicture = bitmap;
            }
            catch (OperationCanceledException)
            {
            }
            catch
            {
                // Any other failure leaves the avatar empty instead of surfacing the error.
                MemberAvatarPicture.ProfilePicture = null;
            }
        }

        private void MemberAvatarButton_Click(object sender, RoutedEventArgs e)
        {
            if (Member != null)
            {
                MemberProfileRequested?.Invoke(this, Member);
            }
        }

        private void ObserveMember(GroupMemberItem? member)
        {
            // Compares by reference, so the same instance is not subscribed twice. A different but
            // equal item still gets a new subscription.
            if (ReferenceEquals(_observedMember, member))
            {
                return;
            }

            if (_observedMember != null)
            {
                // Unsubscribing before the swap means at most one member at a time has this
                // handler attached.
                _observedMember.PropertyChanged -= Member_PropertyChanged;
            }

            _observedMember = member;

            if (_observedMember != null)
            {
                _observedMember.PropertyChanged += Member_PropertyChanged;
            }
        }

        private void Member_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these property names affect what the row shows, so other notifications cause no
            // refresh.
            if (e.PropertyName == nameof(GroupMemberItem.Role) ||
                e.PropertyName == nameof(GroupMemberItem.RoleLabel) ||
                e.PropertyName == nameof(GroupMemberItem.MuteUntil) ||
                e.PropertyName == nameof(GroupMemberItem.MuteLabel) ||
                e.PropertyName == nameof(GroupMemberItem.CanUnmute) ||
                e.PropertyName == nameof(GroupMemberItem.CanPromoteToAdmin) ||
                e.PropertyName == nameof(GroupMemberItem.CanDemoteAdmin) ||
                e.PropertyName == nameof(GroupMemberItem.CanMute) ||
                e.PropertyName == nameof(GroupMemberItem.CanTransferOwner) ||
                e.PropertyName == nameof(GroupMemberItem.DisplayName))
            {
                Bindings.Update();
            }

            // An Avatar change refreshes the bindings and also restarts the image load for the new
            // URL.
            if (e.PropertyName == nameof(GroupMemberItem.Avatar))
            {
                Bindings.Update();
                _ = SyncAvatarAsync();
            }
        }
    }
}
