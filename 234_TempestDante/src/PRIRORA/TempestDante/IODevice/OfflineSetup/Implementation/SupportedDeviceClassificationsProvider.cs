#region Using Directives

using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> A Supported Device classification provider. </summary>
    public sealed class SupportedDeviceClassificationsProvider : Singleton<SupportedDeviceClassificationsProvider>
    {
        #region Construction

        /// <summary> Initializes a new instance of the SupportedDeviceClassificationsProvider class. </summary>
        public SupportedDeviceClassificationsProvider()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// An enumeration of all the Supported Device Classifications
        /// </summary>
        public IEnumerable<DanteDeviceClassification> AllSupportedDeviceClassifications
        {
            // The host's list is filtered to DanteDeviceClassification entries, so entries of
            // other types are silently dropped. The list is evaluated again on every enumeration.
            get { return DanteDevicesHost.Instance.SupportedClassifications.OfType<DanteDeviceClassification>(); }
        }

        #endregion
    }
}
