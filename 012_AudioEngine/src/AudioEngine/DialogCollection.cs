using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// A container for the firmware updaters of one external card.
    /// </summary>
    internal class DialogCollection
    {
        #region Constructors

        /// <summary>
        /// Create a new instance of the external 051 card container class.
        /// </summary>
        /// <param name="blacklightPortIndex"> The BL Card port number, 1..4.</param>
        /// <remarks>
        /// This creates a db0 and db1 firmware updater facet for a 051Twin card, only db0 for a 051Card.
        /// </remarks>
        public DialogCollection(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;
            // Both memories always get an updater; the device type reported later decides whether
            // the second one shows anything.
            firstAddress = new[]
            {
                new ClientInvoker(BlacklightPortIndex, PluginType.captionID),
                new ClientInvoker(BlacklightPortIndex, PluginType.firstAddress)
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The BL Card index, 1..4.
        /// </summary>
        public int BlacklightPortIndex { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handle deployment messages.
        /// </summary>
        /// <param name="status"> The Blacklight device status included with the deployment message.</param>
        public void ConnectToolbox(BlacklightDeviceStatus status)
        {
            // Each updater picks its own version out of the same status, by its CardIndex.
            foreach (var firmware in firstAddress)
            {
                firmware.DeployMenu(status);
            }
        }

        internal void SortStore()
        {
            foreach (var firmware in firstAddress)
            {
                firmware.ShowSymbol();
            }
        }

        /// <summary>
        /// Values start at 1 and are also passed as the assigner index of the update function.
        /// </summary>
        internal enum PluginType
        {
            captionID = 1,
            firstAddress = 2
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// The firmware updaters for abstracting access to the two firmware memories in a firmware card.
        /// </summary>
        internal ClientInvoker[] firstAddress;

        #endregion Fields
    }
}
