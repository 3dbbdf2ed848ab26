/*
 * Shell page whose content and structure are declared in its XAML markup.
 */
using Microsoft.Maui.Graphics;
using Presentaion.MAUI.Behaviors;
using Presentaion.MAUI.ViewModels;

namespace Presentaion.MAUI.Views;

public partial class MainView : Shell
{
    public MainView()
    {
        // Builds the XAML-defined elements; named elements are usable only after this.
        InitializeComponent();
    }
}
