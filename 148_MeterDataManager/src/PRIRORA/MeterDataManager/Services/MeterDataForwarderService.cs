/*
 * WCF forwarder endpoint service that inherits the meter data subscription handling and reports
 * interface version 1.
 */
using PRIRORA.MeterDataServices;
using System.ServiceModel;

namespace PRIRORA.MeterDataManager.Services
{
    public class MeterDataForwarderService : MeterDataEndpointService, IMeterDataForwarderService
    {
        private const int serviceInterfaceVersion = 1;

        public int MeterDataForwarderServiceVersion()
        {
            return serviceInterfaceVersion;
        }
    }
}
