/*
 * Sorts a bound list of emoji strings into labelled groups and shows the items of one selected
 * group. Setting Items rebuilds Groups and selects the first group. Clicking a group calls
 * SelectGroup, which flags that group and refills SelectedItems. Clicking an emoji passes it to
 * EmojiCommand if the command accepts it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace DraviNia.Controls;

public sealed partial class EmojiPanelControl : UserControl, IComponentConnector
{
    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
        nameof(Items),
        typeof(IEnumerable),
        typeof(EmojiPanelControl),
        new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty EmojiCommandProperty = DependencyProperty.Register(
        nameof(EmojiCommand),
        typeof(ICommand),
        typeof(EmojiPanelControl),
        new PropertyMetadata(null));

    public ObservableCollection<EmojiGroup> Groups { get; } = [];
    public ObservableCollection<string> SelectedItems { get; } = [];

    public EmojiPanelControl()
    {
        InitializeComponent();
    }

    public IEnumerable? Items
    {
        get => (IEnumerable?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public ICommand? EmojiCommand
    {
        get => (ICommand?)GetValue(EmojiCommandProperty);
        set => SetValue(EmojiCommandProperty, value);
    }

    private void EmojiGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Nothing happens when the clicked item is not a string, or when the command is null or
        // refuses it.
        if (e.ClickedItem is string emoji && EmojiCommand?.CanExecute(emoji) == true)
        {
            EmojiCommand.Execute(emoji);
        }
    }

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((EmojiPanelControl)d).BuildGroups();
    }

    private void BuildGroups()
    {
        // Non-string entries are dropped, and a null Items becomes an empty list, which leaves no
        // groups and nothing selected.
        var items = Items?.OfType<string>().ToList() ?? [];
        Groups.Clear();
        SelectedItems.Clear();
        // The first 24 entries are taken before blanks and duplicates are removed, so this group
        // can hold fewer than 24.
        AddGroup("常用", items.Take(24));
        AddGroup("表情", items.Where(IsFaceEmoji));
        AddGroup("手势", items.Where(IsGestureEmoji));
        AddGroup("符号", items.Where(IsSymbolEmoji));
        // This is reached only when the first 24 entries are all blank and no later entry fits a
        // category; the fallback then holds every remaining non-blank entry.
        if (Groups.Count == 0)
        {
            AddGroup("表情", items);
        }

        SelectGroup(Groups.FirstOrDefault());
    }

    private static bool IsFaceEmoji(string item)
    {
        // An item matches when any one of its runes is in the list, so a multi-rune sequence that
        // contains a listed face also counts.
        return item.EnumerateRunes().Any(rune => "😀😃😄😁😆😅😂🤣😊😇🙂🙃😉😌😍🥰😘😗😙😚😋😛😝😜🤪🤨🧐🤓😎🥳😏😒😞😔😟😕🙁☹😣😖😫😩🥺😢😭😤😠😡".Contains(rune.ToString()));
    }

    private static bool IsGestureEmoji(string item)
    {
        return item is "👍" or "👎" or "👏" or "🙌" or "🙏" or "💪" or "👌" or "✌️";
    }

    private static bool IsSymbolEmoji(string item)
    {
        return item is "❤️" or "💔" or "🔥" or "🎉" or "💰" or "🌹" or "✨" or "⭐";
    }

    private void AddGroup(string name, IEnumerable<string> items)
    {
        var distinct = items.Where(item => !string.IsNullOrWhiteSpace(item)).Distinct().ToList();
        if (distinct.Count > 0)
        {
            Groups.Add(new EmojiGroup(name, distinct));
        }
    }

    private void GroupGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        SelectGroup(e.ClickedItem as EmojiGroup);
    }

    private void SelectGroup(EmojiGroup? selected)
    {
        foreach (var group in Groups)
        {
            group.IsSelected = group == selected;
        }

        SelectedItems.Clear();
        if (selected is null)
        {
            return;
        }

        foreach (var item in selected.Items)
        {
            SelectedItems.Add(item);
        }

        // Refreshes the compiled bindings so they show the new selection.
        Bindings.Update();
    }
}
