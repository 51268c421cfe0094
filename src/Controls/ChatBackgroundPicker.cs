/*
 * Builds a chat appearance settings panel in code: a live preview with two sample bubbles, toggle
 * tiles for background presets and outgoing bubble palettes, a pattern strength slider, a reset
 * button and an error line. Every click and the debounced slider route their store call through
 * SaveAsync, which reports IO or access failures and then calls Refresh. Refresh is the single
 * path from the store's Settings back into the controls, so checked states always mirror what the
 * store holds rather than what was clicked. Store change notifications are queued onto the
 * control's dispatcher, and Dispose stops further refreshes.
 */
using DraviNia.Models;
using DraviNia.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace DraviNia.Controls;

/// <summary>Chat background and bubble picker.</summary>
public sealed class ChatBackgroundPicker : UserControl, IDisposable
{
    private readonly ChatBackgroundStore _store;
    private readonly ChatBackgroundSurface _preview = new();
    private readonly Border _outgoing = new();
    private readonly Border _incoming = new();
    private readonly List<ToggleButton> _backgrounds = [];
    private readonly List<ToggleButton> _bubbles = [];
    private readonly Slider _strength = new() { Minimum = 0, Maximum = 50, StepFrequency = 1 };
    private readonly TextBlock _error = new() { TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// True only while Refresh writes into the controls, so the slider's ValueChanged raised by
    /// that write is not taken as a user edit and saved back.
    /// </summary>
    private bool _refreshing;
    private bool _disposed;
    /// <summary>
    /// Token for the pending debounced strength save; replaced on each slider move and cancelled by
    /// reset.
    /// </summary>
    private CancellationTokenSource? _strengthSave;

    public ChatBackgroundPicker() : this(ChatBackgroundStore.Shared) { }
    public ChatBackgroundPicker(ChatBackgroundStore store)
    {
        _store = store;
        var root = new StackPanel { Spacing = 14, MaxWidth = 420 };
        Content = root;
        root.Children.Add(new TextBlock
        {
            Text = "搭配喜欢的背景和气泡，自动保存到本机所有聊天。",
            TextWrapping = TextWrapping.Wrap, FontSize = 12
        });

        var preview = new Grid { Height = 116, CornerRadius = new CornerRadius(10) };
        preview.Children.Add(_preview);
        var bubbles = new StackPanel { Margin = new Thickness(16), Spacing = 8 };
        ConfigurePreviewBubble(_incoming, "今天也要有好心情 ☀", HorizontalAlignment.Left);
        ConfigurePreviewBubble(_outgoing, "换个背景，聊得更开心", HorizontalAlignment.Right);
        bubbles.Children.Add(_incoming);
        bubbles.Children.Add(_outgoing);
        preview.Children.Add(bubbles);
        root.Children.Add(preview);

        root.Children.Add(new TextBlock { Text = "渐变与涂鸦背景", FontWeight = FontWeights.SemiBold });
        var grid = ChoiceGrid();
        foreach (var preset in ChatBackgroundPreset.All)
        {
            var tile = new StackPanel { Spacing = 5 };
            var thumb = new ChatBackgroundSurface
            {
                Height = 66, PatternScale = 0.55
            };
            thumb.SetPreset(preset.Id, 32);
            tile.Children.Add(thumb);
            tile.Children.Add(new TextBlock { Text = preset.Name, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center });
            var button = Choice(preset.Id, preset.Name, tile);
            // The toggle's own checked flip is not kept: SaveAsync ends in Refresh, which
            // re-derives IsChecked from the store, so a failed save leaves the old tile checked.
            button.Click += async (_, _) => await SaveAsync(() => _store.SelectAsync(preset.Id));
            AddChoice(grid, _backgrounds, button);
        }
        root.Children.Add(grid);

        root.Children.Add(new TextBlock { Text = "图案浓淡", FontWeight = FontWeights.SemiBold });
        AutomationProperties.SetName(_strength, "图案浓淡，0 为隐藏图案，50 为最浓");
        _strength.ValueChanged += Strength_ValueChanged;
        root.Children.Add(_strength);

        root.Children.Add(new TextBlock { Text = "我发送的气泡", FontWeight = FontWeights.SemiBold });
        grid = ChoiceGrid();
        foreach (var palette in ChatBubblePalette.All)
        {
            var tile = new StackPanel { Spacing = 4 };
            tile.Children.Add(new Border { Height = 20, CornerRadius = new CornerRadius(7), Background = palette.CreateBrush(false) });
            tile.Children.Add(new TextBlock { Text = palette.Name, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center });
            var button = Choice(palette.Id, palette.Name, tile);
            button.Click += async (_, _) => await SaveAsync(() => _store.SelectBubbleAsync(palette.Id));
            AddChoice(grid, _bubbles, button);
        }
        root.Children.Add(grid);

        var reset = new Button { Content = "恢复默认背景与气泡", HorizontalAlignment = HorizontalAlignment.Left };
        // A strength save still waiting in its delay is cancelled first, or it could complete
        // after the reset and overwrite the default strength.
        reset.Click += async (_, _) => { _strengthSave?.Cancel(); await SaveAsync(_store.ResetAsync); };
        root.Children.Add(reset);
        AutomationProperties.SetLiveSetting(_error, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        root.Children.Add(_error);

        _store.Changed += Store_Changed;
        Loaded += (_, _) => Refresh();
        ActualThemeChanged += (_, _) => Refresh();
        // Called here as well as on Loaded so the controls hold the stored values even before the
        // control enters the tree.
        Refresh();
    }

    private static void ConfigurePreviewBubble(Border bubble, string text, HorizontalAlignment alignment)
    {
        bubble.CornerRadius = new CornerRadius(9);
        bubble.Padding = new Thickness(10, 6, 10, 6);
        bubble.HorizontalAlignment = alignment;
        bubble.Child = new TextBlock { Text = text, FontSize = 12 };
    }

    private static Grid ChoiceGrid()
    {
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        for (int i = 0; i < 3; i++) grid.ColumnDefinitions.Add(new ColumnDefinition());
        for (int i = 0; i < 2; i++) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        return grid;
    }

    private static ToggleButton Choice(string id, string name, UIElement tile)
    {
        var button = new ToggleButton
        {
            Tag = id, Content = tile, Padding = new Thickness(6), CornerRadius = new CornerRadius(8),
            HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetName(button, name);
        return button;
    }

    private static void AddChoice(Grid grid, List<ToggleButton> buttons, ToggleButton button)
    {
        // Fills the three-column grid row by row: with three buttons already added, the fourth
        // gets row 3 / 3 = 1 and column 3 % 3 = 0.
        Grid.SetRow(button, buttons.Count / 3);
        Grid.SetColumn(button, buttons.Count % 3);
        grid.Children.Add(button);
        buttons.Add(button);
    }

    public void Dispose()
    {
        // Refresh calls already queued by Store_Changed can still run after this, so they check
        // this flag and return.
        _disposed = true;
        _store.Changed -= Store_Changed;
    }

    /// <summary>
    /// The store may raise Changed off the UI thread, so Refresh is queued onto this control's
    /// dispatcher instead of touching controls directly.
    /// </summary>
    private void Store_Changed(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(Refresh);

    private void Refresh()
    {
        if (_disposed) return;
        _refreshing = true;
        var settings = _store.Settings;
        var dark = ActualTheme == ElementTheme.Dark;
        ((StackPanel)Content!).Background = new SolidColorBrush(
            dark ? Color.FromArgb(255, 32, 32, 32) : Microsoft.UI.Colors.White);
        _preview.SetPreset(settings.PresetId, settings.PatternStrength);
        _outgoing.Background = ChatBubblePalette.Find(settings.BubblePaletteId).CreateBrush(dark);
        _incoming.Background = ChatBubblePalette.CreateIncomingBrush(dark);
        // Tags hold the preset or palette id, so exactly the tiles whose id equals the stored id
        // end up checked.
        foreach (var button in _backgrounds)
            button.IsChecked = (string?)button.Tag == settings.PresetId;
        foreach (var button in _bubbles)
            button.IsChecked = (string?)button.Tag == settings.BubblePaletteId;
        // Pattern strength is disabled for the "white" preset but still shows the stored value.
        _strength.IsEnabled = settings.PresetId != "white";
        // Setting Value raises ValueChanged, which the _refreshing flag makes
        // Strength_ValueChanged ignore.
        _strength.Value = settings.PatternStrength;
        _refreshing = false;
    }

    private async void Strength_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_refreshing) return;
        // The preview follows the slider at once, while the store is written only after the delay
        // below.
        _preview.SetPreset(_store.PresetId, e.NewValue);
        // Each move cancels the previous wait, so a drag with pauses under 250 ms produces one
        // save with the last value.
        _strengthSave?.Cancel();
        var cts = new CancellationTokenSource();
        _strengthSave = cts;
        try
        {
            await Task.Delay(250, cts.Token);
            // The cast truncates, which loses nothing because StepFrequency keeps the value whole.
            await SaveAsync(() => _store.SetPatternStrengthAsync((int)e.NewValue));
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Clears the field only if no newer move has installed its own source, so that pending
            // save can still be cancelled.
            if (_strengthSave == cts) _strengthSave = null;
            cts.Dispose();
        }
    }

    private async Task SaveAsync(Func<Task> save)
    {
        // The old error is cleared before each attempt, so the message describes only the latest
        // save.
        _error.Text = "";
        try { await save(); }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        { _error.Text = "设置保存失败，请重试。"; }
        finally { Refresh(); }
    }
}
