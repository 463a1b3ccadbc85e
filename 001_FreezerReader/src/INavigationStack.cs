/*
 * Navigation contracts. INavigationStack moves between pages by name with optional parameters, as
 * ShowLocation does with "GoogleMaps". IPagesAttributes stores per-page flags for root, master and
 * navigation-page use.
 */
using System.Threading.Tasks;
using Prism.Navigation;

namespace FreezerReader
{
    public interface INavigationStack
    {
        bool IsActive(string page);
        void InitStackNavigation(string page);
        Task NavigateToAsync(string page, NavigationParameters parameters = null);
        Task NavigateBackAsync(NavigationParameters parameters = null);
        Task NavigateBackRootAsync(NavigationParameters parameters = null);
    }

    public interface IPagesAttributes
    {
        void Register(string page, bool isRoot, bool useMaster, bool useNavPage);
        PageAttributes GetAttributes(string page);
    }
}
