/*
 * Tracks the clock settings, that is the chosen sync source with its extra input number and a
 * sample rate, and sends each one to the factory when it is set. Outgoing values start at -1,
 * meaning not set, and SaveOptions resends only the values that are set. In the other direction,
 * UpdateServer is registered with the factory in the constructor. It reads the reported sample
 * rate and counts, raises dataEnabled when the rate changes, and tells every ToolboxProvider
 * listener when the counts change. The cancelCount lock guards the outgoing values and
 * currentCaption guards the listener list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    public class DeploymentSettings
    {
        /// <summary>
        /// -1 marks a value that has not been set. The codes 0 to 7 are the values sent for each
        /// SyncSource in the table below.
        /// </summary>
        public const int queryID = -1;
        public const int activeFont = 0;
        public const int sessionCache = 1;
        public const int uriHandle = 2;
        public const int pathCache = 3;
        public const int uriCache = 4;
        public const int previousHandler = 5;
        public const int activePropStore = 6;
        public const int session = 7;
        protected Object cancelCount = new Object();
        private readonly XmlFileFactory queryLength;
        private double reasonEnabled = queryID;
        private int propStoreSet = queryID;
        private int parentFont = queryID;
        private int namesDisposed = queryID;
        private double? nameHandle;
        private int? propStoreLength;
        private int? firstHandler;
        private static readonly SeverityTraceSource cancelList = new SeverityTraceSource("ClockControl", true);
        /// <summary>
        /// Each SyncSource maps to a distinct code, so XmlFileScope can find the source again from
        /// its code.
        /// </summary>
        private static readonly Dictionary<SyncSource,int> syncObjectDisposed = new Dictionary<SyncSource,int>
        {
            { SyncSource.Word, activeFont },
            { SyncSource.Madi, sessionCache },
            { SyncSource.WordOrMadi, uriHandle },
            { SyncSource.AdatSync9Pin, pathCache },
            { SyncSource.AdatLightpipe, uriCache },
            { SyncSource.Video, previousHandler },
            { SyncSource.WordOrVideo, activePropStore },
            { SyncSource.WordOrMadiOrVideo, session },
        };
        public DeploymentSettings(XmlFileFactory queryID)
        {
            queryLength = queryID;
            queryLength.ClearPlugin(54, UpdateServer);
        }
        public delegate void ReferenceLayout(BuilderSite sampleRateData);
        private readonly Object currentCaption = new Object();
        private readonly List<ToolboxProvider> categoryLength = new List<ToolboxProvider>();
      	public event ReferenceLayout dataEnabled;
        public void GenerateSelection()
        {
            // Message 52 carries the source code and one extra int: parentFont for code 5,
            // namesDisposed for code 6, and 0 otherwise. For example, code 5 with parentFont 2
            // sends 5 then 2. Both callers in this class hold cancelCount when they call it.
            PageProvider triggerSettings = PageProvider.ReplaceDeployment(52, 8192);
            triggerSettings.ExtractPackage(propStoreSet);
            int i = 0;
            switch(propStoreSet)
            {
                case 5: i = parentFont; break;
                case 6: i = namesDisposed; break;
                default:
                    break;
            }
            triggerSettings.ExtractPackage(i);
            triggerSettings.CloseEmulator();
            queryLength.QuoteDeployment(triggerSettings, false);
        }
        /// <summary>
        /// Only the arguments that are given overwrite the stored values, and message 52 is sent
        /// every time, even when all three are null.
        /// </summary>
        internal void CheckForm(int? queryID = null, int? activeFont = null, int? sessionCache = null)
        {
            lock(cancelCount)
            {
                if(queryID.HasValue)
                    propStoreSet = queryID.Value;
                if(activeFont.HasValue)
                    parentFont = activeFont.Value;
                if(sessionCache.HasValue)
                    namesDisposed = sessionCache.Value;
                GenerateSelection();
            }
        }
        public void CheckForm(SyncSource? queryID = null, int? activeFont = null, int? sessionCache = null)
        {
            int? t = null;
            if(queryID.HasValue)
            {
                int v;
                // A source missing from the table is logged and leaves the stored code unchanged.
                // The other two values are still applied and sent.
                if(syncObjectDisposed.TryGetValue(queryID.Value, out v))
                    t = v;
                else
                    cancelList.TraceEvent(TraceEventType.Error, 0, "Failed to find DSP value to send for sync source {0}", queryID.Value);
            }
            CheckForm(t, activeFont, sessionCache);
        }
        public void ReduceAssembly()
        {
            PageProvider displaySettings = PageProvider.ReplaceDeployment(50, 8192);
            displaySettings.SplitProject(reasonEnabled);
            displaySettings.CloseEmulator();
            queryLength.QuoteDeployment(displaySettings, false);
        }
        public double TestDockingPane
        {
            get
            {
                lock(cancelCount)
                    return reasonEnabled;
            }
            set
            {
                lock(cancelCount)
                {
                    reasonEnabled = value;
                    ReduceAssembly();
                }
            }
        }
        public void SaveOptions()
        {
            lock(cancelCount)
            {
                // The source is resent only if it is set and, for codes 5 and 6, its matching
                // extra input is set too. For example, code 6 with namesDisposed -1 is skipped.
                // The rate is resent only if it is not -1.
                if(propStoreSet != queryID && ((propStoreSet != previousHandler || parentFont != queryID) && (propStoreSet != activePropStore || namesDisposed != queryID)))
                    GenerateSelection();
                if(reasonEnabled != queryID)
                    ReduceAssembly();
            }
        }
        public interface ToolboxProvider
        {
            void UncheckView(XmlFileScope queryID);
        }
        public void UnregisterOutline(ToolboxProvider queryID)
        {
            lock(currentCaption)
            {
                categoryLength.Add(queryID);
                // DeployBuilder runs at once, so every listener, old and new, hears the current
                // counts if they are already known.
                DeployBuilder();
            }
        }
        private void NavigateSolution()
        {
            lock(currentCaption)
            {
                if(nameHandle.HasValue)
                {
                    ClearStore(new BuilderSite(nameHandle.Value));
                }
            }
        }
        public class BuilderSite
        {
            public BuilderSite(double queryID)
            {
                ActualSampleRate = queryID;
            }
            public double ActualSampleRate { get; private set; }
        }
        private void ClearStore(BuilderSite queryID)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot turn the call into a null call.
            ReferenceLayout handlers = dataEnabled;
            if(handlers != null)
                handlers(queryID);
        }
        public class XmlFileScope
        {
            public XmlFileScope(int queryID, int activeFont, int sessionCache)
            {
                // Reverse lookup from the code. An unknown code is logged and falls back to
                // default(SyncSource).
                if(syncObjectDisposed.ContainsValue(queryID))
                    ActualClockSource = syncObjectDisposed.First(queryLength => queryLength.Value == queryID).Key;
                else
                {
                    cancelList.TraceEvent(TraceEventType.Error, 0, "Failed to find SyncSource for sync value {0}", queryID);
                    ActualClockSource = default(SyncSource);
                }
                ActualClockMadiInput = activeFont;
                ActualClockBlacklightInput = sessionCache;
            }
            public SyncSource ActualClockSource { get; private set; }
            public int ActualClockMadiInput { get; private set; }
            public int ActualClockBlacklightInput { get; private set; }
        }
        private void DeployBuilder()
        {
            lock(currentCaption)
            {
                // Nothing is sent until at least one listener is registered and UpdateServer has
                // delivered both counts.
                if(categoryLength.Any() && propStoreLength.HasValue && firstHandler.HasValue)
                {
                    // The second count goes to ActualClockMadiInput for code 5, to
                    // ActualClockBlacklightInput for code 6, and is 0 otherwise. For example,
                    // counts of 5 and 2 give XmlFileScope(5, 2, 0).
                    int activeFont = propStoreLength.Value == previousHandler ? firstHandler.Value : 0;
                    int namesDisposed = propStoreLength.Value == activePropStore ? firstHandler.Value : 0;
                    foreach(ToolboxProvider svtPage in categoryLength)
                        svtPage.UncheckView(new XmlFileScope(propStoreLength.Value, activeFont, namesDisposed));
                }
            }
        }
        private void UpdateServer(IconFactory queryID)
        {
            // Only the second ConnectPlugin result and the third and fourth DeployIcon results are
            // kept. The results of the other calls are discarded.
            queryID.ConnectPlugin();
            double sampleRate = queryID.ConnectPlugin();
            queryID.DeployIcon();
            queryID.DeployIcon();
            int num_peripherals = queryID.DeployIcon();
            int num_ext_clk_sources = queryID.DeployIcon();
            queryID.ToggleMethod();
            // While nameHandle is null the lifted != is already true, so the first reply always
            // raises dataEnabled. After that, only a changed rate does.
            if(sampleRate != nameHandle || nameHandle == null)
            {
                nameHandle = sampleRate;
                NavigateSolution();
            }
            // The counts follow the same rule: the first reply always notifies listeners, and
            // later replies do so only when either count changes.
            if(num_peripherals != propStoreLength || num_ext_clk_sources != firstHandler || propStoreLength == null || firstHandler == null)
            {
                propStoreLength = num_peripherals;
                firstHandler = num_ext_clk_sources;
                DeployBuilder();
            }
        }
    }
}
