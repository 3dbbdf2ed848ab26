/*
 * Code-behind whose constructor builds the view from its paired XAML markup.
 */
namespace Presentaion.MAUI.Views;

public partial class FileView
{
    public FileView()
    {
        // Creates the XAML-declared elements; named elements are null until this runs.
        InitializeComponent();
    }
}
