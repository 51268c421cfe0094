/*
 * Displays one forward target in a list, mirroring its name, avatar, labels and selection state,
 * and raising ToggleRequested when tapped. The Target dependency property drives everything:
 * setting it moves the PropertyChanged subscription to the new item, refreshes the compiled
 * bindings, syncs the checkbox and starts an avatar load. Item changes then refresh either just
 * the checkbox or the bindings and avatar. Avatar loads share one cancellation source, so each new
 * load cancels the previous one, and Unloaded cancels it and disposes the cache.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using DraviNia.Services;
using DraviNia.ViewModels;

namespace DraviNia.Controls
{
    public sealed partial class ForwardTargetListItemControl : UserControl
    {
        /// <summary>
        /// Changes go through OnTargetChanged, which moves the event subscription from the old item
        /// to the new one.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(
                nameof(Target),
                typeof(ForwardTargetItem),
                typeof(ForwardTargetListItemControl),
                new PropertyMetadata(null, OnTargetChanged));

        private readonly AvatarCacheService _avatarCache = new();
        /// <summary>
        /// Holds the token for the current avatar load. Each sync replaces it, which cancels any
        /// earlier load still running.
        /// </summary>
        private CancellationTokenSource? _avatarLoadCts;

        public ForwardTargetListItemControl()
        {
            InitializeComponent();

            Loaded += ForwardTargetListItemControl_Loaded;
            Unloaded += ForwardTargetListItemControl_Unloaded;
        }

        public event EventHandler<ForwardTargetItem>? ToggleRequested;

        public ForwardTargetItem? Target
        {
            get => (ForwardTargetItem?)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        /// <summary>
        /// These wrappers read Target when they are evaluated and fall back when it is null. The
        /// view sees new values only after Bindings.Update runs.
        /// </summary>
        public string TargetName => Target?.Name ?? "";

        public string TargetInitial => Target?.Initial ?? "聊";

        public ImageSource? TargetAvatarImage => Target?.AvatarImage;

        public string TargetAvatarColorKey => Target?.AvatarColorKey ?? "";

        public string TargetPreview => Target?.Preview ?? "";

        public string TargetKindLabel => Target?.KindLabel ?? "";

        public string TargetIdLabel => Target?.IdLabel ?? "";

        public bool HasTargetIdLabel => Target?.HasIdLabel ?? false;

        /// <summary>
        /// The setter writes into the item. The checkbox then follows through the item's
        /// PropertyChanged, not through this setter.
        /// </summary>
        public bool IsTargetSelected
        {
            get => Target?.IsSelected ?? false;
            set
            {
                if (Target is not null)
                {
                    Target.IsSelected = value;
                }
            }
        }

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ForwardTargetListItemControl)d;

            if (e.OldValue is ForwardTargetItem oldTarget)
            {
                oldTarget.PropertyChanged -= control.Target_PropertyChanged;
            }

            if (e.NewValue is ForwardTargetItem newTarget)
            {
                newTarget.PropertyChanged += control.Target_PropertyChanged;
            }

            // Bindings are refreshed by hand because the wrapper properties raise no change
            // notifications of their own.
            control.Bindings.Update();
            control.UpdateSelectionVisual();
            control.SyncAvatarAsync();
        }

        private void ForwardTargetListItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Target is not null)
            {
                // Removing first keeps a Loaded that follows OnTargetChanged from subscribing the
                // same handler twice.
                Target.PropertyChanged -= Target_PropertyChanged;
                Target.PropertyChanged += Target_PropertyChanged;
            }

            SyncAvatarAsync();
            UpdateSelectionVisual();
        }

        private void ForwardTargetListItemControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Target is not null)
            {
                Target.PropertyChanged -= Target_PropertyChanged;
            }

            _avatarLoadCts?.Cancel();
            _avatarLoadCts?.Dispose();
            _avatarLoadCts = null;
            _avatarCache.Dispose();
        }

        private void Root_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (Target is null)
            {
                return;
            }

            // Marking the tap handled stops it from bubbling to parent elements.
            ToggleRequested?.Invoke(this, Target);
            e.Handled = true;
        }

        private void Target_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A selection change only needs the checkbox updated, so the full binding refresh is
            // skipped.
            if (e.PropertyName == nameof(ForwardTargetItem.IsSelected))
            {
                UpdateSelectionVisual();
                return;
            }

            Bindings.Update();

            if (e.PropertyName is nameof(ForwardTargetItem.AvatarImage) or nameof(ForwardTargetItem.AvatarUrl))
            {
                SyncAvatarAsync();
            }
        }

        private void UpdateSelectionVisual()
        {
            SelectionCheckBox.IsChecked = Target?.IsSelected ?? false;
        }

        private async Task SyncAvatarAsync()
        {
            // Cancelling here makes a new sync win over an older one. For example, if sync A is
            // still awaiting when sync B starts, A's token is cancelled and its result is dropped.
            _avatarLoadCts?.Cancel();
            _avatarLoadCts?.Dispose();
            _avatarLoadCts = new CancellationTokenSource();
            var token = _avatarLoadCts.Token;

            var avatarUrl = Target?.AvatarUrl ?? "";
            AvatarPicture.ProfilePicture = TargetAvatarImage;

            // If the item already carries an image, that image is shown. If there is no URL, there
            // is nothing to fetch.
            if (TargetAvatarImage is not null || string.IsNullOrWhiteSpace(avatarUrl))
            {
                return;
            }

            try
            {
                var image = await _avatarCache.GetAvatarAsync(avatarUrl, token);
                // A load for URL "a" is discarded if the item's URL changed to "b" while it was
                // running.
                if (!token.IsCancellationRequested && avatarUrl == (Target?.AvatarUrl ?? ""))
                {
                    AvatarPicture.ProfilePicture = image;
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored.
            }
            catch
            {
                // Any other failure clears the picture rather than leaving a stale avatar.
                AvatarPicture.ProfilePicture = null;
            }
        }
    }
}
