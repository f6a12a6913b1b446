/*
 * A singleton that holds four meter settings, which its streams name attack rate, release rate,
 * peak hold duration and overload hold duration, each kept in a backing field with a default. Each
 * public setter stores the value and pushes it to its ProjectStreamRegistryTree once that exists.
 * For the two int settings, the setter also recomputes a cached signed rate through
 * DisconnectAspectAndTestStream, and ListMemory reads those rates. NavigateDatabaseAndTestStream
 * must run first to create the streams and, through UpdateDeploymentAndTestStream, the
 * FunctionViewerControls whose ValueChanged handlers copy incoming values back into the same
 * fields.
 */
using System;
using PRIRORA.DisplayUtils.DisplayMappings;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class QueueSetRegistryTree : Singleton<QueueSetRegistryTree>
    {
        /// <summary>
        /// Peak hold duration setting, default 1.
        /// </summary>
        public double ViewTeltanexAndTestStream
        {
            get { return variableTokenAndcancelInitialized; }
            set
            {
                // Any value above 10 is stored as 11, so 25 becomes 11 while 10 is kept. There is
                // no lower clamp.
                if (value > 10)
                    value = 11; // violating the range doesn't appear to work through the scripting interface. It just uses the old value. So set to the closest value in the range.
                variableTokenAndcancelInitialized = value;
                // The stream is null until NavigateDatabaseAndTestStream runs, and until then the
                // value is only stored.
                if (lastDataAndcancelInitialized != null)
                    lastDataAndcancelInitialized.ProcessForm(new RealValueEventArgs(variableTokenAndcancelInitialized), false);
            }
        }        

        /// <summary>
        /// Handler for the peak hold control. It copies the control's RealValue into the backing
        /// field without the setter's clamp and without pushing to the stream.
        /// </summary>
        private void JoinControlAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            if (activeOptionsAndcancelInitialized.Value is RealValueEventArgs)
            {                              
                var regularityAnalyzer = activeOptionsAndcancelInitialized.Value as RealValueEventArgs;               
                variableTokenAndcancelInitialized = regularityAnalyzer.RealValue;
            }
        }
        
        /// <summary>
        /// Overload hold duration setting, default 5.
        /// </summary>
        public double ChangeSolutionAndTestStream
        {
            get { return wrapperAvailableAndcancelInitialized; }
            set
            {
                // A value above windowHandleAndcancelInitialized (60) is stored as
                // parentNamesAndcancelInitialized (61).
                if (value > windowHandleAndcancelInitialized)
                    value = parentNamesAndcancelInitialized; // violating the range doesn't appear to work through the scripting interface. It just uses the old value. So set to the closest value in the range.
                wrapperAvailableAndcancelInitialized = value;
                if (versionSetAndcancelInitialized != null)
                    versionSetAndcancelInitialized.ProcessForm(new RealValueEventArgs(wrapperAvailableAndcancelInitialized), false);
            }
        }

        /// <summary>
        /// Overload hold counterpart of JoinControlAndTestStream, likewise unclamped.
        /// </summary>
        private void PublishProjectAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            if (handlerInitializedAndcancelInitialized.Value is RealValueEventArgs)
            {                              
                var regularityAnalyzer = handlerInitializedAndcancelInitialized.Value as RealValueEventArgs;               
                wrapperAvailableAndcancelInitialized = regularityAnalyzer.RealValue;
            }
        }
        
        /// <summary>
        /// Attack rate setting. The setter also refreshes the positive rate returned by
        /// DetachAndTestStream.
        /// </summary>
        public int SplitPartitionAndTestStream
        {
            get { return captionInstanceAndcancelInitialized; }
            set
            {
                captionInstanceAndcancelInitialized = value;                
                if (timerAndcancelInitialized != null)
                    timerAndcancelInitialized.ProcessForm(new RealValueEventArgs(captionInstanceAndcancelInitialized), false);
                // For example, 10 gives 20000 / 10 = 2000, and 0 gives 20000 because the divisor
                // falls back to 1.
                variableCacheAndcancelInitialized = DisconnectAspectAndTestStream(captionInstanceAndcancelInitialized, true);
            }
        }
        /// <summary>
        /// Defaults for the four settings. The cached rates below start from the same 10 and 500.
        /// </summary>
        private double variableTokenAndcancelInitialized = 1;
        private double wrapperAvailableAndcancelInitialized = 5;
        private int captionInstanceAndcancelInitialized = 10;
        private int filterDisposedAndcancelInitialized = 500;

        /// <summary>
        /// Attack control handler. It reads RealValueAsInt and refreshes the cached rate as the
        /// setter does, but never calls ProcessForm.
        /// </summary>
        private void ResolveDiskAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            if (nextOptionsAndcancelInitialized.Value is RealValueEventArgs)
            {
                var regularityAnalyzer = nextOptionsAndcancelInitialized.Value as RealValueEventArgs;
                captionInstanceAndcancelInitialized = regularityAnalyzer.RealValueAsInt;
                variableCacheAndcancelInitialized = DisconnectAspectAndTestStream(captionInstanceAndcancelInitialized, true);
            }
        }
        
        /// <summary>
        /// Cached positive rate from the attack setting, which ListMemory uses when no override is
        /// passed.
        /// </summary>
        public double DetachAndTestStream
        {
            get { return variableCacheAndcancelInitialized; }
        }
        /// <summary>
        /// Starts at 2000 to match the default of 10.
        /// </summary>
        private double variableCacheAndcancelInitialized = DisconnectAspectAndTestStream(10, true);

        /// <summary>
        /// Release rate setting. The setter refreshes the negative rate behind
        /// ViewComponentAndTestStream; for example, 500 gives -20000 / 500 = -40.
        /// </summary>
        public int FormatSolutionAndTestStream
        {
            get { return filterDisposedAndcancelInitialized; }
            set
            {
                filterDisposedAndcancelInitialized = value;
                if (syncObjectEnabledAndcancelInitialized != null)
                    syncObjectEnabledAndcancelInitialized.ProcessForm(new RealValueEventArgs(filterDisposedAndcancelInitialized), false);
                firstKeywordsAndcancelInitialized = DisconnectAspectAndTestStream(filterDisposedAndcancelInitialized, false);                                
            }
        }

        /// <summary>
        /// Release control handler, the counterpart of ResolveDiskAndTestStream.
        /// </summary>
        private void DetachToolboxAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            if (syncObjectCacheAndcancelInitialized.Value is RealValueEventArgs)
            {                                
                var regularityAnalyzer = syncObjectCacheAndcancelInitialized.Value as RealValueEventArgs;
                filterDisposedAndcancelInitialized = regularityAnalyzer.RealValueAsInt;
                firstKeywordsAndcancelInitialized = DisconnectAspectAndTestStream(filterDisposedAndcancelInitialized, false);                                            
            }
        }
        
        public double ViewComponentAndTestStream
        {
            get { return firstKeywordsAndcancelInitialized; }
        }
        
        /// <summary>
        /// Starts at -40 to match the default of 500.
        /// </summary>
        private double firstKeywordsAndcancelInitialized = DisconnectAspectAndTestStream(500, false);

        // ReSharper disable InconsistentNaming
        public const bool previousSessionAndcancelInitialized = true;
        public const int lockHeaderAndcancelInitialized = 11;
        public const int parentNamesAndcancelInitialized = 61;
        public const double versionTokenAndcancelInitialized = 40;
        public const double parentLineAndcancelInitialized = 10;
        public const double pathMapAndcancelInitialized = 40;
        public const double lastUserDataAndcancelInitialized = 40;
        public const double filterPositionAndcancelInitialized = 10;
        public const double generatorHeaderAndcancelInitialized = 40;
        public const double idCollectionAndcancelInitialized = 40;
        public const double sessionDisposedAndcancelInitialized = 100;
        public const double firstOutputAndcancelInitialized = 40;
        public const double nextAddressAndcancelInitialized = 0;
        public const double idCountAndcancelInitialized = 1;
        public const double parentNameAndcancelInitialized = 100;
        public const double nextGeneratorAndcancelInitialized = 10;
        public const double filterCollectionAndcancelInitialized = 100;
        public const double messageDisposedAndcancelInitialized = 1000;
        public const double cancelIDAndcancelInitialized = 500;
        public const double windowIDAndcancelInitialized = 0;
        public const double filterInstanceAndcancelInitialized = 10;
        public const double handlerTokenAndcancelInitialized = 1;        
        public const double lineCollectionAndcancelInitialized = 0;
        /// <summary>
        /// Upper bound for overload hold, used by the ChangeSolutionAndTestStream clamp and by the
        /// overload stream's constructor.
        /// </summary>
        public const double windowHandleAndcancelInitialized = 60;
        public const double parentCategoryAndcancelInitialized = 5;
        // ReSharper restore InconsistentNaming

        public static double variableCountAndcancelInitialized = 40;
        /// <summary>
        /// Computed once from the defaults, giving 2000 and -40. ListMemory uses them for
        /// SignalOverview, and nothing in this class updates them when the settings change.
        /// </summary>
        public static double containerPositionAndcancelInitialized = DisconnectAspectAndTestStream(10, true);        
        public static double currentContainerAndcancelInitialized = DisconnectAspectAndTestStream(500, false);

        private ProjectStreamRegistryTree timerAndcancelInitialized;
        private ProjectStreamRegistryTree syncObjectEnabledAndcancelInitialized;
        private ProjectStreamRegistryTree lastDataAndcancelInitialized;       
        private ProjectStreamRegistryTree versionSetAndcancelInitialized;
        private FunctionViewerControl nextOptionsAndcancelInitialized, syncObjectCacheAndcancelInitialized, activeOptionsAndcancelInitialized, handlerInitializedAndcancelInitialized;

        public QueueSetRegistryTree()
        {
            
        }

        /// <summary>
        /// Creates the four streams, then the controls. The Options flag yields 0 when the attack
        /// rate is instant and 1 otherwise, and that value goes to the attack stream's constructor.
        /// </summary>
        public void NavigateDatabaseAndTestStream()
        {
            var meterIntegration = Options.Options.IsMeterBallisticAttackRateInstant? 0 : 1;
            timerAndcancelInitialized = new ProjectStreamRegistryTree("MeterAttackRate", 0, AssignerRegularity.UserRange, 0, 10, meterIntegration, 100, new[] { "Att", "Attack Ratio" });
            syncObjectEnabledAndcancelInitialized = new ProjectStreamRegistryTree("MeterReleaseRate", 0, AssignerRegularity.UserRange, 0, cancelIDAndcancelInitialized, 100, messageDisposedAndcancelInitialized, new[] { "Rel", "Release Ratio" });
            lastDataAndcancelInitialized = new ProjectStreamRegistryTree("MeterPeakHoldDuration", 0, AssignerRegularity.UserRange, 0, 1, 0, 10, new[] { "PkH", "Peak Hold Duration" });
            versionSetAndcancelInitialized = new ProjectStreamRegistryTree("MeterOverloadHoldDuration", 0, AssignerRegularity.UserRange, 0, 5, 0, windowHandleAndcancelInitialized, new[] { "OvH", "Overload Hold Duration" });
            UpdateDeploymentAndTestStream();
        }

        /// <summary>
        /// Each call builds four new FunctionViewerControls by function name and subscribes the
        /// matching handler to each one.
        /// </summary>
        public void UpdateDeploymentAndTestStream()
        {       
            nextOptionsAndcancelInitialized = new FunctionViewerControl(new NetworkFunctionId("MeterAttackRate", AssignerRegularity.UserRange, 0, 0, AssignerFunctionLocation.NullLocation), null);
            nextOptionsAndcancelInitialized.ValueChanged += ResolveDiskAndTestStream;

            syncObjectCacheAndcancelInitialized = new FunctionViewerControl(new NetworkFunctionId("MeterReleaseRate", AssignerRegularity.UserRange, 0, 0, AssignerFunctionLocation.NullLocation), null);
            syncObjectCacheAndcancelInitialized.ValueChanged += DetachToolboxAndTestStream;

            activeOptionsAndcancelInitialized = new FunctionViewerControl(new NetworkFunctionId("MeterPeakHoldDuration", AssignerRegularity.UserRange, 0, 0, AssignerFunctionLocation.NullLocation), null);
            activeOptionsAndcancelInitialized.ValueChanged += JoinControlAndTestStream;

            handlerInitializedAndcancelInitialized = new FunctionViewerControl(new NetworkFunctionId("MeterOverloadHoldDuration", AssignerRegularity.UserRange, 0, 0, AssignerFunctionLocation.NullLocation), null);
            handlerInitializedAndcancelInitialized.ValueChanged += PublishProjectAndTestStream;
        }

        /// <summary>
        /// Converts a setting into a signed rate, 20000 divided by the value, made negative when
        /// cancelInitialized is false. For example, (500, false) gives -40.
        /// </summary>
        public static double DisconnectAspectAndTestStream(double urlList, bool cancelInitialized)
        {           
            // Zero or negative settings divide by 1, giving ±20000.
            double hold = (urlList > 0 ? urlList : 1);
            if (!cancelInitialized) {
                return -20000 / hold;
            }

            return 20000 / hold;
        }
    }
}
