/*
 * Backs a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PendingOrders : ContentPage
	{
		public PendingOrders()
		{
			InitializeComponent();
		}
	}
}
