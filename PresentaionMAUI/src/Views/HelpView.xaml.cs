namespace Presentaion.MAUI.Views
{
    public partial class HelpView : global::Microsoft.Maui.Controls.ContentPage
    {
        public HelpView()
        {
            // Builds the page from HelpView.xaml; without it nothing is shown.
            InitializeComponent();
        }
    }
}
