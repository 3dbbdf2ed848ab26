/*
 * A MAUI content page whose code-behind only loads its XAML-defined layout.
 */
namespace Presentaion.MAUI.Views
{
    public partial class SettingView : ContentPage
    {
        public SettingView()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
