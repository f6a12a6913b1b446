using System;
using System.Globalization;
using System.Linq;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO.Device
{
    /// <summary>
    /// A ViewModel of a device DAC output.
    /// </summary>
	public sealed class DacViewModel : IO.Device.DeviceIOViewModel<NetworkTypes.IODevice.DacSettings>, IIo
	{
        private NameViewModel name;
        private GainViewModel gain;
        private UIFramework.Assigner.RouteNamesAssignerControlViewModel routeNames;

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="index">Index to access the DacSettings</param>
        /// <param name="initialSettings">Initial settings.</param>
        internal DacViewModel(int index, NetworkTypes.IODevice.DacSettings initialSettings)
            : base(index)
        {
            // Children must exist before the initial settings are displayed, because UpdateViews
            // writes into Name and Gain.
            UpdateConfigViews();
            UpdateViews(initialSettings);
        }

        /// <summary>
        /// Return this name.
        /// </summary>
        public NameViewModel Name
        {
            get => name;
            private set => name = value;
        }

        /// <summary>
        /// Gain of the device IO element in dB.
        /// </summary>
        public GainViewModel Gain
        {
            get => gain;
            private set => gain = value;
        }

        /// <summary>
        /// Names assigner for this DAC route. 
        /// </summary>
        public UIFramework.Assigner.RouteNamesAssignerControlViewModel RouteNames
        {
            get => routeNames;
            private set => routeNames = value;
        }

        /// <summary>
        /// Apply the default name prefix to the name.
        /// </summary>
        /// <param name="namePrefix"></param>
        public void ApplyDefaultNamePrefix(string namePrefix)
        {
            // This replaces the default set in UpdateConfigViews. Index is zero based, so with
            // prefix "Out" the element at index 2 defaults to "Out3". The number is formatted with
            // the current culture here, unlike the invariant default.
            Name.GetDefaultValue = ()
			    => namePrefix + (Index + 1).ToString();
        }

		private void UpdateConfigViews()
		{
            // Each request carries a settings object with only one field filled in. The receiving
            // side then sees a single changed field, the same way UpdateViews reads only the
            // fields marked as set.
            AddChildren(new UIFramework.ViewModel[]
            {
                Name = new NameViewModel
                {
                    RequestSetValue = (name)
                        => RequestChangeSettings(new NetworkTypes.IODevice.DacSettings { Name = name }),
                    GetDefaultValue = ()
                        => (Index + 1).ToString(CultureInfo.InvariantCulture),
                    Legend     = "Name",
                    LongLegend = "Name",
                },
                Gain = new GainViewModel
                {
                    RequestSetValue = (gain)
                        => RequestChangeSettings(new NetworkTypes.IODevice.DacSettings { Gain = gain }),
                    Legend     = "Gain",
                    LongLegend = "Gain",
                },
            });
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

        /// <summary>
        /// If the base returns false, nothing is displayed and false is passed on. Name and gain
        /// are displayed only when that field is marked as set in the settings, so a partial update
        /// leaves the other value as it was.
        /// </summary>
        internal override bool UpdateViews(NetworkTypes.IODevice.DacSettings settings)
        {
            if (!base.UpdateViews(settings))
                return false;

            if (settings.FieldIsSet(NetworkTypes.IODevice.DacSettings.Fields.Name))
                Name.Display(settings.Name);

            if (settings.FieldIsSet(NetworkTypes.IODevice.DacSettings.Fields.Gain))
                Gain.Display(settings.Gain);

            return true;
        }

        /// <summary>
        /// DAC range specification.
        /// </summary>
        public class DacRangeSpecification : RangeSpecification
		{
            /// <summary>
            /// Construct a new instance.
            /// </summary>
            /// <param name="initialSettings"></param>
			public DacRangeSpecification(NetworkTypes.IODevice.StageBox.IHasDacSettings initialSettings)
				: base(initialSettings.Dacs)
			{
			}
		}

		/// <summary>
		/// Create a range of port groups ViewModels.
		/// </summary>
		/// <param name="rangeSpecification">range specification.</param>
		/// <returns>array of port group ViewModels.</returns>
		public static DacViewModel[] Build(DacRangeSpecification rangeSpecification)
		{
			// The position in InitialSettings becomes both the Index and the RouteNames slot.
			// RouteNames must be non-null and at least as long as InitialSettings, or this throws.
			// StartIndex is not read here, so indices always begin at zero.
			return rangeSpecification.InitialSettings
				.Select((settings, idx)
				    => new DacViewModel(idx, settings)
				    {
					    RouteNames = rangeSpecification.RouteNames[idx],
				    }
				).ToArray();
		}
	}
}
