namespace Presentaion.MAUI.Views;

public partial class TicketInfoView : ContentPage
{
    public TicketInfoView()
    {
        InitializeComponent();
    }
}
