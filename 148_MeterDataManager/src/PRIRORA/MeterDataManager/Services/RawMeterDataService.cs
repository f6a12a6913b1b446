/*
 * WCF raw meter data endpoint service that inherits the subscription handling and reports
 * interface version 1.
 */
using PRIRORA.MeterDataServices;
using System.ServiceModel;

namespace PRIRORA.MeterDataManager.Services
{
    public class RawMeterDataService : MeterDataEndpointService, IRawMeterDataService
    {
        private const int serviceInterfaceVersion = 1;

        public int RawMeterDataServiceVersion()
        {
            return serviceInterfaceVersion;
        }
    }
}
