/*
 * Builds the URL from FREEZER_SERVER, the command name and the escaped arguments. It sends through
 * one shared HttpClient with an optional token header and deserializes the JSON body into the
 * requested type. Each call's wait comes from the Timeout value that ExecRestRequest sets before
 * invoking the call (5 s by default). Any failure becomes null.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static FreezerReader.DataTypes;

namespace FreezerReader.Communications
{
    /// <summary>
    /// REST calls to the server named by the environment variable FREEZER_SERVER: {base}/api/{command}/{arg}/...
    /// Every call answers null when the server cannot be reached, does not answer in time or answers no JSON.
    /// </summary>
    public static class RestRequests
    {
        /// <summary>
        /// An infinite client timeout leaves the per-call CancellationTokenSource as the only
        /// limit; otherwise HttpClient's default 100 s would also apply.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        // how long a call waits for its answer (ExecRestRequest gives long queries more)
        internal static readonly AsyncLocal<TimeSpan?> Timeout = new AsyncLocal<TimeSpan?>();

        public static Task<T> DeleteGet<T>(RestCommands command, string token, params string[] args) where T : class
        {
            // Example: GetAddressByPos with args "38.7" and "-9.1" gives
            // "{base}/api/GetAddressByPos/38.7/-9.1". The enum's ToString supplies its name.
            string url = CommandUrl(command) + string.Concat(args.Select(arg => "/" + Escape(arg)));
            // Only OrdersClear is sent as DELETE; every other command through this method is GET.
            var method = command == RestCommands.OrdersClear ? HttpMethod.Delete : HttpMethod.Get;
            return SendAsync<T>(new HttpRequestMessage(method, url), token);
        }

        public static Task<TResp> PostPut<TResp, TReq>(RestCommands command, TReq data, string token = null) where TResp : class
        {
            // The data is serialized by Newtonsoft and sent as a UTF-8 JSON body with POST.
            var request = new HttpRequestMessage(HttpMethod.Post, CommandUrl(command))
            {
                Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
            };
            return SendAsync<TResp>(request, token);
        }

        public static async Task<CmdResponse> PostFile(string path, string orderId, string locationId, string fileName, string token)
        {
            byte[] data;
            try
            {
                // An unreadable file returns null without any request, the same answer as an
                // unreachable server.
                data = File.ReadAllBytes(path);
            }
            catch
            {
                return null;
            }
            string url = CommandUrl(RestCommands.PhotosCreate) + "/" + Escape(orderId) + "/" + Escape(locationId) + "/" + Escape(fileName);
            return await SendAsync<CmdResponse>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(data) }, token).ConfigureAwait(false);
        }

        private static string CommandUrl(RestCommands command)
        {
            // TrimEnd stops a trailing slash from doubling. An unset variable gives a relative
            // "/api/..." URL, which HttpClient without a BaseAddress rejects inside SendAsync's
            // try, so the call yields null.
            return (Environment.GetEnvironmentVariable("FREEZER_SERVER") ?? string.Empty).TrimEnd('/') + "/api/" + command;
        }

        private static string Escape(string arg)
        {
            // An empty argument would leave an empty segment ("a//b"), so it is sent as "-".
            // EscapeDataString also escapes "/": "Rua A/1" becomes "Rua%20A%2F1".
            return Uri.EscapeDataString(string.IsNullOrEmpty(arg) ? "-" : arg);
        }

        private static async Task<T> SendAsync<T>(HttpRequestMessage request, string token) where T : class
        {
            if (token != null)
            {
                // TryAddWithoutValidation adds the raw token without header format checks.
                request.Headers.TryAddWithoutValidation("token", token);
            }
            // The same cancellation covers both the send and the reading of the body.
            using (var timeout = new CancellationTokenSource(Timeout.Value ?? TimeSpan.FromSeconds(5)))
            {
                try
                {
                    using (var response = await client.SendAsync(request, timeout.Token).ConfigureAwait(false))
                    {
                        string body = await response.Content.ReadAsStringAsync(timeout.Token).ConfigureAwait(false);
                        // The status code is not checked, so an error status with a JSON body
                        // still deserializes. A non-JSON body throws and yields null, and a body
                        // of "null" also gives null.
                        return JsonConvert.DeserializeObject<T>(body);
                    }
                }
                catch
                {
                    return null;
                }
                finally
                {
                    // The request is disposed after each attempt, so every retry must build a new
                    // one; ExecRestRequest does this by calling the lambda again.
                    request.Dispose();
                }
            }
        }
    }
}
