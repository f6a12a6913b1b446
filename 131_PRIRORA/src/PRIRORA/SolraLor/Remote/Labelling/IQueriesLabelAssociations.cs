/*
 * Query contract that returns the server's label associations as an array, plus a version number.
 */
namespace PRIRORA.SolraLor.Remote.Labelling
{
	using PRIRORA.SolraLor.Labelling;
	using System;
	using System.ServiceModel;

	[ServiceContract]
	public interface IQueriesLabelAssociations
	{
		[OperationContract]
		Int32 QueriesLabelAssociationsVersion();

		[OperationContract]
		LabelAssociation[] GetLabelAssociations();
	}
}
