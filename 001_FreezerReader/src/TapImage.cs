/*
 * Lets a bound Command raise a plain event: tapping runs TapCommand, which invokes
 * TapClickEventHandler with this TapImage as sender, if a handler is set.
 */
using System;
using Xamarin.Forms;

namespace FreezerReader
{
    public class TapImage
    {
        public string Name { get; set; }
        public bool Saved { get; set; }
        public Command TapCommand { get; set; }
        public EventHandler TapClickEventHandler { get; set; }
        public TapImage()
        {
            TapCommand = new Command(OnImageClicked);
        }
        public void OnImageClicked()
        {            
            TapClickEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
