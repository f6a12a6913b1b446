/*
 * Provides the input gain control named in its trace message, as a real-valued knob with a default
 * of 0.0. The base receives that default along with -20.0, 20.0 and two NaN values. The
 * constructor installs a linear knob assigner in signed 1 dB steps using the standard FX input
 * gain legends. It also adds offset snapshot storage in the held object's AutoSection and
 * offset-relative master/slave grouping. UpdateHardware traces the value and then calls
 * DeleteWindow on the held object.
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
    class ImageOptions : RealGenericFunction
    {
        /// <summary>
        /// The object that applies the value in UpdateHardware. It also supplies the snapshot
        /// section.
        /// </summary>
        private readonly BuilderInvoker idEnabled;

        /// <param name="lockCache">Function name.</param>
        /// <param name="lastLog">Local Index.</param>
        /// <param name="userDataMap">Read/Write Access.</param>
        /// <param name="parentPath">Connection Point.</param>
        public ImageOptions(string lockCache, int lastLog,
            AssignerRegularity userDataMap, int parentPath, BuilderInvoker currentTimer)
            : base(keywordsEnabled, -20.0, 20.0, double.NaN, double.NaN)
        {
            idEnabled = currentTimer;

            // Here the second parameter is the local index and the third is the access mode. The
            // assigner call reorders them, so it still receives the name, access, index and
            // connection point, in that order.
            SetFunctions(
                new KnobGenericAssignerFunction(
                lockCache, userDataMap, lastLog, parentPath, 
				
					DisplayAs.SignedGain1dBSteps,
                StandardLegends.FxInputGainLegends, 
                this,false,
                ScaleType.Linear,
                double.NaN,
                double.NaN,
                1.0,
                
					DisplayUnits.dB), 
                new OffsetRealSnapshotStorageGenericStorage(this, currentTimer.AutoSection), 
                new OffsetRelativeMasterSlaveGenericGrouping(this));

            return;
        }
        
        #region Fields

        /// <summary>
        /// The default of 0.0 sits midway between the -20.0 and 20.0 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs keywordsEnabled = new RealValueEventArgs(0.0);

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
            // The trace goes through the static trace source on BuilderInvoker before the change
            // is applied.
            BuilderInvoker.windowCount.TraceEvent(TraceEventType.Verbose, 0, "BusCompInputGainFunction: Update Hardware called with value {0}", CurrentRealValue);
			idEnabled.DeleteWindow();
        }

        #endregion Overrides
    }
}
