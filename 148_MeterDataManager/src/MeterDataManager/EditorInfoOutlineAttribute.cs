/*
 * A meter data endpoint service that also takes on the distributor, endpoint and keep-alive
 * service interfaces, and reports distributor service version 1 from a constant.
 */
using PRIRORA.MeterDataManager.Services;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkUtils.Platform;

namespace MeterDataManager
{
    internal class EditorInfoOutlineAttribute : MeterDataEndpointService, IMeterDataDistributorService,
        IMeterEndpointService, IKeepAlive
    {
        private const int variableCount = 1;

        public EditorInfoOutlineAttribute()
        {
        }

        public int MeterDataDistributorServiceVersion()
        {
            return variableCount;
        }
    }
}
