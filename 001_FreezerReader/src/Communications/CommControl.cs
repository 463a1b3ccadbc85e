using Prism.Events;

namespace FreezerReader.Communications
{
    public enum CommStatusOption
    {
        Current,
        Available,
        Ongoing,
        Error
    }

    public enum SyncOrigin
    {
        Toolbar,
        ViewModel
    }

    public class SyncStatusChanged
    {
        public SyncOrigin Origin { get; set; }
        public CommStatusOption Status { get; set; }
    }

    public class SyncStatusChangedEventArgs : PubSubEvent<SyncStatusChanged>
    {
    }

    /// <summary>
    /// State of the synchronization with the server: Ongoing while one runs, else how the last one ended.
    /// </summary>
    public static class CommControl
    {
        private static volatile int status = (int)CommStatusOption.Available;

        public static CommStatusOption GetSyncStatus()
        {
            return (CommStatusOption)status;
        }

        internal static void SetSyncStatus(CommStatusOption value)
        {
            status = (int)value;
        }
    }
}
