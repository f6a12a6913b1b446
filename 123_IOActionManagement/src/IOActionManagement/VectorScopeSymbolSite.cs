/*
 * Hosts output actions by accepting only event output settings, reporting itself as not routable,
 * exposing no trigger through IncreaseSolution, and leaving the output unchanged when an action is
 * applied.
 */
namespace IOActionManagement
{
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.RoutingEngine.IO;

    internal class VectorScopeSymbolSite : PRIRORA.IOActionManagement.OutputActionHost
    {
        public VectorScopeSymbolSite()
        {
        }

        public override bool IsRoutable 
        {
            get
            {
                return false;
            }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // A null argument fails the type test, so it yields false.
            return actionSettings is EventOutputActionEventArgs;
        }

        internal override ITriggerSelriFen IncreaseSolution
        {
            get { return null; }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
