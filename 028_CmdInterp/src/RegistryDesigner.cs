/*
 * Looks up items registered under char keys and matches them by their lower-cased ToString.
 * DetachBookmark keeps the items whose name arguments.LoadControl accepts, and JoinAspect yields a
 * SelectionConverter per key with name and description.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
	public class RegistryDesigner<T>
	{
		readonly Dictionary<char, T> registry;

		public RegistryDesigner(Dictionary<char, T> registry)
		{
			this.registry = registry;
		}

		static string GetName(T item)
		{
			return item.ToString().ToLower();
		}

		public T[] DetachBookmark(IconDesigner arguments)
		{
			return registry.Values.Where(item => arguments.LoadControl(GetName(item))).ToArray();
		}

		public IEnumerable<SelectionConverter> JoinAspect(System.Func<T, string> describe)
		{
			return registry.Select(pair => new SelectionConverter(pair.Key, GetName(pair.Value), describe(pair.Value)));
		}
	}
}
