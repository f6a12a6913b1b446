/*
 * Extension that maps each binding in a sequence to its GenericAssignerFunction, lazily and in the
 * same order.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.NetworkTypes;

	using System.Collections.Generic;
	using System.Linq;

	public static class PluginTokenRegistryTree
	{
		public static IEnumerable<PathInfoRegistryTree> TestStream(this IEnumerable<DeploymentTokenRegistryTree> bindings)
		{
			return bindings.Select(GetFunction);
		}

		static PathInfoRegistryTree GetFunction(DeploymentTokenRegistryTree binding)
		{
			return binding.GenericAssignerFunction;
		}
	}
}
