/*
 * Avalonia multi-binding converter that gives true only for exactly two values that are both
 * strings and equal under ordinal, case-sensitive comparison.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>True when the two bound strings are equal.</summary>
public sealed class StringEqualsConverter : IMultiValueConverter
{
    public static readonly StringEqualsConverter Instance = new();

    /// <summary>
    /// A null or non-string value, or a count other than two, gives false.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 2 && values[0] is string a && values[1] is string b && string.Equals(a, b, StringComparison.Ordinal);
}
