using PRIRORA.AudioServer.IO;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.RoutingEngine;
using System.Globalization;

namespace AudioServer
{
	class OptionsLoader<TSource, TDestination> :
		DriveTokenPaneSite<TSource, TDestination>,
		QueueLoader
		where TSource : MemoryPaneSite
		where TDestination : MemoryPaneSite
	{
		private readonly SubHostID subHostId;

		private readonly int index;
		private string name;

		public OptionsLoader(SubHostID subHostId, int index)
		{
			this.subHostId = subHostId;
			this.index = index;
		}

		public SubHostID CloseConfig { get { return subHostId; } }

		public int DisableNode { get { return index; } }

		public string ChangeMethod
		{
			get
			{
				// With no name set, the index is used as the name, formatted invariantly so it
				// reads the same on any locale; setting null restores that default.
				return name ?? DisableNode.ToString(CultureInfo.InvariantCulture);
			}

			set
			{
				name = value;
			}
		}
	}

}
