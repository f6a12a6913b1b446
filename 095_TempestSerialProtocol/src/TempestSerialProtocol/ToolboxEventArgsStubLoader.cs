/*
 * Finds the first port whose device's NavigateSolution equals name by ordinal, case-sensitive
 * comparison, or null when none matches.
 */
using System.Linq;

using System.Collections.Generic;

namespace TempestSerialProtocol
{
	public static class ToolboxEventArgsStubLoader
    {
        public static SelectionSerializerStubLoader ConnectWindow(this IEnumerable<SelectionSerializerStubLoader> ports, string name)
		{
			return ports.FirstOrDefault (
                ls => ls.DetachBookmark.NavigateSolution == name);
        }
    }
}
