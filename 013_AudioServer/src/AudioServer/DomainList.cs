/*
 * Provides the treble control named in its trace message, as a real-valued knob with a default of
 * 0.0. The base receives that default along with -12.0, 12.0 and two NaN values. The constructor
 * installs a linear knob assigner that shows signed gain in 1 dB steps with the "Treb"/"Treble"
 * labels. It also adds offset snapshot storage in the held object's AutoSection and
 * offset-relative master/slave grouping. UpdateHardware traces the current value and then calls
 * RegisterStream on the held object.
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
    class DomainList : RealGenericFunction
    {
        /// <summary>
        /// Labels for the knob, handed to the assigner.
        /// </summary>
        private static readonly string[] categorySet = new string[]
        {
			"Treb", "Treble"
        };

        /// <summary>
        /// The object whose RegisterStream applies the value. Its AutoSection also selects the
        /// snapshot location.
        /// </summary>
        private readonly IconType idEnabled;

        /// <param name="lockCache">Function name.</param>
        /// <param name="lastLog">Read/Write Access.</param>
        /// <param name="userDataMap">Local Index.</param>
        /// <param name="parentPath">Connection Point.</param>
        public DomainList(string lockCache, AssignerRegularity lastLog,
            int userDataMap, int parentPath, IconType currentTimer)
            : base(colorSet, -12.0, 12.0, double.NaN, double.NaN)
        {
            idEnabled = currentTimer;

            SetFunctions(
                new KnobGenericAssignerFunction(
                lockCache, lastLog, userDataMap, parentPath, 
				
					DisplayAs.SignedGain1dBSteps,
                categorySet, 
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
        /// The default of 0.0 sits midway between the -12.0 and 12.0 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs colorSet = new RealValueEventArgs(0.0);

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
            // The trace goes through the static trace source on IconType before applying, so
            // verbose logging shows every value that is sent.
            IconType.windowCount.TraceEvent(TraceEventType.Verbose, 0, "BassAmpTrebleFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            idEnabled.RegisterStream();
        }

        #endregion Overrides
    }
}
