using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils.Platform;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Detection for Talberen hardware
    /// </summary>
    public class TalberenHardware : AdapterHardware
    {
        #region private fields

        /// <summary>
        /// Set after the single detection pass, whether or not any adapter was found.
        /// </summary>
        private bool m_detectionCompleted;
        private const string AllPhysicalNetworkInterfacesQueryStr = @"SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=""True""";
        /// <summary>
        /// Configurations are fetched unfiltered so they can be paired with the physical adapters.
        /// </summary>
        private const string ConfigQueryStr = @"SELECT * FROM Win32_NetworkAdapterConfiguration";
        
        #endregion

        #region Constructor and properties

        /// <summary>
        /// Constructor for Talberen
        /// </summary>
        /// <param name="talberenAdapters">Talberen adapter utilities</param>
        public TalberenHardware(TalberenAdapterUtils talberenAdapters)
            : base(talberenAdapters, false)
        {
        }

        /// <summary>
        /// This is null if AdapterUtils holds another type.
        /// </summary>
        private TalberenAdapterUtils TalberenAdapterUtils { get { return AdapterUtils as TalberenAdapterUtils; } }
        #endregion

        #region Interface IHardware implementation

        /// <summary>
        /// Indicates if detection completed
        /// </summary>
        public override bool AllAdaptersDetectionCompleted { get { return m_detectionCompleted; } }

        /// <summary>
        /// Detect and wait for the required adapters to be detected
        /// </summary>
        public override void DetectAdapters(DetectionScope scope)
        {
            AdapterDetectionScope = scope;
            // Detection here is one synchronous pass. The flag and the finished event are both set
            // inside the lock.
            lock (m_lock)
            {
                DetectAllAdapters();
                
                m_detectionCompleted = true;
                
                OnAllAdaptersDetectionFinishedChanged();
            }

            // If detection timed out we want to force the state of the watcher as it wont be in the right state otherwise.
            Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
        }

        #endregion

        #region Image detection

        /// <summary>
        /// Detect all of the possible adapters in Talberen.
        /// </summary>
        private void DetectAllAdapters()
        {
            using (var wmiQueryPhysicalAdapters = new WmiQuery(AllPhysicalNetworkInterfacesQueryStr, Trace))
            using (var wmiQueryConfig = new WmiQuery(ConfigQueryStr, Trace))
            {
                wmiQueryPhysicalAdapters.Run();
                wmiQueryConfig.Run();

                // Both queries must return rows. Otherwise no adapters are created and no licence
                // adapter is set, but detection is still reported as completed.
                if (wmiQueryPhysicalAdapters.NumResults != 0 && wmiQueryConfig.NumResults != 0)
                {
                    // The results are materialised into lists so several helpers can enumerate
                    // them repeatedly.
                    var adapterMangementObjects = wmiQueryPhysicalAdapters.Objects.Cast<ManagementObject>().ToList();
                    var adapterConfigManagementObjects = wmiQueryConfig.Objects.Cast<ManagementObject>().ToList();

                    // Only valid enabled adapters are created. LAN and licence detection still see
                    // every physical adapter.
                    var enabledAdapters = TalberenAdapterUtils.GetValidEnabledAdapters(adapterMangementObjects);
                    
                    CreateAdapters(enabledAdapters);

                    DetectNonEmbeddedLanAdapter(adapterMangementObjects, adapterConfigManagementObjects);
                    DetectLicenceAdapter(adapterMangementObjects, adapterConfigManagementObjects);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "DetectNonEmbeddedLanAdapter: wmi query returned no results.");
                }
            }
        }

        /// <summary>
        /// If a non-embedded adapter with MediaStatus connected is not already detected by the factory, look for non-embedded
        /// adapter with valid/non auto configured IP and use it as Lan adapter.
        /// </summary>
        /// <param name="configQueryResult">Win32_NetworkAdapterConfiguration query result</param>
        private void DetectNonEmbeddedLanAdapter(List<ManagementObject> detectQueryResult, List<ManagementObject> configQueryResult)
        {
            // A LAN adapter saved earlier takes precedence, so no search is made.
            if (TalberenAdapterUtils.FindLatestSavedAdapter(NetAdapterId.Lan) != null)
            { return; }

            // If a bootstrap config exists, try using the best adapter available. We need to try again in case the adapter name has
            // changed since we saved it last time.
            if (TalberenAdapterUtils.FindAndSaveBestNonEmbeddedAdapterInfo(detectQueryResult, configQueryResult) != null &&
                TalberenAdapterUtils.InitialiseFromHostProvider(null))
            {
                return;
            }

            // Look for a non embedded lan adapter and try to use it
            string bestNonEmbeddedAdapterName = TalberenAdapterUtils.FindBestNonEmbeddedAdapterInfo(detectQueryResult, configQueryResult);
            // The fallback chooses the same adapter without saving it. It is looked up and
            // initialised only when a name was found.
            string adapterFriendlyName = bestNonEmbeddedAdapterName;
            AdapterConfig adapter = null;
            if (bestNonEmbeddedAdapterName != null)
            {
                adapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterFriendlyName);
            }
            // The name check keeps InitialiseFromHostProvider from being called with null a second
            // time when nothing was found.
            if (bestNonEmbeddedAdapterName != null && TalberenAdapterUtils.InitialiseFromHostProvider(adapter))
            { return; }

            Trace.TraceEvent(TraceEventType.Warning, 0, "DetectNonEmbeddedLanAdapter: No configurable LAN adapter was found!");
        }

        /// <summary>
        /// If the non-embedded adapter has not been found then search for a probable licence adapter
        /// </summary>
        /// <param name="configQueryResult">Win32_NetworkAdapterConfiguration query result</param>
        private void DetectLicenceAdapter(List<ManagementObject> detectQueryResult, List<ManagementObject> configQueryResult)
        {
            // This runs even when LAN detection returned early. The result of SetLicenceAdapter is
            // not checked, and there is no later retry.
            string adapterName = TalberenAdapterUtils.FindBestNonEmbeddedAdapterInfo(detectQueryResult, configQueryResult);
            if (adapterName != null)
            {
                SetLicenceAdapter(adapterName);
                return;
            }

            Trace.TraceEvent(TraceEventType.Warning, 0, "DetectLicenceAdapter: No licence adapter was found!");
        }
       
        #endregion
    }
}
