using System;

using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteRouting;
using PRIRORA.DanteDotNet.Routing;

using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Wraps a transmit channel as a network-side routing source. As with RxChannelDest, equality
    /// needs the same channel object and the same index.
    /// </summary>
    internal sealed class TxChannelSource : IDanteAudioSource, IEquatable<TxChannelSource>
    {
        private readonly TxChannel txChannel;

        /// <summary>
        /// Pass a non-null channel, because Index, GetHashCode and ToString all dereference it.
        /// </summary>
        public TxChannelSource(TxChannel channel)
        {
            txChannel = channel;
        }

        /// <summary>
        /// Gets the associated channel.
        /// </summary>
        public TxChannel TxChannel => txChannel;

        #region IIndexed implementation

        /// <summary>
        /// Index of the Dante audio source channel.
        /// </summary>
        public int Index => TxChannel.Index;
        #endregion

        #region IRoutable implementation

        /// <summary>
        /// Route name: Output
        /// </summary>
        public string RouteName => "Output";

        /// <summary>
        /// Must return <see cref="RoutingPoint.Network"/>
        /// </summary>
        public RoutingPoint RoutingPoint => RoutingPoint.Network;
        #endregion

        #region Base class overrides

        /// <summary>
        /// Tests inequality for view models (see <see cref="Equals(TxChannelSource)"/>).
        /// </summary>
        /// <param name="left">First channel to be compared.</param>
        /// <param name="right">Second channel to be compared.</param>
        /// <returns>True if the channels do not represent the same Dante audio source.</returns>
        public static bool operator !=(TxChannelSource left, TxChannelSource right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Tests if an object is equal to the Dante audio source (see <see cref="Equals(TxChannelSource)"/>).
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns>True if the object being checked represents the same Dante audio source.</returns>
        public override bool Equals(object obj)
        {
            // Objects of any other type, such as RxChannelDest, are turned into null by "as" and
            // so never match.
            return Equals(obj as TxChannelSource);
        }

        /// <summary>
        /// Gets the hash code for the view model.
        /// </summary>
        /// <returns>Hash code for the view model.</returns>
        public override int GetHashCode()
        {
            // For example, a channel hash of 5 and index 2 give 1985 ^ 2 = 1987. The product wraps
            // on overflow unless checked arithmetic is enabled.
            return (TxChannel.GetHashCode()*397) ^ Index.GetHashCode();
        }

        /// <summary>
        /// Tests equality for view models (see <see cref="Equals(TxChannelSource)"/>).
        /// </summary>
        /// <param name="left">First channel to be compared.</param>
        /// <param name="right">Second channel to be compared.</param>
        /// <returns>True if the channels represent the same Dante audio source.</returns>
        /// <remarks>This must be implemented since we want to use the == and != operaters to equate one view model to another and we are overriding <see cref="Equals(object)"/>.</remarks>
        public static bool operator ==(TxChannelSource left, TxChannelSource right)
        {
            // The "is null" pattern avoids recursing into this overloaded operator. Two null
            // references are equal.
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);

        }

        /// <summary>
        /// Tests if the object is equal to the Dante audio source.
        /// </summary>
        /// <param name="other">Dante audio source channel to check.</param>
        /// <returns>True if both the Dante audio source channel matches the Dante audio source and the index matches the Dante audio source.</returns>
        public bool Equals(TxChannelSource other)
        {
            // A null argument is never equal here, even though == treats two nulls as equal.
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // This is a reference comparison, so separate channel objects are unequal even when
            // they carry the same data.
            if (ReferenceEquals(TxChannel, other.TxChannel))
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
            return TxChannel.DebugName;
        }
        #endregion
    }
}
