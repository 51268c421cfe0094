/*
 * Shows details for the shell's selected private conversation, keeps its compiled bindings current
 * and passes pin and mute toggles to the view model. On load it subscribes to the view model's
 * PropertyChanged and to the selected conversation's PropertyChanged, and on unload it removes
 * both handlers. When the selection changes, the conversation subscription moves to the newly
 * selected item. Most buttons raise events for the host to handle, while close switches the view
 * model back to the chat section.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using DraviNia.Models;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class PrivateChatDetailControl : UserControl
{
    /// <summary>
    /// The single conversation this control currently listens to; null when nothing is observed.
    /// </summary>
    private ConversationItem? _observedConversation;

    public PrivateChatDetailControl(ShellViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += PrivateChatDetailControl_Loaded;
        Unloaded += PrivateChatDetailControl_Unloaded;
    }

    public ShellViewModel ViewModel { get; }
    public event EventHandler? AvatarRequested;
    public event EventHandler? SearchMessagesRequested;
    public event EventHandler? ClearMessagesRequested;

    private void PrivateChatDetailControl_Loaded(object? sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a repeated Loaded from attaching the handler twice.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ObserveSelectedConversation();
        Bindings.Update();
    }

    private void PrivateChatDetailControl_Unloaded(object? sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        // Passing null detaches from the observed conversation and clears the field.
        ObserveConversation(null);
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a selection change moves the subscription; any other property change still
        // refreshes the bindings below.
        if (e.PropertyName == nameof(ShellViewModel.SelectedConversation))
            ObserveSelectedConversation();
        Bindings.Update();
    }

    private void ObserveSelectedConversation()
    {
        ObserveConversation(ViewModel.SelectedConversation);
    }

    private void ObserveConversation(ConversationItem? conversation)
    {
        // The same reference means the subscription is already in place, so nothing is detached or
        // added again.
        if (ReferenceEquals(_observedConversation, conversation)) return;

        if (_observedConversation is not null) _observedConversation.PropertyChanged -= Conversation_PropertyChanged;
        _observedConversation = conversation;
        if (_observedConversation is not null) _observedConversation.PropertyChanged += Conversation_PropertyChanged;
    }

    private void Conversation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ConversationItem.IsMuted) or nameof(ConversationItem.IsPinned)
            or nameof(ConversationItem.MuteLabel) or nameof(ConversationItem.PinLabel))
        {
            Bindings.Update();
        }
    }

    private async void PinSwitch_Toggled(object sender, RoutedEventArgs e)
    {
        // The inequality check skips the write when the switch already matches the model, e.g.
        // when a binding refresh sets the switch to on while IsPinned is already true.
        if (sender is ToggleSwitch toggle
            && ViewModel.SelectedConversation is { IsGroup: false } conversation
            && conversation.IsPinned != toggle.IsOn)
        {
            await ViewModel.SetConversationPinAsync(conversation, toggle.IsOn);
            // The refresh runs after the await so the switch and labels reflect the state after
            // the call.
            Bindings.Update();
        }
    }

    private async void MuteSwitch_Toggled(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleSwitch toggle
            && ViewModel.SelectedConversation is { IsGroup: false } conversation
            && conversation.IsMuted != toggle.IsOn)
        {
            await ViewModel.SetConversationMuteAsync(conversation, toggle.IsOn);
            Bindings.Update();
        }
    }
    private void AvatarButton_Click(object sender, RoutedEventArgs e) =>
        AvatarRequested?.Invoke(this, EventArgs.Empty);

    private void SearchMessagesButton_Click(object sender, RoutedEventArgs e) =>
        SearchMessagesRequested?.Invoke(this, EventArgs.Empty);

    private void ClearMessagesButton_Click(object sender, RoutedEventArgs e) =>
        ClearMessagesRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Unlike the other buttons, close raises no event and acts on the view model directly.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e) => ViewModel.ActivateChatSection();
}
