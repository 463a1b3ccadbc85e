/*
 * Holds per-page navigation settings in a static dictionary shared by every instance.
 * NavigationStack reads it to build URIs and to track root pages.
 */
using System.Collections.Generic;

namespace FreezerReader
{
    public class PageAttributes
    {
        public bool UseNavigationPage;
        public bool UseMasterPage;
        public bool IsRoot;
    }

    public class PagesAttributes : IPagesAttributes
    {
        static readonly Dictionary<string, PageAttributes> registeredPages = new Dictionary<string, PageAttributes>();
        public void Register(string page, bool isRoot, 
                             bool useMaster, bool useNavPage)
        {
            // Registering an existing name again is ignored, so the first registration wins.
            if (!registeredPages.ContainsKey(page))
            {
                registeredPages.Add(page, new PageAttributes() { 
                    IsRoot = isRoot, 
                    UseMasterPage = useMaster, 
                    UseNavigationPage = useNavPage});
            }           
        }
        //Get atributes from a registered page
        public PageAttributes GetAttributes(string page)
        {
            // Unregistered names return null rather than throwing.
            if(!registeredPages.ContainsKey(page))
            {
                return null;
            }
            return registeredPages[page];
        }

    }
}
