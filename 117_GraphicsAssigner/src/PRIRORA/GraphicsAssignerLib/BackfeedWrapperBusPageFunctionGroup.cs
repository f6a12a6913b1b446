/*
 * Extends the bus-paged function group so that selected functions show only while the Path's
 * backfeed bus equals the group's current paged bus; otherwise they map to
 * CommonFunctionIds.NoFunctionId. AddBackfeedWrapperFunction records their names. On first use it
 * also creates a control assigned to the BackfeedBus function of the group's regularity and
 * regular. That control's prepare and display events update m_curBackfeedBus under
 * GroupManager.GroupContentLock and reapply the group's functions. Reapplying runs MapFunctionId,
 * which does the name check and bus comparison before the base class resolves any replace
 * placeholders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A BusPageFunctionGroup that can also NormallyReplace some FunctionIds with no-op FunctionIds
    /// based on the Path's current Backfeed Bus.
    /// </summary>
    public class BackfeedWrapperBusPageFunctionGroup : BusPageFunctionGroup
    {
        #region Constructor

        /// <summary>
        /// Passes both arguments to the base class, which registers this group with the paging
        /// function. Backfeed state stays empty until the first wrapper function is added.
        /// </summary>
        public BackfeedWrapperBusPageFunctionGroup(FunctionGroupId groupId, IPagingFunction pagingFunction)
            :
            base(groupId, pagingFunction)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a NormallyReplaceFunction to the FunctionGroup such that when the Path's current
        /// Backfeed Bus matches the Group's Regularity and Regular, this function will show up
        /// normally, otherwise will show up as NoFunction.
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public FunctionGroup AddBackfeedWrapperFunction(string functionName,
                                                        AssignerRegularity? regularity = null, int? regular = null, int? index = null,
                                                        AssignerFunctionLocation location = AssignerFunctionLocation.Here)
        {
            // Only Paths whose regularity supports backfeed control get the wrapper treatment.
            // Otherwise the error is traced and the function is still added below as an ordinary,
            // always-shown function.
            if (PathRegularityConfig.HasBackfeedControl(Id.Regularity))
            {
                if (!m_backfeedWrapperControlInitialized)
                    InitBackfeedWrapperControl();

                lock (m_backfeedWrapperFunctionNamesLock)
                    m_backfeedWrapperFunctionNames.Add(functionName);
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "Attempt to AddBackfeedWrapperFunction but Group {0}'s Path doesn't support Backfeed Control", Id);

            // The function is added in every case; whether it is wrapped is decided later in
            // MapFunctionId by name lookup.
            GroupBuilderNetworkLocationHelpers.AddFunction(this, functionName, regularity, regular, index, location);
            return this;
        }

        #endregion

        #region Private methods

        // inits backfeedWrapperFunctionNames and creates backfeedBusControl
        private void InitBackfeedWrapperControl()
        {
            // The set is created before the control is assigned, so names can be added and looked
            // up as soon as events start arriving.
            lock (m_backfeedWrapperFunctionNamesLock)
                m_backfeedWrapperFunctionNames = new HashSet<string>();

            m_backfeedBusControl = new EventAssignerControl(Id.Name + ".BFGroupControl",
                                                            Id.Regularity, Id.Regular, Id.Index);
            m_backfeedBusControl.PrepareChanged += GroupBackfeedBusControlOnPrepareChanged;
            m_backfeedBusControl.DisplayChanged += GroupBackfeedBusControlOnDisplayChanged;
            // The function is assigned at index 0 whatever this group's index, so only the group's
            // regularity and regular pick the backfeed bus that is watched.
            Assigner.TheAssigner.AssignById(m_backfeedBusControl, new NetworkFunctionId(
                                                "BackfeedBus", Id.Regularity, Id.Regular, 0, AssignerFunctionLocation.Here));

            m_backfeedWrapperControlInitialized = true;
        }

        // called when m_backfeedBusControl output validity changes
        private void GroupBackfeedBusControlOnPrepareChanged(object sender, PrepareEventArgs e)
        {
            // While output is invalid, display events are ignored and the bus is cleared to null.
            // Every wrapped function then maps to NoFunction until valid output returns, instead
            // of flapping with stale values.
            m_backfeedBusControlIsValid = (e.OutputValid == OutputValidity.OutputValid);
            if (!m_backfeedBusControlIsValid)
            {
                // normally replace functions with NoFunction to avoid flap
                OnBackfeedBusChanged(null);
            }
        }

        // called when m_backfeedBusControl value changes
        private void GroupBackfeedBusControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            if (m_backfeedBusControlIsValid)
            {
                // Only regularity/regular payloads carry a bus; any other type is traced and
                // leaves m_curBackfeedBus unchanged.
                RegularityRegularValueEventArgs regEventArgs = e as RegularityRegularValueEventArgs;
                if (regEventArgs != null)
                {
                    OnBackfeedBusChanged(new RegularAndRegularity(regEventArgs.Regularity,
                                                                  regEventArgs.Regular));
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "GroupBackfeedBusControlOnDisplayChanged received unsupported ValueEventArgs of type {0}", e.GetType());
                }
            }
        }

        // called when curBackfeedBus changes
        private void OnBackfeedBusChanged(RegularAndRegularity newValue)
        {
            // The lock makes the new bus and the reapplied functions change together with other
            // group content updates.
            lock (GroupManager.GroupContentLock)
            {
                m_curBackfeedBus = newValue;
                ApplyContainedFunctionsToAllControlGroups();
            }
        }

        #endregion

        #region Overrides

        // Maps backfeedWrapperFunctionName to NoFunctionId unless the funcGroup's Path's current
        // Backfeed Bus matches the Group's Regularity and Regular.
        protected override FunctionId MapFunctionId(FunctionId functionIdFromGroup)
        {
            // The name set is null until the first wrapper function is added, and until then
            // nothing is wrapped.
            bool backfeedWrapperFunction;
            lock (m_backfeedWrapperFunctionNamesLock)
                backfeedWrapperFunction = m_backfeedWrapperFunctionNames?.Contains(functionIdFromGroup.Name) ?? false;

            FunctionId ret = functionIdFromGroup;
            if (backfeedWrapperFunction)
            {
                bool replaceFunc = true;
                RegularAndRegularity curBackfeedBus = m_curBackfeedBus; // local copy curBackfeedBus so there's no race with OnBackfeedBusChanged
                // Example: with backfeed bus (R, 3) and paged bus (R, 3), the function is kept.
                // Paging to (R, 4), a null bus or a NotSet regularity yields NoFunctionId.
                if (curBackfeedBus != null && curBackfeedBus.Regularity != AssignerRegularity.NotSet)
                {
                    AssignerRegularity testRegularity = CurBusRegularity;
                    int testRegular = CurBusRegular;
                    if (curBackfeedBus.Regularity == testRegularity && curBackfeedBus.Regular == testRegular)
                        replaceFunc = false;
                }

                if (replaceFunc)
                {
                    ret = CommonFunctionIds.NoFunctionId;
                }
            }

            // The possibly replaced id still goes through the base mapping, which resolves replace
            // placeholders against the current paged bus.
            return base.MapFunctionId(ret);
        }

        protected override void ShowInfo()
        {
            base.ShowInfo();
            // Prints "Unknown" before the first valid display event or after output became
            // invalid.
            Console.WriteLine("Path's current Backfeed Bus: {0}", m_curBackfeedBus?.ToString() ?? "Unknown");
            lock (m_backfeedWrapperFunctionNamesLock)
                Console.WriteLine("Group Backfeed Wrapper Functions: {0}", m_backfeedWrapperFunctionNames.AsString(false, true));
        }

        #endregion

        #region Private members

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("BackfeedWrapperBusPageFunctionGroup", SourceLevels.Warning);

        private HashSet<string> m_backfeedWrapperFunctionNames; // protected by m_backfeedWrapperFunctionNamesLock
        /// <summary>
        /// Created lazily by InitBackfeedWrapperControl and kept for the group's lifetime with both
        /// event handlers attached.
        /// </summary>
        private EventAssignerControl m_backfeedBusControl;
        /// <summary>
        /// Null means no known backfeed bus, which sends every wrapped name to NoFunction.
        /// </summary>
        private RegularAndRegularity m_curBackfeedBus;
        private bool m_backfeedBusControlIsValid = false;
        private bool m_backfeedWrapperControlInitialized = false;
        private readonly object m_backfeedWrapperFunctionNamesLock = new object();

        #endregion
    }
}
