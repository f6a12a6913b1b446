/*
 * Describes the device as one pane holding a single Io numbered 1 and named "1", with slot and I/O
 * style copied from the profile, and one Component numbered 1 beneath it. Both use Signals.Pio and
 * int.MaxValue as their last argument, and each call builds new objects.
 */
namespace SyncCard
{
	using PRIRORA.IODevice;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;

	internal class ImageContextRegistryTree : MenuCollectionRegistryTree
	{
		public const int queryHeaderAndcancelInitialized = int.MaxValue;

		public ImageContextRegistryTree() : base()
		{
		}

		public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			Io io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.Pio, ImageContextRegistryTree.queryHeaderAndcancelInitialized);
			Component component = new Component(io, 1, "1", Signals.Pio, ImageContextRegistryTree.queryHeaderAndcancelInitialized);
			PaneContextRegistryTree[] panes = new PaneContextRegistryTree[] { new PaneContextRegistryTree(io, new Component[] { component }) };
			return panes;
		}
	}
}
