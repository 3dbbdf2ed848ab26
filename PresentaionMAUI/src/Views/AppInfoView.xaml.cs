/*
 * MAUI page code-behind; its content is defined entirely in XAML.
 */
namespace Presentaion.MAUI.Views;

public partial class AppInfoView : ContentPage
{
    public AppInfoView()
    {
        // Loads the paired XAML markup that builds this page's controls.
        InitializeComponent();
    }
}
