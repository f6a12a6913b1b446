/*
 * Picks adapter detection and adapter hardware for the current platform, then answers adapter
 * configuration requests through that hardware. DetectAdapters must run first and may run only
 * once: it sets m_adapterHardware, which every lookup and the DetectionFinished event depend on.
 * Before that call, lookups log an error and return null. It also relays the hardware's
 * licence-adapter-assigned signal to callers. Handlers registered before the signal are queued and
 * run once when it arrives; handlers registered after it run at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// A singleton class to provide infrastructure to setup network adapters according to the current hardware
    /// platform and adapter detection.
    /// </summary>
    public class NetworkAdapters : Singleton<NetworkAdapters>
    {
        /// <summary>
        /// Verbose traces in this class fall below the Information level set here.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkAdapters", SourceLevels.Information);

        public NetworkAdapters()
        {
        }

        public TalberenAdapterUtils TalberenAdapters { get; private set; }
        public EmbeddedAdapterUtils EmbeddedAdapters { get; private set; }

        /// <summary>
        /// Create the adapter hardware from the process hardware platform, and then detect the available adapters on the hardware.
        /// <param name="saveAdapterSelectionOnDisk">True to save the adapter selection, false otherwise</param>
        /// </summary>
        public void DetectAdapters(DetectionScope scope, bool fixBadStatusRestoreSettings = false, bool saveAdapterSelectionOnDisk = false)
        {
            // m_adapterHardware doubles as the "already detected" flag, so a second call goes to
            // the throw below.
            if (m_adapterHardware == null)
            {
                // Detection is chosen separately from the hardware branch below, so a console can
                // pair embedded hardware with any of the detection kinds, including the fallback.
                var adapterDetection = SetupDetectionFromEnvironment();
                if (ProcessUtil.HardwarePlatform == HardwarePlatform.PC)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: Talberen adapter utils");
                    TalberenAdapters = new TalberenAdapterUtils(adapterDetection, scope, saveAdapterSelectionOnDisk);
                    m_adapterHardware = new TalberenHardware(TalberenAdapters);
                }
                else if (ProcessUtil.IsOnAConsole)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: Embedded adapter utils");
                    EmbeddedAdapters = new EmbeddedAdapterUtils(adapterDetection, scope, saveAdapterSelectionOnDisk);
                    m_adapterHardware = new EmbeddedHardware(EmbeddedAdapters, fixBadStatusRestoreSettings);
                }
                else
                {
                    // Only the Talberen and embedded platforms have adapter hardware; any other
                    // platform cannot continue.
                    throw new InvalidOperationException(
                        $"Cannot determine adapter hardware from hardware platform ({ProcessUtil.HardwarePlatform})");
                }
                // Subscribing before DetectAdapters runs means an assignment raised during
                // detection is not missed.
                m_adapterHardware.LicenceAdapterAssigned += AdapterHardwareOnLicenceAdapterAssigned;
                m_adapterHardware.DetectAdapters(scope);

                // The instance is not stored; only its construction matters here.
                new RootCmds();
            }
            else
            {
                throw new InvalidOperationException($"Adapter Hardware already defined");
            }
        }

        /// <summary>
        /// Event to be raised when all adapters have been detected.  
        /// </summary>
        public event EventHandler DetectionFinished
        {
            // Both accessors go straight to m_adapterHardware, so subscribing or unsubscribing
            // before DetectAdapters dereferences null.
            add => m_adapterHardware.AllAdaptersDetectionFinishedChanged += value;
            remove => m_adapterHardware.AllAdaptersDetectionFinishedChanged -= value;
        }

        /// <summary>
        /// Handle the initialization of the licence adapter with the event pattern. This method will return immediately if 
        /// the adapter has already been initialised.
        /// </summary>
        /// <param name="eventHandler">The event handler to register</param>
        public void RegisterLicenceAdapterAssignedEventHandler(EventHandler eventHandler)
        {
            PriroraAssert.Assert(eventHandler != null, "Event handler to register must not be null");

            // Once the licence adapter is assigned, the handler is called at once with a null
            // sender instead of being queued.
            if (m_licenceAdapterInitialised)
            {
                eventHandler(null, EventArgs.Empty);
                return;
            }

            m_licenceAdapterEventHandlers.Add(eventHandler);
        }

        /// <summary>
        /// Get the adapter config information for a given generic adapter ID
        /// </summary>
        public AdapterConfig GetAdapterConfig(NetAdapterId id)
        {
            if (m_adapterHardware == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(GetAdapterConfig)}: cannot get adapter information, adapter hardware is null");
                return null;
            }

            AdapterUtils utils = null;
            // On Talberen only the LAN adapter is served by the Talberen utils; other ids fall through
            // and return null.
            bool isTalberen = ProcessUtil.HardwarePlatform == HardwarePlatform.PC && TalberenAdapters != null &&
                           id == NetAdapterId.Lan;
            bool isEmbedded = ProcessUtil.IsOnAConsole && EmbeddedAdapters != null;
            
            if (isTalberen)
            {
                utils = TalberenAdapters;
            }
            else if (isEmbedded)
            {
                utils = EmbeddedAdapters;
            }
            // The null-conditional chain sends a missing utils object, a missing saved adapter or
            // an empty unique ID to the else branch. The ID is then resolved through the string
            // overload.
            string currentAdapterUniqueIdentifier = utils?.GetCurrentSavedAdapter(id)?.GetAdapterUniqueIdentifier();
            if (!string.IsNullOrEmpty(currentAdapterUniqueIdentifier))
            {
                var adapterConfig = GetAdapterConfig(currentAdapterUniqueIdentifier);
                // Only the LAN result goes through the utils' loopback substitution; other ids
                // return the hardware's config unchanged.
                return id == NetAdapterId.Lan ? utils.SetLanAdapterIpAddressToLoopbackIfInvalid(adapterConfig) : adapterConfig;
            }
            else
            {
                // The doubled braces in the interpolated string leave literal {0} and {1}
                // placeholders, which TraceEvent fills from the platform and id arguments.
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(GetAdapterConfig)}: adapter requested with no valid adapter hardware instance. Platform is {{0}} and adapter is {{1}}", ProcessUtil.HardwarePlatform, id);
                return null;
            }
        }

        /// <summary>
        /// Get the adapter configuration for a given unique ID.
        /// </summary>
        /// <param name="adapterId">The GUID of the adapter to retrieve.</param>
        public AdapterConfig GetAdapterConfig(string adapterId)
        {
            if (m_adapterHardware == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(GetAdapterConfig)}: cannot get adapter information, adapter hardware is null");
                return null;
            }

            // Lookup by unique ID is delegated entirely to the hardware object chosen in
            // DetectAdapters.
            return m_adapterHardware.GetAdapterConfig(adapterId);
        }

        public AdapterConfig GetLicenceAdapterConfiguration()
        {
            if (m_adapterHardware == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(GetAdapterConfig)}: cannot get adapter information, adapter hardware is null");
                return null;
            }

            return m_adapterHardware.GetLicenceAdapterConfig();
        }

        private void AdapterHardwareOnLicenceAdapterAssigned(object sender, EventArgs e)
        {
            // The flag is set before the queued handlers run, so a handler that registers from
            // inside a callback is invoked at once. It is not added to the list while that list is
            // being walked.
            m_licenceAdapterInitialised = true;
            m_licenceAdapterEventHandlers.ForEach(eventHandler => eventHandler(null, EventArgs.Empty));
            // Clearing the list ensures each queued handler runs exactly once.
            m_licenceAdapterEventHandlers.Clear();
        }

        /// <summary>
        /// Chooses detection by hardware platform and, on a Tempest console, by product file
        /// structure. A console whose file structure is neither Live nor Broadcast, or any unlisted
        /// platform, reaches the fallback at the end.
        /// </summary>
        private AdapterDetection SetupDetectionFromEnvironment()
        {
            if (ProcessUtil.HardwarePlatform == HardwarePlatform.PC)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: Talberen");
                return new TalberenAdapterDetection();
            }

            if (ProcessUtil.HardwarePlatform == HardwarePlatform.TempestConsole)
            {
                if (SystemFilePaths.AppProductFileStructure == SystemFilePaths.ProductFileStructure.TempestLive)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: Live");
                    return new LiveAdapterDetection();
                }

                if (SystemFilePaths.AppProductFileStructure == SystemFilePaths.ProductFileStructure.TempestBroadcast)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: Broadcast");
                    return new BroadcastFppAdapterDetection();
                }
            }
            else if (ProcessUtil.HardwarePlatform == HardwarePlatform.TempestMeterBridge)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: MB");
                return new MeterBridgeAdapterDetection();
            }
            
            // Same doubled-brace pattern as above: {0} and {1} are filled by the two trailing
            // arguments.
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(SetupDetectionFromEnvironment)}: could not determine a DetectionInfo from file structure \"{{0}}\" and hardware platform \"{{1}}\"", SystemFilePaths.AppProductFileStructure, ProcessUtil.HardwarePlatform);
            return new FallbackAdapterDetection();
        }

        /// <summary>
        /// Null until DetectAdapters succeeds; set once and never replaced.
        /// </summary>
        private AdapterHardware m_adapterHardware;
        private bool m_licenceAdapterInitialised;
        /// <summary>
        /// Handlers waiting for the licence adapter; emptied after they are invoked.
        /// </summary>
        private List<EventHandler> m_licenceAdapterEventHandlers = new List<EventHandler>();
    }
}
