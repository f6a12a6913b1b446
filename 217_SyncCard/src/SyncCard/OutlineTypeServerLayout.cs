/*
 * Builds the MIDI layout for a profile: one Io on the profile's slot with id 1 and name "1",
 * holding a single MIDI component with id 1. Unlike the GPIO layout, it accepts any I/O style.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.MessageHeaders;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCard
{
	class OutlineTypeServerLayout : ClientResolverServerLayout
	{
		/// <summary>
		/// int.MaxValue, passed as the last argument to both the Io and the component.
		/// </summary>
		public const int activeFontAndsyncObjectCache = 2147483647;

		public OutlineTypeServerLayout()
		{
		}

		public override MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
		{
			var io = new Io(profile.Slot, 1, profile.IoStyle, "1", Signals.Midi, activeFontAndsyncObjectCache);
			var component = new Component(io, 1, "1", Signals.Midi, activeFontAndsyncObjectCache);
			var layouts = new MenuContextServerLayout[] { new MenuContextServerLayout(io, new[] { component }) };
			return layouts;
		}
	}
}
