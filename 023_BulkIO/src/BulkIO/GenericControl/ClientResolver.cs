/*
 * Builds a function name from a port's own name prefix followed by a suffix fixed at construction.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
    internal class ClientResolver
    {
        private readonly string suffix;

        public ClientResolver(string suffix)
        {
            this.suffix = suffix;
        }

        public string ClearServer(MadiPortDriver port)
        {
            string name = port.BuildFunctionNamePrefix();
            // With prefix "Port" and suffix "Gain", a primary port gives "PortGain" and a
            // secondary port gives "PortSecondaryGain".
            if (port is PrimaryMadiPortDriver)
                return name + this.suffix;
            if (port is SecondaryMadiPortDriver)
                return name + "Secondary" + this.suffix;
            // Any port that is neither primary nor secondary is rejected rather than given a name.
            throw new System.NotSupportedException(string.Format("Unsupported port type {0}", port.GetType()));
        }
    }
}
