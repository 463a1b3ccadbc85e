/*
 * Shared enumerations: where orders are fetched from, order states, list column codes and the
 * supervisor profile code.
 */
namespace FreezerReader
{
    public enum GetOrdersSource
    {
        FromServer,
        LocalOnly
    }

    public enum OrdersStatus
    {
        OnHold = 1,
        Pending = 2,
        Verifying = 3,
        Completed = 4
    }

    public enum SelectedColumn
    {
        MODULE = 0,
        MODEL_DESCRIP = 1,
        DATE = 2,
        STATUS = 4,
        LOCAL_DESCRIP = 8
    }

    public enum UserProfile
    {
        SUPERVISOR = 2
    }
}
