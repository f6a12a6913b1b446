/*
 * Constants plus the card prefixes "A " and "B "; name generation enumerates them in this order,
 * giving them card numbers 0 and 1.
 */
using System.Collections.Generic;

namespace LocalIO
{
	static internal class DiskOptionsServerLayout
	{
		public const int nextPropStore = 16;
		public const int syncObjectCache = 8 + 8;
		public const int activeManager = 8;
		public const int wrapperDisposed = 8;
		
		static private readonly string[] prefixes = new[] { "A ", "B " };
		static public IEnumerable<string> DisconnectAspect { get { return prefixes; } }
	}
}
