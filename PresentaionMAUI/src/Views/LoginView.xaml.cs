namespace Presentaion.MAUI.Views
{
    /// <summary>
    /// Class LoginView.
    /// Implements the <see cref="Microsoft.Maui.Controls.ContentPage" />
    /// </summary>
    /// <seealso cref="Microsoft.Maui.Controls.ContentPage" />
    public partial class LoginView : Microsoft.Maui.Controls.ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView"/> class.
        /// </summary>
        public LoginView()
        {
            // Builds the page from its XAML; the Password entry and every binding exist only after
            // this call.
            InitializeComponent();
        }
    }
}
