/*
 * Logs a user in against the server and, on success, stores the returned session and profile data
 * for later requests. Missing credentials are read from persistent data, so the same call serves
 * both a typed login and a repeat login with saved details. The server call races a five-second
 * delay, and a late reply is treated as no reply.
 */
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

using System;
using System.Threading.Tasks;

using Prism.Events;

using Android.App;
using Android.Content;
using Android.Preferences;

using Xamarin.Forms;

using CultureInfo = System.Globalization.CultureInfo;

namespace FreezerReader.Models
{
    public class LoginModel : ILoginModel
    {
        private readonly IDataAccess dataService;
        private readonly IServerSynch serverService;
        private readonly IEventAggregator AggregatorService;

        public LoginModel(IDataAccess dataAccess, IServerSynch serverComm, IEventAggregator eventAggregator)
        {
            dataService = dataAccess;
            serverService = serverComm;
            AggregatorService = eventAggregator;
        }

        async Task<ErrorCode> ILoginModel.ExecLoginAsync(string username, string password)
        {
            string language = App.CultureId;

            Android.Util.Log.Info("FREEZER", $"Alarm Background Login Request : {username} : {language}");

            if (username == null || password == null)
            {
                PersistentDataInfo persistentData = PersistentData.GetData();

                username = persistentData.UserName;
                password = persistentData.Password;
            }

            Android.Util.Log.Info("FREEZER", $"Alarm Background Login Data : {username} : {language}");

            UsersLoginResponse res = null;

            var waitSomeTime = Task.Delay(TimeSpan.FromSeconds(5));

            UsersInfo userInfo = new UsersInfo
            {
                username = username,
                password = password,
                language = language,
                entity_id = App.RegisteredEntity.ToString()
            };

            Task<UsersLoginResponse> serverTask = RestRequests.PostPut<UsersLoginResponse, UsersInfo>(RestCommands.UsersLogin, userInfo);

            // ConfigureAwait(false) lets the rest of the method run off the calling context. When
            // the server task wins the race it has already finished, so reading Result does not
            // block.
            if (await Task.WhenAny(waitSomeTime, serverTask).ConfigureAwait(false) == serverTask)
            {
                res = serverTask.Result;
            }

            ErrorCode result = ErrorCode.E_OK;

            // A timeout and a null server reply both map to E_TOKEN_INVALID.
            if (res == null)
            {
                result = ErrorCode.E_TOKEN_INVALID;
            }
            else if (res.result == ErrorCode.E_OK)
            {
                var prefEditor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();

                try
                {
                    // A login whose entity differs from the one this app is registered to is
                    // refused with E_INVALID_LOGIN, and the session data is not stored.
                    if (App.RegisteredEntity.ToString() != res?.entity_id)
                    {
                        result = ErrorCode.E_INVALID_LOGIN;
                    }
                    else
                    {
                        var persistentData = new PersistentDataInfo
                        {
                            UserName = username,
                            UserId = res.user_id.ToString(),
                            Password = password,
                            UserFullName = res.name,
                            Entity = res.entity_id,
                            Token = res.token,
                            Profile = res.profile,
                            Language = res.language,
                            ProfileId = res.profile_id.ToString(),

                            AlarmsMask = res.alarms_mask.ToString(),
                            ReportsMask = res.reports_mask.ToString()
                        };
                        PersistentData.SetData(persistentData);

                        // Store in DefaultSharedPreferences
                        prefEditor.PutString("token", res.token);
                    }
                }
                catch
                {
                    // Any exception while building or storing the session becomes E_UNKNOWN
                    // instead of propagating.
                    result = ErrorCode.E_UNKNOWN;
                }

                // The username and password are written on every E_OK reply, including the entity
                // mismatch and exception cases. Apply commits the preferences, token included,
                // asynchronously.
                prefEditor.PutString("username", username);
                await Xamarin.Essentials.SecureStorage.SetAsync("password", password);
                prefEditor.Apply();
            }
            else
            {
                // Any other server result is returned unchanged.
                result = res.result;
            }
            return result;
        }

        void ILoginModel.DeleteLocalModels()
        {
            dataService.Models_DeleteLocal();
        }
    }
}
