/*
 * Contract that the server calls on a connected client to report changes to domains, global tags,
 * logicals and label associations. Each method is one notification and returns nothing.
 */
namespace PRIRORA.SolraLor.Remote
{
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Labelling;
	using PRIRORA.SolraLor.Tagging;
	using System.ServiceModel;

	public interface INetQueryServiceCallback
	{
		[OperationContract]
		void HandleDomainRegistered(Address address);

		[OperationContract]
		void HandleDomainToBeDeregistered(Address address);

		[OperationContract]
		void HandleDomainNameChanged(Address address, string newName);

		/// <summary>
		/// Carries both plain tags and global tag references for the changed address.
		/// </summary>
		[OperationContract]
		void HandleDomainTagsChanged(Address address, Tag[] tags, GlobalTagReference[] globalTagReferences);

		[OperationContract]
		void HandleDomainGroupChanged(Address address);

		[OperationContract]
		void HandleDomainNetworkStatusChanged(Address address, NetworkStatus netStatus);

		[OperationContract]
		void HandleDomainLayersChanged(Address address, Layers layers);

		/// <summary>
		/// The configuration is passed without a separate address argument.
		/// </summary>
		[OperationContract]
		void HandleDomainAliasingConfigurationChanged(AliasingConfiguration domainAliasingConfiguration);

		[OperationContract]
		void HandleGlobalTagCreated(GlobalTag globalTag);

		[OperationContract]
		void HandleGlobalTagDestroyed(GlobalTag globalTag);

		/// <summary>
		/// Carries no data, only the fact that global tags were reordered.
		/// </summary>
		[OperationContract]
		void HandleGlobalTagsReordered();

		[OperationContract]
		void HandleLogicalRegistered(Address logicalDeviceAddress);

		[OperationContract]
		void HandleLogicalDeregistered(Address logicalDeviceAddress);

		[OperationContract]
		void HandleLabelAssociationRegistered(LabelAssociation labelAssociation);

		[OperationContract]
		void HandleLabelAssociationChanged(LabelAssociation labelAssociation);

		/// <summary>
		/// Gives only the address, not the removed label id.
		/// </summary>
		[OperationContract]
		void HandleLabelAssociationDeregistered(Address associatedAddress);
	}
}
