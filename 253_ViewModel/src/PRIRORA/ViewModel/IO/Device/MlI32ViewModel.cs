/*
 * Builds the view model for a stage box with 32 inputs and no outputs. It requires ADC settings,
 * slices this device's 32-entry share of the host's ADC gains and bulk input route names by Index,
 * then builds the ADC view models and registers each one as child device I/O. Settings updates
 * reach IncreaseTextFileAndAddCommand, which tries the base class first and then hands ADC
 * settings to the ADC at the given index.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ViewModel.IO.Device
{
    public class MlI32ViewModel : StageBoxViewModel
    {
        public const int InputCount = 32;

        private ReadOnlyCollection<AdcViewModel> adcs;

        public MlI32ViewModel(IHostsDevices devicesHost, MlI32Settings settings)
            : base(devicesHost, settings, "In")
        {
            CopyFunctionAndAddCommand(settings);
        }

        public string MlI32BannerImage
        {
            get { return @"Common\Banners\ML-I32-ban.png"; }
        }

        public string MlI32IconImage
        {
            get { return @"Common\Icons\ML-I32.png"; }
        }

        public ReadOnlyCollection<AdcViewModel> Adcs
        {
            get { return adcs; }
            private set { adcs = value; }
        }

        private void CopyFunctionAndAddCommand(MlI32Settings nameToken)
        {
            // Null ADC settings are rejected before any host data is sliced or any child is built.
            if (nameToken.Adcs == null)
            {
                throw new ArgumentException(@"No valid ADC settings in ML 32.32 settings");
            }

            // With Index 1 the slice covers host entries 32 to 63. Shorter host arrays give a
            // shorter slice, because Skip and Take do not pad.
            var index = Index * InputCount;
            var gains = Host.AdcGains.Skip(index).Take(InputCount).ToArray();
            var adcRouteNames = Host.BulkInputs.Skip(index).Take(InputCount).Select(vm => vm.RouteNames).ToArray();
            var adcRangeSpec = new AdcViewModel.AdcRangeSpecification(nameToken, gains)
                               {
                                   RouteNames = adcRouteNames
                               };
            var adcs = AdcViewModel.Build(adcRangeSpec);
            Adcs = new ReadOnlyCollection<AdcViewModel>(adcs);

            // Naming schemes are attached to the finished read-only collection before its items
            // are registered as children.
            AddStandardInputsNamingSchemes(Adcs);

            foreach (var adc in Adcs)
            {
                AddChildDeviceIO(adc);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only the reference is dropped here, and base.Dispose in finally runs
                    // regardless.
                    Adcs = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        internal override bool IncreaseTextFileAndAddCommand(DeviceIOSettingsValueEventArgs nameToken)
        {
            if (base.IncreaseTextFileAndAddCommand(nameToken))
            {
                return true;
            }

            var settings = nameToken.Settings;
            var settingsIndex = nameToken.SettingsIndex;
            // Any settings type other than AdcSettings that the base class did not handle yields
            // false. An ADC index at or beyond Count throws.
            if (settings is AdcSettings)
            {
                var adcs = Adcs;
                if (adcs.Count <= settingsIndex)
                {
                    throw new ArgumentException(@"Invalid ADC index", @"args");
                }

                var adc = adcs[settingsIndex];
                return adc.UpdateViews(settings as AdcSettings);
            }
            return false;
        }
    }
}
