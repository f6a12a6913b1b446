/*
 * Wraps an integer value spanning the full int range as a generic knob function that is saved in
 * the showfile as node and view and belongs to no group. Hardware updates are handed to a callback
 * given at construction. The OSC device type decides the value this function reports and whether
 * its input and output may be changed: DSP reports 0 and locks both.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;

namespace AudioServer
{
    internal class AssemblyAttribute : IntRealGenericFunction
    {
        private const int rootVersion = 0;

        private readonly ToolbarContext userDataSet;
        private readonly Action parentData;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyAttribute"/> class.
        /// </summary>
        public AssemblyAttribute(string activeSession,
            AssignerRegularity parentLock,
            int optionsCache,
            int managerCollection,
            string[] valuesPosition,
            Action firstPath,
            ToolbarContext timerDisposed)
            : base(
                  propStoreCache,
                  handlerLength,
                  logInitialized,
                  handlerLength,
                  logInitialized)
        {
            // The context is kept rather than its device type, so TestAction reads the device type
            // as it is at each access.
            this.userDataSet = timerDisposed;
            this.parentData = firstPath;

            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    new FunctionId(
                        activeSession,
                        parentLock,
                        optionsCache,
                        managerCollection),
                        DisplayAs.Default,
                        valuesPosition,
                        this),
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.NodeAndView),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Static fields are set before any instance constructor runs, so the base call can use
        /// these three; the starting value is 0.
        /// </summary>
        private static readonly RealValueEventArgs propStoreCache = new RealValueEventArgs(0);
        /// <summary>
        /// The int limits are widened to double, so the range is exactly int.MinValue to
        /// int.MaxValue.
        /// </summary>
        private static readonly double handlerLength = int.MinValue;
        private static readonly double logInitialized = int.MaxValue;

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // With no callback, a hardware update does nothing.
            this.parentData?.Invoke();
        }

        /// <summary>
        /// On a DSP device this is 0 whatever the stored value is; a stored value of 42 reads as 42
        /// only on other device types.
        /// </summary>
        internal int TestAction => this.userDataSet.ConnectDisk == OscDeviceType.DSP
                ? 0
                : this.CurrentIntValue;

        internal void ToggleSelection(OscDeviceType activeSession)
        {
            if (activeSession == OscDeviceType.DSP)
            {
                this.GenericAssignerFunction.SetInputValidity(InputValidity.CannotChange, true);
                this.GenericAssignerFunction.SetOutputValidity(OutputValidity.CannotChange, true);
            }
            else if (activeSession == OscDeviceType.Dante)
            {
                var regularity = this.GenericAssignerFunction.Regularity;
                // For Dante, IrregularOut locks both input and output, and any other regularity
                // unlocks both.
                this.GenericAssignerFunction.SetInputValidity(regularity == AssignerRegularity.IrregularOut ? InputValidity.CannotChange : InputValidity.CanChange, true);
                this.GenericAssignerFunction.SetOutputValidity(regularity == AssignerRegularity.IrregularOut ? OutputValidity.CannotChange : OutputValidity.CanChange, true);
            }
            else
            {
                // Every device type other than DSP and Dante leaves input and output changeable.
                this.GenericAssignerFunction.SetInputValidity(InputValidity.CanChange, true);
                this.GenericAssignerFunction.SetOutputValidity(OutputValidity.CanChange, true);
            }
        }
    }
}
