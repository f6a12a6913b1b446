/*
 * Gathers several imported services behind one shared MEF part, so other device code can reach
 * them through a single import. After composition it registers the messaging gateway in the
 * environment's service registry. Each client passed to UnregisterPartition is registered there as
 * well. The grouping-ids provider is optional and falls back to a default instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// This class provides shared access to TempestDante.IODevice types just for convenience.
	/// </summary>
	[Export]
	[Export(typeof(BookmarkAttributeActivityService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DiskProviderActivityService : IPartImportsSatisfiedNotification, BookmarkAttributeActivityService
	{
		#region Local state

		[Import] private OutlineServiceActivityService     outlineService;
		[Import] private MeteringServer                    meteringServer;
		[Import] private TemplateStackActivityService      templateStack;
		[Import] private RenraTroMessagingGateway         messagingGateway;
		[Import] IEnvironment                              environment;
		/// <summary>
		/// With AllowDefault, this stays null when no export exists, and FormatToolbox substitutes
		/// the default provider in that case.
		/// </summary>
		[Import(AllowDefault = true)] IProvidesGroupingIds groupingIdsProvider;

	    public OutlineServiceActivityService  ListActivity   { get { return outlineService;  } }
	    public MeteringServer                 BuildAddin     { get { return meteringServer;  } }
	    public Client                         RegisterNetwork   { get { return templateStack.RegisterNetwork; } }
	    /// <summary>
	    /// Read from the template stack on every access, so the value follows its current
	    /// allocation rather than being cached.
	    /// </summary>
	    public bool                           DisposeProject { get { return !templateStack.AllocateTemplate.QuoteContext;   } }

		public RenraTroMessagingGateway      PrintToolbar   { get { return messagingGateway; } }
		public IEnvironment                   AttachOutline   { get { return environment;        } }
		public IProvidesGroupingIds           FormatToolbox   { get { return groupingIdsProvider ?? DefaultDeviceGroupingIdsProvider.Instance; } }

		#endregion

		#region Import Completed Processing

		public void OnImportsSatisfied()
		{
			// MEF calls this only after every import is set, so environment and messagingGateway
			// are available here.
			environment.Services.Register(PrintToolbar);
		}

		void BookmarkAttributeActivityService.UnregisterPartition(Client client)
		{
			environment.Services.Register(client);
		}
		#endregion
	}
}
