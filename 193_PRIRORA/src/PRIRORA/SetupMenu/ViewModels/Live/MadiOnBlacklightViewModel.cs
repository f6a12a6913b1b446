namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using NetworkTypes;
    using NetworkTypes.IODevice;
    using NetworkTypes.Redundancy;
    using UtilsLib;
    using ViewModel.IO;

    /// <summary>
    /// The MADI ports of one Blacklight port (its eight connectors, in redundant pairs), with the
    /// port's configured and physical modes for display and the requests to change them.
    /// </summary>
    public sealed class MadiOnBlacklightViewModel : MadiPortRangeViewModel
    {
        private const int MadiPortCount = 8;

        private readonly RedundancyRank _rank;
        private string _configuredModeDisplayString;
        private string _physicalModeDisplayString;

        internal MadiOnBlacklightViewModel(LiveBlacklightPortViewModel hostBlacklightPort, short number, RedundancyRank rank)
            : base(number, AssignerRegularity.PerBlacklightCard)
        {
            HostBlacklightPort = hostBlacklightPort;
            _rank = rank;
            BuildRedundantPortPairs(MadiPortCount);
            BlacklightPortViewModel.AddMadiOnBlacklightViewModel(this);
            UpdateConfiguredModeDisplayString();
            HandlePhysicalModeChanged();
        }

        public LiveBlacklightPortViewModel HostBlacklightPort { get; }

        public override string Classification => "BLII";

        public string ConfiguredModeDisplayString
        {
            get => _configuredModeDisplayString;
            private set
            {
                if (value == _configuredModeDisplayString) return;

                _configuredModeDisplayString = value;
                OnPropertyChanged(nameof(ConfiguredModeDisplayString));
            }
        }

        public string PhysicalModeDisplayString
        {
            get => _physicalModeDisplayString;
            private set
            {
                if (value == _physicalModeDisplayString) return;

                _physicalModeDisplayString = value;
                OnPropertyChanged(nameof(PhysicalModeDisplayString));
            }
        }

        public void SetRequestedMode(BlacklightPortMode requestedMode)
        {
            HostBlacklightPort.RequestedMode.RequestSetValue(requestedMode);
        }

        public void SetPhysicalPortMode(PhysicalPortMode physicalPortMode)
        {
            HostBlacklightPort.PhysicalMode.RequestSetValue(physicalPortMode);
        }

        internal void UpdateConfiguredModeDisplayString()
        {
            ConfiguredModeDisplayString = StringExtensions.GetDescription(HostBlacklightPort.ConfiguredMode?.Value ?? BlacklightPortMode.None);
        }

        internal void HandlePhysicalModeChanged()
        {
            PhysicalModeDisplayString = StringExtensions.GetDescription(HostBlacklightPort.PhysicalMode?.Value ?? PhysicalPortMode.None);
        }

        protected override DeviceBulkIOPortViewModel BuildPort(short numberOnCard)
        {
            return new BlacklightMadiPortViewModel(this, numberOnCard, _rank)
            {
                PortNumber = numberOnCard
            };
        }
    }
}
