/*
 * Models one Blacklight port per per-channel assigner slot for live consoles, each paired with a
 * MADI-on-Blacklight companion model. A static constructor builds the full fixed set once, and the
 * configuration view model reads it through All and GetAllMadiOnBlacklightViewModels. Value
 * changes on the configured and physical mode controls are forwarded to the companion. Load binds
 * each control to a named assigner entry, and binds the device IP and detected device type only on
 * the primary port.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using NetworkTypes.Redundancy;
    using UIFramework.Assigner;
    using UtilsLib;
    using ViewModel.IO;

    public sealed class LiveBlacklightPortViewModel : BlacklightPortViewModel
    {
        private static readonly LiveBlacklightPortViewModel[] SAll;

        /// <summary>
        /// Builds one Main-rank port with index 0 per channel, from the per-channel minimum to the
        /// maximum inclusive. For example, a minimum of 1 and a maximum of 8 give a range of 8,
        /// producing channels 1 to 8 in ascending order.
        /// </summary>
        static LiveBlacklightPortViewModel()
        {
            var min = AssignerRegularityHelper.Min(AssignerRegularity.PerChan);
            var max = AssignerRegularityHelper.Max(AssignerRegularity.PerChan);
            var range = max - min + 1;

            SAll = Enumerable.Range(min, range)
                .Select(n => EnsureCreateInstance(RedundancyRank.Main, (short) n, 0))
                .ToArray();
        }

        private readonly EnumAssignerControlViewModel<PhysicalPortMode> _physicalMode;
        private readonly EnumAssignerControlViewModel<BlacklightPortMode> _requestedMode;
        private readonly EnumAssignerControlViewModel<BlacklightPortMode> _configuredMode;
        private readonly BoolListAssignerControlViewModel _devicePsuStatus;
        private readonly SampleRateAssignerControlViewModel _deviceSampleRate;

        private LiveBlacklightPortViewModel(RedundancyRank rank, short channel, int index)
            : base(rank, channel, index)
        {
            // The companion is created before the event subscriptions below because both handlers
            // call straight into it.
            MadiOnBlacklight = new MadiOnBlacklightViewModel(this, channel, rank);

            AddChildren(_physicalMode = new EnumAssignerControlViewModel<PhysicalPortMode>(),
                _requestedMode = new EnumAssignerControlViewModel<BlacklightPortMode>(),
                _configuredMode = new EnumAssignerControlViewModel<BlacklightPortMode>(),
                _deviceSampleRate = new SampleRateAssignerControlViewModel(),
                _devicePsuStatus = new BoolListAssignerControlViewModel());

            ConfiguredMode.ValueChanged += ConfiguredModeChanged;
            PhysicalMode.ValueChanged += PhysicalModeChanged;

            // Only the primary port gets a detected device type control; on other ports
            // DetectedDeviceType stays null.
            if (IsPrimaryPort)
            {
                AddChildren(DetectedDeviceType = new BlacklightDeviceTypeViewModel());
                DetectedDeviceType.ValueChanged += DetectedDeviceTypeChanged;
            }
        }

        public static LiveBlacklightPortViewModel[] All => SAll;

        public MadiOnBlacklightViewModel MadiOnBlacklight { get; set; }

        public EnumAssignerControlViewModel<PhysicalPortMode> PhysicalMode => _physicalMode;
        public EnumAssignerControlViewModel<BlacklightPortMode> RequestedMode => _requestedMode;
        public EnumAssignerControlViewModel<BlacklightPortMode> ConfiguredMode => _configuredMode;
        public BoolListAssignerControlViewModel DevicePsuStatus => _devicePsuStatus;
        public SampleRateAssignerControlViewModel DeviceSampleRate => _deviceSampleRate;

        /// <summary>
        /// Falls back to BlacklightDeviceType.None when the control is absent, so non-primary ports
        /// still produce a display string.
        /// </summary>
        public string DetectedDeviceTypeDisplayString => (DetectedDeviceType?.Value ?? BlacklightDeviceType.None).GetDeviceTypeDisplayString();

        private void DetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(DetectedDeviceTypeDisplayString));
        }

        /// <summary>
        /// Creates a new instance on every call rather than looking up an existing one.
        /// </summary>
        internal static LiveBlacklightPortViewModel EnsureCreateInstance(RedundancyRank rank, short channel, int index)
        {
            return new LiveBlacklightPortViewModel(rank, channel, index);
        }

        private void ConfiguredModeChanged(object sender, EventArgs e)
        {
            MadiOnBlacklight.UpdateConfiguredModeDisplayString();
        }

        private void PhysicalModeChanged(object sender, EventArgs e)
        {
            MadiOnBlacklight.HandlePhysicalModeChanged();
        }

        /// <summary>
        /// Returns a new array on each call, in the same channel order as All.
        /// </summary>
        public static MadiOnBlacklightViewModel[] GetAllMadiOnBlacklightViewModels()
        {
            return All.Select(c => c.MadiOnBlacklight).ToArray();
        }

        public override void Load()
        {
            // Base loading runs first and the companion loads next, before this port's own
            // controls are built from the scope.
            base.Load();

            var scope = GetScope();

            MadiOnBlacklight.Load();

            // The guard also matters because DetectedDeviceType is null on other ports, and
            // Dictionary rejects a null key with an exception.
            if (IsPrimaryPort)
            {
                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { DeviceIpAddresses, "BlacklightBridgeDeviceIpAddress" },
                        { DetectedDeviceType, "BlacklightDeviceType" }
                    });
            }

            scope.BuildAssignerControl(PhysicalMode, "PhysicalPortMode");
            scope.BuildAssignerControl(RequestedMode, "RequestedBlacklightPortMode");
            scope.BuildAssignerControl(ConfiguredMode, "ConfiguredBlacklightPortMode");
            scope.BuildAssignerControl(DeviceSampleRate, "BlacklightPortPeripheralSampleRate");
            scope.BuildAssignerControl(DevicePsuStatus, "BlacklightBridgeDevicePsuStatus");
        }
    }
}
