/*
 * Builds the reply bar in code, without XAML: a one-line, trimmed text block and a small icon
 * button side by side in a grid, inside a rounded border with an accent left edge. Each dependency
 * property pushes its new value straight into its child element through a change callback, so a
 * binding set on Text or CancelCommand reaches the inner controls without any inner bindings.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Utilities;

namespace DraviNia.Controls;

/// <summary>
/// The "replying to" bar above the composer: the quoted text and a button that drops the reply.
/// </summary>
public sealed class ReplyPreviewControl : UserControl
{
    /// <summary>
    /// A null new value becomes an empty string, so the text block never receives null.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(ReplyPreviewControl),
        new PropertyMetadata("", (d, e) => ((ReplyPreviewControl)d)._text.Text = e.NewValue as string ?? ""));

    /// <summary>
    /// Setting null detaches the command from the button.
    /// </summary>
    public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(
        nameof(CancelCommand),
        typeof(ICommand),
        typeof(ReplyPreviewControl),
        new PropertyMetadata(null, (d, e) => ((ReplyPreviewControl)d)._cancelButton.Command = e.NewValue as ICommand));

    /// <summary>
    /// Field initializers run before the constructor body, so both child elements exist before any
    /// property callback can reach them.
    /// </summary>
    private readonly TextBlock _text = new()
    {
        VerticalAlignment = VerticalAlignment.Center,
        MaxLines = 1,
        TextTrimming = TextTrimming.CharacterEllipsis,
        FontSize = 12
    };

    private readonly Button _cancelButton = new()
    {
        Padding = new Thickness(6),
        Background = ThemeBrushes.Get("SubtleFillColorTransparentBrush"),
        BorderThickness = new Thickness(0),
        Content = new FontIcon { Glyph = "\uE711", FontSize = 10 }
    };

    public ReplyPreviewControl()
    {
        _text.Foreground = ThemeBrushes.Get("TextFillColorSecondaryBrush");
        ToolTipService.SetToolTip(_cancelButton, "取消回复");
        var grid = new Grid { ColumnSpacing = 8 };
        // The star column takes the remaining width, so long text trims with an ellipsis while the
        // auto column keeps the button at its own size.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(_text);
        // Only the button needs a column; the text stays in column 0 by default.
        Grid.SetColumn(_cancelButton, 1);
        grid.Children.Add(_cancelButton);
        Content = new Border
        {
            Padding = new Thickness(10, 4, 4, 4),
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(3, 0, 0, 0),
            BorderBrush = ThemeBrushes.Get("AccentFillColorDefaultBrush"),
            Background = ThemeBrushes.Get("SubtleFillColorSecondaryBrush"),
            Child = grid
        };
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ICommand? CancelCommand
    {
        get => (ICommand?)GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }
}
