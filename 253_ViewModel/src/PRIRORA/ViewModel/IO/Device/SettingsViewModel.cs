using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    ///     ViewModel to provide a list of all of the IODevices on the network.
    /// </summary>
    public class SettingsViewModel : UIFramework.Assigner.AssignerControlViewModel
    {
        #region fields

        DeviceSettings[] mAllDevices;
        bool mHasAny;
        DeviceSettings mFirstDevice;
        DeviceSettings mSecondDevice;

        #endregion

        #region ctor

        internal SettingsViewModel () {}

        #endregion

        #region overrides

        protected bool UsePrepareAndDisplayStateInvalidation => false;

        #endregion

        #region Data Properties

        /// <summary>
        ///     The stored values of all of the devices found on the network.
        /// </summary>
        public DeviceSettings[] All
        {
            get { return mAllDevices; }
            // Unlike AtIndex0 and AtIndex1, this setter raises PropertyChanged even when the same
            // array is assigned again.
            private set
            {
                mAllDevices = value;
                OnPropertyChanged("All");
            }
        }

        /// <summary>
        ///     The stored value of the device found on the network whose Index is 0.
        /// </summary>
        /// <remarks>
        ///     Has a null value if no such device was found.
        /// </remarks>
        public DeviceSettings AtIndex0
        {
            get { return mFirstDevice; }
            private set
            {
                if (mFirstDevice == value)
                {
                    return;
                }

                mFirstDevice = value;
                OnPropertyChanged("AtIndex0");
            }
        }

        /// <summary>
        ///     The stored value of the device found on the network whose Index is 1.
        /// </summary>
        /// <remarks>
        ///     Has a null value if no such device was found.
        /// </remarks>
        public DeviceSettings AtIndex1
        {
            get { return mSecondDevice; }
            private set
            {
                if (mSecondDevice == value)
                {
                    return;
                }

                mSecondDevice = value;
                OnPropertyChanged("AtIndex1");
            }
        }

        /// <summary>
        ///     A flag that indicates whether or not any devices have been found on the network.
        /// </summary>
        public bool HasAny
        {
            get { return mHasAny; }
            private set
            {
                mHasAny = value;
                OnPropertyChanged("HasAny");
            }
        }

        #endregion

        #region protected methods

        protected override void HandlePrepare (PrepareEventArgs e)
        {
            // Asks for the device list; the reply arrives later through HandleDisplay. Without an
            // assigner control, nothing is requested.
            EventAssignerControl?.Send(new DevicesSettingsValueEventArgs());
        }

        protected override void HandleDisplay (ValueEventArgs e)
        {
            // Only DevicesSettingsValueEventArgs carries device data; any other value type is
            // treated as a caller error.
            if (!(e is DevicesSettingsValueEventArgs value))
            {
                throw new ArgumentException("Unexpected event args", nameof(e));
            }

            // A null DevicesSettings throws at the OrderBy below; an empty array leaves All empty,
            // both indexed devices null and HasAny false.
            var devices = value.DevicesSettings;

            // All is re-sorted by Index here, while AtIndex0 and AtIndex1 search the unsorted
            // array, so neither depends on the ordering.
            All = devices.OrderBy(device => device.Index).ToArray();
            // With duplicate Index values, FirstOrDefault keeps the first match in received order,
            // not in sorted order.
            AtIndex0 = devices.FirstOrDefault(device => device.Index == 0);
            AtIndex1 = devices.FirstOrDefault(device => device.Index == 1);
            // Set last so that handlers observing HasAny already see the new All, AtIndex0 and
            // AtIndex1.
            HasAny = devices.Count > 0;

            // Raised after every display, even when the list did not change.
            OnSettingsChanged();
        }

        #endregion

        #region methods

        public void DeAssign ()
        {
            // Reassigns the control to the "No Function" entry, detaching it from whatever it
            // drove before.
            Assigner.TheAssigner.AssignByName(EventAssignerControl, "No Function", AssignerRegularity.NotSet, 0, 0,
                                              AssignerFunctionLocation.Unknown);
        }

        #endregion

        #region events

        /// <summary>
        ///     Fires when the device data held by this class changes.
        /// </summary>
        public event EventHandler SettingsChanged;

        protected override void Dispose (bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping subscribers keeps disposed views from holding this view model alive
                    // through the event.
                    SettingsChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        void OnSettingsChanged ()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
