/*
 * Popup that gives its view model a reference back to itself once the XAML is loaded.
 */
using CommunityToolkit.Maui.Views;
using Presentaion.MAUI.ViewModels;

namespace Presentaion.MAUI.Views;

public partial class ProgressView : Popup
{
    public ProgressView()
    {
        // Must run first: the next line's cast throws unless BindingContext is already a
        // ProgressViewModel.
        InitializeComponent();
        ((ProgressViewModel)BindingContext).Popup = this;

    }
}
