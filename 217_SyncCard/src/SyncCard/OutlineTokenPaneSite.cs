/*
 * Describes the GPI side of a slot: one I/O numbered 1 on the profile's slot, holding one GPI
 * component per input, numbered and labelled from 1 upward.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCard
{
	/// <summary>
	/// Represents a ContextTable object that rebuilds I/Os and Components.
	/// </summary>
	internal class OutlineTokenPaneSite : ContextTable
	{
		#region Constants

		public const int namesList = int.MaxValue;

		#endregion

		#region Public methods

		/// <inheritdoc />
		public override FileTable[] AttachContext(IoFamilyProfile profile)
		{
			var count = GetGpiCount(profile);

			var io = new Io(profile.Slot, 1, profile.IoStyle, "1", Signals.Gpi, namesList);

			// With a count of 12, this yields components 1 to 12 labelled "1" to "12", all bound
			// to the same io.
			var components = Enumerable.Range(1, count)
				.Select(index => new Component(io, (ushort)index, index.ToString(CultureInfo.InvariantCulture), Signals.Gpi, namesList))
				.ToArray();
			return new[] { new FileTable(io, components) };
		}

		#endregion

		#region Private methods

		private static int GetGpiCount(IoFamilyProfile profile)
		{
			// Both supported line styles give 12 inputs; any other style throws.
			switch (profile.IoStyle)
			{
				case IoStyle.UnbalancedLine:
					return 12;
				case IoStyle.BalancedLine:
					return 12;
				default:
					throw new InvalidOperationException("Invalid I/O style");
			}
		}

		#endregion
	}
}
