/*
 * Turns one base function name into a port-specific name by putting the port driver's own name
 * prefix in front, and adding "Secondary" for secondary ports.
 */
namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl.Functions;

    /// <summary>
    /// Builds port specific function names from a function name.
    /// </summary>
    internal class PortFunctionNameProvider
    {
        private readonly string functionName;

        public PortFunctionNameProvider(string functionName)
        {
            this.functionName = functionName;
        }

        public string GetFunctionName(MadiPortDriver madiPortDriver)
        {
            var hardwareNamePrefix = madiPortDriver.BuildFunctionNamePrefix();

            if (madiPortDriver is PrimaryMadiPortDriver)
            {
                return hardwareNamePrefix + this.functionName;
            }

            if (madiPortDriver is SecondaryMadiPortDriver)
            {
                // With prefix P and function name N, a secondary port yields "PSecondaryN" and a
                // primary port yields "PN".
                return hardwareNamePrefix + "Secondary" + this.functionName;
            }

            // Any other MadiPortDriver subtype throws NotSupportedException, which names its
            // runtime type.
            throw new System.NotSupportedException(string.Format("Unsupported port type {0}", madiPortDriver.GetType()));
        }
    }
}
