using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.MeterDataServices;
using PRIRORA.UtilsLib;
using PRIRORA.MeterDataManager.Services;

namespace PRIRORA.MeterDataManager
{
    /// <summary>This class provides the semantics for all remote MeterDataSynchronization service operations.</summary>
    internal class LineFactoryActivityQueue : MeterDataEndpointService, IMeterDataDistributorService
    {
        /// <summary>
        /// The method returns the literal 1 rather than this constant; both must be changed
        /// together to bump the version.
        /// </summary>
        private const int DistributorServiceVersion = 1;

        /// <summary>
        /// Callers can compare this number to detect which service contract the distributor
        /// implements.
        /// </summary>
        public int MeterDataDistributorServiceVersion()
        {
            return 1;
        }
    }
}
