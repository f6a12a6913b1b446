/*
 * Wraps a transmit channel as a Dante audio source with the channel's index and a fixed route name
 * and routing point; wrappers holding the same channel object and index compare and hash as equal,
 * which suits set or dictionary keys.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace PRIRORA.TempestDante.IODevice.Routing;
internal sealed class TxChannelSource(TxChannel channel) : IDanteAudioSource, IEquatable<TxChannelSource>
{
    private readonly TxChannel txChannel = channel;

    public TxChannel TxChannel => txChannel;

    public int Index => TxChannel.Index;

    public string RouteName => "Output";

    public RoutingPoint RoutingPoint => RoutingPoint.QUERY_RX;

    public override bool Equals(object obj)
    {
        return Equals(obj as TxChannelSource);
    }

    public override int GetHashCode()
    {
        // Equal wrappers share one channel object and index, so both factors of this hash match
        // for them.
        return (TxChannel.GetHashCode() * 397) ^ Index.GetHashCode();
    }

    public bool Equals(TxChannelSource other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The channel is compared by reference, so two separate channel objects never match here.
        return ReferenceEquals(TxChannel, other.TxChannel) && Index.Equals(other.Index);
    }

    public static bool operator ==(TxChannelSource left, TxChannelSource right)
    {
        // Two nulls are equal, and null never equals an instance.
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(TxChannelSource left, TxChannelSource right)
    {
        return !(left == right);
    }

    public override string ToString()
    {
        return TxChannel.DebugName;
    }
}
