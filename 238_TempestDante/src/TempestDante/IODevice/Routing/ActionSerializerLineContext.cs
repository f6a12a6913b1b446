/*
 * Wraps a Dante receive channel as a routing destination. It reports the channel's index, the
 * fixed route name "Input" and the source-routing point. It also gives the wrapper value equality,
 * so two wrappers of the same channel object compare and hash alike.
 */
using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal sealed class ActionSerializerLineContext : IDanteAudioDest, IEquatable<ActionSerializerLineContext>
	{
		readonly RxChannel _channel;     // Dante RX channel

		public ActionSerializerLineContext(RxChannel captionID) => _channel = captionID;

		public RxChannel RxChannel => _channel;

		public int Index => _channel.Index;

		public string RouteName => "Input";

		public RoutingAssignerArgs.RoutingPoint RoutingPoint => RoutingAssignerArgs.RoutingPoint.SourceRouting;

		// ---------------- IDanteAudioDest & IEquatable ----------------

		public override bool Equals(object obj) => Equals(obj as ActionSerializerLineContext);

		/// <summary>
		/// Multiplication binds tighter than XOR. A channel hash of 5 and index 2 give 5*397 =
		/// 1985, then 1985 ^ 2 = 1987. Equal wrappers share one channel object, so they always hash
		/// alike.
		/// </summary>
		public override int GetHashCode() => _channel.GetHashCode() * 397 ^ Index.GetHashCode();

		public bool Equals(ActionSerializerLineContext other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Equality needs the very same channel object, so two distinct channel objects with
			// the same index stay unequal.
			if (ReferenceEquals(_channel, other._channel))
				return Index.Equals(other.Index);
			return false;
		}

		public static bool operator ==(
			ActionSerializerLineContext captionID,
			ActionSerializerLineContext firstAddress)
		{
			// A null left side equals only null; otherwise Equals returns false for a null right
			// side.
			return ReferenceEquals(captionID, null)
			    ? ReferenceEquals(firstAddress, null)
			    : captionID.Equals(firstAddress);
		}

		public static bool operator !=(
			ActionSerializerLineContext captionID,
			ActionSerializerLineContext firstAddress)
			=> !(captionID == firstAddress);

		// ---------------- Debug ----------------
		public override string ToString() => _channel.DebugName;
	}
}
