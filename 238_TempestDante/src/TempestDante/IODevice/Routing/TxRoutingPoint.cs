/*
 * Wraps one transmit channel as a routing source that reports the channel's index, a fixed UI
 * label and the AudioInterface routing point. Equality, hashing and the == and != operators all
 * treat two points as the same when they hold the same channel object with the same index.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Device.Parsing;
using PRIRORA.DanteDotNet.Model;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal sealed class TxRoutingPoint : IDanteAudioSource, IRoutable, IIndexed<int>, IEquatable<TxRoutingPoint>
    {
        private readonly TxChannel txChannel;

        public TxRoutingPoint(TxChannel txChannel)
        {
            this.txChannel = txChannel;
        }

        public TxChannel TxChannel => txChannel;

        // duplicate here for API usage
        public int Index => ((SolteRen.Routing.Channel)TxChannel).Index;

        // Used in routing UI
        public string RouteName => "Output";

        public RoutingPoint RoutingPoint => RoutingPoint.AudioInterface;

        public override bool Equals(object obj) => Equals(obj as TxRoutingPoint);

        /// <summary>
        /// The channel hash is multiplied by 397 before the XOR with the index, and equal points
        /// always hash alike.
        /// </summary>
        public override int GetHashCode() =>
            (TxChannel.GetHashCode() * 397) ^ Index.GetHashCode();

        public bool Equals(TxRoutingPoint other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The channel is compared by identity rather than by value, in the same way as the
            // receive-side point.
            return ReferenceEquals(TxChannel, other.TxChannel) && Index.Equals(other.Index);
        }

        public static bool operator ==(TxRoutingPoint left, TxRoutingPoint right)
        {
            // Handling null on the left keeps Equals from being called on null, so null == null is
            // true.
            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(TxRoutingPoint left, TxRoutingPoint right) =>
            !(left == right);

        public override string ToString() => ((SolteRen.Routing.Channel)TxChannel).DebugName;
    }
}
