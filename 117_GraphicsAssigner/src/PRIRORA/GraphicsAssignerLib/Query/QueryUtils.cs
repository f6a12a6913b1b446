using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.GraphicsAssignerLib.Query
{
	/// <summary>
	/// Helpers for working out which end of a queried path is the source and which is the
	/// destination.
	/// </summary>
	public static class QueryUtils
	{
		/// <summary>
		/// A route is valid if the input routes to the output as a bus, or the output is a VCA that
		/// controls the input's regularity.
		/// </summary>
		public static bool IsValidRoute(AssignerRegularity inputRegularity, AssignerRegularity outputRegularity)
		{
			return ( PathRegularityConfig.RoutesToBusRegularity(inputRegularity, outputRegularity) || ( PathRegularityConfig.IsVca( outputRegularity ) && PathRegularityConfig.ControlledByVcas( inputRegularity ) ) );
		}

		/// <summary>
		/// Both outputs stay null when the query result is null or no direction can be established,
		/// so callers must check both.
		/// </summary>
		public static void DetermineSourceAndDestination( QueryResult queryResult, RegularAndRegularity otherPath, out RegularAndRegularity sourcePath, out RegularAndRegularity destPath )
		{
			sourcePath = null;
			destPath = null;

			if ( queryResult == null )
			{
				return;
			}

			var currentPath = new RegularAndRegularity( queryResult.QueriedPath.Regularity, queryResult.QueriedPath.Regular );
			var otherPathCopy = new RegularAndRegularity( otherPath.Regularity, otherPath.Regular );	//This is just to be safe.

			// Reported routes are checked before validity rules, so an actual routing wins over a
			// merely possible one.
			if ( queryResult.RoutedPathsIn.ContainsValue( otherPathCopy ) )
			{
				// The selected page is not the source.
				sourcePath = otherPathCopy;
				destPath = currentPath;
			}
			else if ( queryResult.RoutedPathsOut.ContainsValue( otherPathCopy ) )
			{
				// The selected page is the source
				sourcePath = currentPath;
				destPath = otherPathCopy;
			}
			else if ( IsValidRoute( otherPathCopy.Regularity, currentPath.Regularity ) )
			{
				// No routed path was reported, so fall back to validating the route
				sourcePath = otherPathCopy;
				destPath = currentPath;
			}
			else if ( IsValidRoute( currentPath.Regularity, otherPathCopy.Regularity ) )
			{
				// The route validated in the reverse direction, so use that instead
				sourcePath = currentPath;
				destPath = otherPathCopy;
			}
		}
	}
}
