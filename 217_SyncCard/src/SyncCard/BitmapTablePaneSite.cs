using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Extensions;

namespace SyncCard
{
	/// <summary>
	/// Component handler class.
	/// </summary>
	internal sealed class BitmapTablePaneSite
	{
		#region Fields

		private readonly FunctionDesignerPaneSite gpiReader;
		private readonly ResourceSitePaneSite gpiWriter;

		#endregion

		#region Constructor and Destructor

		/// <summary>
		/// Initialize a new instance of the <see cref="BitmapTablePaneSite" /> class.
		/// Initialize the Query GPI service and Query service.
		/// </summary>
		/// <param name="traceSource">Trace Source Reference</param>
		/// <param name="connection">Connection Service (In most cases, the Port service will be specified.)</param>
		public BitmapTablePaneSite(SeverityTraceSource traceSource, EmulatorStreamPaneSite connection)
		{
			// Reader and writer are created once here and handed out through the properties, so
			// registration and callers share the same instances.
			gpiReader = new FunctionDesignerPaneSite(traceSource);
			gpiWriter = new ResourceSitePaneSite(traceSource, connection.ResolveConnection);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the encapsulated Read Gpi service
		/// </summary>
		public FunctionDesignerPaneSite DetachMenu
		{
			get { return gpiReader; }
		}

		/// <summary>
		/// Gets the encapsulated Write Gpi service
		/// </summary>
		public ResourceSitePaneSite SearchServer
		{
			get { return gpiWriter; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Performs specific functions within the plugin.
		/// </summary>
		/// <param name="host"><see cref="IHost" /> interface and entity collection that provide conflict values in the specific process.</param>
		/// <param name="subHost">Connection information related to the slot.</param>
		public void OrderDisk(ResourceHelper host, SubHost subHost)
		{
			// OutlineTokenPaneSite defines one GPI Io with 12 components for this slot; the
			// provider's first input and first output entries are the ones used below.
			var groupProvider = new GroupProvider(subHost, new OutlineTokenPaneSite());

			var plugin = host.Services.RebuildStore<PluginAttribute>();
			// The reader is tied to the first input and the writer to the first output; First()
			// throws if the provider yields none.
			plugin.RebuildStore.SearchServer(gpiReader, groupProvider.IncreasePane.First().ChangeCondition);
			plugin.AttachAssistant.SearchServer(gpiWriter, groupProvider.DisconnectBookmark.First().ChangeCondition);
			// Domains are registered after both services are attached.
			host.Services.RebuildStore<IManagesDomains>()
			            .Register(groupProvider.OrderTreeNode.ToArray());
		}

		#endregion
	}
}
