/*
 * Shows a list of group member suggestions and exposes the items, the selected member and a
 * mention command as bindable dependency properties. Clicking a member selects it and then runs
 * the command with that member if the command allows it. Any change of the selected item to a
 * member, from a click or from a binding, scrolls that member into view through the dispatcher
 * queue.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using DraviNia.Models;

namespace DraviNia.Controls;

public sealed partial class MentionSuggestionPanelControl : UserControl
{
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(
            nameof(Items),
            typeof(IEnumerable),
            typeof(MentionSuggestionPanelControl),
            new PropertyMetadata(null));

    /// <summary>
    /// The change callback fires for selections set from code or bindings as well as clicks.
    /// Setting it to null does not scroll.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register(
            nameof(SelectedItem),
            typeof(GroupMemberItem),
            typeof(MentionSuggestionPanelControl),
            new PropertyMetadata(null, OnSelectedItemChanged));

    public static readonly DependencyProperty MentionCommandProperty =
        DependencyProperty.Register(
            nameof(MentionCommand),
            typeof(ICommand),
            typeof(MentionSuggestionPanelControl),
            new PropertyMetadata(null));

    public MentionSuggestionPanelControl()
    {
        InitializeComponent();
    }

    public IEnumerable? Items
    {
        get => (IEnumerable?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public GroupMemberItem? SelectedItem
    {
        get => (GroupMemberItem?)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public ICommand? MentionCommand
    {
        get => (ICommand?)GetValue(MentionCommandProperty);
        set => SetValue(MentionCommandProperty, value);
    }

    private void MentionList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // A click on an item of another type is ignored, so selection and command stay untouched.
        if (e.ClickedItem is not GroupMemberItem member)
        {
            return;
        }

        // Selection is set before the command runs, so the list has already scrolled and
        // SelectedItem matches the member passed to the command.
        SelectedItem = member;
        // A null command fails the comparison with true and is skipped.
        if (MentionCommand?.CanExecute(member) == true)
        {
            MentionCommand.Execute(member);
        }
    }

    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MentionSuggestionPanelControl control &&
            e.NewValue is GroupMemberItem member)
        {
            control.ScrollSelectedItemIntoView(member);
        }
    }

    private void ScrollSelectedItemIntoView(GroupMemberItem member)
    {
        // The scroll is queued on the control's dispatcher rather than run inside the change
        // callback. The result of TryEnqueue is discarded, so a failed enqueue means no scroll.
        DispatcherQueue.TryEnqueue(() => MentionList.ScrollIntoView(member));
    }
}
