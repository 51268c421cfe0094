/*
 * Holds one sticker pack's id, name and stickers as a bindable tab model. Changing IsSelected
 * notifies bindings of itself and of the two brushes derived from it, so a tab's background and
 * text restyle together.
 */
using System.ComponentModel;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.Controls;

public sealed class StickerPackGroup : INotifyPropertyChanged
{
    private bool _isSelected;

    public StickerPackGroup(string id, string name, IReadOnlyList<StickerItem> items)
    {
        Id = id;
        Name = name;
        Items = items;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Id { get; }
    public string Name { get; }
    public IReadOnlyList<StickerItem> Items { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Skips notification when the value is unchanged, so re-selecting the current tab
            // raises no events.
            if (_isSelected == value)
                return;

            _isSelected = value;
            OnPropertyChanged();
            // The brush properties have no setters and are computed from IsSelected, so they must
            // be announced here or bound tabs keep their old colors.
            OnPropertyChanged(nameof(TabBackground));
            OnPropertyChanged(nameof(TabForeground));
        }
    }

    public Microsoft.UI.Xaml.Media.Brush TabBackground =>
        IsSelected
            ? ThemeBrushes.Get("SubtleFillColorSecondaryBrush")
            : ThemeBrushes.Get("ControlFillColorTransparentBrush");

    public Microsoft.UI.Xaml.Media.Brush TabForeground =>
        IsSelected
            ? ThemeBrushes.Get("AccentTextFillColorPrimaryBrush")
            : ThemeBrushes.Get("TextFillColorSecondaryBrush");

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
