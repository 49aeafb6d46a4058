/*
 * Declares a factory that returns concrete RouteBL, StopBL and ReadingTypeBL classes rather than
 * interfaces.
 */
using TordeLio.OBTARO.BL.Impls;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IEntityManagerFactory
    {
        RouteBL GetRouteManager();
        StopBL GetStopManager();
        ReadingTypeBL GetReadingTypeManager();
    }
}
