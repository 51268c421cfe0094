/*
 * Dialogs, overlays and drag-and-drop handling for the chat panel, all driving the shared
 * ViewModel rather than holding data themselves. Message search, forwarding, clearing and deleting
 * each build a ContentDialog, wire its events back to ViewModel commands and show it through
 * ContentDialogQueue. Dropped files are filtered to real file paths, confirmed with an image or
 * file preview, and then sent by the ViewModel. Locating a message reuses the panel's scroll state
 * (_activeConversationId, _followMessageBottom and the anchor restore) and saves the new position
 * afterwards. Image previews, whether of loaded messages or of files not yet sent, go through
 * MediaPreviewOverlay.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class ChatPanelControl : UserControl
{
	private async Task OpenDetailMessageSearchDialogAsync()
	{
		if (ViewModel.SelectedConversation is null)
		{
			return;
		}

		await Task.Delay(80);
		var searchViewModel = new DetailMessageSearchViewModel(ViewModel);
		var searchControl = new DetailMessageSearchDialog(searchViewModel);
		// Uses the window's size when the control has a XamlRoot, otherwise the control's own
		// size. A zero dimension in either case falls back to ActualWidth or ActualHeight.
		var availableSize = XamlRoot?.Size ?? new Windows.Foundation.Size(ActualWidth, ActualHeight);
		var dialogViewportWidth = availableSize.Width > 0 ? availableSize.Width : ActualWidth;
		var dialogViewportHeight = availableSize.Height > 0 ? availableSize.Height : ActualHeight;
		// Leaves a margin around the dialog and keeps it within a fixed range. For example, a 1200
		// x 800 viewport gives a width of 1104 clamped to 720 and a height of 620, which is
		// already inside 360–640.
		var dialogWidth = Math.Clamp(dialogViewportWidth - 96, 360, 720);
		var dialogHeight = Math.Clamp(dialogViewportHeight - 180, 360, 640);
		searchControl.ConfigureLayout(dialogWidth, dialogHeight);
		var dialog = new ContentDialog
		{
			Content = searchControl,
			Background = (Brush)Application.Current.Resources["SolidBackgroundFillColorBaseBrush"],
			XamlRoot = XamlRoot
		};

		// Removes the dialog's own padding and margin so the search control fills it. Setting the
		// minimum and maximum to the same value pins the dialog width to the control width plus
		// 40.
		dialog.Resources["ContentDialogPadding"] = new Thickness(0);
		dialog.Resources["ContentDialogContentMargin"] = new Thickness(0);
		dialog.Resources["ContentDialogMinWidth"] = dialogWidth + 40;
		dialog.Resources["ContentDialogMaxWidth"] = dialogWidth + 40;

		searchControl.MessageSelected += async (_, message) =>
		{
			// The dialog is hidden before locating so the list scroll happens with the dialog
			// already dismissed.
			dialog.Hide();
			await LocateMessageByIdAsync(message);
		};
		searchControl.CloseRequested += (_, _) => dialog.Hide();
		searchControl.CopyImageRequested += async (_, message) =>
		{
			// Each action only runs when the ViewModel command accepts the message; otherwise the
			// request is silently ignored.
			if (ViewModel.CopyImageCommand.CanExecute(message))
			{
				await ViewModel.CopyImageCommand.ExecuteAsync(message);
			}
		};
		searchControl.SaveAttachmentRequested += async (_, message) =>
		{
			if (ViewModel.SaveAttachmentCommand.CanExecute(message))
			{
				await ViewModel.SaveAttachmentCommand.ExecuteAsync(message);
			}
		};
		searchControl.ShowAttachmentInFolderRequested += async (_, message) =>
		{
			if (ViewModel.ShowAttachmentInFolderCommand.CanExecute(message))
			{
				await ViewModel.ShowAttachmentInFolderCommand.ExecuteAsync(message);
			}
		};

		await ContentDialogQueue.ShowAsync(dialog);
	}

	private async Task LocateMessageByIdAsync(ChatMessage message)
	{
		// Gives up only when both identifiers are missing; either a positive ConvId or a non-blank
		// MessageId is enough to try the lookup.
		if (message.ConvId <= 0 && string.IsNullOrWhiteSpace(message.MessageId))
		{
			ViewModel.ShowUserNotice("无法定位这条聊天记录，消息信息不完整。");
			return;
		}

		ViewModel.ShowUserNotice("正在定位聊天记录...");
		// The ViewModel lookup may return a different instance than the search result, so the
		// exact message is what gets passed to the scroll step. The success notice appears only if
		// that scroll actually lands.
		var exactMessage = await ViewModel.FindMessageForLocateAsync(message);
		if (exactMessage is not null)
		{
			if (await LocateMessageAsync(exactMessage))
			{
				ViewModel.ShowUserNotice("已定位到聊天记录");
			}
			return;
		}

		ViewModel.ShowUserNotice("没有定位到这条聊天记录，较久的历史可能还没有同步或缓存到本机。");
	}

	/// <summary>
	/// Scrolls the list until the message sits a third of the way down the view, using the same
	/// anchor search that restores a saved reading position, and briefly highlights it. False when
	/// the message is not among the loaded messages or the search was cancelled.
	/// </summary>
	private async Task<bool> LocateMessageAsync(ChatMessage message, CancellationToken cancellationToken = default)
	{
		// Captured before any await so a conversation switch during the anchor restore can be
		// detected below.
		var conversationId = _activeConversationId;
		// Matching is by MessageId within the currently filtered list, so a message hidden by the
		// filter counts as not loaded.
		var target = ViewModel.FilteredMessages.FirstOrDefault(item => item.MessageId == message.MessageId);
		if (target is null || conversationId == 0)
		{
			return false;
		}

		// Jumping into history stops following the newest message.
		CancelAutomaticBottomScroll();
		// Bumping the interaction version and moving the stick-to-bottom deadline into the past
		// stops pending bottom-follow logic from pulling the view back down after the jump.
		_messageScrollInteractionVersion++;
		_followMessageBottom = false;
		_stickToBottomUntil = DateTimeOffset.MinValue;
		// The anchor offset is a third of the viewport height. For a 900 px viewport, the target
		// is placed 300 px below the top.
		var state = new ConversationScrollState(
			target.MessageId,
			MessageScrollHost.ViewportHeight / 3,
			MessageScrollHost.VerticalOffset,
			false,
			target.Timestamp);
		try
		{
			await RestoreMessageAnchorAsync(conversationId, state, cancellationToken);
		}
		catch (OperationCanceledException)
		{
			return false;
		}

		// If the user switched conversations while the restore was running, nothing is saved or
		// highlighted for the old one.
		if (_activeConversationId != conversationId)
		{
			return false;
		}

		UpdateNearBottomState();
		UpdateScrollToBottomButton();
		// Saving the state after the jump means returning to this conversation reopens at the
		// located message.
		SaveCurrentConversationScrollState(conversationId);
		target.IsHighlighted = true;
		// The highlight is cleared 1600 ms later on the UI dispatcher, and the method returns
		// without waiting for it.
		DispatcherQueue.TryEnqueue(async () =>
		{
			await Task.Delay(1600);
			target.IsHighlighted = false;
		});
		return true;
	}

	private async Task ShowInlineImagePreviewAsync(string imageUrl)
	{
		if (string.IsNullOrWhiteSpace(imageUrl))
		{
			return;
		}

		// Waits 80 ms before opening the overlay, the same delay used before opening the search
		// dialog.
		await Task.Delay(80);
		MediaPreviewOverlay.ShowImageUrl(imageUrl, true);
	}

	private async Task ConfirmClearMessagesAsync()
	{
		if (ViewModel.SelectedConversation is null)
		{
			return;
		}

		var dialog = new ContentDialog
		{
			Title = "清空聊天记录",
			Content = "只会清空本机缓存中的当前会话消息，不会删除好友、群聊或影响对方。",
			PrimaryButtonText = "清空",
			CloseButtonText = "知道了",
			DefaultButton = ContentDialogButton.Close,
			XamlRoot = XamlRoot
		};

		var result = await ContentDialogQueue.ShowAsync(dialog);

		if (result == ContentDialogResult.Primary)
		{
			await ViewModel.ClearSelectedConversationMessagesAsync();
		}
	}

	private void ChatDropSurface_DragOver(object sender, DragEventArgs e)
	{
		// Only drags that carry storage items are accepted, and always as a copy. Text or other
		// formats show as not droppable.
		e.AcceptedOperation = e.DataView.Contains(StandardDataFormats.StorageItems)
			? DataPackageOperation.Copy
			: DataPackageOperation.None;
		e.Handled = true;
	}

	private async void ChatDropSurface_Drop(object sender, DragEventArgs e)
	{
		if (!e.DataView.Contains(StandardDataFormats.StorageItems))
		{
			return;
		}

		var items = await e.DataView.GetStorageItemsAsync();
		// OfType<StorageFile> drops folders, and items without a file-system path are filtered
		// out, so an all-folder drop ends here with nothing to send.
		var filePaths = items.OfType<StorageFile>()
			.Select(file => file.Path)
			.Where(path => !string.IsNullOrWhiteSpace(path))
			.ToArray();

		if (filePaths.Length == 0)
		{
			return;
		}

		var shouldSend = await ConfirmSendDroppedFilesAsync(filePaths);
		if (!shouldSend)
		{
			return;
		}

		// The same all-images test chooses the confirmation dialog, so an image-only drop is both
		// previewed and sent as images. A mixed drop goes through SendFilesAsync, images included.
		if (filePaths.All(IsImageFilePath))
		{
			await (ViewModel?.SendImageFilesAsync(filePaths) ?? Task.CompletedTask);
			return;
		}

		if (ViewModel is not null)
		{
			await ViewModel.SendFilesAsync(filePaths);
		}
	}

	private async Task<bool> ConfirmSendDroppedFilesAsync(IReadOnlyList<string> filePaths)
	{
		// Every path must be an image to get the image preview; a single non-image switches the
		// whole batch to the file list.
		return filePaths.All(IsImageFilePath)
			? await ConfirmSendDroppedImagesAsync(filePaths)
			: await ConfirmSendDroppedAttachmentsAsync(filePaths);
	}

	private ContentDialog CreateSendConfirmDialog(string title, FrameworkElement preview)
	{
		return new ContentDialog
		{
			Title = title,
			Content = preview,
			PrimaryButtonText = "发送",
			CloseButtonText = "取消",
			DefaultButton = ContentDialogButton.Primary,
			XamlRoot = XamlRoot
		};
	}

	private async Task<bool> ConfirmSendDroppedAttachmentsAsync(IReadOnlyList<string> filePaths)
	{
		var dialog = CreateSendConfirmDialog("发送文件", BuildFileConfirmPreview(filePaths));
		var result = await ContentDialogQueue.ShowAsync(dialog);
		return result == ContentDialogResult.Primary;
	}

	private async Task<bool> ConfirmSendDroppedImagesAsync(IReadOnlyList<string> imagePaths)
	{
		var dialog = CreateSendConfirmDialog("发送图片", BuildImageConfirmPreview(imagePaths));
		var result = await ContentDialogQueue.ShowAsync(dialog);
		return result == ContentDialogResult.Primary;
	}

	private FrameworkElement BuildFileConfirmPreview(IReadOnlyList<string> filePaths)
	{
		// Images are counted here too so a mixed drop can report its breakdown. For example, three
		// files with one image reads as three files: one image and two attachments.
		var imageCount = filePaths.Count(IsImageFilePath);
		var attachmentCount = filePaths.Count - imageCount;

		var panel = new StackPanel
		{
			MinWidth = 360,
			MaxWidth = 560,
			Spacing = 10
		};

		panel.Children.Add(new TextBlock
		{
			Text = attachmentCount > 0
				? $"确定发送 {filePaths.Count} 个文件到当前会话？其中 {imageCount} 张图片、{attachmentCount} 个附件。"
				: $"确定发送 {filePaths.Count} 个文件到当前会话？",
			TextWrapping = TextWrapping.Wrap
		});

		var list = new ListView
		{
			MaxHeight = 320,
			SelectionMode = ListViewSelectionMode.None,
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Stretch,
			ItemsSource = filePaths.Select(path =>
				new DroppedFilePreview(
					Path.GetFileName(path),
					FormatDroppedFileSize(SafeGetFileSize(path)),
					Path.GetExtension(path).TrimStart('.').ToUpperInvariant())).ToList(),
			ItemTemplate = BuildDroppedFileTemplate()
		};
		panel.Children.Add(list);

		return panel;
	}

	private static DataTemplate BuildDroppedFileTemplate()
	{
		// If the markup does not load as a DataTemplate, an empty DataTemplate is used instead, so
		// the list still builds.
		return XamlReader.Load("""
<DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
    <Grid Padding="8" ColumnDefinitions="Auto,*,Auto" ColumnSpacing="10" HorizontalAlignment="Stretch">
        <Border Width="32" Height="32" CornerRadius="6" Background="{ThemeResource AccentFillColorDefaultBrush}">
            <FontIcon Glyph="&#xE8A5;" FontSize="16" Foreground="White" />
        </Border>
        <StackPanel Grid.Column="1" MinWidth="0" VerticalAlignment="Center">
            <TextBlock Text="{Binding Name}" MaxLines="1" TextTrimming="CharacterEllipsis" />
            <TextBlock Text="{Binding Size}" FontSize="12" Foreground="{ThemeResource TextFillColorSecondaryBrush}" />
        </StackPanel>
        <Border
            Grid.Column="2"
            MinWidth="42"
            MaxWidth="72"
            Padding="8,3"
            CornerRadius="10"
            Background="{ThemeResource SubtleFillColorSecondaryBrush}"
            VerticalAlignment="Center">
            <TextBlock
                Text="{Binding Extension}"
                FontSize="11"
                Foreground="{ThemeResource TextFillColorSecondaryBrush}"
                TextTrimming="CharacterEllipsis"
                TextAlignment="Center" />
        </Border>
    </Grid>
</DataTemplate>
""") as DataTemplate ?? new DataTemplate();
	}

	/// <summary>
	/// Uses binary units with one decimal place. For example, 1023 gives "1023 B", 1536 gives "1.5
	/// KB", and 5,242,880 gives "5.0 MB".
	/// </summary>
	private static string FormatDroppedFileSize(long size)
	{
		const double KB = 1024;
		const double MB = KB * 1024;
		const double GB = MB * 1024;

		if (size < KB)
		{
			return $"{size} B";
		}
		if (size < MB)
		{
			return $"{size / KB:F1} KB";
		}
		if (size < GB)
		{
			return $"{size / MB:F1} MB";
		}

		return $"{size / GB:F1} GB";
	}

	private FrameworkElement BuildImageConfirmPreview(IReadOnlyList<string> imagePaths)
	{
		var panel = new StackPanel
		{
			MinWidth = 520,
			MaxWidth = 720,
			Spacing = 10
		};

		panel.Children.Add(new TextBlock
		{
			Text = $"确定发送 {imagePaths.Count} 张图片到当前会话？",
			TextWrapping = TextWrapping.Wrap
		});

		// A single image gets a large preview, decoded 900 px wide and drawn 520 px wide, inside a
		// scroller. Several images get a thumbnail grid instead.
		if (imagePaths.Count == 1)
		{
			var image = new Image
			{
				Source = TryCreateBitmapImage(imagePaths[0], 900),
				Width = 520,
				Stretch = Stretch.Uniform,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top
			};

			var imageBorder = new Border
			{
				Background = Application.Current.Resources["LayerFillColorDefaultBrush"] as Brush,
				CornerRadius = new CornerRadius(8),
				Child = image
			};

			var imageScrollViewer = new ScrollViewer
			{
				MaxWidth = 680,
				MaxHeight = 520,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				HorizontalScrollMode = ScrollMode.Auto,
				VerticalScrollMode = ScrollMode.Auto,
				ZoomMode = ZoomMode.Disabled,
				Content = imageBorder
			};
			// Tapping the preview opens the full overlay. The hand cursor is set while the pointer
			// is over it and reset to the default on exit.
			imageScrollViewer.Tapped += (_, _) =>
			{
				OpenPendingImagePreview(imagePaths, 0);
			};
			imageScrollViewer.PointerEntered += (_, _) =>
			{
				ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
			};
			imageScrollViewer.PointerExited += (_, _) =>
			{
				ProtectedCursor = null;
			};

			panel.Children.Add(imageScrollViewer);
			panel.Children.Add(new TextBlock
			{
				Text = Path.GetFileName(imagePaths[0]),
				Foreground = Application.Current.Resources["TextFillColorSecondaryBrush"] as Brush,
				TextTrimming = TextTrimming.CharacterEllipsis
			});
			return panel;
		}

		var list = new GridView
		{
			MaxHeight = 520,
			SelectionMode = ListViewSelectionMode.None,
			IsItemClickEnabled = true,
			ItemsSource = imagePaths.Select(path => new ImagePreviewItem(path)).ToList(),
			ItemTemplate = BuildImagePreviewTemplate()
		};
		// The overlay opens at the clicked image's position in the original path list.
		list.ItemClick += (_, args) =>
		{
			if (args.ClickedItem is ImagePreviewItem item)
			{
				OpenPendingImagePreview(imagePaths, FindImagePathIndex(imagePaths, item.Path));
			}
		};
		panel.Children.Add(list);

		return panel;
	}

	/// <summary>
	/// Compares paths case-insensitively and returns the first match. An unmatched path falls back
	/// to index 0 rather than -1.
	/// </summary>
	private static int FindImagePathIndex(IReadOnlyList<string> imagePaths, string path)
	{
		for (var i = 0; i < imagePaths.Count; i++)
		{
			if (string.Equals(imagePaths[i], path, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}

		return 0;
	}

	private void OpenPendingImagePreview(IReadOnlyList<string> imagePaths, int startIndex)
	{
		// Builds placeholder image messages so the overlay can page through files that have not
		// been sent yet. Their ids are prefixed with "pending-image:", and the payload carries the
		// path as the url.
		var messages = imagePaths
			.Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
			.Select(path => new ChatMessage
			{
				MessageId = "pending-image:" + path,
				MessageType = "image",
				Content = path,
				PayloadJson = JsonSerializer.Serialize(new { url = path, name = Path.GetFileName(path) })
			})
			.ToList();

		// Paths that are blank or no longer exist are skipped, and if none remain no overlay
		// opens.
		if (messages.Count == 0)
		{
			return;
		}

		// Skipped files shift the positions, so the start index is clamped. For example, with
		// three paths where the second is missing and a start of 2, two messages remain and the
		// index clamps to 1, which is still the third file.
		MediaPreviewOverlay.ShowImages(messages, Math.Clamp(startIndex, 0, messages.Count - 1));
	}

	private static DataTemplate BuildImagePreviewTemplate()
	{
		return (DataTemplate)XamlReader.Load("""
<DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
    <StackPanel Width="112" Spacing="4">
        <Border Width="112" Height="84" CornerRadius="6" Background="{ThemeResource LayerFillColorDefaultBrush}">
            <Image Source="{Binding Uri}" Stretch="Uniform" />
        </Border>
        <TextBlock Text="{Binding Name}" FontSize="11" TextTrimming="CharacterEllipsis" />
    </StackPanel>
</DataTemplate>
""");
	}

	/// <summary>
	/// Any failure, such as a missing file or denied access, yields 0 instead of an exception.
	/// </summary>
	private static long SafeGetFileSize(string path)
	{
		try
		{
			return new FileInfo(path).Length;
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// DecodePixelWidth limits the decoded bitmap width to save memory; it is kept at least 1.
	/// Returns null when the path cannot be turned into a URI.
	/// </summary>
	private static BitmapImage? TryCreateBitmapImage(string path, int decodePixelWidth = 360)
	{
		var uri = TryCreateFileUri(path);
		return uri is null
			? null
			: new BitmapImage(uri)
			{
				DecodePixelWidth = Math.Max(1, decodePixelWidth)
			};
	}

	/// <summary>
	/// A string that already parses as an absolute URI, such as a rooted Windows path, is used as
	/// is. Anything else is resolved to a full path against the current directory, and any
	/// exception yields null.
	/// </summary>
	private static Uri? TryCreateFileUri(string path)
	{
		try
		{
			return Uri.TryCreate(path, UriKind.Absolute, out var uri)
				? uri
				: new Uri(Path.GetFullPath(path));
		}
		catch
		{
			return null;
		}
	}

	private static bool IsImageFilePath(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			return false;
		}

		// Lower-casing makes the check case-insensitive, so ".JPG" matches. Blank paths and
		// extensions outside this list are not images.
		var extension = Path.GetExtension(path).ToLowerInvariant();
		return extension is ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp";
	}

	/// <summary>
	/// A tapped image opens the overlay on all images loaded in this conversation, so the user can
	/// page through them; videos and stickers open on their own.
	/// </summary>
	private void MessageBubble_MediaPreviewRequested(object? sender, ChatMessage message)
	{
		if (message.IsVideo)
		{
			MediaPreviewOverlay.ShowVideo(message);
			return;
		}

		if (message.IsSticker)
		{
			MediaPreviewOverlay.ShowImageUrl(message.AttachmentUrl, true);
			return;
		}

		// IndexOf is -1 when the tapped message is not in the filtered list, and Math.Max turns
		// that into the first image.
		var images = ViewModel.FilteredMessages.Where(item => item.IsImage).ToList();
		MediaPreviewOverlay.ShowImages(images, Math.Max(0, images.IndexOf(message)));
	}

	private void MessageBubble_MediaLayoutChanged(object? sender, ChatMessage message)
	{
		// A bubble that grew after its media loaded keeps the newest message in view only while
		// the list follows the bottom.
		if (_followMessageBottom && message.ConvId == _activeConversationId)
		{
			QueueMediaLayoutBottomCorrection(message.ConvId);
		}
	}

	private async Task ShowForwardMessageDialogAsync(object? parameter)
	{
		if (parameter is not ChatMessage message)
		{
			return;
		}

		var viewModel = new ForwardMessageViewModel(ViewModel, message);
		var picker = new ForwardMessageDialog(viewModel);
		var dialog = new ContentDialog
		{
			Title = "转发消息",
			Content = picker,
			PrimaryButtonText = "转发",
			CloseButtonText = "知道了",
			DefaultButton = ContentDialogButton.Primary,
			IsPrimaryButtonEnabled = viewModel.CanForward,
			XamlRoot = XamlRoot
		};

		// The Forward button is refreshed both when the picker selection changes and when the view
		// model raises CanForward, so it tracks either source.
		picker.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = viewModel.CanForward;
		viewModel.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(ForwardMessageViewModel.CanForward))
			{
				dialog.IsPrimaryButtonEnabled = viewModel.CanForward;
			}
		};

		dialog.PrimaryButtonClick += async (_, args) =>
		{
			// The deferral keeps the dialog open while forwarding runs. A false result sets
			// Cancel, so the dialog stays open after a failed forward.
			var deferral = args.GetDeferral();
			try
			{
				args.Cancel = !await viewModel.ForwardAsync();
			}
			finally
			{
				deferral.Complete();
			}
		};

		await ContentDialogQueue.ShowAsync(dialog);
	}

	private async Task ShowForwardSelectedMessagesDialogAsync()
	{
		// Only selected messages that allow forwarding are included. If none qualify, no dialog is
		// shown.
		var messages = ViewModel.SelectedMessages().Where(message => message.CanForward).ToArray();
		if (messages.Length == 0)
		{
			return;
		}

		var viewModel = new ForwardMessageViewModel(ViewModel, messages);
		var picker = new ForwardMessageDialog(viewModel);
		var dialog = new ContentDialog
		{
			Title = "转发多条消息",
			Content = picker,
			PrimaryButtonText = "转发",
			CloseButtonText = "知道了",
			DefaultButton = ContentDialogButton.Primary,
			IsPrimaryButtonEnabled = viewModel.CanForward,
			XamlRoot = XamlRoot
		};

		picker.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = viewModel.CanForward;
		viewModel.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(ForwardMessageViewModel.CanForward))
			{
				dialog.IsPrimaryButtonEnabled = viewModel.CanForward;
			}
		};

		dialog.PrimaryButtonClick += async (_, args) =>
		{
			var deferral = args.GetDeferral();
			try
			{
				args.Cancel = !await viewModel.ForwardAsync();
				// The selection is cleared only after a successful forward, so a failed attempt
				// keeps it for a retry.
				if (!args.Cancel)
				{
					ViewModel.ClearMessageSelection();
				}
			}
			finally
			{
				deferral.Complete();
			}
		};

		await ContentDialogQueue.ShowAsync(dialog);
	}

	private async Task ConfirmDeleteSelectedMessagesAsync()
	{
		if (!ViewModel.HasSelectedMessages)
		{
			return;
		}

		var dialog = new ContentDialog
		{
			Title = "删除所选消息",
			Content = $"只会删除本机缓存中的 {ViewModel.SelectedMessageCount} 条消息，不影响对方。",
			PrimaryButtonText = "删除",
			CloseButtonText = "知道了",
			DefaultButton = ContentDialogButton.Close,
			XamlRoot = XamlRoot
		};

		var result = await ContentDialogQueue.ShowAsync(dialog);

		if (result == ContentDialogResult.Primary)
		{
			await ViewModel.DeleteSelectedMessagesAsync();
		}
	}
}
