/*
 * Keeps a read-only HasText flag in step with Text through the Text property's change callback, so
 * the XAML can show or hide its clear button from it. Clearing resets Text first, which drops
 * HasText to false through that same callback, before the command runs and focus returns to the
 * text box.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DraviNia.Controls;

/// <summary>
/// The search field of lists and dialogs: a text box whose Text updates on every keystroke, and a
/// clear button while there is text. Clearing empties Text, then runs ClearCommand if one is set.
/// </summary>
public sealed partial class SearchBoxControl : UserControl
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(SearchBoxControl), new PropertyMetadata("", OnTextChanged));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(SearchBoxControl), new PropertyMetadata("搜索"));

    public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register(
        nameof(ClearCommand), typeof(ICommand), typeof(SearchBoxControl), new PropertyMetadata(null));

    /// <summary>
    /// Defaults to false to match the empty default Text, since the callback runs only when Text
    /// changes.
    /// </summary>
    public static readonly DependencyProperty HasTextProperty = DependencyProperty.Register(
        nameof(HasText), typeof(bool), typeof(SearchBoxControl), new PropertyMetadata(false));

    public SearchBoxControl()
    {
        InitializeComponent();
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    public ICommand? ClearCommand
    {
        get => (ICommand?)GetValue(ClearCommandProperty);
        set => SetValue(ClearCommandProperty, value);
    }

    public bool HasText
    {
        get => (bool)GetValue(HasTextProperty);
        private set => SetValue(HasTextProperty, value);
    }

    /// <summary>
    /// Both null and "" give false; whitespace such as " " gives true.
    /// </summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SearchBoxControl)d).HasText = !string.IsNullOrEmpty(e.NewValue as string);
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        Text = "";
        // If CanExecute returns false, the command is skipped, but Text stays cleared.
        if (ClearCommand?.CanExecute(null) == true)
            ClearCommand.Execute(null);
        // Moves focus back to the field after the click, so typing can resume at once.
        SearchTextBox.Focus(FocusState.Programmatic);
    }
}
