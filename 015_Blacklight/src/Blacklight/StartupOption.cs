using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
	/// <summary>
	/// Contains options passed to the application at the start
	/// </summary>
	abstract class StartupOption : DisposableObject
	{
		/// <summary>
		/// Runs the option against the given connectors at startup.
		/// </summary>
		public abstract void Execute(IEnumerable<MadiConnector> connectors);
	}
}
