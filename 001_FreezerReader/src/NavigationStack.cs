/*
 * Keeps its own history of visited pages on a static stack shared by every instance, and drives
 * Prism navigation from that history. Forward navigation pushes an entry, then navigates to an
 * absolute URI built from the page's registered attributes. Back navigation pops the stack and
 * navigates again to whatever is now on top. Pushing and peeking both keep App.IsRoot in step with
 * the top entry. InitStackNavigation empties the stack and seeds it with the first page.
 */
using System;
using Prism.Unity;
using Prism.Navigation;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;

namespace FreezerReader
{
    using ExtensionMethods;

    internal class NavigationItem
    {
        internal string Page;
        internal string Name;
        internal bool IsRoot;
    }

    public class NavigationStack : INavigationStack
    {
        /// <summary>
        /// Static, so every NavigationStack instance reads and writes the same history.
        /// </summary>
        private static readonly Stack<NavigationItem> NavigateStack = new Stack<NavigationItem>();
        private readonly INavigationService pageNavigation;
        private readonly IPagesAttributes pagesAttributesService;

        //constructor
        public NavigationStack(INavigationService navigationService, 
                               IPagesAttributes pageAttributes)
        {
            pageNavigation = navigationService;
            pagesAttributesService = pageAttributes;
        }
        //public functions
        public bool IsActive(string page)
        {
            // PeekPage also refreshes App.IsRoot as a side effect; an empty stack yields false
            // here.
            var current = PeekPage();
            if (current != null && current.Name != null)
            {
                return current?.Name == page;
            }
            return false;
        }
        public void InitStackNavigation(string page)
        {
            // Drops all history, then pushes the first page. Its root flag is looked up by the
            // full page string, not by its name part as BuildPageUri does.
            NavigateStack.Clear();
        
            //first page
            PushPage(page, pagesAttributesService.GetAttributes(page).IsRoot);            
        }        
        public async Task NavigateToAsync(string page, NavigationParameters parameters = null)
        {
            await Task.Delay(10);
            if(NavigateStack.Count > 0)
            {
                // Navigating to the page already on top does nothing: no entry is pushed and Prism
                // is not called.
                if(NavigateStack.Peek().Name == page.NamePart())
                {
                    //page is the same as current, skip it
                    return;                
                }
            }            
            // Example: a page registered with both the master and navigation page flags, whose
            // name part is Main, gives /Master/NavigationPage/Main. The entry is pushed before the
            // awaited navigation starts.
            string targetNav = BuildPageUri(page, out bool isRoot);
            PushPage(page, isRoot);
            if(parameters == null)
                await pageNavigation.NavigateAsync(targetNav);
            else
                await pageNavigation.NavigateAsync(targetNav, parameters);
        }
        public async Task NavigateBackAsync(NavigationParameters parameters = null)
        {
            // The current page is dropped first, then the app navigates by name to the new top,
            // whose entry stays on the stack. With one entry or none, the stack ends empty and no
            // navigation happens.
            PopPage();
            var prev = PeekPage();
            if(prev != null)
            {
                string targetNav = BuildPageUri(prev.Name, out _);
                if (parameters == null)
                    await pageNavigation.NavigateAsync(targetNav);
                else
                    await pageNavigation.NavigateAsync(targetNav, parameters);
            }            
        }
        public async Task NavigateBackRootAsync(NavigationParameters parameters = null)
        {
            NavigationItem prev;
            // Pops at least once, then keeps popping while more than one entry remains and the top
            // is not a root page. Example: with A (root), B and C, C on top, it pops C, then B,
            // stops at A and navigates there.
            do
            {
                PopPage();
                prev = PeekPage();
            } while (NavigateStack.Count > 1 && !prev.IsRoot);
            
            if (prev != null)
            {                
                string targetNav = BuildPageUri(prev.Name, out _);
                if (parameters == null)
                    await pageNavigation.NavigateAsync(targetNav);
                else
                    await pageNavigation.NavigateAsync(targetNav, parameters);
            }
        }

        //private functions
        private void PushPage(string page, bool isRoot)
        {
            // Every push sets App.IsRoot to the new top's flag.
            App.IsRoot = isRoot;
            var item = new NavigationItem() { Page = page, Name=page.NamePart(), IsRoot=isRoot};
            NavigateStack.Push(item);
        }
        private void PopPage()
        {
            if (NavigateStack.Count > 0)
            {
                NavigateStack.Pop();
            }
        }
        private NavigationItem PeekPage()
        {
            if(NavigateStack.Count > 0)
            {
                var ret = NavigateStack.Peek();
                App.IsRoot = ret.IsRoot;
                return ret;
            }
            // With an empty stack the app is treated as being at a root.
            App.IsRoot = true;
            return null;
        }
        private string BuildPageUri(string page, out bool isRoot)
        {
            // The page must be registered, because GetAttributes returns null for unknown names.
            // The leading slash makes the URI absolute, so Prism replaces its own navigation stack
            // and the history lives only here.
            var attributes = pagesAttributesService.GetAttributes(page.NamePart());
            isRoot = attributes.IsRoot;
            var url = new StringBuilder();
            url.Append("/");
            if (attributes.UseMasterPage)
                url.Append("Master/");
            if (attributes.UseNavigationPage)
                url.Append("NavigationPage/");
            url.Append(page.NamePart());
            
            return url.ToString();
            
        }
    }
}
