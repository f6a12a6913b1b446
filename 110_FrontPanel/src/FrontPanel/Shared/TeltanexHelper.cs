/*
 * Builds a value holder with a range of 0 to 100 and hands ReduceDatabase an XmlFileConverter for
 * the name "Cont", a RegistryEventArgs and a DeploymentScope. A legend is added only when one is
 * given.
 */
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// A <see cref="double"/> value with a range between 0 and 100.
    /// </summary>
    public class TeltanexHelper : AssistantQueue
    {
        public TeltanexHelper(string responseDuration, int handleAhead, AssignerRegularity readConfig, int outboundLayout, RealValueEventArgs generalResponse,
            string paneLinks = null)
            : base( generalResponse, 0, 100)
        {
            var childPane = responseDuration;
            var paneRows = handleAhead;
            var sectionViews = readConfig;
            var paneViews = outboundLayout;
            var sectionWidths = paneLinks;

            // The AssignerRegularity comes in as the third argument but goes second here, with the
            // int handleAhead third and outboundLayout fourth.
            ReduceDatabase(new XmlFileConverter(childPane, sectionViews, paneRows, paneViews, DisplayAs.ValueUnits, new[] {"Cont"}, this, false),
                new RegistryEventArgs(this),
                new DeploymentScope(this));

            if (!string.IsNullOrEmpty(sectionWidths))
            {
                GenericAssignerFunction.AddLegend(sectionWidths);
            }
        }
        /// <summary>
        /// This override is empty, so no hardware update is made.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
