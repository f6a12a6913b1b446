/*
 * Keeps the ConMon client passed to RegisterReference and exposes it through PrintPage, together
 * with the imported ServerBuilderType through ChangeNode; PrintPage stays null until
 * RegisterReference has been called.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;


namespace PRIRORA.TempestDante.IODevice
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeploymentAttributeBuilderType))]
	[Export]
	internal sealed class ConditionSetBuilderType
		: DeploymentAttributeBuilderType
	{
		[Import]
		ServerBuilderType parentName;

		Client lastSyncObject;

		void DeploymentAttributeBuilderType.RegisterReference(Client parentName)
		{
			lastSyncObject = parentName;
		}

		public Client PrintPage
		{
			get
			{
				return lastSyncObject;
			}
		}

		public ServerBuilderType ChangeNode
		{
			get
			{
				return parentName;
			}
		}
	}
}
