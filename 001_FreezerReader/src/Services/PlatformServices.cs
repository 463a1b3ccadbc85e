/*
 * Services the platform project implements, such as toasts, GPS, culture, the SQLite connection,
 * notifications and a background service. INotificationAlarms uses Android types in its signature,
 * so this contract can only be implemented where those types exist.
 */
using SQLite;

namespace FreezerReader
{
    // Services the platform head implements and registers with [assembly: Dependency]
    public interface IFlashMessages
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }

    public interface IGpsCoordinates
    {
        GpsData GetCoordinates();
    }

    public interface ILocalize
    {
        string GetCurrentCulture();
    }

    public interface IDatabaseConnection
    {
        SQLiteConnection DbConnection();
    }

    public interface INotificationAlarms
    {
        /// <summary>
        /// Returns the notification for the caller to show; isCritical separates critical alarms
        /// from the others.
        /// </summary>
        Android.App.Notification SetNotification(Android.Content.Context context, string title, string text, bool isCritical);
    }

    public interface IAndroidService
    {
        void StartService(string text);
    }

    public interface IAlarmWindow
    {
    }
}
