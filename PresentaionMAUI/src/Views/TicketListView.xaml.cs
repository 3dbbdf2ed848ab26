/*
 * MAUI page whose code-behind only builds its XAML-declared layout.
 */
using Presentaion.MAUI.Models;
using Presentaion.MAUI.ViewModels;

namespace Presentaion.MAUI.Views;

public partial class TicketListView : ContentPage {

    public TicketListView() {
        // Creates the controls declared in this page's XAML markup.
        InitializeComponent();
    }
}
