/*
 * XAML markup extension that turns the resource key in Text into the localized string from the
 * embedded AppResources resources, using the culture held by GlobalCulture.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "FreezerReader.Resx.AppResources";

        /// <summary>
        /// Lazy, so the resource manager is built once, on the first lookup, and shared by every
        /// instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly)
        );
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key and a key absent from the resources both give an empty string, never
            // null.
            if (this.Text == null) {
                return String.Empty;
            }
            var translation = ResMgr.Value.GetString(this.Text, GlobalCulture.CurrentCulture);
            if (translation == null) {
                translation = string.Empty; // returned when not found
            }
            return translation;
        }
    }
}
