/*
 * A XAML-backed navigation page, created empty or with a starting root page.
 */
using Microsoft.Maui.Controls;

namespace Presentaion.MAUI.Views;

public partial class NaviView : NavigationPage
{
    public NaviView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The base constructor sets root before InitializeComponent loads the XAML.
    /// </summary>
    public NaviView(Page root) : base(root)
    {
        InitializeComponent();
    }
}
