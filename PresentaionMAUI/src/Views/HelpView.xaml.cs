/*
 * Code-behind for a MAUI content page whose constructor only builds the page from its XAML.
 */
namespace Presentaion.MAUI.Views
{
    public partial class HelpView : ContentPage
    {
        public HelpView()
        {
            // Named XAML elements stay null until this call completes.
            InitializeComponent();
        }
    }
}
