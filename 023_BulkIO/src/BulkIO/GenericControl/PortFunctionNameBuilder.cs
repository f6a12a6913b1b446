/*
 * Builds function names from a port's own name prefix and a fixed base name, adding "Secondary"
 * for secondary ports.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
	internal class PortFunctionNameBuilder
	{
		private readonly string functionBaseName;

		public PortFunctionNameBuilder(string functionBaseName) { this.functionBaseName = functionBaseName; }

		public string BuildName(MadiPortDriver port)
		{
			var namePrefix = port.BuildFunctionNamePrefix();

			if (port is PrimaryMadiPortDriver)
				return namePrefix + functionBaseName;

			if (port is SecondaryMadiPortDriver)
				return namePrefix + "Secondary" + functionBaseName;

			// A port that is neither primary nor secondary has no naming rule, so it throws
			// NotSupportedException.
			throw new System.NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
		}
	}
}
