using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.DanteRouting;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Wraps a receive channel as a device-side routing destination. Two instances are equal only
    /// when they hold the same channel object and report the same index.
    /// </summary>
    internal sealed class RxChannelDest : IDanteAudioDest, IEquatable<RxChannelDest>
    {
        private readonly RxChannel rxChannel;

        /// <summary>
        /// The channel must not be null, because Index, GetHashCode and ToString all read from it.
        /// </summary>
        public RxChannelDest(RxChannel channel)
        {
            rxChannel = channel;
        }

        /// <summary>
        /// Gets the associated channel.
        /// </summary>
        public RxChannel RxChannel => rxChannel;

        #region IIndexed implementation

        /// <summary>
        /// Index of the subscriber channel.
        /// </summary>
        public int Index => RxChannel.Index;
        #endregion

        #region IRoutable implementation

        /// <summary>
        /// Route name: Input
        /// </summary>
        public string RouteName => "Input";

        /// <summary>
        /// Returns <see cref="RoutingPoint.Device"/>
        /// </summary>
        public RoutingPoint RoutingPoint => RoutingPoint.Device;
        #endregion

        #region Base class overrides

        /// <summary>
        /// Tests inequality for view models (see <see cref="Equals(RxChannelDest)"/>).
        /// </summary>
        /// <param name="left">First channel to be compared.</param>
        /// <param name="right">Second channel to be compared.</param>
        /// <returns>True if the channels do not represent the same Dante destination.</returns>
        public static bool operator !=(RxChannelDest left, RxChannelDest right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Tests if an object is equal to the subscriber (see <see cref="Equals(RxChannelDest)"/>).
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True if the object being checked represents the same subscriber.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not an RxChannelDest, including a TxChannelSource, becomes null
            // here and compares unequal.
            return Equals(obj as RxChannelDest);
        }

        /// <summary>
        /// Gets the hash code for the view model.
        /// </summary>
        /// <returns>Hash code for the view model.</returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 and XOR-ing with the index mixes both parts. For a channel hash
            // of 10 and index 3 this gives 3970 ^ 3 = 3969. The product wraps on overflow unless
            // checked arithmetic is enabled.
            return (RxChannel.GetHashCode() * 397) ^ Index.GetHashCode();
        }

        /// <summary>
        /// Tests equality for view models (see <see cref="Equals(RxChannelDest)"/>).
        /// </summary>
        /// <param name="left">First channel to be compared.</param>
        /// <param name="right">Second channel to be compared.</param>
        /// <returns>True if the channels represent the same Dante destination.</returns>
        /// <remarks>This must be implemented since we want to use the == and != operaters to equate one view model to another and we are overriding <see cref="Equals(object)"/>.</remarks>
        public static bool operator ==(RxChannelDest left, RxChannelDest right)
        {
            // Uses "is null" rather than "==" so the check does not call this operator again. Two
            // null references compare equal.
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Tests if the object is equal to the Dante destination.
        /// </summary>
        /// <param name="other">Subscriber channel to check.</param>
        /// <returns>True if both the subscriber channel and the index match.</returns>
        public bool Equals(RxChannelDest other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Channels are compared by reference, so two distinct channel objects are never equal
            // even if they describe the same channel.
            if (ReferenceEquals(RxChannel, other.RxChannel))
            {
                return Index.Equals(other.Index);
            }

            return false;
        }

        /// <summary>
        /// Override to display helpful information on the debugger.
        /// </summary>
        /// <returns>Useful info of the view model and the channel number.</returns>
        public override string ToString()
        {
            return RxChannel.DebugName;
        }
        #endregion
    }
}
