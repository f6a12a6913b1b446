using System.Linq;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// A ViewModel of a RENSAVIA input pair of an internal I/O: whether its sample rate converter
    /// is on, its lock status and its route names.
    /// </summary>
	public sealed class RensaviaInputPairViewModel : IO.Device.DeviceIOViewModel<NetworkTypes.IODevice.RensaviaInputPairSettings>
	{
        private bool srcEnabled;
        private bool lockStatus;

        private RensaviaInputPairViewModel(int index, NetworkTypes.IODevice.RensaviaInputPairSettings initialSettings)
            : base(index)
        {
            UpdateViews(initialSettings);
        }

        public bool SrcEnabled
        {
            get => srcEnabled;
            private set
            {
                if (srcEnabled == value)
                    return;
                srcEnabled = value;
                OnPropertyChanged(nameof(SrcEnabled));
            }
        }

        public bool LockStatus
        {
            get => lockStatus;
            private set
            {
                if (lockStatus == value)
                    return;
                lockStatus = value;
                OnPropertyChanged(nameof(LockStatus));
            }
        }

        public UIFramework.Assigner.RouteNamesAssignerControlViewModel RouteNames { get; private set; }

        internal override bool UpdateViews(NetworkTypes.IODevice.RensaviaInputPairSettings settings)
        {
            if (!base.UpdateViews(settings))
                return false;

            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabled = settings.SrcEnabled;
            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaInputPairSettings.Fields.LocksStatus))
                LockStatus = settings.LockStatus;

            return true;
        }

		/// <summary>
		/// The position in the settings is the pair's index and its route names slot.
		/// </summary>
		public static RensaviaInputPairViewModel[] Build(RangeSpecification rangeSpecification)
		{
			return rangeSpecification.InitialSettings
				.Select((settings, idx)
				    => new RensaviaInputPairViewModel(idx, settings)
				    {
					    RouteNames = rangeSpecification.RouteNames[idx],
				    }
				).ToArray();
		}
	}
}
