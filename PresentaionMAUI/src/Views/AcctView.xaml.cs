/*
 * Code-behind for a Community Toolkit popup whose content is declared in XAML.
 */
using CommunityToolkit.Maui.Views;
using Presentaion.MAUI.Behaviors;

namespace Presentaion.MAUI.Views;

public partial class AcctView : Popup
{
    public AcctView()
    {
        // Loads the XAML-declared content.
        InitializeComponent();
    }
}
