using System.Globalization;
using System.Linq;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// A ViewModel of a device ADC input: its name, the host's gain control of its channel and its
    /// route names.
    /// </summary>
	public sealed class AdcViewModel : IO.Device.DeviceIOViewModel<NetworkTypes.IODevice.AdcSettings>, IIo
	{
        private NameViewModel name;
        private UIFramework.Assigner.SelectableRealAssignerControlData gain;
        private UIFramework.Assigner.RouteNamesAssignerControlViewModel routeNames;

        internal AdcViewModel(int index, NetworkTypes.IODevice.AdcSettings initialSettings)
            : base(index)
        {
            AddChildren(new UIFramework.ViewModel[]
            {
                Name = new NameViewModel
                {
                    RequestSetValue = (name)
                        => RequestChangeSettings(new NetworkTypes.IODevice.AdcSettings { Name = name }),
                    GetDefaultValue = ()
                        => (Index + 1).ToString(CultureInfo.InvariantCulture),
                    Legend     = "Name",
                    LongLegend = "Name",
                },
            });
            UpdateViews(initialSettings);
        }

        public NameViewModel Name
        {
            get => name;
            private set => name = value;
        }

        /// <summary>
        /// The host's gain control of this input, in dB.
        /// </summary>
        public UIFramework.Assigner.SelectableRealAssignerControlData Gain
        {
            get => gain;
            private set => gain = value;
        }

        public UIFramework.Assigner.RouteNamesAssignerControlViewModel RouteNames
        {
            get => routeNames;
            private set => routeNames = value;
        }

        public void ApplyDefaultNamePrefix(string namePrefix)
        {
            Name.GetDefaultValue = ()
			    => namePrefix + (Index + 1).ToString();
        }

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
                    Name = null;
                    Gain = null;
                    RouteNames = null;
                }
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

        internal override bool UpdateViews(NetworkTypes.IODevice.AdcSettings settings)
        {
            if (!base.UpdateViews(settings))
                return false;

            if (settings.FieldIsSet(NetworkTypes.IODevice.AdcSettings.Fields.Name))
                Name.Display(settings.Name);

            return true;
        }

        /// <summary>
        /// ADC range specification: the settings of the inputs and the host's gain controls of
        /// their channels, in the same order.
        /// </summary>
        public class AdcRangeSpecification : RangeSpecification
		{
			public AdcRangeSpecification(NetworkTypes.IODevice.StageBox.IHasAdcSettings initialSettings,
				UIFramework.Assigner.SelectableRealAssignerControlData[] gains)
				: base(initialSettings.Adcs)
			{
				Gains = gains;
			}

			internal UIFramework.Assigner.SelectableRealAssignerControlData[] Gains { get; }
		}

		/// <summary>
		/// The position in the settings is the input's index, its route names slot and its gain
		/// slot; a missing gain leaves the input's Gain null.
		/// </summary>
		public static AdcViewModel[] Build(AdcRangeSpecification rangeSpecification)
		{
			return rangeSpecification.InitialSettings
				.Select((settings, idx)
				    => new AdcViewModel(idx, settings)
				    {
					    RouteNames = rangeSpecification.RouteNames[idx],
					    Gain = rangeSpecification.Gains.Length > idx ? rangeSpecification.Gains[idx] : null,
				    }
				).ToArray();
		}
	}
}
