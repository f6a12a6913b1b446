/*
 * Models an offset level as a real-valued generic function with a mapped-range dB knob, snapshot
 * storage and no grouping, and fans its state out to a set of ToolbarDesigner handlers. The
 * constructor creates and assigns an automatic control. Its PrepareChanged args are cached and
 * forwarded to each handler, and its DisplayChanged event pushes the function's last displayed
 * value to every handler. Handlers join through SelectBookmark and leave through ResolveClient,
 * and their nextVariable events are sent back out through the automatic control. One lock guards
 * the handler set, and hardware updates go to SelectQueue on the domain loader.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.DomainLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ObjectTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using MappedValue = PRIRORA.GenericFunctionLib.MappedRangeKnobGenericAssignerFunction.MappedValue;

namespace AudioServer
{
    class AddinSettings : RealGenericFunction
    {
        #region private static readonly RealValueEventArgs WrapperID = new RealValueEventArgs(0);
        /// <summary>
        /// Initial value of the function, handed to the base constructor together with the two
        /// constants below.
        /// </summary>
        private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0);
        #endregion
        #region private static readonly MappedValue targetValue = new MappedValue(-40, 100);
        /// <summary>
        /// These three mapped pairs are passed, in this order, to the mapped-range knob function
        /// built in the constructor, and are shared by every instance.
        /// </summary>
        private static readonly MappedValue firstWrapper = new MappedValue(-40, 100);
        #endregion
        #region private static readonly MappedValue thresholdOption = new MappedValue(40, 1);
        private static readonly MappedValue wrapperHandle = new MappedValue(40, 1);
        #endregion
        #region private static readonly MappedValue num = new MappedValue(0, 50);
        private static readonly MappedValue valuesCount = new MappedValue(0, 50);
        #endregion
        #region private static readonly string[] firstInit = { "Dpth", "Depth", "Slave Depth" };
        /// <summary>
        /// Legend texts handed to the knob function.
        /// </summary>
        private static readonly string[] childSession =
        {
            "Dpth", "Depth", "Slave Depth"
        };
        #endregion
        private const double keywordsLength = -40; // set to the lowest comp thresh
        private const double optionsMap = 40; // add 40 db for unity gain
        private const double url = 0;
        private readonly AutoEventAssignerControl managerID;
        /// <summary>
        /// Last PrepareEventArgs received from the automatic control, cached so that handlers
        /// registered later still receive it; it stays null until the first event.
        /// </summary>
        private PRIRORA.NetworkTypes.PrepareEventArgs lineList;

        /// <summary>
        /// Registered handlers; read or changed only while holding nextKeywords.
        /// </summary>
        private readonly HashSet<ToolbarDesigner> optionsLength =
            new HashSet<ToolbarDesigner>();

        private readonly object nextKeywords = new object();

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate and call handlers without
        /// holding it, and the enumeration does not fail if SelectBookmark or ResolveClient change
        /// the set meanwhile.
        /// </summary>
        IEnumerable<ToolbarDesigner> InsertRegistry()
        {
            lock (nextKeywords)
                return new HashSet<ToolbarDesigner>(optionsLength);

        }

        #region public AddinSettings(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, AudioEngine audioEngine, IThresholdFunction thresholdFunction, AutoSection nextReason) : base(WrapperEventArgs, ThresholdValue, OffsetValue, Double.NaN, Double.NaN, false)
        private readonly ControlAttribute.DomainLoader activeAddress;

        public AddinSettings(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ControlAttribute.DomainLoader nodeLength, AutoSection nextReason) : base(wrapperID, keywordsLength, optionsMap, Double.NaN, Double.NaN, false)
        
       {
           // A null loader would make every UpdateHardware call fail, so it is rejected up front.
           PriroraAssert.Assert(nodeLength != null);
           activeAddress = nodeLength;
            this.SetFunctions(
                new MappedRangeKnobGenericAssignerFunction(
                    queryHeader,
                    currentKeywords,
                    firstUserData,
                    timerMap,
                    DisplayAs.OffsetDbKnob,
                    childSession,
                    this,
                    firstWrapper,
                    wrapperHandle,
                    valuesCount,
                    shouldUpdateDomain: true),
                new OffsetRealSnapshotStorageGenericStorage(this, nextReason),

                new NoGenericGrouping(this));

            // Both events are subscribed before the control is assigned to this function's
            // assigner function, so the handlers are in place once the link exists.
            managerID = new AutoEventAssignerControl("Automatic", AssignerRegularity.TalkbackGroup, 0, 0);
            managerID.PrepareChanged += ExitAssistant;
            managerID.DisplayChanged += DeleteActivity;
            Assigner.TheAssigner.Assign(managerID, this.GenericAssignerFunction);
        }
        #endregion

        /// <summary>
        /// Caches the args even when null; only a non-null value is forwarded, to every handler in
        /// a snapshot of the set.
        /// </summary>
        private void ExitAssistant(object queryHeader, PRIRORA.NetworkTypes.PrepareEventArgs currentKeywords)
        {
            lineList = currentKeywords;
            if (lineList != null)
                foreach (var handler in InsertRegistry())
                    handler.IncreaseToolbar(lineList);

        }

        /// <summary>
        /// The event payload is not used; instead, the function's last displayed value is resent to
        /// each handler, and nothing is sent while no value has been displayed yet.
        /// </summary>
        private void DeleteActivity(object queryHeader, PRIRORA.NetworkTypes.ValueEventArgs currentKeywords)
        {
            var values = GenericAssignerFunction.LastDisplayedValue;
            if (values != null)
                foreach (var handler in InsertRegistry())
                    handler.SendToDisplays(values);
        }

        #region internal void SelectBookmark(AuxMixFunction auxMixFunction)
        /// <summary>
        /// Registers a handler and brings it up to date at once: it receives the cached prepare
        /// args and the last displayed value if either exists, and its nextVariable event is routed
        /// to the automatic control.
        /// </summary>
        internal void SelectBookmark(ToolbarDesigner queryHeader)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(queryHeader != null);
            lock (nextKeywords)
                optionsLength.Add(queryHeader);
            queryHeader.nextVariable += NavigateXmlFile;

            // Read into a local so that a concurrent ExitAssistant cannot change the value between
            // the null check and the call.
            var tmp = lineList;
            if (tmp != null)
                queryHeader.IncreaseToolbar(tmp);

            var values = GenericAssignerFunction.LastDisplayedValue;
            if (values != null)
                queryHeader.SendToDisplays(values);
        }
        #endregion

        #region internal void ResolveClient(AuxMixFunction auxMixFunction)
        /// <summary>
        /// Reverses SelectBookmark: the handler is removed under the lock, then its event link to
        /// NavigateXmlFile is dropped.
        /// </summary>
        internal void ResolveClient(ToolbarDesigner queryHeader)
        {
            lock (nextKeywords)
                optionsLength.Remove(queryHeader);
            queryHeader.nextVariable -= NavigateXmlFile;
        }
        #endregion

        #region private void BindCreators(AutoMode autoMode)
        /// <summary>
        /// Sends the value to the automatic control.
        /// </summary>
        private void NavigateXmlFile(PRIRORA.NetworkTypes.ValueEventArgs queryHeader)
        {
            this.managerID.Send(queryHeader);
        }
        #endregion

        /// <summary>
        /// Apply this value to the DomainFunction in the AudioEngine.
        /// </summary>
        protected override void UpdateHardware()
        {
            activeAddress.SelectQueue();
        }
    }
}
