using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;
using System.IO;
using DraviNia.Controls;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Windows.UI;
using WinRT.Interop;

namespace DraviNia.Controls;

public sealed partial class ChatPanelControl : UserControl
{
    private readonly Grid ConversationContentGrid = new Grid();
    private readonly Grid MessageAreaGrid = new Grid();
    private readonly Grid NoConversationGrid = new Grid();
    private readonly Grid ComposerGrid = new Grid();
    private readonly Grid ConversationHeaderGrid = new Grid();
    private readonly Grid ConversationTitleGrid = new Grid();
    private readonly MessageSelectionBarControl SelectionBar = new MessageSelectionBarControl();
    private readonly ReplyPreviewControl ReplyPreview = new ReplyPreviewControl();
    private readonly Button CallBannerButton = new Button();
    private readonly Popup EmojiPopup = new Popup();
    private readonly Popup StickerPopup = new Popup();
    private readonly MentionSuggestionPanelControl MentionPanel = new MentionSuggestionPanelControl();
    private readonly TextBox ComposerTextBox = new TextBox();
    private readonly Button SendButton = new Button();
    private readonly StackPanel CallActionsPanel = new StackPanel();
    private readonly Button AudioCallButton = new Button();
    private readonly Button VideoCallButton = new Button();
    private readonly Button MentionButton = new Button();
    private readonly Button AttachImageButton = new Button();
    private readonly Button AttachVideoButton = new Button();
    private readonly Button AttachFileButton = new Button();
    private readonly Border BurnIndicatorBorder = new Border();
    private readonly TextBlock BurnLabelText = new TextBlock();

    private void InitializeChatPanelBindings()
    {
        BindVisibility(ConversationContentGrid, "ViewModel.IsConversationSelected");
        BindVisibility(MessageAreaGrid, "ViewModel.IsConversationSelected");
        // The only visibility binding with a parameter: it follows the same flag as the grids
        // around it, with "Invert" handed to the converter.
        BindVisibility(NoConversationGrid, "ViewModel.IsConversationSelected", "Invert");
        BindVisibility(ComposerGrid, "ViewModel.IsConversationSelected");
        BindVisibility(ConversationHeaderGrid, "ViewModel.IsConversationSelected");
        BindVisibility(ConversationTitleGrid, "ViewModel.IsConversationSelected");

        Bind(SelectionBar, MessageSelectionBarControl.SummaryProperty, "ViewModel.MessageSelectionSummary");
        Bind(SelectionBar, MessageSelectionBarControl.CancelCommandProperty, "ViewModel.CancelMessageSelectionCommand");
        // These two paths have no "ViewModel." prefix, so the delete and forward commands come
        // from the control, not from the view model.
        Bind(SelectionBar, MessageSelectionBarControl.DeleteCommandProperty, "ConfirmDeleteSelectedMessagesCommand");
        Bind(SelectionBar, MessageSelectionBarControl.ForwardCommandProperty, "ForwardSelectedMessagesCommand");
        BindVisibility(SelectionBar, "ViewModel.IsMessageSelectionMode");

        Bind(ReplyPreview, ReplyPreviewControl.TextProperty, "ViewModel.ReplyTargetText");
        Bind(ReplyPreview, ReplyPreviewControl.CancelCommandProperty, "ViewModel.CancelReplyCommand");
        BindVisibility(ReplyPreview, "ViewModel.HasReplyTarget");

        // Bound without a converter, so the view model must expose a Visibility value here; the
        // same holds for CallActionsPanel below.
        Bind(CallBannerButton, UIElement.VisibilityProperty, "ViewModel.CurrentConversationCallBannerVisibility");
        Bind(EmojiPopup, Popup.IsOpenProperty, "ViewModel.IsEmojiPanelOpen");
        Bind(StickerPopup, Popup.IsOpenProperty, "ViewModel.IsStickerPanelOpen");

        Bind(MentionPanel, MentionSuggestionPanelControl.ItemsProperty, "ViewModel.MentionSuggestions");
        // TwoWay, so picking an item in the panel writes the choice back to the view model.
        Bind(MentionPanel, MentionSuggestionPanelControl.SelectedItemProperty, "ViewModel.SelectedMentionSuggestion", BindingMode.TwoWay);
        Bind(MentionPanel, MentionSuggestionPanelControl.MentionCommandProperty, "ViewModel.InsertMentionCommand");
        BindVisibility(MentionPanel, "ViewModel.HasMentionSuggestions");

        // TwoWay, so typing flows back into ComposerText, and changing that property in the view
        // model updates the box.
        Bind(ComposerTextBox, TextBox.TextProperty, "ViewModel.ComposerText", BindingMode.TwoWay);
        Bind(SendButton, ButtonBase.CommandProperty, "ViewModel.SendCommand");

        Bind(CallActionsPanel, UIElement.VisibilityProperty, "ViewModel.CallActionVisibility");
        Bind(AudioCallButton, ButtonBase.CommandProperty, "ViewModel.StartAudioCallCommand");
        Bind(VideoCallButton, ButtonBase.CommandProperty, "ViewModel.StartVideoCallCommand");

        Bind(MentionButton, ButtonBase.CommandProperty, "ViewModel.TriggerMentionCommand");
        BindVisibility(MentionButton, "ViewModel.CanTriggerMention");

        Bind(AttachImageButton, ButtonBase.CommandProperty, "ViewModel.AttachImageCommand");
        Bind(AttachVideoButton, ButtonBase.CommandProperty, "ViewModel.AttachVideoCommand");
        Bind(AttachFileButton, ButtonBase.CommandProperty, "ViewModel.AttachFileCommand");

        BindVisibility(BurnIndicatorBorder, "ViewModel.HasBurnSeconds");
        Bind(BurnLabelText, TextBlock.TextProperty, "ViewModel.CurrentBurnLabel");
    }

    /// <summary>
    /// One-way unless the caller asks for TwoWay, which only the composer text and mention
    /// selection do.
    /// </summary>
    private void Bind(FrameworkElement target, DependencyProperty property, string path, BindingMode mode = BindingMode.OneWay)
    {
        // Source is this control, so every path starts at the control: "ViewModel." paths go
        // through its ViewModel property, and a bare path names a member of the control itself.
        target.SetBinding(property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode
        });
    }

    private void BindVisibility(FrameworkElement target, string path, string parameter = null)
    {
        target.SetBinding(UIElement.VisibilityProperty, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay,
            Converter = LookupConverter("BoolToVisibilityConverter"),
            ConverterParameter = parameter
        });
    }

    private IValueConverter LookupConverter(string key)
    {
        // The control's own resources come before the application's, so a local
        // "BoolToVisibilityConverter" overrides the app-wide one. A resource that is not an
        // IValueConverter fails this cast.
        return (IValueConverter)(Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key]);
    }
}
