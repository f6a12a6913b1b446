/*
 * Builder for GPI device IOs: the first builder value is 1, the summing count is uint.MaxValue,
 * and the start offset depends on direction.
 */
using System;

using PRIRORA.SolraLor;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard
{
    sealed class TeltanexTokenConditionInfo : ServerTreeConditionInfo
    {
        public TeltanexTokenConditionInfo(IEnvironment environment) : base(environment)
        {
        }

        public override Signals ToggleMenuItemAndDisconnectNetwork
        {
            get { return Signals.GPI; }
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
        /// Send starts at offset 6 and Receive at offset 5. Unfitted throws
        /// InvalidOperationException, and any other IoStyle value reaches the
        /// ArgumentOutOfRangeException after the switch.
        /// </summary>
        protected override int SortStoreAndDisconnectNetwork(IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.Unfitted:
                    throw new InvalidOperationException();

                case IoStyle.Send:
                    return 6;

                case IoStyle.Receive:
                    return 5;
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
