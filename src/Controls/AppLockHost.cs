/*
 * Lays a full-window lock cover over any content and shows or hides it according to the lock
 * service's IsLocked state. The host Grid holds the wrapped content first and the cover second, so
 * the cover draws on top; ApplyLock switches the visibility of both and remembers the content's
 * own visibility while it is covered. The unlock button and the Enter key both lead to
 * UnlockAsync, which passes the typed password to the service and shows any exception message.
 * Change events from the service and the background store are moved onto the UI thread before the
 * host restyles or relocks, and ProtectWindow wraps a window's existing content and keeps its
 * title in step with the lock.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using DraviNia.Services;
using Windows.System;

namespace DraviNia.Controls
{
    /// <summary>Wraps a desktop shell with a visible app-lock cover.</summary>
    public sealed class AppLockHost : Grid, IDisposable
    {
        private readonly AppLockService _service;
        private readonly ChatBackgroundStore _backgroundStore;
        private readonly UIElement _protectedContent;
        private readonly Grid _cover;
        private readonly ChatBackgroundSurface _background;
        private readonly Border _card;
        private readonly PasswordBox _password;
        private readonly TextBlock _error;
        private readonly Button _unlock;
        /// <summary>
        /// Visibility the protected content had before the cover went up; it is restored on unlock
        /// and is only meaningful while _covered is true.
        /// </summary>
        private Visibility _previousVisibility;
        /// <summary>
        /// True while the cover is shown. It stops a second lock from overwriting
        /// _previousVisibility with Collapsed.
        /// </summary>
        private bool _covered;

        /// <summary>
        /// A null service or store falls back to the shared instance. The content must not already
        /// have a parent, because it is added directly as a child of this Grid.
        /// </summary>
        public AppLockHost(UIElement content, AppLockService service = null, ChatBackgroundStore backgroundStore = null)
        {
            _cover = new Grid { Background = new SolidColorBrush(Colors.White) };
            _background = new ChatBackgroundSurface();
            _card = new Border
            {
                MaxWidth = 376,
                Margin = new Thickness(24),
                Padding = new Thickness(28),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(18),
                BorderThickness = new Thickness(1),
            };
            _password = new PasswordBox
            {
                PlaceholderText = "请输入应用锁密码",
                MaxLength = 64,
                PasswordRevealMode = PasswordRevealMode.Hidden,
            };
            _error = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Colors.Firebrick),
            };
            _unlock = new Button { Content = "解锁", HorizontalAlignment = HorizontalAlignment.Stretch };
            _service = service ?? AppLockService.Shared;
            _backgroundStore = backgroundStore ?? ChatBackgroundStore.Shared;
            _protectedContent = content;
            // Child order sets z-order. Content is added before the cover so the cover hides it
            // when both are visible.
            Children.Add(content);
            Children.Add(_cover);

            _cover.Children.Add(_background);
            _cover.Children.Add(new ScrollViewer
            {
                Content = _card,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalScrollMode = ScrollMode.Disabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            });
            var stack = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Stretch };
            stack.Children.Add(new FontIcon
            {
                Glyph = "\uE72E",
                FontSize = 42,
                Foreground = new SolidColorBrush(Colors.DodgerBlue),
                HorizontalAlignment = HorizontalAlignment.Center,
            });
            stack.Children.Add(new TextBlock
            {
                Text = "应用已锁定",
                FontSize = 24,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
            });
            stack.Children.Add(new TextBlock
            {
                Text = "输入应用锁密码，继续使用" + AppBrand.DisplayName,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
            });
            stack.Children.Add(_password);
            stack.Children.Add(_unlock);
            stack.Children.Add(_error);
            _card.Child = stack;
            AutomationProperties.SetName(_password, "应用锁密码");
            AutomationProperties.SetLiveSetting(_error, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);

            // Both the click and Enter paths go through UnlockAsync, whose IsEnabled check keeps
            // overlapping attempts from running.
            _unlock.Click += async (_, _) => await UnlockAsync();
            _password.KeyDown += async (_, args) =>
            {
                if (args.Key != VirtualKey.Enter) return;
                args.Handled = true;
                await UnlockAsync();
            };
            // The lock state is applied again on Loaded because XamlRoot is null during
            // construction. Until then, open popups can't be closed and focus may not land in the
            // password box.
            Loaded += (_, _) =>
            {
                ApplyAppearance();
                ApplyLock();
            };
            ActualThemeChanged += (_, _) => ApplyAppearance();
            _service.Changed += Service_Changed;
            _backgroundStore.Changed += Background_Changed;
            // Applied once here so the cover is correct before the first layout, which avoids a
            // frame where locked content shows.
            ApplyAppearance();
            ApplyLock();
        }

        /// <summary>
        /// Only unhooks the shared services. Without it, those singletons would keep this host
        /// alive and keep calling into it.
        /// </summary>
        public void Dispose()
        {
            _service.Changed -= Service_Changed;
            _backgroundStore.Changed -= Background_Changed;
        }

        /// <summary>
        /// The store may raise Changed off the UI thread. The handler touches UI elements, so it
        /// runs directly only on the owning thread and is queued otherwise.
        /// </summary>
        private void Background_Changed(object sender, EventArgs e)
        {
            if (DispatcherQueue.HasThreadAccess)
            {
                ApplyAppearance();
                return;
            }
            DispatcherQueue.TryEnqueue(ApplyAppearance);
        }

        /// <summary>
        /// Rebuilds the brushes from ActualTheme, so it is called again on every theme change as
        /// well as on background changes.
        /// </summary>
        private void ApplyAppearance()
        {
            bool dark = ActualTheme == ElementTheme.Dark;
            _cover.Background = new SolidColorBrush(dark ? Windows.UI.Color.FromArgb(255, 32, 32, 32) : Colors.White);
            _background.SetPreset(_backgroundStore.PresetId, _backgroundStore.Settings.PatternStrength);
            _card.Background = Models.ChatBubblePalette.CreateIncomingBrush(dark);
            _card.BorderBrush = new SolidColorBrush(dark
                ? Windows.UI.Color.FromArgb(255, 66, 74, 86)
                : Windows.UI.Color.FromArgb(255, 224, 228, 234));
            _error.Foreground = new SolidColorBrush(dark
                ? Windows.UI.Color.FromArgb(255, 255, 153, 164)
                : Colors.Firebrick);
        }

        /// <summary>
        /// Same thread rule as Background_Changed. ApplyLock reads and writes element state, so it
        /// must run on the dispatcher thread.
        /// </summary>
        private void Service_Changed(object sender, EventArgs e)
        {
            if (DispatcherQueue.HasThreadAccess)
            {
                ApplyLock();
                return;
            }
            DispatcherQueue.TryEnqueue(ApplyLock);
        }

        /// <summary>
        /// Safe to call repeatedly. Locking twice keeps the first saved visibility, and unlocking
        /// while not covered leaves the content's visibility alone.
        /// </summary>
        private void ApplyLock()
        {
            if (_service.IsLocked)
            {
                if (!_covered) _previousVisibility = _protectedContent.Visibility;
                _covered = true;
                _protectedContent.Visibility = Visibility.Collapsed;
                _cover.Visibility = Visibility.Visible;
                _password.Password = "";
                _error.Text = "";
                // Popups live outside this Grid's visual tree and would otherwise stay visible
                // above the cover, so every open popup for this root is closed.
                if (XamlRoot != null)
                    foreach (Popup popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot))
                        popup.IsOpen = false;
                _password.Focus(FocusState.Programmatic);
            }
            else
            {
                _cover.Visibility = Visibility.Collapsed;
                // The content's visibility is restored only if this host hid it. A host that
                // starts unlocked never changes the content's own visibility.
                if (_covered) _protectedContent.Visibility = _previousVisibility;
                _covered = false;
                _password.Password = "";
                _error.Text = "";
            }
        }

        /// <summary>
        /// Does not lift the cover itself. The cover comes down only when ApplyLock later sees
        /// IsLocked as false, for example through the service's Changed event.
        /// </summary>
        private async Task UnlockAsync()
        {
            // The disabled button acts as a reentrancy flag. A second Enter press during the await
            // returns here immediately.
            if (!_unlock.IsEnabled) return;
            _unlock.IsEnabled = false;
            try
            {
                await _service.UnlockAsync(_password.Password);
            }
            catch (Exception ex)
            {
                // Any exception from the service, such as a wrong password, is shown as its
                // message in the live region rather than rethrown.
                _error.Text = ex.Message;
            }
            finally
            {
                // The password is cleared whether or not the unlock succeeded, so the typed text
                // never stays in the box.
                _password.Password = "";
                _unlock.IsEnabled = true;
                if (_service.IsLocked) _password.Focus(FocusState.Programmatic);
            }
        }

        /// <summary>Adds the lock cover to an already-created top-level window.</summary>
        public static void ProtectWindow(Window window)
        {
            var content = window.Content;
            // A null Content, or one that is already wrapped, is left alone, so calling this twice
            // on the same window adds only one host.
            if (content == null || content is AppLockHost) return;
            // Content is detached first because a XAML element can have only one parent. Adding it
            // to the new host while the window still holds it would fail.
            window.Content = null;
            var host = new AppLockHost(content);
            window.Content = host;
            // The title is captured once, so later title changes made by other code are replaced
            // by this value when the lock is lifted.
            string title = window.Title;
            void updateTitle(object sender, EventArgs args) =>
                window.Title = AppLockService.Shared.IsLocked ? AppBrand.DisplayName + " · 已锁定" : title;
            AppLockService.Shared.Changed += updateTitle;
            updateTitle(null, EventArgs.Empty);
            // Closing the window releases both the host's subscriptions and the title handler from
            // the shared service.
            window.Closed += (_, _) =>
            {
                host.Dispose();
                AppLockService.Shared.Changed -= updateTitle;
            };
        }
    }
}
