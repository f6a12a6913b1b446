/*
 * Builds the view model for a stage box with 32 outputs and no inputs. It requires DAC settings,
 * takes this device's 32-entry share of the host's bulk output route names by Index, then builds
 * the DAC view models and registers each one as child device I/O. A single per-device DAC gain
 * control is then picked from the host's DacGains. IncreaseTextFileAndAddCommand lets the base
 * class handle a settings change first and otherwise forwards DAC settings to the DAC at the given
 * index.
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
using PRIRORA.AssignerLib;

namespace PRIRORA.ViewModel.IO.Device
{
    public class MlO32ViewModel : StageBoxViewModel
    {
        public const int OutputCount = 32;

        private ReadOnlyCollection<DacViewModel> dacs;

        private SelectableRealAssignerControlData dacGain;

        public MlO32ViewModel(IHostsDevices devicesHost, MlO32Settings settings)
            : base(devicesHost, settings, "Out")
        {
            CopyFunctionAndAddCommand(settings);

            var index = Index;
            var gains = devicesHost.DacGains;
            if (gains != null)
            {
                // The gain is indexed per device, not per channel. If DacGains is shorter than
                // Index + 1 the control is null, and if DacGains itself is null DacGain stays at
                // its default null.
                DacGain = gains.Length > index ? gains[index] : null;
            }
        }

        public string MlO32BannerImage
        {
            get { return @"Common\Banners\ML-O32-ban.png"; }
        }

        public string MlO32IconImage
        {
            get { return @"Common\Icons\ML-O32.png"; }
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

        private void CopyFunctionAndAddCommand(MlO32Settings nameToken)
        {
            // Null DAC settings are rejected before any route names are sliced or any child is
            // built.
            if (nameToken.Dacs == null)
            {
                throw new ArgumentException(@"No valid DAC settings in ML 32.32 settings");
            }

            // For Index 3 the route-name slice starts at 96 and holds up to 32 entries. Unlike the
            // ADC path, no gains array is sliced here, because the DAC range specification takes
            // only the settings and the route names.
            var index = Index*OutputCount;
            var dacRouteNames =
                Host.BulkOutputs.Skip(index).Take(OutputCount).Select(vm => vm.RouteNames).ToArray();
            var dacRangeSpec = new DacViewModel.DacRangeSpecification(nameToken)
                               {
                                   RouteNames = dacRouteNames
                               };
            var dacs = DacViewModel.Build(dacRangeSpec);
            Dacs = new ReadOnlyCollection<DacViewModel>(dacs);

            AddStandardOutputsNamingSchemes(Dacs);

            foreach (var dac in Dacs)
            {
                AddChildDeviceIO(dac);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the references are dropped, and only when disposing. The base cleanup in
                // finally always runs.
                if (disposing)
                {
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
            if (base.IncreaseTextFileAndAddCommand(nameToken))
            {
                return true;
            }
            var settings = nameToken.Settings;
            var settingsIndex = nameToken.SettingsIndex;
            // Settings that the base class did not handle and that are not DacSettings yield
            // false. A DAC index at or beyond Count throws.
            if (settings is DacSettings)
            {
                var dacs = Dacs;
                if (dacs.Count <= settingsIndex)
                {
                    throw new ArgumentException(@"Invalid DAC index", @"args");
                }

                var dac = dacs[settingsIndex];
                return dac.UpdateViews(settings as DacSettings);
            }
            return false;
        }
    }
}
