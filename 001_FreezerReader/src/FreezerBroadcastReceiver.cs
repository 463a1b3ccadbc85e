/*
 * Checks the user's unprocessed alarms each time an alarm broadcast arrives and raises a
 * notification when any are pending. It reads the stored username and password and works only if
 * both are set. The broadcast is kept open while a background task fetches the alarm list, giving
 * each request five seconds. On an expired or invalid token it logs in once and retries. It then
 * counts the pending and live alarms, and a continuation logs any fault and releases the
 * broadcast.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;
using Xamarin.Forms;
using static FreezerReader.DataTypes;
using FreezerReader.Communications;
using System.Threading.Tasks;
using FreezerReader.Models;
using Android.Preferences;

namespace FreezerReader
{
    /// <summary>
    /// Freezer broadcast alarm receiver.
    /// </summary>
    [BroadcastReceiver]
    public class FreezerBroadcastAlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:FreezerReader.FreezerBroadcastAlarmReceiver"/> class.
        /// </summary>
        public FreezerBroadcastAlarmReceiver()
        {
        }

        /// <summary>
        /// Raises the receive event.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="intent">Intent.</param>
        public override void OnReceive(Context context, Intent intent)
        {
            ISharedPreferences shares;

            try
            {
                // Credentials come from two stores: the username from default shared preferences
                // and the password from secure storage.
                shares = PreferenceManager.GetDefaultSharedPreferences(global::Android.App.Application.Context);
                shares.Edit();
                string username = shares.GetString("username", "");
                // Result blocks until secure storage answers, and any failure surfaces here as an
                // AggregateException caught at the end of the method.
                string password = Xamarin.Essentials.SecureStorage.GetAsync("password").Result;

                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    // the broadcast stays open until the alarms are read, off the main thread
                    PendingResult pendingResult = GoAsync();
                    // Work runs on the thread pool because the receiver must not wait for network
                    // calls on the main thread.
                    Task.Run(async () =>
                    {
                        DataTypes.AlarmsListResponse resAlarms = null;

                        // Attempt alarms list call - won't wait longer than 5 seconds
                        Task delayTask = Task.Delay(TimeSpan.FromSeconds(5));
                        Task<AlarmsListResponse> serverTask = RestRequests.DeleteGet<AlarmsListResponse>(RestCommands.AlarmsList, shares.GetString("token", ""), "-", "-", "-", "-", "-", "-", "-", "-", "1", "10");

                        // If the delay wins, the request keeps running but its result is ignored,
                        // so resAlarms stays null and the run ends as "No New Alarms".
                        if (await Task.WhenAny(delayTask, serverTask).ConfigureAwait(false) == serverTask)
                        {
                            // Task completed within timeout.
                            resAlarms = serverTask.Result;

                            // The null-conditional access means a null response never matches
                            // either token error, so no login is tried for it.
                            if ((resAlarms?.result == ErrorCode.E_TOKEN_EXPIRED) || (resAlarms?.result == ErrorCode.E_TOKEN_INVALID))
                            {
                                ErrorCode error;
                                ILoginModel login;

                                login = new LoginModel(null, null, null);

                                // Only a successful login leads to a second request. Any other
                                // code is only logged, and the first response is kept.
                                if ((error = await login.ExecLoginAsync(null, null)) == ErrorCode.E_OK)
                                {
                                    Log.Info("FREEZER", "Alarm Token Update : " + shares.GetString("token", ""));

                                    resAlarms = null;
                                    delayTask = Task.Delay(TimeSpan.FromSeconds(5));
                                    // The token is read from preferences again, so the retry uses
                                    // whatever token is stored after the login.
                                    serverTask = RestRequests.DeleteGet<AlarmsListResponse>(RestCommands.AlarmsList, shares.GetString("token", ""), "-", "-", "-", "-", "-", "-", "-", "-", "1", "10");

                                    if (await Task.WhenAny(delayTask, serverTask).ConfigureAwait(false) == serverTask)
                                    {
                                        // Task completed within timeout.
                                        resAlarms = serverTask.Result;
                                    }

                                    Log.Info("FREEZER", "Alarm Retry Result : " + resAlarms?.result);
                                }
                                else
                                {
                                    Log.Info("FREEZER", "Alarm Token Error : " + error.ToString().Replace('_', ' '));
                                }
                            }
                        }

                        // A timed-out or null response counts as zero alarms.
                        int num = resAlarms?.num_alarms ?? 0;
                        int unprocessed = 0, critical = 0;

                        if (num > 0)
                        {
                            // Only alarms with processed false are counted. Those that are also
                            // live count as critical. For example, three unprocessed alarms with
                            // two of them live give unprocessed 3 and critical 2.
                            foreach (AlarmsDetails alarm in resAlarms.alarms)
                            {
                                if (alarm.processed == false)
                                {
                                    unprocessed++;

                                    if (alarm.live == true)
                                    {
                                        critical++;
                                    }
                                }
                            }

                            if (unprocessed == 0)
                            {
                                Log.Info("FREEZER", "All " + num + " Alarms Processed...");
                            }
                            else
                            {
                                Log.Info("FREEZER", "Alarms Pending = " + unprocessed + " : Critical = " + critical);
                                // The last argument is true when at least one pending alarm is
                                // live.
                                DependencyService.Get<INotificationAlarms>().SetNotification(context, "Alarms", "Total Pending = " + unprocessed, (critical > 0));
                            }
                        }
                        else
                        {
                            Log.Info("FREEZER", "No New Alarms");
                        }
                    }).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            Log.Info("FREEZER", "Exception Error : " + task.Exception.ToString());
                        }
                        // Finish runs whether or not the task faulted, so the broadcast is always
                        // released once the work ends.
                        pendingResult.Finish();
                    });
                }
            }
            catch (Exception e)
            {
                // This catches only failures raised before the background task starts, such as
                // reading the preferences or the password.
                Log.Info("FREEZER", "Exception Error : " + e.ToString());
            }
        }
    }
}
