/*
 * Defines a master-detail page whose only logic is building its XAML-declared layout when
 * constructed.
 */
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using System.Timers;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Master : MasterDetailPage
    {
        public Master()
        {
            // Creates the controls declared in the page's compiled XAML.
            InitializeComponent();
        }
    }
}
