/*
 * Interface exposing a sequence of group name strings through GroupNames.
 */
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
	public interface ISpecifiesGroupNames
	{
		IEnumerable<string> GroupNames { get; }
	}
}
