using PRIRORA.MeterDataServices;
using System;
using System.ServiceModel;

namespace PRIRORA.MeterDataManager.Services
{
    /// <summary>
    /// A distributor service that reports interface version 1 to its callers.
    /// </summary>
    class MeterDataDistributorService : MeterDataEndpointService, IMeterDataDistributorService
    {
        private const int serviceInterfaceVersion = 1;

        /// <summary>
        /// Get the Version Number of MeterDataDistributor Service Endpoint
        /// </summary>
        public int MeterDataDistributorServiceVersion()
        {
            return serviceInterfaceVersion;
        }
    }
}
