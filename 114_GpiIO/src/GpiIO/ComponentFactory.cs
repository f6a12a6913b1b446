/*
 * Adds no members, taking all its behaviour from the generic base type.
 */
using PRIRORA.RoutingEngine;

namespace PRIRORA.GpiIO
{
	public sealed class ComponentFactory : MemoryConverterAspectToken<TreeNodeSerializer, ComponentTree>
	{
	}
}
