/*
 * Joins the domain, tag, label-association and logical query contracts into one service with a
 * version query and keep-alive. Its callback contract lets the server push change notifications to
 * the connected client.
 */
namespace PRIRORA.SolraLor.Remote
{
	using PRIRORA.SolraLor.Remote.Domains;
	using PRIRORA.SolraLor.Remote.Logicals;
	using PRIRORA.SolraLor.Remote.Tagging;
	using PRIRORA.RemotingFramework;
	using PRIRORA.NetworkUtils.Platform;
	using System.ServiceModel;
	using PRIRORA.SolraLor.Remote.Labelling;

	[ServiceContract(Namespace = "http://PRIRORA.NetQueryService",
		Name = "NetQueryService",
		CallbackContract = typeof(INetQueryServiceCallback))]
	public interface INetQueryService :
		IQueriesDomains, IQueriesTags, IQueriesLabelAssociations, IQueriesLogicals, ISubscribesServiceCallbacks, IKeepAlive
	{
		[OperationContract]
		int NetQueryServiceVersion();
	}
}
