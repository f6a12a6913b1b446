/*
 * Describes the MIDI side of a slot as a single I/O numbered 1 on the profile's slot. It holds a
 * single MIDI component, also numbered and labelled 1, and both get int.MaxValue as their last
 * argument.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCard
{
	/// <summary>
	/// Represents ContextTable that re-create I/Os and Components.
	/// </summary>
	internal class OutlineTypePaneSite : ContextTable
	{
		#region Constants

		public const int namesList = int.MaxValue;

		#endregion

		#region Public methods

		/// <inheritdoc />
		public override FileTable[] AttachContext(IoFamilyProfile profile)
		{
			var io = new Io(profile.Slot, 1, profile.IoStyle, "1", Signals.Midi, namesList);
			var component = new Component(io, 1, "1", Signals.Midi, namesList);
			return new[] { new FileTable(io, new[] { component }) };
		}

		#endregion
	}
}
