/*
 * Wraps a Dante transmit channel as a routing source. It exposes the channel's index, the fixed
 * route name "Output" and the unicast destination routing point. Equality and hashing follow the
 * identity of the wrapped channel object, so wrappers built separately around one channel match as
 * dictionary keys or set members.
 */
using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal sealed class EmulatorEditorLineContext : IDanteAudioSource, IEquatable<EmulatorEditorLineContext>
	{
		readonly TxChannel _channel;      // Source Dante TX channel.

		public EmulatorEditorLineContext(TxChannel captionID) => _channel = captionID;

		public TxChannel TxChannel => _channel;

		public int Index => _channel.Index;

		public string RouteName => "Output";

		public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.DestinationUnicast;

		#region IDanteAudioSource and IEquatable<EmulatorEditorLineContext>

		public override bool Equals(object obj)
		{
			return Equals(obj as EmulatorEditorLineContext);
		}

		public override int GetHashCode()
		{
			// Worked example: a channel hash of 7 and index 3 give 7*397 = 2779, then 2779 ^ 3 =
			// 2776. Equal wrappers hold one channel object, so their hashes agree.
			return _channel.GetHashCode() * 397 ^ Index.GetHashCode();
		}

		public bool Equals(EmulatorEditorLineContext other)
		{
			if (ReferenceEquals(other, null)     ) return false;
			if (ReferenceEquals(this, other)     ) return true;
			// The channels are compared by reference, not by value: two transmit channel objects
			// with equal indexes still make the wrappers unequal.
			if (ReferenceEquals(_channel, other._channel))
				return Index.Equals(other.Index);
			return false;
		}

		public static bool operator ==(
			EmulatorEditorLineContext captionID,
			EmulatorEditorLineContext firstAddress)
		{
			// The null check on the left side avoids calling Equals on null; two nulls are equal,
			// and one null is never equal to a wrapper.
			return ReferenceEquals(captionID, null)
			    ? ReferenceEquals(firstAddress, null)
			    : captionID.Equals(firstAddress);
		}

		public static bool operator !=(
			EmulatorEditorLineContext captionID,
			EmulatorEditorLineContext firstAddress)
			=> !(captionID == firstAddress);

		#endregion

		#region Debug

		/// <summary>
		/// Debug output shows the wrapped channel's DebugName.
		/// </summary>
		public override string ToString()
			=> _channel.DebugName;

		#endregion
	}
}
