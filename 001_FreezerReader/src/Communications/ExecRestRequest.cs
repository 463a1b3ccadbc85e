using System;
using System.Threading.Tasks;
using FreezerReader.Models;
using static FreezerReader.DataTypes;

namespace FreezerReader.Communications
{
    public static class ExecRestRequest
    {
        /// <summary>
        /// Runs a REST call: null when there are no communications; when the server refuses the token, logs in again with the
        /// stored credentials and repeats the call (the call reads the token itself, so the repeat carries the new one).
        /// isUpdate: the call changes data on the server, so an unanswered one is not sent again (a read is tried once more).
        /// isLongQuery: the server may take longer (readings), so the call waits 15 s instead of 5 s.
        /// </summary>
        public static async Task<T> ExecAsync<T>(Func<Task<T>> func, bool isUpdate = false, bool isLongQuery = false) where T : DefaultResponse
        {
            RestRequests.Timeout.Value = TimeSpan.FromSeconds(isLongQuery ? 15 : 5);
            T response = await TryAsync(func);
            if (response == null && !isUpdate)
            {
                response = await TryAsync(func);
            }
            if (response?.result == ErrorCode.E_TOKEN_EXPIRED || response?.result == ErrorCode.E_TOKEN_INVALID)
            {
                ILoginModel login = new LoginModel(null, null, null);
                ErrorCode error;
                try
                {
                    error = await login.ExecLoginAsync(null, null);
                }
                catch
                {
                    error = ErrorCode.E_INVALID_LOGIN;
                }
                if (error == ErrorCode.E_OK)
                {
                    response = await TryAsync(func);
                }
            }
            return response;
        }

        private static async Task<T> TryAsync<T>(Func<Task<T>> func) where T : class
        {
            try
            {
                return await func();
            }
            catch
            {
                return null;
            }
        }
    }
}
