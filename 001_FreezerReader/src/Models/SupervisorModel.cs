/*
 * Fetches the orders report from the server with the stored token and returns it when the result
 * is E_OK.
 */
using System;

using System.Threading.Tasks;
using FreezerReader.Communications;
using static FreezerReader.DataTypes;

namespace FreezerReader.Models
{
    public class SupervisorModel : ISupervisorModel
    {
        public async Task<OrdersListReportResponse> GetStatisticsAsync(Action<string> ShowErrorAlert)
        {
            OrdersListReportResponse response = await ExecRestRequest.ExecAsync(
                () => RestRequests.DeleteGet<OrdersListReportResponse>(RestCommands.OrdersListReport, PersistentData.GetToken()));

            // Any other outcome, including no reply, comes back as a new response with
            // E_TOKEN_INVALID; the ShowErrorAlert callback is never called.
            if ((response != null) && (response.result == ErrorCode.E_OK))
                return response;

            return (new OrdersListReportResponse { result = ErrorCode.E_TOKEN_INVALID });
        }
    }
}
