/*
 * Holds one emoji panel tab's name and emoji list and whether it is selected. Setting IsSelected
 * raises change notifications for itself and for the two brushes derived from it, so the tab
 * restyles through its bindings alone.
 */
using System.ComponentModel;
using DraviNia.Utilities;

namespace DraviNia.Controls;

/// <summary>
/// One tab of the emoji panel: a named group of emoji strings.
/// </summary>
public sealed class EmojiGroup : INotifyPropertyChanged
{
    private bool _isSelected;

    public EmojiGroup(string name, IReadOnlyList<string> items)
    {
        Name = name;
        Items = items;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name { get; }
    public IReadOnlyList<string> Items { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Setting the same value returns early, so no notifications fire and the bindings do
            // not refresh.
            if (_isSelected == value)
                return;

            _isSelected = value;
            OnPropertyChanged();
            // Background and Foreground follow IsSelected, so the tab bindings are told as well.
            OnPropertyChanged(nameof(Background));
            OnPropertyChanged(nameof(Foreground));
        }
    }

    public Microsoft.UI.Xaml.Media.Brush Background =>
        IsSelected
            ? ThemeBrushes.Get("SubtleFillColorSecondaryBrush")
            : ThemeBrushes.Get("ControlFillColorTransparentBrush");

    public Microsoft.UI.Xaml.Media.Brush Foreground =>
        IsSelected
            ? ThemeBrushes.Get("AccentTextFillColorPrimaryBrush")
            : ThemeBrushes.Get("TextFillColorSecondaryBrush");

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so a bare call from the IsSelected
    /// setter reports "IsSelected".
    /// </summary>
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
