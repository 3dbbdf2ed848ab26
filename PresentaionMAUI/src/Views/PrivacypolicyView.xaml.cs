/*
 * Defines a MAUI content page whose constructor only loads its XAML-declared layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Presentaion.MAUI.Views;

public partial class PrivacypolicyView : ContentPage
{
	public PrivacypolicyView()
	{
		// Without this generated call, the page shows none of its XAML controls.
		InitializeComponent();
	}
}
