/*
 * Describes a serial device as one pane: a parent Io numbered 1 using Signals.Serial, with one
 * Component per port, each numbered and named from 1 up to the port count. The port count comes
 * from the profile's I/O style, and ComponentBuilder carries the parent Io into the Select
 * callback.
 */
namespace SyncCard
{
	using PRIRORA.IODevice;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using System;
	using System.Globalization;
	using System.Linq;

	internal class StubCollectionRegistryTree : MenuCollectionRegistryTree
	{
		public const int queryHeaderAndcancelInitialized = int.MaxValue;

		public StubCollectionRegistryTree() : base()
		{
		}

		public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			ComponentBuilder builder = new ComponentBuilder();
			int portCount = StubCollectionRegistryTree.GetPortCount(ioFamilyProfile);
			builder.ParentIo = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.Serial, StubCollectionRegistryTree.queryHeaderAndcancelInitialized);
			// ParentIo is assigned on the line above and ToArray runs the Select at once, so every
			// component gets the same parent Io.
			Component[] components = Enumerable.Range(1, portCount).Select<int, Component>(new Func<int, Component>(builder.CreateComponent)).ToArray<Component>();
			PaneContextRegistryTree[] panes = new PaneContextRegistryTree[] { new PaneContextRegistryTree(builder.ParentIo, components) };
			return panes;
		}

		private static int GetPortCount(IoFamilyProfile profile)
		{
			switch (profile.IoStyle)
			{
				case IoStyle.RS422:
				{
					return 12;
				}
				case IoStyle.RS485:
				{
					return 12;
				}
			}
			// Any style other than RS422 or RS485 throws here, before any Io is created.
			throw new InvalidOperationException("Invalid I/O style");
		}

		private sealed class ComponentBuilder
		{
			public Io ParentIo;

			public ComponentBuilder()
			{
			}

			public Component CreateComponent(int number)
			{
				return new Component(this.ParentIo, (ushort)number, number.ToString(CultureInfo.InvariantCulture), Signals.Serial, 2147483647);
			}
		}
	}
}
