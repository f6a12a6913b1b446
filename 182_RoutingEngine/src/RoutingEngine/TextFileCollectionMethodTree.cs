/*
 * Holds a source and destination address pair and renders it as a route name, which
 * NodeLoaderMethodTree uses in its offline warnings.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	// Should not contain references to a session, because it's cached.
	#region TextFileCollectionMethodTree Class

	internal class TextFileCollectionMethodTree
	{
		private readonly Address _source;
		private readonly Address _destination;
		private readonly IGeneratesRouteName _routeNameGenerator;

		public TextFileCollectionMethodTree(Address source, Address destination)
		{
			this._source = source;
			this._destination = destination;
			// The generator is captured at construction, so swapping the provider's generator
			// later does not affect existing instances. The name itself is produced anew on each
			// ToString call.
			_routeNameGenerator = RouteNameGeneratorProvider.RouteNameGenerator;
		}

		public override string ToString()
		{
			return _routeNameGenerator.GenerateRouteName(_source, _destination);
		}
	}

	#endregion TextFileCollectionMethodTree Class
}
