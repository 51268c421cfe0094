/*
 * A titled, observable list of group items with a flag for whether it holds any.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;

namespace DraviNia.ViewModels;

public sealed class GroupListSection(string title)
{
    public string Title { get; } = title;
    public ObservableCollection<GroupItem> Items { get; } = [];
    public bool HasItems => Items.Count > 0;
}
