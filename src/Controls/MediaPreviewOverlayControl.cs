/*
 * Shows chat images and videos in a full-window popup. Images can be zoomed, rotated, flipped and
 * panned, and an edit mode draws doodles, boxes and arrows over them; videos get a small player.
 * The public Show methods choose the media, open the popup and start an async load. Version
 * counters let a newer load or a close throw away the result of an older load. Saving an edit
 * hands the cached source file, the current rotation and flips, and a copy of the annotations to
 * EditedImageRenderService on a worker thread. Context-menu and send actions close the popup
 * first, then raise an event for the host.
 */
using System.Runtime.CompilerServices;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.UI.Xaml.Shapes;
using Path = System.IO.Path;

namespace DraviNia.Controls;

public sealed partial class MediaPreviewOverlayControl : UserControl
{
    private readonly FilePickerService _editedImageFilePicker = new();
    /// <summary>
    /// Every stroke of the current edit session, in drawing order. Redraw walks this list, so later
    /// marks paint over earlier ones. Points are stored as fractions 0..1 of the canvas size, not
    /// as pixels.
    /// </summary>
    private readonly List<EditedImageAnnotation> _editAnnotations = [];
    private readonly Windows.UI.Color _editStrokeColor = Microsoft.UI.Colors.Red;
    /// <summary>
    /// The annotation being drawn between pointer press and release. While it is null, pointer
    /// moves and releases on the canvas do nothing.
    /// </summary>
    private EditedImageAnnotation? _activeAnnotation;
    private EditedImageAnnotationKind _imageEditTool = EditedImageAnnotationKind.Doodle;
    /// <summary>
    /// Deadline of the two-click send confirmation. The default value means no first click is
    /// waiting.
    /// </summary>
    private DateTimeOffset _editedImageSendConfirmUntil;
    /// <summary>
    /// Set while a save, copy or send runs, so a second edit action is refused until the first one
    /// finishes.
    /// </summary>
    private bool _isEditedImageActionRunning;
    private const double EditStrokeThickness = 4;

    /// <summary>
    /// Holds only the image messages left after filtering, so indexes refer to this list and not to
    /// the caller's. It is empty while a video shows.
    /// </summary>
    private IReadOnlyList<ChatMessage> _images = [];
    private int _currentImageIndex;
    /// <summary>
    /// Bumped by every image or video load and by every close. An async load that finds a different
    /// value after an await drops its result.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Bumped on every open and close. A deferred release scheduled by a close can then tell that
    /// the popup was opened again in the meantime.
    /// </summary>
    private int _closeVersion;
    private double _imageZoom = 1;
    private double _imageRotation;
    private bool _isImageFlippedHorizontal;
    private bool _isImageFlippedVertical;
    private bool _isImageDragging;
    private bool _isImageEditMode;
    /// <summary>
    /// Set from a context-menu action until the popup is released or reopened. While set, further
    /// menu actions, right-taps and edit actions are refused.
    /// </summary>
    private bool _isContextActionPending;
    /// <summary>
    /// When true, the image context menu keeps only the save entry and the send-edited button is
    /// hidden.
    /// </summary>
    private bool _isSaveOnlyContextMenu;
    private DispatcherTimer? _videoPositionTimer;
    /// <summary>
    /// Set while code writes the slider, so ValueChanged does not treat that write as a user seek.
    /// </summary>
    private bool _isUpdatingVideoPosition;
    /// <summary>
    /// True between press and release on the slider. During that time UpdateVideoPosition leaves
    /// the slider value to the user.
    /// </summary>
    private bool _isDraggingVideoPosition;
    private ChatMessage? _currentMessage;
    private Point _lastImageDragPoint;
    /// <summary>
    /// The XamlRoot whose Changed event is subscribed, kept so the handler can be removed from that
    /// same root later.
    /// </summary>
    private XamlRoot? _observedXamlRoot;

    public MediaPreviewOverlayControl()
    {
        InitializeComponent();
        KeyDown += Root_KeyDown;
        // Passing true for handledEventsToo lets right-taps reach the handler even when a child
        // element has already marked them handled.
        Root.AddHandler(UIElement.RightTappedEvent, new RightTappedEventHandler(Root_RightTapped), true);
        Unloaded += MediaPreviewOverlayControl_Unloaded;
    }

    /// <summary>
    /// This event and the three below are raised only after the popup has started closing, with the
    /// message that was current when the menu item was clicked.
    /// </summary>
    public event EventHandler<ChatMessage>? CopyImageRequested;

    public event EventHandler<ChatMessage>? SaveMediaRequested;

    public event EventHandler<ChatMessage>? ShowInFolderRequested;

    public event EventHandler<ChatMessage>? LocateMessageRequested;

    /// <summary>
    /// Carries the full path of a PNG written under the local app data folder by
    /// SaveEditedImageToTempAsync.
    /// </summary>
    public event EventHandler<string>? SendEditedImageRequested;

    /// <summary>
    /// Window width minus 96, clamped to 320..720. For example, a 1000-wide window gives 904,
    /// capped to 720; a 400-wide window gives 304, raised to 320. It is re-read when
    /// UpdatePopupSize calls Bindings.Update.
    /// </summary>
    public double VideoControlWidth => Math.Min(720, Math.Max(320, (XamlRoot?.Size.Width ?? ActualWidth) - 96));

    /// <summary>
    /// The edit bar and canvas show only when edit mode is on and an image, not a video, is
    /// visible. Previous and next buttons are disabled for that time. Tool highlighting and canvas
    /// size are refreshed too.
    /// </summary>
    private void UpdateEditActionState()
    {
        var isVisible = _isImageEditMode && PreviewImage.Visibility == Visibility.Visible;
        EditActionBar.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        EditAnnotationCanvas.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        EditAnnotationCanvas.IsHitTestVisible = isVisible;
        // The send button follows save-only mode alone, whatever the edit state is.
        SendEditedImageButton.Visibility = _isSaveOnlyContextMenu ? Visibility.Collapsed : Visibility.Visible;
        PreviousButton.IsEnabled = !isVisible;
        NextButton.IsEnabled = !isVisible;
        EditStatusText.Text = isVisible ? "可涂鸦、画框、箭头标记后保存或发送" : "";
        UpdateEditToolButtons();
        UpdateAnnotationCanvasBounds();
    }

    private void DoodleToolButton_Click(object sender, RoutedEventArgs e)
    {
        SetImageEditTool(EditedImageAnnotationKind.Doodle);
    }

    private void RectangleToolButton_Click(object sender, RoutedEventArgs e)
    {
        SetImageEditTool(EditedImageAnnotationKind.Rectangle);
    }

    private void ArrowToolButton_Click(object sender, RoutedEventArgs e)
    {
        SetImageEditTool(EditedImageAnnotationKind.Arrow);
    }

    private void ClearEditMarksButton_Click(object sender, RoutedEventArgs e)
    {
        ClearEditAnnotations();
        EditStatusText.Text = "已清除标记";
    }

    /// <summary>
    /// The destination is picked before the busy guard is taken, so cancelling the picker changes
    /// nothing. An empty or whitespace path means the picker was cancelled.
    /// </summary>
    private async void SaveEditedImageButton_Click(object sender, RoutedEventArgs e)
    {
        var suggestedName = BuildEditedImageFileName();
        var destinationPath = await _editedImageFilePicker.PickSavePngFilePathAsync(suggestedName);
        if (string.IsNullOrWhiteSpace(destinationPath))
        {
            return;
        }

        await RunEditedImageActionAsync("正在保存...", async () =>
        {
            await SaveEditedImageAsync(destinationPath);
            EditStatusText.Text = "已保存";
        });
    }

    /// <summary>
    /// The clipboard bitmap is built from a storage file, so the edited image is first written to a
    /// temp PNG and then opened by path.
    /// </summary>
    private async void CopyEditedImageButton_Click(object sender, RoutedEventArgs e)
    {
        await RunEditedImageActionAsync("正在复制...", async () =>
        {
            var tempPath = await SaveEditedImageToTempAsync();
            var imageFile = await StorageFile.GetFileFromPathAsync(tempPath);

            var dataPackage = new DataPackage();
            dataPackage.SetBitmap(RandomAccessStreamReference.CreateFromFile(imageFile));
            Clipboard.SetContent(dataPackage);
            EditStatusText.Text = "已复制";
        });
    }

    /// <summary>
    /// Sending needs two clicks within three seconds; the first click only arms the confirmation
    /// and shows a prompt.
    /// </summary>
    private async void SendEditedImageButton_Click(object sender, RoutedEventArgs e)
    {
        if (!ConfirmEditedImageSendClick())
        {
            return;
        }

        await RunEditedImageActionAsync("正在生成...", async () =>
        {
            // The file is written before the popup closes, while the current message and edit
            // state still exist. ReleasePreviewResources clears them later.
            var filePath = await SaveEditedImageToTempAsync();
            RequestClosePreview();
            await Task.Delay(60);
            SendEditedImageRequested?.Invoke(this, filePath);
        });
    }

    /// <summary>
    /// Shows the dialog through ContentDialogQueue and returns true only for the primary button;
    /// closing or dismissing counts as no.
    /// </summary>
    private async Task<bool> ConfirmSendEditedImageDialogAsync()
    {
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "发送编辑后的图片？",
            Content = "确认后会把当前标记和旋转翻转效果作为新图片发送。",
            PrimaryButtonText = "发送",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Primary
        };

        var result = await ContentDialogQueue.ShowAsync(dialog);
        return result == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Example: a click at t=0 s sets the deadline to t=3 s and returns false. A click at t=2 s
    /// clears the deadline and returns true. A click at t=4 s instead arms a new three-second
    /// window.
    /// </summary>
    private bool ConfirmEditedImageSendClick()
    {
        var now = DateTimeOffset.Now;
        if (_editedImageSendConfirmUntil > now)
        {
            _editedImageSendConfirmUntil = default;
            return true;
        }

        _editedImageSendConfirmUntil = now.AddSeconds(3);
        EditStatusText.Text = "再次点击发送确认";
        return false;
    }

    /// <summary>
    /// Leaves edit mode and drops every mark, but keeps the current zoom, rotation, flips and pan.
    /// </summary>
    private void CancelEditImageButton_Click(object sender, RoutedEventArgs e)
    {
        _isImageEditMode = false;
        EditImageButton.IsChecked = false;
        ClearEditAnnotations();
        TitleText.Text = "图片预览";
        UpdateEditActionState();
    }

    private void PreviewImage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateAnnotationCanvasBounds();
    }

    /// <summary>
    /// Sizes the canvas to the image's laid-out size, at least 1 px each way, so normalized points
    /// map onto the image. Returns early if either named element is not assigned yet. Redraws
    /// because the pixel positions of all marks depend on the new size.
    /// </summary>
    private void UpdateAnnotationCanvasBounds()
    {
        if (EditAnnotationCanvas is null || PreviewImage is null)
        {
            return;
        }

        var width = Math.Max(1, PreviewImage.ActualWidth);
        var height = Math.Max(1, PreviewImage.ActualHeight);
        EditAnnotationCanvas.Width = width;
        EditAnnotationCanvas.Height = height;
        RedrawEditAnnotations();
    }

    /// <summary>
    /// A stroke starts only inside the canvas bounds. Capturing the pointer keeps moves and the
    /// release coming even when the pointer leaves the canvas.
    /// </summary>
    private void EditAnnotationCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (!_isImageEditMode || PreviewImage.Visibility != Visibility.Visible)
        {
            return;
        }

        UpdateAnnotationCanvasBounds();
        var point = e.GetCurrentPoint(EditAnnotationCanvas).Position;
        if (!IsPointInsideAnnotationCanvas(point))
        {
            return;
        }

        var normalizedPoint = NormalizeAnnotationPoint(point);
        _activeAnnotation = new EditedImageAnnotation
        {
            Kind = _imageEditTool,
            Color = _editStrokeColor,
            Thickness = EditStrokeThickness
        };
        _activeAnnotation.Points.Add(normalizedPoint);
        // Boxes and arrows start with two copies of the press point: the first is the fixed
        // anchor, and the last is replaced on every move.
        if (_imageEditTool != EditedImageAnnotationKind.Doodle)
        {
            _activeAnnotation.Points.Add(normalizedPoint);
        }

        _editAnnotations.Add(_activeAnnotation);
        EditAnnotationCanvas.CapturePointer(e.Pointer);
        RedrawEditAnnotations();
        e.Handled = true;
    }

    private void EditAnnotationCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_activeAnnotation is null)
        {
            return;
        }

        var point = e.GetCurrentPoint(EditAnnotationCanvas).Position;
        var normalizedPoint = NormalizeAnnotationPoint(point);
        // A doodle grows by one point per move. Boxes and arrows keep exactly two points and only
        // move their end point.
        if (_activeAnnotation.Kind == EditedImageAnnotationKind.Doodle)
        {
            _activeAnnotation.Points.Add(normalizedPoint);
        }
        else if (_activeAnnotation.Points.Count > 1)
        {
            _activeAnnotation.Points[^1] = normalizedPoint;
        }

        RedrawEditAnnotations();
        e.Handled = true;
    }

    private void EditAnnotationCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_activeAnnotation is null)
        {
            return;
        }

        // The finished annotation stays in _editAnnotations; only the active reference is cleared,
        // so later moves no longer change it.
        _activeAnnotation = null;
        EditAnnotationCanvas.ReleasePointerCapture(e.Pointer);
        RedrawEditAnnotations();
        e.Handled = true;
    }

    /// <summary>
    /// Bounds are inclusive, with a 1 px floor on each side to match the normalizing divisor.
    /// </summary>
    private bool IsPointInsideAnnotationCanvas(Point point)
    {
        return point.X >= 0 && point.Y >= 0 &&
               point.X <= Math.Max(1, EditAnnotationCanvas.ActualWidth) &&
               point.Y <= Math.Max(1, EditAnnotationCanvas.ActualHeight);
    }

    /// <summary>
    /// Example: (150, 75) on a 300×150 canvas becomes (0.5, 0.5). Moves that leave the canvas are
    /// clamped to its edge, so stored points always stay within 0..1.
    /// </summary>
    private Point NormalizeAnnotationPoint(Point point)
    {
        var width = Math.Max(1, EditAnnotationCanvas.ActualWidth);
        var height = Math.Max(1, EditAnnotationCanvas.ActualHeight);
        return new Point(
            Math.Clamp(point.X / width, 0, 1),
            Math.Clamp(point.Y / height, 0, 1));
    }

    /// <summary>
    /// Inverse of NormalizeAnnotationPoint, using the canvas size at draw time, so marks stretch
    /// with the image when its size changes.
    /// </summary>
    private Point DenormalizeAnnotationPoint(Point point)
    {
        var width = Math.Max(1, EditAnnotationCanvas.ActualWidth);
        var height = Math.Max(1, EditAnnotationCanvas.ActualHeight);
        return new Point(point.X * width, point.Y * height);
    }

    /// <summary>
    /// Rebuilds every shape from scratch on each call. Annotations with fewer than two points are
    /// skipped, so a doodle appears only after the first move.
    /// </summary>
    private void RedrawEditAnnotations()
    {
        if (EditAnnotationCanvas is null)
        {
            return;
        }

        EditAnnotationCanvas.Children.Clear();
        foreach (var annotation in _editAnnotations)
        {
            if (annotation.Points.Count < 2)
            {
                continue;
            }

            switch (annotation.Kind)
            {
                case EditedImageAnnotationKind.Doodle:
                    DrawDoodleAnnotation(annotation);
                    break;
                case EditedImageAnnotationKind.Rectangle:
                    DrawRectangleAnnotation(annotation);
                    break;
                case EditedImageAnnotationKind.Arrow:
                    DrawArrowAnnotation(annotation);
                    break;
            }
        }
    }

    /// <summary>
    /// Each stored point becomes one polyline vertex in canvas pixels, with round joins and caps.
    /// </summary>
    private void DrawDoodleAnnotation(EditedImageAnnotation annotation)
    {
        var polyline = new Polyline
        {
            Stroke = new SolidColorBrush(annotation.Color),
            StrokeThickness = annotation.Thickness,
            StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            IsHitTestVisible = false
        };

        foreach (var point in annotation.Points)
        {
            polyline.Points.Add(DenormalizeAnnotationPoint(point));
        }

        EditAnnotationCanvas.Children.Add(polyline);
    }

    /// <summary>
    /// Uses the first and last points in any corner order. Example: (200,50) to (100,150) gives
    /// left 100, top 50, size 100×100. A box under 1 px in width or height is not drawn.
    /// </summary>
    private void DrawRectangleAnnotation(EditedImageAnnotation annotation)
    {
        var start = DenormalizeAnnotationPoint(annotation.Points[0]);
        var end = DenormalizeAnnotationPoint(annotation.Points[^1]);
        var left = Math.Min(start.X, end.X);
        var top = Math.Min(start.Y, end.Y);
        var width = Math.Abs(start.X - end.X);
        var height = Math.Abs(start.Y - end.Y);
        if (width < 1 || height < 1)
        {
            return;
        }

        var rectangle = new Rectangle
        {
            Width = width,
            Height = height,
            Stroke = new SolidColorBrush(annotation.Color),
            StrokeThickness = annotation.Thickness,
            Fill = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            IsHitTestVisible = false
        };
        Microsoft.UI.Xaml.Controls.Canvas.SetLeft(rectangle, left);
        Microsoft.UI.Xaml.Controls.Canvas.SetTop(rectangle, top);
        EditAnnotationCanvas.Children.Add(rectangle);
    }

    /// <summary>
    /// The head is two segments running back from the tip at ±π/7 from the shaft direction. Their
    /// length is max(16, 5 × thickness), which is 20 for the 4 px stroke. A zero-length arrow has
    /// Atan2(0,0) = 0, so its head points left.
    /// </summary>
    private void DrawArrowAnnotation(EditedImageAnnotation annotation)
    {
        var start = DenormalizeAnnotationPoint(annotation.Points[0]);
        var end = DenormalizeAnnotationPoint(annotation.Points[^1]);
        AddAnnotationLine(start, end, annotation);

        var angle = Math.Atan2(end.Y - start.Y, end.X - start.X);
        var headLength = Math.Max(16, annotation.Thickness * 5);
        var headPoint1 = new Point(
            end.X - headLength * Math.Cos(angle - Math.PI / 7),
            end.Y - headLength * Math.Sin(angle - Math.PI / 7));
        var headPoint2 = new Point(
            end.X - headLength * Math.Cos(angle + Math.PI / 7),
            end.Y - headLength * Math.Sin(angle + Math.PI / 7));
        AddAnnotationLine(end, headPoint1, annotation);
        AddAnnotationLine(end, headPoint2, annotation);
    }

    private void AddAnnotationLine(Point start, Point end, EditedImageAnnotation annotation)
    {
        var line = new Line
        {
            X1 = start.X,
            Y1 = start.Y,
            X2 = end.X,
            Y2 = end.Y,
            Stroke = new SolidColorBrush(annotation.Color),
            StrokeThickness = annotation.Thickness,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            IsHitTestVisible = false
        };
        EditAnnotationCanvas.Children.Add(line);
    }

    /// <summary>
    /// Also ends any stroke in progress by dropping the active annotation. The canvas children are
    /// cleared directly rather than through a redraw.
    /// </summary>
    private void ClearEditAnnotations()
    {
        _activeAnnotation = null;
        _editAnnotations.Clear();
        EditAnnotationCanvas?.Children.Clear();
    }

    /// <summary>
    /// Copies each annotation and its point list, so the worker thread renders from lists that
    /// later UI edits cannot change. Annotations with fewer than two points are left out, matching
    /// what the canvas draws.
    /// </summary>
    private IReadOnlyList<EditedImageAnnotation> SnapshotEditAnnotations()
    {
        return _editAnnotations
            .Where(annotation => annotation.Points.Count >= 2)
            .Select(annotation =>
            {
                var copy = new EditedImageAnnotation
                {
                    Kind = annotation.Kind,
                    Color = annotation.Color,
                    Thickness = annotation.Thickness
                };
                copy.Points.AddRange(annotation.Points);
                return copy;
            })
            .ToList();
    }

    /// <summary>
    /// Runs only when the current message is an image and no context action or other edit action is
    /// pending. Any exception becomes status text, so the async void button handlers do not throw.
    /// The finally block restores the buttons and the busy flag on every path.
    /// </summary>
    private async Task RunEditedImageActionAsync(string loadingText, Func<Task> action)
    {
        var message = _currentMessage;
        if (message is null || !message.IsImage || _isContextActionPending || _isEditedImageActionRunning)
        {
            return;
        }

        _isEditedImageActionRunning = true;
        SetEditButtonsEnabled(false);
        SetLoading(true, loadingText);
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            EditStatusText.Text = "操作失败：" + ex.Message;
        }
        finally
        {
            SetLoading(false);
            SetEditButtonsEnabled(true);
            _isEditedImageActionRunning = false;
        }
    }

    /// <summary>
    /// Example: an attachment named "photo.jpg" gives "photo_edited_" plus 32 hex digits of a new
    /// GUID plus ".png", in LocalApplicationData\DraviNia\edited-images. The directory is created
    /// if it is missing.
    /// </summary>
    private async Task<string> SaveEditedImageToTempAsync()
    {
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DraviNia",
            "edited-images");
        Directory.CreateDirectory(directory);

        var fileName = BuildEditedImageFileName();
        var filePath = Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}.png");
        await SaveEditedImageAsync(filePath);
        return filePath;
    }

    /// <summary>
    /// Rotation, flips and the annotation copy are read on the UI thread before Task.Run, so the
    /// render uses the values as they stood at the click.
    /// </summary>
    private async Task SaveEditedImageAsync(string destinationPath)
    {
        var sourcePath = await ResolveCurrentImageLocalPathAsync();
        var rotation = _imageRotation;
        var flipHorizontal = _isImageFlippedHorizontal;
        var flipVertical = _isImageFlippedVertical;
        var annotations = SnapshotEditAnnotations();
        await Task.Run(async () =>
        {
            await EditedImageRenderService.SaveTransformedAsync(
                sourcePath,
                destinationPath,
                rotation,
                flipHorizontal,
                flipVertical,
                annotations);
        });
    }

    /// <summary>
    /// Rendering needs a local file, so this throws unless the image cache returns a file URI that
    /// exists on disk. The exception message reaches the user through RunEditedImageActionAsync.
    /// </summary>
    private async Task<string> ResolveCurrentImageLocalPathAsync()
    {
        var source = _currentMessage?.AttachmentUrl;
        if (string.IsNullOrWhiteSpace(source))
        {
            throw new InvalidOperationException("图片地址为空。");
        }

        var uri = await MediaImageCacheService.GetCachedImageUriAsync(source);
        if (uri?.IsFile == true && File.Exists(uri.LocalPath))
        {
            return uri.LocalPath;
        }

        throw new InvalidOperationException("图片还没有缓存完成。");
    }

    /// <summary>
    /// Example: the relative value "photo.jpg" is not an absolute URI, so the name is taken from
    /// the string itself: "photo", returned as "photo_edited". An absolute URI uses its LocalPath
    /// instead. A value that the Uri constructor rejects falls back to the raw string. A null,
    /// empty or nameless source gives "edited_image" with no suffix.
    /// </summary>
    private string BuildEditedImageFileName()
    {
        var attachmentUrl = _currentMessage?.AttachmentUrl;
        var originalName = "edited_image";
        if (!string.IsNullOrWhiteSpace(attachmentUrl))
        {
            try
            {
                var uri = new Uri(attachmentUrl, UriKind.RelativeOrAbsolute);
                originalName = Path.GetFileNameWithoutExtension(uri.IsAbsoluteUri ? uri.LocalPath : attachmentUrl);
            }
            catch
            {
                originalName = Path.GetFileNameWithoutExtension(attachmentUrl);
            }
        }

        return string.IsNullOrWhiteSpace(originalName) ? "edited_image" : originalName + "_edited";
    }

    private void SetImageEditTool(EditedImageAnnotationKind tool)
    {
        _imageEditTool = tool;
        UpdateEditToolButtons();
    }

    /// <summary>
    /// Returns early when the named tool buttons are not assigned yet.
    /// </summary>
    private void UpdateEditToolButtons()
    {
        if (DoodleToolButton is null)
        {
            return;
        }

        SetToolButtonState(DoodleToolButton, _imageEditTool == EditedImageAnnotationKind.Doodle);
        SetToolButtonState(RectangleToolButton, _imageEditTool == EditedImageAnnotationKind.Rectangle);
        SetToolButtonState(ArrowToolButton, _imageEditTool == EditedImageAnnotationKind.Arrow);
    }

    /// <summary>
    /// A selected tool gets full opacity and a 1 px red border; the others get 0.72 opacity and no
    /// border.
    /// </summary>
    private static void SetToolButtonState(Button button, bool isSelected)
    {
        button.Opacity = isSelected ? 1 : 0.72;
        button.BorderThickness = isSelected ? new Thickness(1) : new Thickness(0);
        button.BorderBrush = isSelected ? new SolidColorBrush(Microsoft.UI.Colors.Red) : null;
    }

    private void SetEditButtonsEnabled(bool isEnabled)
    {
        DoodleToolButton.IsEnabled = isEnabled;
        RectangleToolButton.IsEnabled = isEnabled;
        ArrowToolButton.IsEnabled = isEnabled;
        ClearEditMarksButton.IsEnabled = isEnabled;
        SaveEditedImageButton.IsEnabled = isEnabled;
        CopyEditedImageButton.IsEnabled = isEnabled;
        SendEditedImageButton.IsEnabled = isEnabled;
        CancelEditImageButton.IsEnabled = isEnabled;
        EditImageButton.IsEnabled = isEnabled;
    }

    /// <summary>
    /// Wraps a bare URL in a standalone message with a fresh preview id, then follows the same
    /// filter-and-load path as ShowImages. A blank URL leaves the popup closed.
    /// </summary>
    public void ShowImageUrl(string? imageUrl, bool saveOnlyContextMenu = false)
    {
        if (string.IsNullOrWhiteSpace(imageUrl))
        {
            return;
        }

        var message = new ChatMessage
        {
            MessageId = $"preview-{Guid.NewGuid():N}",
            MessageType = "image",
            PayloadJson = JsonSerializer.Serialize(new { Url = imageUrl }),
            Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            Status = "received"
        };
        _isSaveOnlyContextMenu = saveOnlyContextMenu;
        ShowImagesCore([message], 0);
    }

    public void ShowImages(IReadOnlyList<ChatMessage> images, int startIndex)
    {
        _isSaveOnlyContextMenu = false;
        ShowImagesCore(images, startIndex);
    }

    private void ShowImagesCore(IReadOnlyList<ChatMessage> images, int startIndex)
    {
        // Example: the input [video, image, image] with startIndex 2 filters down to two images,
        // so the index is clamped to 1. If nothing is left, the popup is not opened.
        _images = images.Where(item => item.IsImage && !string.IsNullOrWhiteSpace(item.AttachmentUrl)).ToList();
        if (_images.Count == 0)
        {
            return;
        }

        _currentImageIndex = Math.Clamp(startIndex, 0, _images.Count - 1);
        _currentMessage = _images[_currentImageIndex];
        // Drops any video source and hides the player from an earlier video preview before the
        // image view shows.
        PreviewVideo.Source = null;
        VideoPreviewHost.Visibility = Visibility.Collapsed;
        ImageToolBar.Visibility = Visibility.Visible;
        PreviewImage.Visibility = Visibility.Visible;
        OpenPreviewPopup();
        // The load is not awaited; the method returns once the popup is open and the load has
        // started.
        _ = LoadCurrentImageAsync();
    }

    /// <summary>
    /// Save-only mode is cleared even when the message is then rejected. Emptying _images makes
    /// MoveImage and the arrow keys do nothing for videos.
    /// </summary>
    public void ShowVideo(ChatMessage message)
    {
        _isSaveOnlyContextMenu = false;
        if (!message.IsVideo || string.IsNullOrWhiteSpace(message.AttachmentUrl))
        {
            return;
        }

        _images = [];
        _currentMessage = message;
        PreviewImage.Source = null;
        ImageToolBar.Visibility = Visibility.Collapsed;
        PreviewImage.Visibility = Visibility.Collapsed;
        VideoPreviewHost.Visibility = Visibility.Visible;
        PreviousButton.Visibility = Visibility.Collapsed;
        NextButton.Visibility = Visibility.Collapsed;
        CounterText.Text = "";
        OpenPreviewPopup();
        _ = LoadVideoAsync(message);
    }

    /// <summary>
    /// The version is taken before any await. ResetImageTransform also leaves edit mode and clears
    /// marks from the previous image. Task.Yield hands control back to the caller before the cache
    /// lookup begins.
    /// </summary>
    private async Task LoadCurrentImageAsync()
    {
        var version = ++_loadVersion;
        var message = _images[_currentImageIndex];
        _currentMessage = message;
        PreviewImage.Source = null;
        ResetImageTransform();
        SetLoading(true, "正在加载图片");
        await Task.Yield();

        var uri = await MediaImageCacheService.GetCachedImageUriAsync(message.AttachmentUrl);
        if (version != _loadVersion)
        {
            return;
        }

        // An image that cannot be had still ends the loading state, so the title, counter and
        // arrows show and the user can move on.
        PreviewImage.Source = uri is null ? null : CreatePreviewBitmap(uri);
        SetLoading(false);
        TitleText.Text = "图片预览";
        CounterText.Text = $"{_currentImageIndex + 1} / {_images.Count}";
        PreviousButton.Visibility = _images.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        NextButton.Visibility = _images.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
    }

    private BitmapImage CreatePreviewBitmap(Uri uri)
    {
        // Example: a 1600-wide window at scale 1.5 gives 1600 × 1.5 × 1.25 = 3000 decode pixels.
        // Without a XamlRoot, 1600 at scale 1 gives 2000. The result is always kept within
        // 900..4096.
        var scale = XamlRoot?.RasterizationScale ?? 1;
        var windowSize = XamlRoot?.Size ?? new Windows.Foundation.Size(1600, 1000);
        var targetWidth = (int)Math.Clamp(windowSize.Width * scale * 1.25, 900, 4096);
        return new BitmapImage
        {
            DecodePixelWidth = targetWidth,
            UriSource = uri
        };
    }

    /// <summary>
    /// Wraps around both ends. Example: index 0, delta -1 and 5 images give (0 - 1 + 5) % 5 = 4.
    /// </summary>
    private void MoveImage(int delta)
    {
        if (_images.Count <= 1)
        {
            return;
        }

        _currentImageIndex = (_currentImageIndex + delta + _images.Count) % _images.Count;
        _currentMessage = _images[_currentImageIndex];
        _ = LoadCurrentImageAsync();
    }

    /// <summary>
    /// Zoom stays within 0.2..8. At 1 or below, the pan offset is reset, because dragging works
    /// only above 1.
    /// </summary>
    private void ZoomImage(double factor)
    {
        if (PreviewImage.Visibility != Visibility.Visible)
        {
            return;
        }

        _imageZoom = Math.Clamp(_imageZoom * factor, 0.2, 8);
        if (_imageZoom <= 1)
        {
            PreviewImageTransform.TranslateX = 0;
            PreviewImageTransform.TranslateY = 0;
        }

        ApplyImageTransform();
    }

    /// <summary>
    /// Example: 270 + 90 gives 0. Meanwhile -90 stays -90, since C# keeps the sign of the
    /// remainder, and it renders the same as 270.
    /// </summary>
    private void RotateImage(double delta)
    {
        _imageRotation = (_imageRotation + delta) % 360;
        ApplyImageTransform();
    }

    /// <summary>
    /// Besides zoom, rotation, flips and pan, this also leaves edit mode, unchecks the edit button
    /// and clears all marks.
    /// </summary>
    private void ResetImageTransform()
    {
        _imageZoom = 1;
        _imageRotation = 0;
        _isImageFlippedHorizontal = false;
        _isImageFlippedVertical = false;
        _isImageDragging = false;
        _isImageEditMode = false;
        EditImageButton.IsChecked = false;
        ClearEditAnnotations();
        UpdateEditActionState();
        PreviewImageTransform.TranslateX = 0;
        PreviewImageTransform.TranslateY = 0;
        ApplyImageTransform();
    }

    /// <summary>
    /// A flip is a negative scale. The canvas transform copies every part of the image transform,
    /// so marks stay on the same image pixels through zoom, rotation, flips and pan.
    /// </summary>
    private void ApplyImageTransform()
    {
        var horizontal = _isImageFlippedHorizontal ? -1 : 1;
        var vertical = _isImageFlippedVertical ? -1 : 1;
        PreviewImageTransform.ScaleX = _imageZoom * horizontal;
        PreviewImageTransform.ScaleY = _imageZoom * vertical;
        PreviewImageTransform.Rotation = _imageRotation;
        EditAnnotationCanvasTransform.ScaleX = PreviewImageTransform.ScaleX;
        EditAnnotationCanvasTransform.ScaleY = PreviewImageTransform.ScaleY;
        EditAnnotationCanvasTransform.Rotation = PreviewImageTransform.Rotation;
        EditAnnotationCanvasTransform.TranslateX = PreviewImageTransform.TranslateX;
        EditAnnotationCanvasTransform.TranslateY = PreviewImageTransform.TranslateY;
        ZoomText.Text = $"{Math.Round(_imageZoom * 100)}%";
    }

    /// <summary>
    /// Hides at once and bumps _loadVersion so in-flight loads drop their results. Video and image
    /// resources are released 120 ms later, unless another close or open has happened by then.
    /// </summary>
    private void RequestClosePreview()
    {
        var closeVersion = ++_closeVersion;
        _loadVersion++;
        PreviewPopup.IsOpen = false;
        Visibility = Visibility.Collapsed;
        SetLoading(false);
        DispatcherQueue.TryEnqueue(async () =>
        {
            await Task.Delay(120);
            if (closeVersion != _closeVersion || PreviewPopup.IsOpen)
            {
                return;
            }

            ReleasePreviewResources();
        });
    }

    /// <summary>
    /// The try around ResetVideoPlayback swallows errors, so the rest of the cleanup always runs.
    /// This also clears the pending flag that blocks menu actions.
    /// </summary>
    private void ReleasePreviewResources()
    {
        try
        {
            ResetVideoPlayback();
        }
        catch
        {
        }
        PreviewVideo.Source = null;
        PreviewImage.Source = null;
        _images = [];
        _currentMessage = null;
        ResetImageTransform();
        _isContextActionPending = false;
        SetLoading(false);
    }

    /// <summary>
    /// Progress is clamped to 0..1, and an empty text falls back to the default loading label.
    /// </summary>
    private void SetLoading(bool isLoading, string text = "", double progress = 0)
    {
        LoadingPanel.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
        ProgressBar.Value = Math.Clamp(progress, 0, 1);
        ProgressText.Text = string.IsNullOrWhiteSpace(text) ? "正在加载" : text;
    }

    /// <summary>
    /// Bumping _closeVersion cancels any release still pending from an earlier close. Focus moves
    /// to Root so its key handler receives Escape and the arrow keys.
    /// </summary>
    private void OpenPreviewPopup()
    {
        _closeVersion++;
        Visibility = Visibility.Visible;
        _isContextActionPending = false;
        ObserveXamlRoot();
        UpdatePopupSize();
        PreviewPopup.IsOpen = true;
        Root.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Subscribes only when the XamlRoot has changed, and first removes the handler from the root
    /// used before, so a root never receives it twice.
    /// </summary>
    private void ObserveXamlRoot()
    {
        if (ReferenceEquals(_observedXamlRoot, XamlRoot))
        {
            return;
        }

        if (_observedXamlRoot is not null)
        {
            _observedXamlRoot.Changed -= XamlRoot_Changed;
        }

        _observedXamlRoot = XamlRoot;
        if (_observedXamlRoot is not null)
        {
            _observedXamlRoot.Changed += XamlRoot_Changed;
        }
    }

    /// <summary>
    /// Root fills the window, and the popup is shifted by minus the control's own window position
    /// so it starts at the window origin. Example: a control at (200, 80) gives offsets (-200,
    /// -80). Bindings.Update refreshes bound values such as VideoControlWidth.
    /// </summary>
    private void UpdatePopupSize()
    {
        if (XamlRoot is null)
        {
            return;
        }

        Root.Width = XamlRoot.Size.Width;
        Root.Height = XamlRoot.Size.Height;
        var origin = GetRootRelativeOrigin();
        PreviewPopup.HorizontalOffset = -origin.X;
        PreviewPopup.VerticalOffset = -origin.Y;
        Bindings.Update();
    }

    /// <summary>
    /// If the transform to the window cannot be computed, this falls back to (0, 0), leaving the
    /// popup unshifted.
    /// </summary>
    private Point GetRootRelativeOrigin()
    {
        try
        {
            return TransformToVisual(null).TransformPoint(new Point(0, 0));
        }
        catch
        {
            return new Point(0, 0);
        }
    }

    /// <summary>
    /// Removes the XamlRoot subscription, so the root's Changed event no longer calls into this
    /// control after unload.
    /// </summary>
    private void MediaPreviewOverlayControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_observedXamlRoot is not null)
        {
            _observedXamlRoot.Changed -= XamlRoot_Changed;
            _observedXamlRoot = null;
        }
    }

    private void XamlRoot_Changed(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        UpdatePopupSize();
    }

    /// <summary>
    /// A video already in the cache opens at once. Otherwise the cache download reports progress
    /// while it runs.
    /// </summary>
    private async Task LoadVideoAsync(ChatMessage message)
    {
        var version = ++_loadVersion;
        ResetVideoPlayback();
        TitleText.Text = "视频预览";
        VideoPreviewHost.Visibility = Visibility.Visible;

        if (MediaVideoCacheService.TryGetCachedVideoUri(message.AttachmentUrl, out var cachedUri))
        {
            OpenVideoSource(version, cachedUri);
            return;
        }

        // Created on the UI thread, so reports arrive there. Reports are ignored after a newer
        // load or a close. The panel hides at 0.999 and above; for example, 0.42 shows 42%.
        var progress = new Progress<double>(value =>
        {
            if (version != _loadVersion || !PreviewPopup.IsOpen)
            {
                return;
            }

            SetLoading(value < 0.999, $"正在缓存视频 {Math.Round(value * 100)}%", value);
        });
        SetLoading(true, "正在缓存视频 0%");
        var uri = await MediaVideoCacheService.GetCachedVideoUriAsync(message.AttachmentUrl, progress);
        if (version != _loadVersion)
        {
            return;
        }

        // Without a URI, only the loading panel is hidden and the player stays empty.
        if (uri is null)
        {
            SetLoading(false);
            return;
        }

        OpenVideoSource(version, uri);
    }

    /// <summary>
    /// Handlers are removed before they are added, so reopening a video never stacks duplicates.
    /// Playback starts right away, and the position timer begins polling.
    /// </summary>
    private void OpenVideoSource(int version, Uri uri)
    {
        if (version != _loadVersion || !PreviewPopup.IsOpen)
        {
            return;
        }

        SetLoading(false);
        PreviewVideo.Source = Windows.Media.Core.MediaSource.CreateFromUri(uri);
        var player = PreviewVideo.MediaPlayer;
        player.MediaOpened -= PreviewVideo_MediaOpened;
        player.MediaOpened += PreviewVideo_MediaOpened;
        player.MediaEnded -= PreviewVideo_MediaEnded;
        player.MediaEnded += PreviewVideo_MediaEnded;
        player.PlaybackSession.PlaybackStateChanged -= PreviewVideo_PlaybackStateChanged;
        player.PlaybackSession.PlaybackStateChanged += PreviewVideo_PlaybackStateChanged;
        player.Play();
        StartVideoPositionTimer();
        UpdateVideoPlaybackState();
    }

    private void VideoPlayPauseButton_Click(object sender, RoutedEventArgs e)
    {
        // Any state other than Playing, including Paused and ended, is treated as "play".
        var player = PreviewVideo.MediaPlayer;
        if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
        {
            player.Pause();
        }
        else
        {
            player.Play();
        }

        UpdateVideoPlaybackState();
    }

    private void VideoBackButton_Click(object sender, RoutedEventArgs e)
    {
        SeekVideoBy(TimeSpan.FromSeconds(-10));
    }

    private void VideoForwardButton_Click(object sender, RoutedEventArgs e)
    {
        SeekVideoBy(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// While this flag is set, the position timer leaves the slider under the user's control.
    /// </summary>
    private void VideoPositionSlider_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        _isDraggingVideoPosition = true;
    }

    /// <summary>
    /// Seeks once more on release, so the final thumb position always takes effect.
    /// </summary>
    private void VideoPositionSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        _isDraggingVideoPosition = false;
        SeekVideoToSliderValue();
    }

    /// <summary>
    /// Seeks live only during a user drag. Writes made by UpdateVideoPosition are filtered out by
    /// _isUpdatingVideoPosition.
    /// </summary>
    private void VideoPositionSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isUpdatingVideoPosition || !_isDraggingVideoPosition)
        {
            return;
        }

        SeekVideoToSliderValue();
    }

    /// <summary>
    /// MediaPlayer raises this event off the UI thread, so slider and text updates are posted
    /// through DispatcherQueue. The two handlers below do the same.
    /// </summary>
    private void PreviewVideo_MediaOpened(MediaPlayer sender, object args)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            UpdateVideoSeekState();
            UpdateVideoPosition();
        });
    }

    private void PreviewVideo_MediaEnded(MediaPlayer sender, object args)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            VideoPlayPauseIcon.Glyph = "\uE768";
            UpdateVideoPosition();
        });
    }

    private void PreviewVideo_PlaybackStateChanged(MediaPlaybackSession sender, object args)
    {
        DispatcherQueue.TryEnqueue(UpdateVideoPlaybackState);
    }

    /// <summary>
    /// Example: at 5 s, going back 10 s gives -5 s, clamped to 0. With a known duration, the upper
    /// end is clamped to it too. With an unknown duration, only the lower end is clamped.
    /// </summary>
    private void SeekVideoBy(TimeSpan delta)
    {
        var session = PreviewVideo.MediaPlayer.PlaybackSession;
        if (!session.CanSeek)
        {
            return;
        }

        var maxPosition = session.NaturalDuration;
        var nextPosition = session.Position + delta;
        if (maxPosition > TimeSpan.Zero)
        {
            nextPosition = nextPosition < TimeSpan.Zero ? TimeSpan.Zero : nextPosition > maxPosition ? maxPosition : nextPosition;
        }
        else if (nextPosition < TimeSpan.Zero)
        {
            nextPosition = TimeSpan.Zero;
        }

        session.Position = nextPosition;
        UpdateVideoPosition();
    }

    /// <summary>
    /// Slider values are milliseconds. Nothing happens while the duration is unknown or the media
    /// cannot seek.
    /// </summary>
    private void SeekVideoToSliderValue()
    {
        var session = PreviewVideo.MediaPlayer.PlaybackSession;
        if (!session.CanSeek || session.NaturalDuration <= TimeSpan.Zero)
        {
            return;
        }

        session.Position = TimeSpan.FromMilliseconds(VideoPositionSlider.Value);
        UpdateVideoPosition();
    }

    /// <summary>
    /// The timer is created once and reused for later videos. Every 250 ms it refreshes the slider
    /// and time text.
    /// </summary>
    private void StartVideoPositionTimer()
    {
        if (_videoPositionTimer is null)
        {
            _videoPositionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _videoPositionTimer.Tick += (_, _) => UpdateVideoPosition();
        }

        _videoPositionTimer.Start();
    }

    private void UpdateVideoPlaybackState()
    {
        VideoPlayPauseIcon.Glyph = PreviewVideo.MediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing ? "\uE769" : "\uE768";
    }

    /// <summary>
    /// The slider and the skip buttons are enabled only for seekable media with a known duration;
    /// otherwise the slider maximum is 1.
    /// </summary>
    private void UpdateVideoSeekState()
    {
        var session = PreviewVideo.MediaPlayer.PlaybackSession;
        var isEnabled = session.CanSeek && session.NaturalDuration > TimeSpan.Zero;
        VideoPositionSlider.IsEnabled = isEnabled;
        VideoBackButton.IsEnabled = isEnabled;
        VideoForwardButton.IsEnabled = isEnabled;
        VideoPositionSlider.Maximum = isEnabled ? session.NaturalDuration.TotalMilliseconds : 1;
    }

    /// <summary>
    /// The slider value is always kept within 0..duration, and negative positions show as 0.
    /// </summary>
    private void UpdateVideoPosition()
    {
        var session = PreviewVideo.MediaPlayer.PlaybackSession;
        var duration = session.NaturalDuration > TimeSpan.Zero ? session.NaturalDuration : TimeSpan.Zero;
        var position = session.Position < TimeSpan.Zero ? TimeSpan.Zero : session.Position;
        _isUpdatingVideoPosition = true;
        try
        {
            if (!_isDraggingVideoPosition)
            {
                VideoPositionSlider.Maximum = duration > TimeSpan.Zero ? duration.TotalMilliseconds : 1;
                VideoPositionSlider.Value = duration > TimeSpan.Zero ? Math.Clamp(position.TotalMilliseconds, 0, duration.TotalMilliseconds) : 0;
            }

            VideoTimeText.Text = FormatVideoTime(position) + " / " + FormatVideoTime(duration);
            UpdateVideoSeekState();
        }
        finally
        {
            _isUpdatingVideoPosition = false;
        }
    }

    /// <summary>
    /// Handlers are detached before pausing, so the pause raises no more UI updates. The null
    /// checks cover named elements that may not be assigned yet. Passing false for clearSource
    /// keeps the current video source.
    /// </summary>
    private void ResetVideoPlayback(bool clearSource = true)
    {
        _videoPositionTimer?.Stop();
        var player = PreviewVideo?.MediaPlayer;
        if (player is not null)
        {
            player.MediaOpened -= PreviewVideo_MediaOpened;
            player.MediaEnded -= PreviewVideo_MediaEnded;
            player.PlaybackSession.PlaybackStateChanged -= PreviewVideo_PlaybackStateChanged;
            try
            {
                player.Pause();
                player.PlaybackSession.Position = TimeSpan.Zero;
            }
            catch
            {
            }
        }

        if (clearSource && PreviewVideo is not null)
        {
            PreviewVideo.Source = null;
        }

        if (VideoPlayPauseIcon is not null)
        {
            VideoPlayPauseIcon.Glyph = "\uE768";
        }

        if (VideoTimeText is not null)
        {
            VideoTimeText.Text = "00:00 / 00:00";
        }

        if (VideoPositionSlider is not null)
        {
            VideoPositionSlider.Value = 0;
            VideoPositionSlider.Maximum = 1;
            VideoPositionSlider.IsEnabled = false;
        }
    }

    /// <summary>
    /// Example: 1 h 2 min 3 s gives "01:02:03" and 75 s gives "01:15". The hour field uses
    /// TotalHours, so 25 h shows as 25.
    /// </summary>
    private static string FormatVideoTime(TimeSpan time)
    {
        if (time.TotalHours >= 1)
        {
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }

        return $"{time.Minutes:00}:{time.Seconds:00}";
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e) => MoveImage(-1);

    private void NextButton_Click(object sender, RoutedEventArgs e) => MoveImage(1);

    private void CloseButton_Click(object sender, RoutedEventArgs e) => RequestClosePreview();

    /// <summary>
    /// The zoom-out step is not the inverse of the zoom-in step: 1 × 1.18 × 0.85 ≈ 1.003.
    /// </summary>
    private void ZoomOutButton_Click(object sender, RoutedEventArgs e) => ZoomImage(0.85);

    private void ZoomInButton_Click(object sender, RoutedEventArgs e) => ZoomImage(1.18);

    private void RotateLeftButton_Click(object sender, RoutedEventArgs e) => RotateImage(-90);

    private void RotateRightButton_Click(object sender, RoutedEventArgs e) => RotateImage(90);

    private void ResetImageButton_Click(object sender, RoutedEventArgs e)
    {
        ResetImageTransform();
        TitleText.Text = "图片预览";
    }

    private void FlipHorizontalButton_Click(object sender, RoutedEventArgs e)
    {
        _isImageFlippedHorizontal = !_isImageFlippedHorizontal;
        ApplyImageTransform();
    }

    private void FlipVerticalButton_Click(object sender, RoutedEventArgs e)
    {
        _isImageFlippedVertical = !_isImageFlippedVertical;
        ApplyImageTransform();
    }

    private void EditImageButton_Click(object sender, RoutedEventArgs e)
    {
        // The button's checked state decides the mode, and the title follows it.
        _isImageEditMode = EditImageButton.IsChecked == true;
        TitleText.Text = _isImageEditMode ? "编辑图片" : "图片预览";
        UpdateEditActionState();
    }

    private void PreviewImage_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        // Any delta that is not positive, including 0, zooms out by the 0.9 step.
        var delta = e.GetCurrentPoint(Root).Properties.MouseWheelDelta;
        ZoomImage(delta > 0 ? 1.12 : 0.9);
        e.Handled = true;
    }

    /// <summary>
    /// Panning is possible only when zoomed above 100%. Capturing the pointer keeps the drag alive
    /// outside the image.
    /// </summary>
    private void PreviewImage_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (_imageZoom <= 1)
        {
            return;
        }

        _isImageDragging = true;
        _lastImageDragPoint = e.GetCurrentPoint(Root).Position;
        PreviewImage.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void PreviewImage_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_isImageDragging)
        {
            return;
        }

        // Offsets are measured in Root coordinates and added to the pan; the canvas copies the
        // result so marks move with the image.
        var point = e.GetCurrentPoint(Root).Position;
        PreviewImageTransform.TranslateX += point.X - _lastImageDragPoint.X;
        PreviewImageTransform.TranslateY += point.Y - _lastImageDragPoint.Y;
        EditAnnotationCanvasTransform.TranslateX = PreviewImageTransform.TranslateX;
        EditAnnotationCanvasTransform.TranslateY = PreviewImageTransform.TranslateY;
        _lastImageDragPoint = point;
        e.Handled = true;
    }

    private void PreviewImage_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_isImageDragging)
        {
            return;
        }

        _isImageDragging = false;
        PreviewImage.ReleasePointerCapture(e.Pointer);
        e.Handled = true;
    }

    /// <summary>
    /// Copy appears only for images. In save-only mode, images also lose the copy, locate and
    /// show-in-folder entries. Labels switch between the video and image wording.
    /// </summary>
    private void Root_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        if (_currentMessage is null || _isContextActionPending)
        {
            return;
        }

        CopyImageMenuItem.Visibility = _currentMessage.IsImage ? Visibility.Visible : Visibility.Collapsed;
        SaveMediaMenuItem.Text = _currentMessage.IsVideo ? "保存视频" : "保存图片";
        ShowInFolderMenuItem.Text = _currentMessage.IsVideo ? "在文件夹中显示视频" : "在文件夹中显示图片";
        var saveImageOnly = _isSaveOnlyContextMenu && _currentMessage.IsImage;
        CopyImageMenuItem.Visibility = saveImageOnly ? Visibility.Collapsed : CopyImageMenuItem.Visibility;
        LocateMessageMenuItem.Visibility = saveImageOnly ? Visibility.Collapsed : Visibility.Visible;
        ShowInFolderMenuItem.Visibility = saveImageOnly ? Visibility.Collapsed : Visibility.Visible;
        PreviewContextMenu.ShowAt(Root, e.GetPosition(Root));
        e.Handled = true;
    }

    private void CopyImageMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var message = _currentMessage;
        if (message?.IsImage == true)
        {
            ClosePreviewThenRaise(CopyImageRequested, message);
        }
    }

    private void SaveMediaMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var message = _currentMessage;
        if (message?.HasAttachment == true)
        {
            ClosePreviewThenRaise(SaveMediaRequested, message);
        }
    }

    private void ShowInFolderMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var message = _currentMessage;
        if (message?.HasAttachment == true)
        {
            ClosePreviewThenRaise(ShowInFolderRequested, message);
        }
    }

    private void LocateMessageMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var message = _currentMessage;
        if (message is null)
        {
            return;
        }

        ClosePreviewThenRaise(LocateMessageRequested, message);
    }

    /// <summary>
    /// Later actions are blocked once one is pending. The handler waits 120 ms, closes the popup,
    /// waits 40 ms more, then raises the event with the message it captured.
    /// </summary>
    private void ClosePreviewThenRaise(EventHandler<ChatMessage>? handler, ChatMessage message)
    {
        if (_isContextActionPending)
        {
            return;
        }

        _isContextActionPending = true;
        DispatcherQueue.TryEnqueue(async () =>
        {
            await Task.Delay(120);
            RequestClosePreview();
            await Task.Delay(40);
            handler?.Invoke(this, message);
        });
    }

    /// <summary>
    /// The arrow keys work only while an image is showing, and Escape closes the popup for either
    /// media type.
    /// </summary>
    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Escape)
        {
            RequestClosePreview();
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.Left && PreviewImage.Visibility == Visibility.Visible)
        {
            MoveImage(-1);
            e.Handled = true;
        }
        else if (e.Key == VirtualKey.Right && PreviewImage.Visibility == Visibility.Visible)
        {
            MoveImage(1);
            e.Handled = true;
        }
    }
}
