/*
 * Common base for the view models, supplying ObservableObject property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
