/*
 * Code-behind for a Xamarin.Forms page whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace FreezerReader.Views
{
	public partial class NewInstall : ContentPage
	{
		
		/// <summary>
		/// Loads and builds the page's controls from the XAML markup.
		/// </summary>
		public NewInstall() => InitializeComponent();
	}
}
