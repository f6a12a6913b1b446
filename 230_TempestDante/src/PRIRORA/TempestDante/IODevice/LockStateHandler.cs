using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{    
    /// <summary>
    /// Handles device lock state mediation.
    /// 
    /// Enumerate DeviceLock key field for X-Y pairs where lock synchronization is required.
    /// If the Key field (X side of pair) has "Lockable" attribute marking, it will be
    /// synchronized with the state of the BoolDeviceParameter marked with "Locker" attribute
    /// decorating the Y side of the pair.
    /// </summary>
    /// <typeparam name="TParameterId">Enumeration type for TempestDante device parameter locators.</typeparam>
    public class LockStateHandler<TParameterId> : HardwareObject where TParameterId : struct
    {
        /// <summary>
        /// Every enum entry carrying a Lockable attribute is collected once per closed generic
        /// type; an enum with none yields an empty array, so lock changes touch nothing.
        /// </summary>
        private static readonly TParameterId[] LockableParameters =
            AttributeHelpers.GetFromEnumEntries<TParameterId, LockableAttribute>()
                            .Where(x => null != x.Value).Select(x => x.Key)
                            .ToArray();

        private static readonly TParameterId LockerParameter;

        private Func<TParameterId, DeviceParameter> _getParameter;


        /// <summary>
        /// When no enum entry carries a Locker attribute, First throws, the exception is swallowed
        /// and LockerParameter stays at the enum's default value.
        /// </summary>
        static LockStateHandler()
        {
            try
            {
                LockerParameter =
                    AttributeHelpers.GetFromEnumEntries<TParameterId, LockerAttribute>()
                                    .First(x => null != x.Value).Key;
            }
            catch (InvalidOperationException)
            {
            }
        }


        /// <summary>
        /// Handle lock controller's parameter state transitions.
        /// 
        /// Capture the lock controller's parameter and any that are 
        /// controlled by its Boolean confirmed value.
        /// </summary>
        public LockStateHandler(Func<TParameterId, DeviceParameter> getParameter)
        {
            _getParameter = getParameter;


            // Subscribing here makes the handler depend on getParameter returning a
            // BoolDeviceParameter for the locker entry; any other result fails this line.
            LockerControlParameter.ConfirmedValueUpdated += LockStateChanged;
        }


        private BoolDeviceParameter LockerControlParameter
        {
            get { return _getParameter(LockerParameter) as BoolDeviceParameter; }
        }


        private void LockStateChanged(object sender, EventArgs e)
        {
            // each LockStateHandler should only have ONE bool parameter that it manages.

            var getParameter = _getParameter;

            // After Dispose clears the delegate, a late event is ignored instead of failing; the
            // local copy keeps the check and the use consistent.
            if (null != getParameter)
            {
                // The confirmed value of the locker, not a pending one, decides the read-only
                // state, so locked parameters change only after the device confirms.
                var lockedState = (getParameter(LockerParameter) as BoolDeviceParameter).ConfirmedFormattedValue;
                foreach (var parameter in
                    LockableParameters.Select(getParameter))
                {
                    // Passing this identifies the handler as the source of the read-only change.
                    parameter.UpdateReadOnly(this, lockedState);
                }
            }
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The event subscription on the locker parameter is removed, then the
                    // delegate is released.
                    var getParameter = _getParameter;
                    if (null != getParameter)
                    {
                        (getParameter(LockerParameter) as BoolDeviceParameter).ConfirmedValueUpdated -= LockStateChanged;
                    }
                    _getParameter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
