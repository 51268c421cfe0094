/*
 * Displays one search result and refreshes its compiled bindings whenever a different result is
 * assigned or the current result's IsSelected changes; the setter moves the PropertyChanged
 * subscription so only the assigned result drives updates.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class GlobalSearchResultItemControl : UserControl
{
    private GlobalSearchResultItem? _result;

    public GlobalSearchResultItemControl()
    {
        InitializeComponent();
    }

    public GlobalSearchResultItem? Result
    {
        get => _result;
        set
        {
            // Reassigning the same instance skips the redundant binding refresh.
            if (ReferenceEquals(_result, value))
                return;

            // Detaching stops the previous result from refreshing this control.
            if (_result != null)
                _result.PropertyChanged -= Result_PropertyChanged;

            _result = value;

            if (_result != null)
                _result.PropertyChanged += Result_PropertyChanged;

            // Re-evaluates every x:Bind expression against the new result, including when it is
            // null.
            Bindings.Update();
        }
    }

    private void Result_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to other properties are ignored and leave the display as it was.
        if (e.PropertyName == nameof(GlobalSearchResultItem.IsSelected))
        {
            Bindings.Update();
        }
    }
}
