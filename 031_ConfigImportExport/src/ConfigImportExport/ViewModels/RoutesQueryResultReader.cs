namespace ConfigImportExport.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Remote;
	using PRIRORA.SolraLor.Remote.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RemotingFramework;
	using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.Severity;
	using Imports = PRIRORA.SolraLor.ViewModels.Imports;

	/// <summary>
	///     Class used to parse NetQueryService results for inals and deviceNames.
	/// </summary>
	public class RoutesQueryResultReader
	{
		/// <summary>
		///     Stores the maximum number of objects we'll attempt to map to a name.
		/// </summary>
		private const int MaxRoutingNameObjects = 5;

		/// <summary>
		///     Stores the trace.
		/// </summary>
		private static SeverityTraceSource s_trace;

		/// <summary>
		///     Stores the local host id.
		/// </summary>
		private HostID localHostId;

		/// <summary>
		///     Initializes a new instance of the <see cref="RoutesQueryResultReader" /> class.
		/// </summary>
		/// <param name="trace">Trace to use for this node</param>
		public RoutesQueryResultReader(SeverityTraceSource trace)
		{
			// The trace is static, so each new reader replaces the trace used by every existing
			// instance.
			s_trace = trace;
		}

		/// <summary>
		///     Decode and propagate the legRoutingResults to the corresponding RouteInfo objects.
		/// </summary>
		/// <param name="legRoutingResults">Leg-routing results to process</param>
		public void ParseLegRoutingQueryResults(IEnumerable<ResultContainer> legRoutingResults)
		{
			// The local host id is fetched once per batch so BuildDisplayString can drop the local
			// host from device names; it must be set before any result is processed.
			this.localHostId = Imports.Instance.AccessService<INetQueryService, HostID>(this.GetLocalHostId);
			foreach (ResultContainer resultContainer in legRoutingResults)
			{
				// Each container is handled on its own; a failure inside one is traced and does
				// not stop the rest of the batch.
				FillRouteInfoFromQueryResult(resultContainer.RouteInfo, resultContainer.RouteQueryResult);
			}
		}

		/// <summary>
		///     Queries a loaded configuration for information needed to import config elements.
		/// </summary>
		/// <param name="routeInfo">RouteInfo object to fill with DeviceNames</param>
		/// <param name="queryResult">QueryResult to use to fill the routeInfo object</param>
		private void FillRouteInfoFromQueryResult(InputRouteInfo routeInfo, RoutingQueryResult queryResult)
		{
			try
			{
				if (queryResult != null)
				{
					// A null result is only traced, and any exception here is traced rather than
					// rethrown, so the route info keeps whatever DeviceName and PatchInfo it
					// already had.
					s_trace.TraceEvent(TraceEventType.Information, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult called with {0} result for input {1}", queryResult.GetMostNestedFromLinearTree(), routeInfo);

					// The nested tree is flattened depth-first into one list, parent before
					// children, so positional indexes in the name builders refer to this order.
					var fullQueryResultFromProvidedQueryResult = this.ResolveNestedQueryResults(queryResult).ToList();
					// Both names are built from the same flattened list; results shorter than
					// MaxRoutingNameObjects yield empty strings for both.
					routeInfo.DeviceName = this.GetRoutingDeviceName(fullQueryResultFromProvidedQueryResult);
					routeInfo.PatchInfo = this.GetInstanceRoutingName(fullQueryResultFromProvidedQueryResult);
				}
				else
				{
					s_trace.TraceEvent(TraceEventType.Information, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult: there was no query result associated with the input {0}", routeInfo);
				}
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "RoutesQueryResultReader.FillRouteInfoFromQueryResult: threw {0}", ex);
			}
		}

		/// <summary>
		///     Gets a string corresponding to the part of the route that would instance, for example,
		///     the LineIn.1 from Sw1.InputMatrix.1.LineIn.1
		/// </summary>
		/// <param name="fullQueryResult">Full linear query result containing the result tree from the NVX query for the route</param>
		/// <returns>LineIn.1 or something like that</returns>
		private string GetInstanceRoutingName(IEnumerable<RoutingQueryResult> fullQueryResult)
		{
			var instFullQueryResult = fullQueryResult.ToArray();
			string instRoutingDisplayName = string.Empty;

			// Results with fewer than MaxRoutingNameObjects entries are taken as too shallow to
			// name an instance and return an empty string.
			if (instFullQueryResult.Length >= MaxRoutingNameObjects)
			{
				// The first IO entry and the first component entry in depth-first order are used;
				// any later ones are ignored.
				var instanceParentQueryResult = instFullQueryResult.FirstOrDefault(instFullQueryResultItem => instFullQueryResultItem.Address.IsIO);
				var routingParentQueryResult = instFullQueryResult.FirstOrDefault(routeFullQueryResultItem => routeFullQueryResultItem.Address.IsComponent);

				if (instanceParentQueryResult == null || routingParentQueryResult == null)
				{
					return string.Empty;
				}
				
				// When the IO domain has more than one subdomain the name is "io.component",
				// otherwise the IO display name alone, with null mapped to empty.
				instRoutingDisplayName = this.IsInstance(instanceParentQueryResult) ? instanceParentQueryResult.DisplayName + "." + routingParentQueryResult.DisplayName : instanceParentQueryResult.DisplayName ?? string.Empty;
			}

			return instRoutingDisplayName;
		}

		/// <summary>
		///     Input type check for a <see cref="RoutingQueryResult"/> is an instance
		/// </summary>
		/// <param name="resultBeingTested">Result being tested</param>
		/// <returns>IsInput to use for conditionals</returns>
		private bool IsInstance(RoutingQueryResult resultBeingTested)
		{
			// The context object carries the result into the component callback and the answer
			// back out, since UseComponent takes a single-argument delegate.
			InstanceCheckContext newEmulator = new InstanceCheckContext();
			newEmulator.RoutingQueryResult = resultBeingTested;
			newEmulator.returnvalue = false;

			if (newEmulator.RoutingQueryResult.Address.IsIO)
			{
				// returnvalue stays false if the domain is not an Io or the callback is never run.
				Imports.Instance.UseComponent<DomainsCache>(newEmulator.CheckSubDomains);
			}

			return newEmulator.returnvalue;
		}

		/// <summary>
		///     Pulls apart a full query result and extracts the hosthub and routing component base names as a string
		///     e.g. DmHub 1.DmHub 1 AEC HDCP Input
		/// </summary>
		/// <param name="fullQueryResult">Full linear query result containing the result tree from the NVX query for the route</param>
		/// <returns>The routing device name</returns>
		private string GetRoutingDeviceName(IEnumerable<RoutingQueryResult> fullQueryResult)
		{
			var instFullQueryResult = fullQueryResult.ToArray();
			int numRoutingComponents = instFullQueryResult.Count();

			var routingNameBits = new List<RoutingQueryResult>();
			string routingName = string.Empty;
			// Index 2 is read below, so the length guard is what keeps those reads in range.
			if (numRoutingComponents >= MaxRoutingNameObjects)
			{
				// An "Audio" then "Input" pair at positions 1 and 2 means only the first entry
				// names the device; otherwise every entry except the last two is used. For 6
				// entries that is entries 0 to 3.
				if (instFullQueryResult[1].DisplayName.Equals("Audio") && instFullQueryResult[2].DisplayName.Equals("Input"))
				{
					routingNameBits.Add(instFullQueryResult[0]);
				}
				else
				{
					for (int i = 0; i < numRoutingComponents - 2; ++i)
					{
						routingNameBits.Add(instFullQueryResult[i]);
					}
				}

				routingName = this.BuildDisplayString(routingNameBits);
			}

			s_trace.TraceEvent(TraceEventType.Information, 0, "RoutesQueryResultReader.GetRoutingDeviceName: returning {0}", routingName);
			return routingName;
		}

		/// <summary>
		///     Builds up the display string that we'll show to customers.
		/// </summary>
		/// <param name="queryResults">Query results to string together</param>
		/// <returns>String containing the query results</returns>
		private string BuildDisplayString(List<RoutingQueryResult> queryResults)
		{
			string result = string.Empty;
			foreach (RoutingQueryResult resultItem in queryResults)
			{
				var resultAddress = resultItem.Address;
				// The local host is dropped so device names only show a host prefix for remote
				// hosts.
				if (resultAddress.IsHostID && resultAddress.HostID == this.localHostId)
				{
					continue;
				}

				// Each part is trimmed and joined by single spaces; the final Trim removes the
				// trailing separator and yields empty when every part was skipped.
				result += resultItem.DisplayName.Trim() + " ";
			}

			return result.Trim();
		}

		/// <summary>
		///     Helper Lamda for querying the local device.
		/// </summary>
		/// <param name="netQueryservice">Instance of the NetQueryService</param>
		/// <returns>Local Device</returns>
		private HostID GetLocalHostId(INetQueryService netQueryservice)
		{
			var localhostId = netQueryservice.GetLocalHostId();
			return localhostId;
		}

		/// <summary>
		///     Handles a not-yet-resolved, single <see cref="RoutingQueryResult" /> from a NetQueryResult which may or may not
		///     have any nested results, by resolving all nested RoutingQueryResults in a depth-first technique.
		/// </summary>
		/// <param name="queryResult">Shallow query result to perform a write to returned result list</param>
		/// <returns>Deep list of the now resolved, all descendent, parent RoutingQueryResult.</returns>
		private IEnumerable<RoutingQueryResult> ResolveNestedQueryResults(RoutingQueryResult queryResult)
		{
			// The parent is added before its children, giving pre-order: for A with children B and
			// C, and B with child D, the list is A, B, D, C.
			var catRes = new List<RoutingQueryResult> { queryResult };

			if (queryResult.HasAnyNested)
			{
				foreach (var child in queryResult.Nested)
					catRes.AddRange(this.ResolveNestedQueryResults(child));
			}

			return catRes;
		}

		private sealed class InstanceCheckContext
		{
			public RoutingQueryResult RoutingQueryResult;
			public bool returnvalue;

			/// <summary>
			/// Lamda to check if the i/o domain of the query result has more than one subdomain
			/// </summary>
			/// <param name="domainsCache">Domains Cache belonging to this selected device.</param>
			internal void CheckSubDomains(DomainsCache domainsCache)
			{
				var selectedInstanceDomain = domainsCache.GetDomain(this.RoutingQueryResult.Address);
				if (selectedInstanceDomain is Io)
				{
					// All routing components in the NVX query will have an Io parent.
					// Since all of our instances have more than one subdomain, we can
					// tell whether to include the parent we got from the NVX query.
					// We only get sdis from the Io or Routing Component domain, so checking
					// the Io domain here will work for all device types.
					this.returnvalue = (selectedInstanceDomain as Io).SubDomains.Count() > 1;
				}
			}
		}
	}
}
