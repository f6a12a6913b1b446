using System.Linq;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// A ViewModel of a RENSAVIA output pair of an internal I/O: whether its sample rate converter
    /// is on, its clock and rate selections and its route names.
    /// </summary>
	public sealed class RensaviaOutputPairViewModel : IO.Device.DeviceIOViewModel<NetworkTypes.IODevice.RensaviaOutputPairSettings>
	{
        private bool srcEnabled;
        private NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection clock;
        private NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate rateSelection;

        private RensaviaOutputPairViewModel(int index, NetworkTypes.IODevice.RensaviaOutputPairSettings initialSettings)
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

        public NetworkTypes.IODevice.RensaviaOutputPairSettings.ClockSelection Clock
        {
            get => clock;
            private set
            {
                if (clock == value)
                    return;
                clock = value;
                OnPropertyChanged(nameof(Clock));
            }
        }

        public NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate RateSelection
        {
            get => rateSelection;
            private set
            {
                if (rateSelection == value)
                    return;
                rateSelection = value;
                OnPropertyChanged(nameof(RateSelection));
            }
        }

        public UIFramework.Assigner.RouteNamesAssignerControlViewModel RouteNames { get; private set; }

        internal override bool UpdateViews(NetworkTypes.IODevice.RensaviaOutputPairSettings settings)
        {
            if (!base.UpdateViews(settings))
                return false;

            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.SrcEnabled))
                SrcEnabled = settings.SrcEnabled;
            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.ClockSelection))
                Clock = settings.Clock;
            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.RateSelection))
                RateSelection = settings.RateSelection;

            return true;
        }

		/// <summary>
		/// The position in the settings is the pair's index and its route names slot.
		/// </summary>
		public static RensaviaOutputPairViewModel[] Build(RangeSpecification rangeSpecification)
		{
			return rangeSpecification.InitialSettings
				.Select((settings, idx)
				    => new RensaviaOutputPairViewModel(idx, settings)
				    {
					    RouteNames = rangeSpecification.RouteNames[idx],
				    }
				).ToArray();
		}
	}
}
