/*
 * Wraps one receive channel as a routing destination that reports the channel's index, a fixed UI
 * label and the DeviceRx routing point. Equality, hashing and the == and != operators all treat
 * two points as the same when they hold the same channel object with the same index.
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
    internal sealed class RxRoutingPoint : IDanteAudioDest, IRoutable, IIndexed<int>, IEquatable<RxRoutingPoint>
    {
        private readonly RxChannel rxChannel;

        public RxRoutingPoint(RxChannel rxChannel)
        {
            this.rxChannel = rxChannel;
        }

        public RxChannel RxChannel => rxChannel;

        // duplicate here for API usage
        public int Index => ((SolteRen.Routing.Channel)RxChannel).Index;

        // Used in routing UI
        public string RouteName => "Input";

        public RoutingPoint RoutingPoint => RoutingPoint.DeviceRx;

        public override bool Equals(object obj) => Equals(obj as RxRoutingPoint);

        /// <summary>
        /// Two equal points share the channel object and index, so they always produce the same
        /// hash.
        /// </summary>
        public override int GetHashCode() =>
            (RxChannel.GetHashCode() * 397) ^ Index.GetHashCode();

        public bool Equals(RxRoutingPoint other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The channel is compared by reference, so two separate channel objects holding
            // matching data still give unequal points.
            return ReferenceEquals(RxChannel, other.RxChannel) &&
                   Index.Equals(other.Index);
        }

        public static bool operator ==(RxRoutingPoint left, RxRoutingPoint right)
        {
            // A null left side is handled here so that Equals is never called on null, and two
            // nulls compare equal.
            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(RxRoutingPoint left, RxRoutingPoint right) =>
            !(left == right);

        public override string ToString() => ((SolteRen.Routing.Channel)RxChannel).DebugName;
    }
}
