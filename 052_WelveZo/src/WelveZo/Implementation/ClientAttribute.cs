/*
 * Immutable four-part key (a number, a device id, a channel type and a direction) that compares
 * and hashes by value, so equal instances can stand in for one another as hash keys.
 */
using System;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    internal class ClientAttribute : IEquatable<ClientAttribute>
    {
        private readonly uint categoryHeader;
        private readonly DeviceId containerInstance;
        private readonly ChannelType logCount;
        private readonly ChannelDirection versionAvailable;

        public ClientAttribute(uint categoryHeader, DeviceId containerInstance, ChannelType logCount, ChannelDirection versionAvailable)
        {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
            this.versionAvailable = versionAvailable;
        }

        public uint IncreaseAction => categoryHeader;

        public DeviceId CloseStub => containerInstance;

        public ChannelType QuoteOptions => logCount;

        public ChannelDirection DeployDockingPane => versionAvailable;

        /// <summary>
        /// Null gives false and the same reference gives true at once; otherwise all four parts
        /// must match, with both device ids cast to ByteArrayId before comparing.
        /// </summary>
        public bool Equals(ClientAttribute other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            return categoryHeader == other.IncreaseAction &&
                   (ByteArrayId) containerInstance == (ByteArrayId) other.CloseStub &&
                   logCount == other.QuoteOptions &&
                   versionAvailable == other.DeployDockingPane;
        }

        /// <summary>
        /// Anything that is not a ClientAttribute, including null, becomes null through as and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ClientAttribute);
        }

        /// <summary>
        /// Folds the fields in order with multiply-by-397 and XOR, wrapping on overflow in the
        /// default unchecked context; a null device id adds 0, and the object cast keeps that test
        /// a plain reference check.
        /// </summary>
        public override int GetHashCode()
        {
            return (((int) (categoryHeader*397) ^
                     ((object) containerInstance != null ? containerInstance.GetHashCode() : 0))*397 ^
                    (int) logCount)*397 ^ (int) versionAvailable;
        }
    }
}
