/*
 * Hosts the header above the chat list: one search box whose text goes to the conversation,
 * contact or group search field of a ShellViewModel, plus commands that open the create-group,
 * add-friend and my-QR-code dialogs. SearchKind picks which view-model field SearchText reads and
 * writes. SearchText has no change notification of its own, so view-model property changes, a new
 * ViewModel or a new SearchKind trigger Bindings.Update() to refresh the compiled bindings. The
 * PropertyChanged subscription is moved when ViewModel changes, restored on Loaded and dropped on
 * Unloaded.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT;
using DraviNia.ViewModels;
using QRCoder;
using DraviNia.Utilities;
namespace DraviNia.Controls;

public sealed partial class ChatListHeaderControl : UserControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(ShellViewModel), typeof(ChatListHeaderControl), new PropertyMetadata(null, OnViewModelChanged));

    /// <summary>
    /// Any value other than "contacts" or "groups" targets the conversation search text, so the
    /// default "conversation" is matched only by the switch's default branch.
    /// </summary>
    public static readonly DependencyProperty SearchKindProperty = DependencyProperty.Register(
        nameof(SearchKind), typeof(string), typeof(ChatListHeaderControl), new PropertyMetadata("conversation", OnSearchKindChanged));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(ChatListHeaderControl), new PropertyMetadata("搜索"));

    public ChatListHeaderControl()
    {
        ClearSearchCommand = new AsyncRelayCommand(ClearSearchAsync);
        CreateGroupCommand = new AsyncRelayCommand(ShowCreateGroupDialogAsync);
        AddFriendCommand = new AsyncRelayCommand(ShowAddFriendDialogAsync);
        // Can-execute depends on CurrentUser, so MyQrCodeCommand is re-queried whenever ViewModel
        // or CurrentUser changes.
        MyQrCodeCommand = new AsyncRelayCommand(ShowMyQrCodeDialogAsync, () => ViewModel?.CurrentUser != null);
        InitializeComponent();
        Loaded += ChatListHeaderControl_Loaded;
        Unloaded += ChatListHeaderControl_Unloaded;
    }

    public AsyncRelayCommand ClearSearchCommand { get; }
    public AsyncRelayCommand CreateGroupCommand { get; }
    public AsyncRelayCommand AddFriendCommand { get; }
    public AsyncRelayCommand MyQrCodeCommand { get; }

    public ShellViewModel ViewModel
    {
        get => (ShellViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public string SearchKind
    {
        get => (string)GetValue(SearchKindProperty);
        set => SetValue(SearchKindProperty, value);
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    /// <summary>
    /// Not a dependency property: with no ViewModel it reads "" and ignores writes, and callers
    /// must refresh bindings after changing it.
    /// </summary>
    public string SearchText
    {
        get => SearchKind switch
        {
            "contacts" => ViewModel?.ContactSearchText ?? "",
            "groups" => ViewModel?.GroupSearchText ?? "",
            _ => ViewModel?.ConversationSearchText ?? "",
        };
        set
        {
            if (ViewModel == null)
            {
                return;
            }

            switch (SearchKind)
            {
                case "contacts":
                    ViewModel.ContactSearchText = value;
                    break;
                case "groups":
                    ViewModel.GroupSearchText = value;
                    break;
                default:
                    ViewModel.ConversationSearchText = value;
                    break;
            }
        }
    }

    private static void OnViewModelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var control = (ChatListHeaderControl)dependencyObject;
        // The handler moves from the old view model to the new one, so a replaced view model no
        // longer refreshes this control.
        if (args.OldValue is ShellViewModel oldViewModel)
        {
            oldViewModel.PropertyChanged -= control.ViewModel_PropertyChanged;
        }

        if (args.NewValue is ShellViewModel newViewModel)
        {
            newViewModel.PropertyChanged += control.ViewModel_PropertyChanged;
        }

        // SearchText and can-execute are computed from ViewModel, so both are refreshed here even
        // when the new value is null.
        control.Bindings.Update();
        control.MyQrCodeCommand.RaiseCanExecuteChanged();
    }

    private static void OnSearchKindChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var control = (ChatListHeaderControl)dependencyObject;
        // Switching SearchKind changes which field SearchText reads, so the bound text must be
        // re-read.
        control.Bindings.Update();
    }

    private Task ClearSearchAsync()
    {
        SearchText = "";
        // The setter raises no notification, so the emptied box would otherwise keep showing the
        // old text.
        Bindings.Update();
        return Task.CompletedTask;
    }

    private async Task ShowCreateGroupDialogAsync()
    {
        if (ViewModel == null)
        {
            return;
        }

        var content = new CreateGroupDialog(new CreateGroupViewModel(ViewModel));
        var dialog = new ContentDialog
        {
            Title = "新建群聊",
            Content = content,
            PrimaryButtonText = "创建群聊",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
        };
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            // The deferral holds the dialog open while the async create runs. Setting Cancel when
            // CreateAsync returns false keeps the dialog open with its input. The finally block
            // completes the deferral even if the call throws, so the dialog cannot stay stuck.
            var deferral = args.GetDeferral();
            try
            {
                args.Cancel = !await content.ViewModel.CreateAsync();
            }
            finally
            {
                deferral.Complete();
            }
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async Task ShowAddFriendDialogAsync()
    {
        if (ViewModel == null)
        {
            return;
        }

        var content = new AddFriendDialog(new AddFriendViewModel(ViewModel));
        var dialog = new ContentDialog
        {
            Title = "添加好友",
            Content = content,
            PrimaryButtonText = "发送申请",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot,
        };
        AddFriendDialog.ConfigureDialogSize(dialog);
        dialog.PrimaryButtonClick += async (_, args) =>
        {
            var deferral = args.GetDeferral();
            try
            {
                // Same pattern as the create-group dialog: the dialog closes only when
                // SendSelectedAsync returns true.
                args.Cancel = !await content.ViewModel.SendSelectedAsync();
            }
            finally
            {
                deferral.Complete();
            }
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async Task ShowMyQrCodeDialogAsync()
    {
        // Returns without a dialog when ViewModel is null or CreateMyQrCodeViewModel yields null.
        if (ViewModel?.CreateMyQrCodeViewModel() is not { } viewModel)
        {
            return;
        }

        var content = new QrCodeDialog(viewModel);
        var dialog = new ContentDialog
        {
            Title = "我的二维码",
            Content = content,
            XamlRoot = XamlRoot,
        };
        // This dialog has no buttons, so its content is given dialog.Hide as the only way to close
        // it.
        content.EnableCloseAction(dialog.Hide);
        await ContentDialogQueue.ShowAsync(dialog);
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only the three search fields and CurrentUser affect this control, so other property
        // changes skip the refresh.
        if (e.PropertyName is nameof(ShellViewModel.ConversationSearchText)
            or nameof(ShellViewModel.ContactSearchText)
            or nameof(ShellViewModel.GroupSearchText)
            or nameof(ShellViewModel.CurrentUser))
        {
            Bindings.Update();
            MyQrCodeCommand.RaiseCanExecuteChanged();
        }
    }

    private void ChatListHeaderControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Removing before adding stops a second handler when OnViewModelChanged already
            // subscribed before loading, or when the control loads again.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
    }

    private void ChatListHeaderControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            // Unsubscribing here stops the view model's event from keeping an unloaded control
            // alive. Loaded subscribes again if the control returns.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
