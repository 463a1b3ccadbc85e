using Xamarin.Forms;

namespace FreezerReader
{
    /// <summary>
    /// The app's button (Login, RegisterApp)
    /// </summary>
    public class MyButton : Button
    {
        /// <summary>
        /// Alias of CornerRadius; both names read and write one value.
        /// </summary>
        public int BorderRadius
        {
            get { return CornerRadius; }
            set { CornerRadius = value; }
        }
    }
}
