/*
 * Code-behind for a content page whose constructor only builds its XAML-defined layout.
 */
namespace Presentaion.MAUI.Views;

public partial class TrashView : ContentPage
{
	public TrashView()
	{
		InitializeComponent();
	}

}
