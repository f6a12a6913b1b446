using System;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// ViewModel of an IO device's device element.
    /// </summary>
	public abstract class DeviceElementViewModel : UIFramework.ServerStateViewModel
	{
        /// <summary>
        /// Host device.
        /// </summary>
        private IHostsDevices host;

        private NameViewModel name;
        private BoolViewModel wasAutoDetected;
        private BoolViewModel isOnline;

        /// <summary>Request settings changes event.</summary>
        public Action<NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs> RequestChangeSettings;

        internal abstract bool IncreaseTextFileAndAddCommand(NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs settings);

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="host">Device host.</param>
        protected DeviceElementViewModel(IHostsDevices host = null)
		{
            // Host may be null, because the parameter is optional.
            Host = host;

            // Name and the two flags exist from construction on, so derived classes can display
            // into them without null checks.
            AddChildren(new UIFramework.ViewModel[]
            {
                Name           = new NameViewModel(),
                WasAutoDetected  = new BoolViewModel(),
                IsOnline         = new BoolViewModel(),
            });
		}

        /// <summary>
        /// Host device.
        /// </summary>
        public IHostsDevices Host
        {
            get => host;
            private set => host = value;
        }

        /// <summary>
        /// This device name.
        /// </summary>
        public NameViewModel Name
        {
            get => name;
            protected set => name = value;
        }

        /// <summary>
        /// Device IO element index.
        /// </summary>
        public virtual int Index => 0;

        /// <summary>
        /// Device was auto detected.
        /// </summary>
        public BoolViewModel WasAutoDetected
        {
            get => wasAutoDetected;
            private set => wasAutoDetected = value;
        }

        /// <summary>
        /// Device is online.
        /// </summary>
        public BoolViewModel IsOnline
        {
            get => isOnline;
            private set => isOnline = value;
        }

        /// <summary>
        /// True when this element accesses the physical OUTPUT of the Host.
        /// When false, this accesses the physical INPUT of the Host.
        /// </summary>
        public virtual bool IsStack
        {
            get => false;
        }

        /// <summary>
        /// True when this element has a DaisyChain port.
        /// </summary>
        public virtual bool IsDaisyChainable
        {
            get => false;
        }

        /// <summary>
        /// Builds this element's assigner controls: the base loads the child view models that
        /// load themselves.
        /// </summary>
        public virtual void Load()
        {
            foreach (var child in System.Linq.Enumerable.OfType<UIFramework.Assigner.ContainerViewModel>(Children))
                child.Load();
        }

        protected override void Dispose(bool disposing)
		{
			try
			{
                if (disposing)
                {
                    Host = null;
                    Name = null;
                    WasAutoDetected = null;
                    IsOnline = null;
                    RequestChangeSettings = null;
                }
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// The handler is attached only when AddChildren accepts the element. It is never detached
		/// here, so the child keeps a reference to this element until the child clears its own
		/// handler on dispose.
		/// </summary>
		protected bool AddChildDeviceIO(IO.Device.DeviceIOViewModel deviceIO)
		{
           if (!AddChildren(deviceIO))
               return false;

		    deviceIO.SettingsChangeRequested += OnRequestChangeSettings;
		    return true;
        }

		protected virtual void OnRequestChangeSettings(NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs e)
        {
            RequestChangeSettings?.Invoke(e);
        }

        /// <summary>
        /// Stamps this element's Index as the device index before forwarding. The child has already
        /// set SettingsIndex, so the args carry both the device position and the IO position. The
        /// args object is changed in place.
        /// </summary>
        void OnRequestChangeSettings(object sender, NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs args)
        {
            args.DeviceIndex = Index;
            OnRequestChangeSettings(args);
        }
    }
}
