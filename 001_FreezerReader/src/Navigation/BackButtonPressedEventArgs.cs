/*
 * Declares a Prism publish/subscribe event whose subscribers receive a bool payload.
 */
using Prism.Events;

namespace FreezerReader {
	public class BackButtonPressedEventArgs : PubSubEvent<bool> { }
}
