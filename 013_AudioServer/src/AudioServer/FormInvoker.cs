using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    // An override of RealGenericFunction that implements the display and behaviour of the
    // "LF Amount" function. This class itself just forwards the value to PathInfo for
    // encoding into the DSPs. Encoding the value into DSP units is the responsibility of methods
    // called from PathInfo.
    internal class FormInvoker : RealGenericFunction 
    {
        #region Construction etc.

        /// <summary>
        /// Range 0 to 100, displayed as a percent. NaN is passed for the snap-in value and the
        /// default value.
        /// </summary>
        public FormInvoker(string functionName, int index, AssignerRegularity regularity, int subIndex, PathInfo ownerFunction)        
            : base(defaultValue,
                   0.0,                                 // Min value
                   100.0,                               // Max value
                   double.NaN,                          // SnapIn value
                   double.NaN,                          // DefaultValue.
                   false)                               // Log/lin
        {
            this.owner = ownerFunction;
            // Offset storage and grouping are used, so grouped and snapshot changes are relative
            // offsets, not absolute values.
            base.SetFunctions(
                new KnobGenericAssignerFunction(functionName, regularity, index, subIndex, DisplayAs.DisplayPercent, new string[] { "LFAm", "LF Amnt", "LF Amount" }, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, ownerFunction.AutoSection),              
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }
        #endregion Construction etc.

        #region Private Stuff

        private PathInfo owner;
        private static RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        #endregion Private Stuff

        #region Overridden methods

        protected override void UpdateHardware()
        {
            // Logs the value, then lets the owner encode and write it.
            PathInfo.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "EnhancerLfAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.EditStream();
        }
        #endregion
    }
}
