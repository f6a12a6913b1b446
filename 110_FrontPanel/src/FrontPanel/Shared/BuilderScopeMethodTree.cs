/*
 * Provides a text front-panel function labelled "QryS"/"Query State" that starts with the string
 * passed in and has a text assigner function but no storage or grouping, so its value is not kept
 * in the showfile.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class BuilderScopeMethodTree : TextGenericFunction
    {
        public BuilderScopeMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, string cancelDisposed)
            : base (new TextValueEventArgs(cancelDisposed), false)
        {
            SetFunctions(
                new TextGenericAssignerFunction(outputCollection, childWrapper, previousLine, logCollection, new[] { "QryS", "Query State" }, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }
        
        /// <summary>
        /// Empty, so a change of text causes no hardware action here.
        /// </summary>
        protected override void UpdateHardware() {}
    }
}
