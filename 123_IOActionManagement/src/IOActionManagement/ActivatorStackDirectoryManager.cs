/*
 * Hosts output actions that accept only event output action settings, report themselves as not
 * routable, offer no deploy menu, and leave outputs unchanged when an action is applied.
 */
namespace IOActionManagement
{
    using PRIRORA.IOActionManagement;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.RoutingEngine.IO;

    internal class ActivatorStackDirectoryManager : OutputActionHost
    {
        public ActivatorStackDirectoryManager()
        {
        }

        public override bool IsRoutable => false;

        /// <summary>
        /// Returns false for any other OutputActionEventArgs subtype and for null, because the is
        /// test fails on null.
        /// </summary>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings) => actionSettings is EventOutputActionEventArgs;

        internal override ITriggerSelriFen DeployMenu => null;
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
