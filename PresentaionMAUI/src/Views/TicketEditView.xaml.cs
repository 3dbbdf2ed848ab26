/*
 * Code-behind whose constructor only loads the view's XAML-defined layout.
 */
namespace Presentaion.MAUI.Views;

public partial class TicketEditView
{
	public TicketEditView()
	{
		InitializeComponent();
	}
}
