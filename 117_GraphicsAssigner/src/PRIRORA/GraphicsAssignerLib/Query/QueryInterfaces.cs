/*
 * Declares query contracts: one interface raises query, result and unquery events, and the other
 * refreshes the query layer, clears queries and maps a regular to a route-in function.
 */
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.Query
{
	public interface IHandlesQueryEvents
	{
		event OnQuery OnQueryEvent;

		event OnQueryResult OnQueryResultEvent;

		event OnUnQuery OnUnQueryEvent;
	}

	public interface IUsesQueryFunctions
	{
		void RefreshQueryLayer();

		void Unquery();

		NetworkFunctionId GetMappedQueryRouteIn(AssignerRegularity regularity, int regular);
	}

	public delegate void OnQuery(OnQueryInfo queryInfo);

	public delegate void OnQueryResult(QueryResult queryResult);

	public delegate void OnUnQuery();
}
