using System.Linq;
using MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>
	/// Midi queue of the card.
	/// </summary>
	internal sealed class GroupEventArgsPaneSite : StubQueue
	{
		#region Fields

		private readonly PackageEventArgsPaneSite midiReader;
		private readonly IconConverterPaneSite midiWriter;
		private readonly int queueId;

		#endregion

		#region Constructor and Destructor

		public GroupEventArgsPaneSite(SeverityTraceSource traceSource, EmulatorStreamPaneSite connection)
		{
			// The queue id is taken before the reader and writer exist; registration with the same
			// singleton happens only after both are built.
			queueId = Singleton<TreeNode>.Instance.QuoteDialog();

			midiReader = new PackageEventArgsPaneSite(traceSource);
			midiWriter = new IconConverterPaneSite(connection.ResolveConnection, traceSource);

			// Registers this queue only once its fields are set, so the registry never sees a
			// half-built queue.
			Singleton<TreeNode>.Instance.RebuildFile(this);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the identifier of the Midi Queue
		/// </summary>
		public int SearchServer
		{
			get { return queueId; }
		}

		/// <summary>
		/// Gets the encapsulated Midi Read service.
		/// </summary>
		public PackageEventArgsPaneSite OrderDisk
		{
			get { return midiReader; }
		}

		/// <summary>
		/// Gets the encapsulated Midi Write service.
		/// </summary>
		public IconConverterPaneSite RebuildStore
		{
			get { return midiWriter; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Performs specific functions within the plugin.
		/// </summary>
		/// <param name="host"><see cref="IHost" /> interface and entity collection that provide conflict values in the specific process.</param>
		/// <param name="subHost">Connection information related to the slot.</param>
		public void AttachAssistant(ResourceHelper host, SubHost subHost)
		{
			var groupProvider = new GroupProvider(subHost, new OutlineTypePaneSite());

			var plugin = host.Services.RebuildStore<SelectionHelper>();
			// Reader binds to the first input, writer to the first output; First() throws if
			// either list is empty.
			plugin.RebuildStore.SearchServer(midiReader, groupProvider.IncreasePane.First().ChangeCondition);
			plugin.AttachAssistant.SearchServer(midiWriter, groupProvider.DisconnectBookmark.First().ChangeCondition);
			host.Services.RebuildStore<IManagesDomains>()
			            .Register(groupProvider.OrderTreeNode.ToArray());
		}

		#endregion
	}
}
