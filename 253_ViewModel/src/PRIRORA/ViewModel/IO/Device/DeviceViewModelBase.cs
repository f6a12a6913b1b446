/*
 * Holds the state every concrete device view model shares: the index, classification and id read
 * once from the device settings, two child boolean view models for the host's receive and transmit
 * flags, and the name. The constructor builds the children before applying the first settings, so
 * ApplySettings has view models to display into. Later updates arrive through
 * IncreaseTextFileAndAddCommand, which hands them to ApplySettings. There, a null nullable field
 * leaves its view model untouched, so a partial settings object acts as an update. Name edits go
 * the other way, as a change request that carries only the new name.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    public abstract class DeviceViewModelBase : DeviceElementViewModel
    {
        /// <summary>
        /// Identity taken from the constructor's settings; later settings updates never change
        /// these three.
        /// </summary>
        private readonly int m_index;
        private readonly Classification m_classification;
        private readonly string m_id;
        private BoolViewModel m_hostHasRx;
        private BoolViewModel m_hostHasTx;
        
        protected DeviceViewModelBase(IHostsDevices devicesHost, DeviceSettings deviceSettings) : base(devicesHost)
        {
            // A settings object without an index gives index 0.
            this.m_index = deviceSettings.Index ?? 0;
            this.m_classification = deviceSettings.Classification;
            this.m_id = deviceSettings.Id;

            // Must run before ApplySettings, which displays into HostHasRx and HostHasTx; until
            // then they are null and DisplayIfSet would skip them.
            InitializeChildren();

            ApplySettings(deviceSettings);
        }

        public sealed override int Index
        {
            get { return this.m_index; }
        }

        public Classification Classification
        {
            get { return this.m_classification; }
        }

        public string Id
        {
            get { return this.m_id; }
        }

        public BoolViewModel HostHasRx
        {
            get { return this.m_hostHasRx; }
            private set { this.m_hostHasRx = value; }
        }

        public BoolViewModel HostHasTx
        {
            get { return this.m_hostHasTx; }
            private set { this.m_hostHasTx = value; }
        }
        
        private void InitializeChildren()
        {
            HostHasRx = new BoolViewModel();
            HostHasTx = new BoolViewModel();
            // Only the transmit flag drives validity; see OnHostHasTxChanged.
            HostHasTx.ValueChanged += OnHostHasTxChanged;

            // Starts valid and stays so until HostHasTx reports true.
            LocalInputValidity = InputValidity.InputValid;

            base.AddChildren(HostHasRx, HostHasTx);
            InitializeName();
        }

        private void InitializeName()
        {
            Name.GetDefaultValue = () => DeviceSettings.DefaultNameToken;
            Name.RequestSetValue = RequestNameChange;
        }

        private void RequestNameChange(string name)
        {
            // Only Name is set, so the other nullable fields reach the receiver as null, which
            // ApplySettings treats as unchanged.
            this.RequestChangeSettings(new DeviceIOSettingsValueEventArgs { DeviceIndex = Index, Settings = new DeviceSettings { Name = name } });
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    HostHasTx = null;
                    HostHasRx = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void OnHostHasTxChanged(object sender, EventArgs e)
        {
            BoolViewModel hostHasTx = HostHasTx;
            // Dispose sets the property to null, so an event that arrives after disposal does
            // nothing.
            if (hostHasTx != null)
            {
                // A true transmit flag marks this device's own input invalid; false makes it valid
                // again.
                LocalInputValidity = hostHasTx.Value ? InputValidity.InputInvalid : InputValidity.InputValid;
            }
        }

        internal override bool IncreaseTextFileAndAddCommand(DeviceIOSettingsValueEventArgs e)
        {
            object settings = e.Settings;

            if (settings != null)
            {
                // The as cast yields null for any settings that are not DeviceSettings, and
                // ApplySettings then returns false.
                if (ApplySettings(settings as DeviceSettings))
                {
                    return true;
                }
            }

            return false;
        }

        private static void DisplayIfSet<T>(PropertyViewModel<T> viewModel, T? value) where T : struct
        {
            // A null value means the field is absent from this update, so the current display is
            // kept.
            if (value.HasValue && viewModel != null)
            {
                viewModel.Display(value.Value);
            }
        }

        internal bool ApplySettings(DeviceSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            string name = settings.Name;
            if (name != null)
            {
                NameViewModel nvm = this.Name;
                if (nvm != null)
                {
                    nvm.Display(name);
                }
            }

            DisplayIfSet(HostHasRx, settings.HostHasRx);
            DisplayIfSet(HostHasTx, settings.HostHasTx);
            DisplayIfSet(this.WasAutoDetected, settings.WasAutodetected);
            DisplayIfSet(this.IsOnline, settings.IsOnline);

            // True whenever settings is non-null, even if every field was null and nothing was
            // displayed.
            return true;
        }
    }
}
