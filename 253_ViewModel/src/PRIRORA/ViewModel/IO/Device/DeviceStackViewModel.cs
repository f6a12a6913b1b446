using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// Two daisy-chained devices on one port, shown as one element: changes from the server go to
    /// the device of their index, and either device's change requests go out as the stack's.
    /// </summary>
    public sealed class DeviceStackViewModel : DeviceElementViewModel
    {
        private DeviceViewModelBase first;
        private DeviceViewModelBase second;

        public DeviceStackViewModel(DeviceViewModelBase first, DeviceViewModelBase second)
            : base(first.Host)
        {
            AddChildren(First = first, Second = second);

            first.RequestChangeSettings = OnRequestChangeSettings;
            second.RequestChangeSettings = OnRequestChangeSettings;
        }

        public DeviceViewModelBase First
        {
            get => first;
            private set => first = value;
        }

        public DeviceViewModelBase Second
        {
            get => second;
            private set => second = value;
        }

        public override bool IsStack => true;

        internal override bool IncreaseTextFileAndAddCommand(NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs settings)
        {
            DeviceViewModelBase device = settings.DeviceIndex == Second?.Index ? Second : First;

            return device != null && device.IncreaseTextFileAndAddCommand(settings);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    First = null;
                    Second = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
