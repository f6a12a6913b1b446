using System;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Represents the <see cref="IHasSignalLock.LockStatus"/> aspect of a
    /// <see cref="IHasSignalLock"/> object
    /// </summary>
    public sealed class SignalLockAssignerFunction : OutputOnlyAssignerFunction
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalLockAssignerFunction"/> class.
        /// </summary>
        public SignalLockAssignerFunction(string name,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          IHasSignalLock signalLockComponent)
            : this(new FunctionId(name, regularity, regular, index), signalLockComponent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalLockAssignerFunction"/> class.
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="signalLockComponent"></param>
        public SignalLockAssignerFunction(FunctionId functionId, IHasSignalLock signalLockComponent)
            : base(functionId, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
            // Unlike the other functions the component is not stored; only the event and the
            // initial status are used.
            signalLockComponent.LockStatusChanged += HandleLockStatusChanged;
            // Push the current status now so the LED is right before the first change event.
            SendToDisplays(LockStatusLedValue(signalLockComponent.LockStatus));
        }
        #endregion

        #region Operations

        private static ValueEventArgs LockStatusLedValue(PortLock port_lock)
        {
            return LedValueEventArgs.Create(LedTypeOf(port_lock), LedColourType.NotSet, LedColourType.NotSet);
        }

        private static LedStatus LedTypeOf(PortLock port_lock)
        {
            switch (port_lock)
            {
                case PortLock.Unknown:
                    // Unknown and Unlocked both show off; only Locked lights.
                    return LedStatus.Off;
                case PortLock.Unlocked:
                    return LedStatus.Off;
                case PortLock.Locked:
                    return LedStatus.On;
                default:
                    // Any other lock status throws, so a new PortLock value must be added here.
                    throw new ArgumentOutOfRangeException("signalLock");
            }
        }

        /// <summary>
        /// Processes signal lock status changes from a <see cref="IHasSignalLock"/> object
        /// </summary>
        private void HandleLockStatusChanged(object sender, SignalLockEventArgs e)
        {
            SendToDisplays(LockStatusLedValue(e.Status));
        }

        #endregion Operations
    }
}
