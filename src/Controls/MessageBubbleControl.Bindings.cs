/*
 * Wires the bubble's child elements to data through one-way bindings built in code rather than in
 * markup. Every helper sends its work through SetOneWayBinding, which uses the control itself as
 * the binding source. Plain paths read the control's own presentation properties, such as widths,
 * brushes and visibilities. Dotted paths starting with "Message." read through the control's
 * Message property into the message model. Each helper binds one visual area, such as the call
 * bubble, the voice bubble, the file card, the reply quote or the metadata labels.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using DraviNia.Models;
using DraviNia.Services;

namespace DraviNia.Controls;

public sealed partial class MessageBubbleControl : UserControl
{
    public MessageBubbleControl()
    {
        // The named child elements are created here, so any Bind helper that takes them can only
        // be given real elements after this call has run.
        InitializeComponent();
    }

    /// <summary>
    /// Builds a Binding whose source is this control, so the path resolves against the control's
    /// own properties. The path is a plain string, so the compiler does not check it, and a renamed
    /// property leaves the target at its default value. Setting a binding again on the same target
    /// and property replaces the earlier one. One-way mode carries values only from source to
    /// target, as the source reports changes.
    /// </summary>
    private void SetOneWayBinding(DependencyObject target, DependencyProperty property, string path)
    {
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay
        });
    }

    private void BindLongTextToggle(UIElement toggle, TextBlock toggleText)
    {
        SetOneWayBinding(toggle, UIElement.VisibilityProperty, "LongTextToggleVisibility");
        SetOneWayBinding(toggleText, TextBlock.TextProperty, "LongTextToggleText");
    }

    /// <summary>
    /// The bubble's size, brush and visibility come from the control's own properties, while the
    /// title, subtitle and icon glyph are read straight from the message.
    /// </summary>
    private void BindCallBubble(Border bubble, ContentControl actionTip, TextBlock title, TextBlock subtitle, FontIcon icon)
    {
        SetOneWayBinding(bubble, FrameworkElement.WidthProperty, "CallBubbleWidth");
        SetOneWayBinding(bubble, Border.BackgroundProperty, "CallBubbleBackground");
        SetOneWayBinding(bubble, UIElement.VisibilityProperty, "CallBubbleVisibility");
        SetOneWayBinding(actionTip, ContentControl.ContentProperty, "CallBubbleActionTip");
        SetOneWayBinding(title, TextBlock.TextProperty, "Message.CallTitle");
        SetOneWayBinding(subtitle, TextBlock.TextProperty, "Message.CallSubtitle");
        SetOneWayBinding(icon, FontIcon.GlyphProperty, "Message.CallIconGlyph");
    }

    /// <summary>
    /// The preview and its overlay are bound to the same width and height properties, so the
    /// overlay always matches the preview's size.
    /// </summary>
    private void BindImagePreview(FrameworkElement preview, FrameworkElement previewOverlay, ContentControl toolTip, UIElement uploadFailure)
    {
        SetOneWayBinding(preview, FrameworkElement.WidthProperty, "ImagePreviewWidth");
        SetOneWayBinding(preview, FrameworkElement.HeightProperty, "ImagePreviewHeight");
        SetOneWayBinding(previewOverlay, FrameworkElement.WidthProperty, "ImagePreviewWidth");
        SetOneWayBinding(previewOverlay, FrameworkElement.HeightProperty, "ImagePreviewHeight");
        SetOneWayBinding(toolTip, ContentControl.ContentProperty, "ImagePreviewToolTip");
        SetOneWayBinding(uploadFailure, UIElement.VisibilityProperty, "ImageUploadFailureVisibility");
    }

    private void BindVideo(FrameworkElement video)
    {
        SetOneWayBinding(video, FrameworkElement.WidthProperty, "MediaMaxWidth");
        SetOneWayBinding(video, FrameworkElement.HeightProperty, "VideoHeight");
    }

    /// <summary>
    /// The action button is typed only as DependencyObject because it receives only attached
    /// properties, the tooltip and the automation name.
    /// </summary>
    private void BindVoiceBubble(Border bubble, DependencyObject actionButton, FontIcon actionIcon, TextBlock duration, UIElement wave, TextBlock state)
    {
        SetOneWayBinding(bubble, FrameworkElement.WidthProperty, "VoiceBubbleWidth");
        SetOneWayBinding(bubble, Border.BackgroundProperty, "VoiceBubbleBackground");
        // The same tooltip text is used as the automation name, so screen readers announce what a
        // pointer user sees on hover.
        SetOneWayBinding(actionButton, ToolTipService.ToolTipProperty, "VoiceActionToolTip");
        SetOneWayBinding(actionButton, AutomationProperties.NameProperty, "VoiceActionToolTip");
        SetOneWayBinding(actionIcon, FontIcon.GlyphProperty, "VoiceActionGlyph");
        SetOneWayBinding(actionIcon, IconElement.ForegroundProperty, "AttachmentActionForeground");
        SetOneWayBinding(duration, TextBlock.TextProperty, "Message.VoiceDurationLabel");
        SetOneWayBinding(wave, UIElement.VisibilityProperty, "VoiceWaveVisibility");
        SetOneWayBinding(state, UIElement.VisibilityProperty, "VoiceStateVisibility");
        // The state text takes its visibility, brush and text from three separate control
        // properties.
        SetOneWayBinding(state, TextBlock.ForegroundProperty, "AttachmentStateForeground");
        SetOneWayBinding(state, TextBlock.TextProperty, "VoiceStateText");
    }

    private void BindFileBubble(FrameworkElement bubble, Border card, Border iconBackground, FontIcon actionIcon, RangeBase progress, TextBlock fileName, TextBlock detail, FontIcon fileIcon)
    {
        SetOneWayBinding(bubble, FrameworkElement.WidthProperty, "FileBubbleWidth");
        SetOneWayBinding(bubble, ToolTipService.ToolTipProperty, "AttachmentActionToolTip");
        SetOneWayBinding(bubble, AutomationProperties.NameProperty, "AttachmentActionToolTip");
        // Unlike the bubble's other values, its visibility comes straight from the message rather
        // than from a property computed on the control.
        SetOneWayBinding(bubble, UIElement.VisibilityProperty, "Message.FileAttachmentVisibility");
        SetOneWayBinding(card, Border.BackgroundProperty, "FileCardBackground");
        SetOneWayBinding(iconBackground, Border.BackgroundProperty, "FileIconBackground");
        SetOneWayBinding(actionIcon, IconElement.ForegroundProperty, "FileActionForeground");
        SetOneWayBinding(actionIcon, FontIcon.GlyphProperty, "AttachmentActionGlyph");
        // The progress bar's value and visibility are bound separately, so the bar can hide while
        // its value stays in place.
        SetOneWayBinding(progress, RangeBase.ValueProperty, "AttachmentProgressValue");
        SetOneWayBinding(progress, UIElement.VisibilityProperty, "AttachmentProgressVisibility");
        SetOneWayBinding(fileName, TextBlock.TextProperty, "Message.AttachmentFileName");
        SetOneWayBinding(detail, TextBlock.ForegroundProperty, "FileDetailForeground");
        SetOneWayBinding(detail, TextBlock.TextProperty, "FileDetailText");
        SetOneWayBinding(fileIcon, FontIcon.GlyphProperty, "Message.AttachmentIconGlyph");
    }

    private void BindInlineMeta(UIElement meta)
    {
        SetOneWayBinding(meta, UIElement.VisibilityProperty, "InlineMetaVisibility");
    }

    private void BindMetaLabels(TextBlock time, TextBlock status)
    {
        SetOneWayBinding(time, TextBlock.TextProperty, "Message.TimeLabel");
        SetOneWayBinding(status, TextBlock.TextProperty, "Message.StatusLabel");
        // The status text comes from the message, but whether it shows is decided by the control's
        // MineStatusVisibility property.
        SetOneWayBinding(status, UIElement.VisibilityProperty, "MineStatusVisibility");
    }

    /// <summary>
    /// The progress text is optional. When it is null, only the container's visibility and the
    /// bar's value are bound.
    /// </summary>
    private void BindUploadProgress(UIElement container, RangeBase progress, TextBlock? progressText)
    {
        SetOneWayBinding(container, UIElement.VisibilityProperty, "Message.UploadProgressVisibility");
        SetOneWayBinding(progress, RangeBase.ValueProperty, "Message.UploadProgress");
        if (progressText != null)
        {
            SetOneWayBinding(progressText, TextBlock.TextProperty, "Message.UploadProgressText");
        }
    }

    private void BindAttachmentFileName(TextBlock fileName)
    {
        SetOneWayBinding(fileName, TextBlock.TextProperty, "Message.AttachmentFileName");
    }

    private void BindReplyQuote(Border quote, Border accent, TextBlock senderName, TextBlock summary)
    {
        SetOneWayBinding(quote, Border.BackgroundProperty, "ReplyQuoteBackground");
        // One accent brush colours both the accent bar and the sender name, so the two always
        // match.
        SetOneWayBinding(accent, Border.BackgroundProperty, "ReplyQuoteAccentBrush");
        SetOneWayBinding(senderName, TextBlock.ForegroundProperty, "ReplyQuoteAccentBrush");
        SetOneWayBinding(senderName, TextBlock.TextProperty, "Message.ReplySenderName");
        // The sender name and the summary share one maximum width, which keeps the quote from
        // growing past ReplyMaxWidth.
        SetOneWayBinding(senderName, FrameworkElement.MaxWidthProperty, "ReplyMaxWidth");
        SetOneWayBinding(summary, FrameworkElement.MaxWidthProperty, "ReplyMaxWidth");
        SetOneWayBinding(summary, TextBlock.TextProperty, "Message.ReplySummary");
    }

    private void BindMessageContent(TextBlock content)
    {
        // The body text is bound to the message's DisplayContent rather than to any other content
        // property of the message.
        SetOneWayBinding(content, TextBlock.TextProperty, "Message.DisplayContent");
    }

    private void BindTimeSeparator(TextBlock separator)
    {
        SetOneWayBinding(separator, TextBlock.TextProperty, "Message.TimeSeparatorLabel");
    }
}
