/*
 * Immutable pairing of a layer code with the boolean function that selects its output type; both
 * values are fixed in the constructor and only read afterwards.
 */
using PRIRORA.GenericFunctionLib;

namespace OverviewScreen
{
    public class ProjectTableSymbolSite
    {
        private readonly string layerCode;
        private readonly BoolGenericFunction outputTypeSelectionFunction;

        public ProjectTableSymbolSite(string layerCode, BoolGenericFunction outputTypeSelectionFunction)
        {
            this.layerCode = layerCode;
            this.outputTypeSelectionFunction = outputTypeSelectionFunction;
        }

        public string LayerCode { get { return layerCode; } }
        public BoolGenericFunction OutputTypeSelectionFunction { get { return outputTypeSelectionFunction; } }
    }
}
