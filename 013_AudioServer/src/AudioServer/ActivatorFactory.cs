/*
 * Provides an enumerated setting for the phase scope peak hold time, with Infinite as its starting
 * value. The constructor gives the base three collaborators through SetFunctions. The first is an
 * assigner that shows the choices from the standard meter peak hold legends as a pattern menu. The
 * second is snapshot storage tied to the process object's AutoSection, and the third is
 * master/slave link grouping. When the base calls UpdateHardware, the current value is traced and
 * the owning process object is asked to rebuild.
 */
using PRIRORA;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using System;

namespace AudioServer
{
    class ActivatorFactory : EnumGenericFunction<PhaseScopePeakHoldTime>
    {
        /// <summary>
        /// The process object that owns this setting. It is captured once so UpdateHardware can ask
        /// it to rebuild, and its AutoSection also decides where snapshots are kept.
        /// </summary>
        private readonly ProcessType idEnabled;

        /// <param name="lockCache">Function name.</param>
        /// <param name="lastLog">Read/Write Access.</param>
        /// <param name="userDataMap">Local Index.</param>
        /// <param name="parentPath">Connection Point.</param>
        public ActivatorFactory(string lockCache, AssignerRegularity lastLog,
            int userDataMap, int parentPath, ProcessType currentTimer)
            : base(versionCountAndlastLog, null, false)
        {
            idEnabled = currentTimer;

            SetFunctions(
                new EnumGenericAssignerFunction<PhaseScopePeakHoldTime>(
                    lockCache,
                    lastLog,
                    userDataMap,
                    parentPath,
                    StandardLegends.MeterPeakHoldTimeLegends,
                    this,
                    DisplayAs.PatternMenu),
                new SnapshotStorageGenericStorage(this, currentTimer.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));

            return;
        }
        
        #region Fields

        /// <summary>
        /// The shared default value handed to the base constructor. Static fields are initialised
        /// before any instance constructor runs, so this field being declared below the constructor
        /// does not matter.
        /// </summary>
        private static readonly EnumValueEventArgs<PhaseScopePeakHoldTime> versionCountAndlastLog = new EnumValueEventArgs<PhaseScopePeakHoldTime>(PhaseScopePeakHoldTime.Infinite);

        #endregion Fields

        #region Protected Methods
        #endregion Protected Methods
        #region Private Methods

        private void DisableDomain()
        {
        }

        #endregion Private Methods

        #region Override Methods
        #endregion Override Methods

        #region Overrides

        protected override void UpdateHardware()
        {
            // The trace goes through the static trace source on ProcessType before the rebuild, so
            // verbose logging records every value that is applied.
            ProcessType.lockCache.TraceEvent(TraceEventType.Verbose, 0, "PhaseScopePeakHoldTimeFunction: Update Hardware called with value {0}", CurrentEnumValue); 
            idEnabled.RebuildProcess();
        }

        #endregion Overrides
    }
}
