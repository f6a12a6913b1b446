/*
 * Sets up the shared device IO builder for word-clock device IOs: the first builder value is 1,
 * the summing count is uint.MaxValue, and the start offset is 1.
 */
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RouterCard;

namespace RouterCard
{
    sealed class DeviceTokenConditionInfo : ServerTreeConditionInfo
    {
        public DeviceTokenConditionInfo(IEnvironment environment) : base(environment)
        {
        }

        public override Signals ToggleMenuItemAndDisconnectNetwork
        {
            get { return Signals.WordClock; }
        }

        public override ushort OpenXmlFileAndDisconnectNetwork
        {
            get { return 1; }
        }

        public override uint wrapperIDAndoptionsCollection
        {
            get { return uint.MaxValue; }
        }

        /// <summary>
        /// Returns 1 for every IoStyle, Unfitted included, so this builder never rejects a style
        /// itself.
        /// </summary>
        protected override int SortStoreAndDisconnectNetwork(IoStyle ioStyle)
        {
            return 1;
        }
    }
}
