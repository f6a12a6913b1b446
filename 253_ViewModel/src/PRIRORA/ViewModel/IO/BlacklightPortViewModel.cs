using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// Class between the device and the ui for the connection to one Blacklight
    /// </summary>
    public abstract class BlacklightPortViewModel : ContainerViewModel
    {
        //assigned IP addresses in the UI
        private readonly StringListAssignerControlViewModel activePortInUI;
        //The coresponding rank
        protected readonly RedundancyRank m_dspCoreRedundancyRank;
        //the port number (fca or fcb)
        protected readonly int m_portIndex;
        //detected device type
        private BlacklightDeviceTypeViewModel myDeviceType;
        // port number
        private readonly int m_number;
        /// <summary>
        /// Ctr.
        /// </summary>
        /// <param name="dspCoreRedundancyRank">Rank of the connected core</param>
        /// <param name="number">Number of the port</param>
        /// <param name="index">Index of the port 0-1</param>
        protected BlacklightPortViewModel(RedundancyRank dspCoreRedundancyRank, short number, int index = 0)
        {
            m_dspCoreRedundancyRank = dspCoreRedundancyRank;
            m_portIndex = index;
            m_number = number;

            // The fields must be set before this check, since IsPrimaryPort reads m_portIndex.
            // Only index 0 gets an IP address list; for any other index DeviceIpAddresses stays
            // null, so callers must check for null.
            if (IsPrimaryPort)
            {
                // The list is registered as a child so the container treats it as part of this
                // view model; the same instance is kept in activePortInUI for DeviceIpAddresses.
                AddChildren(new[] {activePortInUI = new StringListAssignerControlViewModel()});
            }

        }

        /// <summary>
        /// The assigned Ip Addresses
        /// </summary>
        public StringListAssignerControlViewModel DeviceIpAddresses => activePortInUI;

        /// <summary>
        /// The detected device type
        /// </summary>
        public BlacklightDeviceTypeViewModel DetectedDeviceType
        {
            get { return myDeviceType; }
            // Only derived classes set the detected type; it stays null until one does.
            protected set { myDeviceType = value; }
        }

        /// <summary>
        /// True if it is the primary port
        /// </summary>
        public bool IsPrimaryPort => m_portIndex == 0;

        /// <summary>
        /// The patchable group for this port
        /// </summary>
        public AssignerRegularity Regularity => AssignerRegularity.PerBlacklightCard;

        /// <summary>
        /// The port number as passed in, separate from m_portIndex, which selects the primary port.
        /// </summary>
        public int Number => m_number;

        // The MADI cards of the Blacklight ports, in the order the ports made them.
        private static readonly System.Collections.Generic.List<MadiPortRangeViewModel> madiOnBlacklightViewModels =
            new System.Collections.Generic.List<MadiPortRangeViewModel>();

        /// <summary>
        /// Keeps a Blacklight port's MADI card, which the port makes, for GetAllMadiOnBlacklightViewModels.
        /// </summary>
        public static void AddMadiOnBlacklightViewModel(MadiPortRangeViewModel madiOnBlacklight)
        {
            lock (madiOnBlacklightViewModels)
                madiOnBlacklightViewModels.Add(madiOnBlacklight);
        }

        /// <summary>
        /// The MADI cards of every Blacklight port made so far, in the order they were made.
        /// </summary>
        public static MadiPortRangeViewModel[] GetAllMadiOnBlacklightViewModels()
        {
            lock (madiOnBlacklightViewModels)
                return madiOnBlacklightViewModels.ToArray();
        }

        /// <summary>
        /// The scope of this port's controls: its number and index (0 primary, 1 secondary) among
        /// the Blacklight cards, named per DSP core rank where redundant DSP is supported.
        /// </summary>
        protected AssignerScope GetScope()
        {
            return new AssignerScope
            {
                Regularity = Regularity,
                Regular = Number,
                Index = m_portIndex,
                NamePrefix = Options.Options.SupportsRedundantDsp ? $"{m_dspCoreRedundancyRank}DspCore." : ""
            };
        }
    }
}
