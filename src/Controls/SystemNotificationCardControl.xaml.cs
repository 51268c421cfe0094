/*
 * Shows one SystemNotificationItem that is set through a dependency property. Each change of that
 * property refreshes the bindings, re-queries the open-link command and rebuilds the rich text and
 * image list from the item. Both commands act on whatever item is current. One opens the item's
 * first link through the launcher service, and the other asks the shell view model to remove the
 * item. The shell is found by walking up the visual tree to the enclosing notifications panel, so
 * clearing does nothing outside such a panel, and a failed open then shows no notice.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

/// <summary>
/// One system notice: title, time, text with its links clickable, images, and buttons to open the
/// first link or delete the notice from the list it sits in.
/// </summary>
public sealed partial class SystemNotificationCardControl : UserControl
{
    /// <summary>
    /// OnNotificationChanged runs on every change of value, including a change to null, so the card
    /// is rebuilt from whatever item it now holds.
    /// </summary>
    public static readonly DependencyProperty NotificationProperty = DependencyProperty.Register(
        nameof(Notification), typeof(SystemNotificationItem), typeof(SystemNotificationCardControl),
        new PropertyMetadata(null, OnNotificationChanged));

    private readonly ExternalLauncherService _launcher = new();

    public SystemNotificationCardControl()
    {
        // Assigned before InitializeComponent, because the OneTime x:Bind reads them only once.
        OpenLinkCommand = new AsyncRelayCommand(OpenLinkAsync, () => Notification?.HasLink == true);
        ClearNotificationCommand = new AsyncRelayCommand(ClearNotificationAsync);
        InitializeComponent();
    }

    public SystemNotificationItem? Notification
    {
        get => (SystemNotificationItem?)GetValue(NotificationProperty);
        set => SetValue(NotificationProperty, value);
    }

    public AsyncRelayCommand OpenLinkCommand { get; }

    public AsyncRelayCommand ClearNotificationCommand { get; }

    private static void OnNotificationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var card = (SystemNotificationCardControl)d;
        // The OneTime x:Bind values that show the notification are read again only when
        // Bindings.Update is called.
        card.Bindings.Update();
        // The command's can-execute test reads Notification.HasLink, so it has to be re-queried
        // whenever the item changes.
        card.OpenLinkCommand.RaiseCanExecuteChanged();
        card.RenderContent();
    }

    /// <summary>Text segments become runs and hyperlinks; each image URL becomes an image.</summary>
    private void RenderContent()
    {
        // Both containers are emptied first, so a null or replaced notification leaves nothing of
        // the previous one behind.
        ContentTextBlock.Blocks.Clear();
        ImagesPanel.Children.Clear();
        if (Notification is not { } notification)
        {
            return;
        }

        var paragraph = new Paragraph();
        foreach (var segment in notification.ContentSegments)
        {
            if (segment.IsLink)
            {
                // A link segment becomes a Hyperlink that opens its address when clicked, and its
                // visible text goes in an inner Run.
                var link = new Hyperlink { NavigateUri = new Uri(segment.Link!) };
                link.Inlines.Add(new Run { Text = segment.Text });
                paragraph.Inlines.Add(link);
            }
            else
            {
                paragraph.Inlines.Add(new Run { Text = segment.Text });
            }
        }
        ContentTextBlock.Blocks.Add(paragraph);

        foreach (var url in notification.Images)
        {
            // Images are capped at 240 pixels high and scaled uniformly, so wide images keep their
            // aspect ratio.
            ImagesPanel.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri(url)),
                MaxHeight = 240,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left
            });
        }
    }

    private async Task OpenLinkAsync()
    {
        // With no item or no first link there is nothing to open.
        if (Notification?.FirstLink is not { } link)
        {
            return;
        }

        try
        {
            await _launcher.OpenUriAsync(link);
        }
        catch (Exception ex)
        {
            // The error shows as a notice only when a shell is found.
            FindShell()?.ShowUserNotice("打开链接失败：" + ex.Message);
        }
    }

    private async Task ClearNotificationAsync()
    {
        // Removal needs both the item and the owning shell; without either, nothing happens.
        if (Notification is { } notification && FindShell() is { } shell)
        {
            await shell.RemoveSystemNotificationAsync(notification);
        }
    }

    /// <summary>The shell of the notifications panel that holds this card.</summary>
    private ShellViewModel? FindShell()
    {
        DependencyObject? parent = this;
        // The walk stops at the panel or at the tree's root, where GetParent returns null.
        while (parent is not null and not SystemNotificationsPanelControl)
        {
            parent = VisualTreeHelper.GetParent(parent);
        }
        // This is null when no panel encloses the card or the panel has no view model yet.
        return (parent as SystemNotificationsPanelControl)?.ViewModel;
    }
}
