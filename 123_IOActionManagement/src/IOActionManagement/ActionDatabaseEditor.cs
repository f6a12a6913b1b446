/*
 * Output-action host that reports itself as not routable, handles only event output-action
 * settings, supplies no builder, and does nothing when asked to apply an action.
 */
namespace IOActionManagement
{
    using PRIRORA.IOActionManagement;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.NetworkTypes.OutputActionLib;

    internal class ActionDatabaseEditor : OutputActionHost
    {
        public override bool IsRoutable
        {
            get
            {
                return false;
            }
        }

        public ActionDatabaseEditor(){
        }

        /// <summary>
        /// The type test returns false for null and for other settings types, and true for
        /// EventOutputActionEventArgs or any subclass of it.
        /// </summary>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings) => 
            (actionSettings is EventOutputActionEventArgs);

        internal override ITriggerSelriFen ExtractBuilder =>
            null;

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
