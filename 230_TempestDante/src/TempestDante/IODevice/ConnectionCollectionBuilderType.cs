/*
 * Shared composition part that gathers the imported services Dante IO devices depend on and
 * exposes them as properties. After composition it registers the messaging gateway in the
 * environment's service registry, and when it is given the ConMon client through RegisterReference
 * it registers that client as well. The client returned by PrintPage is read through the imported
 * ConditionSetBuilderType, so it is null until that part has received it.
 */
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;
using PrivateConMonClient = PRIRORA.DanteDotNet.ConMon.Client;


namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Bootstraps the Dante Composition Library Component.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeploymentAttributeBuilderType))]
	[Export]
	internal sealed class ConnectionCollectionBuilderType
		: IPartImportsSatisfiedNotification,
		DeploymentAttributeBuilderType
	{
		[Import]
		private ReferenceProviderBuilderType optionsPosition;
		[Import]
		private MeteringServer propStore;
		[Import]
		private ConditionSetBuilderType timerEnabled;
		[Import]
		private RenraTroMessagingGateway activeQuery;
		[Import]
		private IEnvironment firstUri;
		[Import(AllowDefault = true)]
		private IProvidesGroupingIds nextLine;

		#region Properties

		public ReferenceProviderBuilderType FreeTemplate
		{
			get
			{
				return optionsPosition;
			}
		}

		public MeteringServer SplitNetwork
		{
			get
			{
				return propStore;
			}
		}

		public PrivateConMonClient PrintPage
		{
			get
			{
				return timerEnabled.PrintPage;
			}
		}

		public bool BatchBuildPartition
		{
			get
			{
				// True when the imported ServerBuilderType was not configured as a heavyweight
				// controller.
				return false == timerEnabled.ChangeNode.UncheckDisk;
			}
		}

		/// <summary>
		/// Gets the ConMon service message gateway in use by Dante IO devices.
		/// </summary>
		public RenraTroMessagingGateway ChangeActivator
		{
			get
			{
				return activeQuery;
			}
		}

		public IEnvironment ViewResource
		{
			get
			{
				return firstUri;
			}
		}

		public IProvidesGroupingIds OrderLine
		{
			get
			{
				// The grouping import allows a default, so this field may be null; in that case
				// the shared default provider is returned.
				return nextLine ?? DefaultDeviceGroupingIdsProvider.Instance;
			}
		}

		#endregion // Properties



		#region IPartImportsSatisfiedNotification Members

		/// <summary>
		/// Runs after all imports have been set, so firstUri and activeQuery are available here.
		/// </summary>
		public void OnImportsSatisfied()
		{
			firstUri.Services.Register<RenraTroMessagingGateway>(ChangeActivator);
		}

		#endregion

		#region DeploymentAttributeBuilderType Members

		void DeploymentAttributeBuilderType.RegisterReference(PrivateConMonClient parentName)
		{
			firstUri.Services.Register<PrivateConMonClient>(parentName);
		}

		#endregion
	}
}
