/*
 * Remote contract for editing label associations on the server. It registers, changes or removes
 * the 16-bit label id bound to an address and reports success for each as a Boolean. It also has a
 * version query and keep-alive.
 */
namespace PRIRORA.SolraLor.Remote.Labelling
{
	using PRIRORA.NetworkUtils.Platform;
	using System;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://PRIRORA.Labelling",
		Name = "LabellingService")]
	public interface ILabellingService : IKeepAlive
	{
		[OperationContract]
		Int32 LabellingServiceVersion();

		[OperationContract]
		Boolean RegisterLabelAssociation(Address associatedAddress, UInt16 labelId);

		[OperationContract]
		Boolean UpdateLabelAssociation(Address associatedAddress, UInt16 newLabelId);

		[OperationContract]
		Boolean DeregisterLabelAssociation(Address associatedAddress);
	}
}
