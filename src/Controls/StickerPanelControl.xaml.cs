/*
 * Groups a flat list of sticker items into packs, shows the stickers of the selected pack, and
 * passes sticker clicks to a bound command. Setting Items rebuilds Packs, while InitialPackId or a
 * click on a pack changes the private selected id. Both paths end in UpdateSelectedPack, which
 * flags the matching pack, refills SelectedStickers and refreshes the compiled bindings. A rebuild
 * moves the selection to the first pack when the stored id matches no pack.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Windows.Input;
using DraviNia.Models;

namespace DraviNia.Controls;

public sealed partial class StickerPanelControl : UserControl
{
    public ObservableCollection<StickerPackGroup> Packs { get; } = new();
    public ObservableCollection<StickerItem> SelectedStickers { get; } = new();

    /// <summary>
    /// Any change rebuilds every pack. Only StickerItem elements are kept, and anything else in the
    /// sequence is silently dropped.
    /// </summary>
    public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register(
            nameof(Items),
            typeof(IEnumerable),
            typeof(StickerPanelControl),
            new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty StickerCommandProperty =
        DependencyProperty.Register(
            nameof(StickerCommand),
            typeof(ICommand),
            typeof(StickerPanelControl),
            new PropertyMetadata(null));

    /// <summary>
    /// A new value is copied into _selectedPackId, with null stored as "". When it is set before
    /// Items, the id survives the later rebuild if a pack with that id exists.
    /// </summary>
    public static readonly DependencyProperty InitialPackIdProperty =
        DependencyProperty.Register(
            nameof(InitialPackId),
            typeof(string),
            typeof(StickerPanelControl),
            new PropertyMetadata("", OnInitialPackIdChanged));

    public static readonly DependencyProperty ShowPackTabsProperty =
        DependencyProperty.Register(
            nameof(ShowPackTabs),
            typeof(bool),
            typeof(StickerPanelControl),
            new PropertyMetadata(true, OnShowPackTabsChanged));

    public IEnumerable Items
    {
        get => (IEnumerable)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public ICommand StickerCommand
    {
        get => (ICommand)GetValue(StickerCommandProperty);
        set => SetValue(StickerCommandProperty, value);
    }

    public string InitialPackId
    {
        get => (string)GetValue(InitialPackIdProperty);
        set => SetValue(InitialPackIdProperty, value);
    }

    public bool ShowPackTabs
    {
        get => (bool)GetValue(ShowPackTabsProperty);
        set => SetValue(ShowPackTabsProperty, value);
    }

    /// <summary>
    /// This property raises no change notice of its own, so OnShowPackTabsChanged calls
    /// Bindings.Update to make the view read it again.
    /// </summary>
    public Visibility PackTabsVisibility => ShowPackTabs ? Visibility.Visible : Visibility.Collapsed;

    private string _selectedPackId = "";

    public StickerPanelControl()
    {
        InitializeComponent();
    }

    private void StickerGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        // A null command or a false CanExecute turns the click into a no-op.
        if (StickerCommand?.CanExecute(e.ClickedItem) == true)
        {
            StickerCommand.Execute(e.ClickedItem);
        }
    }

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((StickerPanelControl)d).RebuildPacks();
    }

    private static void OnInitialPackIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (StickerPanelControl)d;
        control._selectedPackId = e.NewValue as string ?? "";
        control.UpdateSelectedPack();
    }

    private static void OnShowPackTabsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (StickerPanelControl)d;
        control.Bindings.Update();
    }

    private void RebuildPacks()
    {
        // A null Items gives an empty list, so Packs and SelectedStickers both end up empty.
        var stickers = Items?.OfType<StickerItem>().ToList() ?? new List<StickerItem>();
        Packs.Clear();

        // Groups follow the order in which each pack id first appears. For example, items with ids
        // a, b, a give pack a with 2 items, then pack b with 1.
        foreach (var grouping in stickers.GroupBy(item => item.PackId))
        {
            var packItems = grouping.ToList();
            // The display name comes from the first item, and the pack id is used when that name
            // is blank.
            var packName = packItems.FirstOrDefault()?.PackName;
            Packs.Add(new StickerPackGroup(
                grouping.Key,
                string.IsNullOrWhiteSpace(packName) ? grouping.Key : packName,
                packItems));
        }

        // For example, a stored id "x" with packs a and b selects a. An empty Packs list leaves
        // the id unchanged.
        if (Packs.Count > 0 && !Packs.Any(pack => pack.Id == _selectedPackId))
        {
            _selectedPackId = Packs[0].Id;
        }

        UpdateSelectedPack();
    }

    private void PackGrid_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not StickerPackGroup pack)
        {
            return;
        }

        _selectedPackId = pack.Id;
        UpdateSelectedPack();
    }

    private void UpdateSelectedPack()
    {
        foreach (var pack in Packs)
        {
            // Group keys are distinct, so at most one pack matches the id.
            pack.IsSelected = pack.Id == _selectedPackId;
        }

        SelectedStickers.Clear();
        var selected = Packs.FirstOrDefault(pack => pack.IsSelected);
        if (selected != null)
        {
            foreach (var sticker in selected.Items)
            {
                SelectedStickers.Add(sticker);
            }
        }
        // This refreshes the compiled bindings so that the view picks up the new selection.
        Bindings.Update();
    }
}
