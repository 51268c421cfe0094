/*
 * Pairs a filter key with the label shown for it.
 */
namespace DraviNia.ViewModels;

public sealed record MessageFilterOption(string Key, string Label);
