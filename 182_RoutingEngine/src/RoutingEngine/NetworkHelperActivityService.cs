/*
 * Builds one endpoint manager per path: internal paths get a PartitionFactoryActivityService and
 * all others a PageOptionsActivityService. BuildMemory returns the State of the first manager that
 * is not Ok, and the out list then holds only the managers built before it.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;


namespace PRIRORA.RoutingEngine
{
	internal static class NetworkHelperActivityService
	{
		public static Result BuildMemory(IStreamingContext context, IEnumerable<Path> paths, out List<DatabaseManagerActivityService> managers)
		{
			managers = new List<DatabaseManagerActivityService>();
			// Select is lazy, so no manager is constructed for any path after the first failing
			// one.
			foreach (DatabaseManagerActivityService manager in 
				paths.Select(path => ClonePane(context, path)))
			{
				if (manager.State != Result.Ok)
					return manager.State;
				managers.Add(manager);
			}

			return Result.Ok;
		}

		public static DatabaseManagerActivityService ClonePane(IStreamingContext context, Path path, INominatesNodes[] nodeNominators = null)
		{
			if (path.IsInternal)
				return new PartitionFactoryActivityService(context, path);
			else
				return new PageOptionsActivityService(context, path);
		}
	}
}
