/*
 * Builds the GPIO layout for an I/O profile. It creates one Io on the profile's slot with id 1 and
 * name "1", then one component for each GPIO line, and returns them together as a single
 * MenuContextServerLayout. The number of lines depends on the profile's I/O style.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.MessageHeaders;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCard
{
	class DatabaseResolverServerLayout : ClientResolverServerLayout
	{
		/// <summary>
		/// int.MaxValue, passed as the last argument to the Io and to every component it creates.
		/// </summary>
		public const int activeFontAndsyncObjectCache = 2147483647;

		public DatabaseResolverServerLayout()
		{
		}

		public override MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile)
		{
			int count = GetGpioCount(profile);
			var factory = new ComponentFactory
			{
				io = new Io(
					profile.Slot,
					1,
					profile.IoStyle,
					"1",
					Signals.Gpio,
					activeFontAndsyncObjectCache)
			};
			// Range(1, count) yields 1..12, and each index becomes both the ushort id and its
			// invariant-culture name, so index 3 gives component (3, "3").
			var components = Enumerable.Range(1, count).Select(factory.CreateComponent).ToArray();
			return new[] { new MenuContextServerLayout(factory.io, components) };
		}

		private static int GetGpioCount(IoFamilyProfile profile)
		{
			switch (profile.IoStyle)
			{
				case IoStyle.Serial:
					return 12;
				case IoStyle.Ethernet:
					return 12;
				// Any style other than Serial or Ethernet throws here, so BuildAddin creates
				// nothing for that profile.
				default:
                    throw new InvalidOperationException("Invalid I/O style");
			}
		}

		/// <summary>
		/// Holds the shared Io so that CreateComponent can be passed to Select as a method group.
		/// </summary>
		private sealed class ComponentFactory
		{
			public Io io;

			public Component CreateComponent(int index)
			{
				return new Component(this.io, (ushort)index, index.ToString(CultureInfo.InvariantCulture), Signals.Gpio, activeFontAndsyncObjectCache);
			}
		}
	}
}
