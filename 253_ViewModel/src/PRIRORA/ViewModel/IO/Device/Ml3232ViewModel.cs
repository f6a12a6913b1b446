/*
 * Builds the view model for a stage box with 32 inputs and 32 outputs. It uses this device's Index
 * to slice its share of the host's ADC gains, bulk input route names and bulk output route names.
 * It then builds ADC and DAC view models from those slices and the settings, and registers them as
 * child device I/O. The DAC gain control is a single per-device entry picked from the host's
 * DacGains by Index. Later settings changes reach IncreaseTextFileAndAddCommand, which lets the
 * base class try first and then passes ADC or DAC settings to the child at the given index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    public class Ml3232ViewModel : StageBoxViewModel
    {
        /// <summary>
        /// Each device owns a block of 32 consecutive entries in the host's per-channel arrays, so
        /// these counts also set the stride used to find that block (Index * InputCount or Index *
        /// OutputCount).
        /// </summary>
        public const int InputCount = 32;
        public const int OutputCount = 32;

        private ReadOnlyCollection<AdcViewModel> adcs;

        private ReadOnlyCollection<DacViewModel> dacs;

        private SelectableRealAssignerControlData dacGain;

        public Ml3232ViewModel(IHostsDevices devicesHost, Ml3232Settings settings)
            : base(devicesHost, settings, "I/O")
        {
            PriroraAssert.Assert(devicesHost != null);
            PriroraAssert.Assert(settings != null);

            CopyFunctionAndAddCommand(settings);

            var index = Index;
            var gains = devicesHost.DacGains;
            if (gains != null)
            {
                // DacGains holds one entry per device and is indexed by Index itself, not by Index
                // * OutputCount. With three gains and Index 3 the control is null, and when
                // DacGains is null DacGain keeps its default null.
                DacGain = gains.Length > index ? gains[index] : null;
            }
        }

        public string Ml3232BannerImage
        {
            get { return @"Common\Banners\ML-3232-ban.png"; }
        }

        public string Ml3232IconImage
        {
            get { return @"Common\Icons\ML-3232.png"; }
        }

        public ReadOnlyCollection<AdcViewModel> Adcs
        {
            get { return adcs; }
            private set { adcs = value; }
        }

        public ReadOnlyCollection<DacViewModel> Dacs
        {
            get { return dacs; }
            private set { dacs = value; }
        }

        public SelectableRealAssignerControlData DacGain
        {
            get { return dacGain; }
            private set { dacGain = value; }
        }

        private void CopyFunctionAndAddCommand(Ml3232Settings nameToken)
        {
            // For Index 2 the slice starts at 64 and covers entries 64 to 95. If a host array is
            // shorter, Take yields fewer items, so the gain and route-name arrays may hold fewer
            // than 32 entries.
            var index = Index * InputCount;
            var gains = Host.AdcGains.Skip(index).Take(InputCount).ToArray();
            var adcRouteNames = Host.BulkInputs.Skip(index).Take(InputCount).Select(vm => vm.RouteNames).ToArray();
            var adcRangeSpec = new AdcViewModel.AdcRangeSpecification(nameToken, gains)
            {
                RouteNames = adcRouteNames
            };
            Adcs = new ReadOnlyCollection<AdcViewModel>(AdcViewModel.Build(adcRangeSpec));

            var index2 = Index * OutputCount;
            var dacRouteNames = Host.BulkOutputs.Skip(index2).Take(OutputCount).Select(vm => vm.RouteNames).ToArray();
            var dacRangeSpec = new DacViewModel.DacRangeSpecification(nameToken)
            {
                RouteNames = dacRouteNames
            };
            Dacs = new ReadOnlyCollection<DacViewModel>(DacViewModel.Build(dacRangeSpec));

            AddStandardInputsNamingSchemes(Adcs);
            AddStandardOutputsNamingSchemes(Dacs);

            // The ADC and DAC collections are joined through Enumerables.Flatten, and each item it
            // yields goes to AddChildDeviceIO. This happens after the naming schemes have been
            // attached to both collections.
            foreach (var child in Enumerables.Flatten(new IEnumerable<DeviceIOViewModel>[] { Adcs, Dacs }))
            {
                AddChildDeviceIO(child);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the managed references are dropped, and only when disposing. base.Dispose
                // sits in finally so the base cleanup runs whatever happens in the try block.
                if (disposing)
                {
                    Adcs = null;
                    Dacs = null;
                    DacGain = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        internal override bool IncreaseTextFileAndAddCommand(DeviceIOSettingsValueEventArgs nameToken)
        {
            // The base class gets the first chance to handle the settings. Only settings it leaves
            // unhandled are matched here against the ADC and DAC types, and false means neither
            // type matched.
            if (base.IncreaseTextFileAndAddCommand(nameToken))
            {
                return true;
            }
            var settings = nameToken.Settings;
            var settingsIndex = nameToken.SettingsIndex;

            if (settings is AdcSettings)
            {
                var adcs = Adcs;
                // SettingsIndex is used directly as a position in this device's ADC list. An index
                // equal to or past Count throws rather than being ignored.
                if (adcs.Count <= settingsIndex)
                {
                    throw new ArgumentException(@"Invalid ADC index", @"settingsIndex");
                }

                var adc = adcs[settingsIndex];
                // The is check above guarantees that the cast is non-null, and the child's
                // UpdateViews result becomes this method's result.
                return adc.UpdateViews(settings as AdcSettings);
            }
            if (settings is DacSettings)
            {
                var dacs = Dacs;
                // The DAC branch follows the same rule: an index at or beyond the DAC count
                // throws, and otherwise the matching DAC's UpdateViews result is returned.
                if (dacs.Count <= settingsIndex)
                {
                    throw new ArgumentException(@"Invalid DAC index", @"settingsIndex");
                }

                var dac = dacs[settingsIndex];
                return dac.UpdateViews(settings as DacSettings);
            }
            return false;
        }
    }
}
