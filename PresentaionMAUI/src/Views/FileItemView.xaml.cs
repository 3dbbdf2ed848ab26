/*
 * Code-behind for a MAUI page defined in XAML.
 */
using Microsoft.Maui.Controls;
using Presentaion.MAUI.Behaviors;

namespace Presentaion.MAUI.Views;

public partial class FileItemView : ContentPage
{
    public FileItemView()
    {
        // Builds the XAML-declared controls into this page.
        InitializeComponent();
    }
}
