/*
 * Turns list actions from a panel into store-clearing calls on a NetworkOptions. Input accepts
 * only ActionPathListValueEventArgs, maps Clear, Mute and Solo to a MemoryToken, and passes
 * ClearStore a regularity plus the set of path regulars. FindDockingPane goes the other way,
 * sending a set of paths to the displays as regularity and regular pairs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Represents <see cref="LinkedPathsAssignerFunction"/>, used to manipulate other Paths in various ways.
	/// </summary>
	class StoreConverter : AssignerFunction
	{
		private readonly NetworkOptions options;
		private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("LinkedPathsAssignerFunction");

		public StoreConverter(string serviceFactory, AssignerRegularity regularity, int format, int port, string[] displayContext, NetworkOptions networkOptions)
			: base(serviceFactory, regularity, format, port, DisplayAs.ComplexResource,
			       lastUrl, InputValidity.Matching, OutputValidity.Matching, DisplayUnits.Ordinal, LedColourType.Yellow, true)
		{
			AddLegends(displayContext);
			options = networkOptions;
		}

		private static readonly ActionPathListValueEventArgs lastUrl = new ActionPathListValueEventArgs();

		protected override void Input(ValueEventArgs resource)
		{
			var storeToken = resource as ActionPathListValueEventArgs;
			if (storeToken == null)
			{
				parentReason.TraceEvent(TraceEventType.Error, 0, "Received ValueEventsArgs of type {0}, need ActionPathListValueEventArgs.", resource.GetType());
				return;
			}

			// Stays null for actions other than Clear, Mute and Solo, which are traced and
			// ignored.
			NetworkOptions.MemoryToken? memoryCount = null;

			switch (storeToken.PathAction)
			{
			case ActionPathListValueEventArgs.ValueAction.Clear:
				memoryCount = NetworkOptions.MemoryToken.queryHeader;
				break;

			case ActionPathListValueEventArgs.ValueAction.Mute:
				memoryCount = NetworkOptions.MemoryToken.currentKeywords;
				break;

			case ActionPathListValueEventArgs.ValueAction.Solo:
				memoryCount = NetworkOptions.MemoryToken.firstUserData;
				break;
			}

			if (memoryCount == null)
			{
				parentReason.TraceEvent(TraceEventType.Error, 0, "received unsupported action {0}", storeToken.PathAction);
			}
			else
			{
				var pathIds = storeToken.PathIds;
				// Only Clear accepts an empty list, and then it targets every path: Unknown
				// regularity and a null set.
				if (memoryCount == NetworkOptions.MemoryToken.queryHeader && pathIds.Count == 0)
				{
					options.ClearStore(AssignerRegularity.Unknown, null, NetworkOptions.MemoryToken.queryHeader);
				}
				else if (pathIds.Count == 0)
				{
					parentReason.TraceEvent(TraceEventType.Error, 0, "received action {0} with an empty path list", storeToken.PathAction);
				}
				else
				{
					var storeTokenToken = new TextFileToken();
					// The first id's regularity is the reference; the list is not empty here.
					storeTokenToken.regularity = pathIds.First().Regularity;
					// Keeps only ids whose regularity equals the first one. For example (A,1),
					// (A,2), (B,3) gives regularity A and the set {1,2}.
					var pathRegulars = new HashSet<int>(
						pathIds.Where(storeTokenToken.FindStore).Select(pathId => pathId.Regular));
					// A count mismatch is traced but the call still goes ahead with the matching
					// ids, as with {1,2} above. Duplicate regulars also shrink the set and so log
					// the same message.
					if (pathRegulars.Count != pathIds.Count)
					{
						parentReason.TraceEvent(TraceEventType.Error, 0, "Input called with Paths with mismatched regularities.");
					}
					options.ClearStore(storeTokenToken.regularity, pathRegulars, memoryCount.Value);
				}
			}
		}

		public void FindDockingPane(HashSet<Path> paths)
		{
			// The displays get one regularity and regular pair for each path.
			SendToDisplays(new PathListValueEventArgs(paths.Select(path => new PathListValueEventArgs.PathId(path.Regularity, path.Regular))));
		}

		#region Nested type: TextFileToken

		/// <summary>
		/// Holds the reference regularity so that its FindStore method can serve as the Where
		/// predicate.
		/// </summary>
		private sealed class TextFileToken
		{
			public AssignerRegularity regularity;
			public bool FindStore(PathListValueEventArgs.PathId pathId)
			    {
			        return pathId.Regularity == regularity;
			    }
		}

		#endregion
	}
}
