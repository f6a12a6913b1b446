/*
 * Builds a value holder whose base gets the event args with a range of 0 to 100. It then hands
 * ReduceDatabase an XmlFileConverter for the single name "DBrt", a picture-resource BitmapLayout
 * and a DeploymentScope, each bound to this instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// A <see cref="double"/> value with a range between 0 and 100.
    /// </summary>
    public class BitmapType : AssistantQueue
    {
        public BitmapType(string responseDuration, AssignerRegularity handleAhead, int outboundLayout, int readConfig, RealValueEventArgs generalResponse,
            string valueType = null)
            : base( generalResponse, 0, 100)
        {
            var childPane = responseDuration;
            var splitIndex = handleAhead;
            var treePaneRows = outboundLayout;
            var paneViews = readConfig;
            var displayWidths = valueType;

            ReduceDatabase(new XmlFileConverter(childPane, handleAhead, treePaneRows, paneViews, DisplayAs.ValueUnits, new[] { "DBrt" }, this, false),
                new BitmapLayout(this, GenericStorageProjectItemType.PictureResourceReference),
                new DeploymentScope(this));

            // A null or empty legend, which is the default, skips AddLegend entirely.
            if (!string.IsNullOrEmpty(displayWidths))
            {
                GenericAssignerFunction.AddLegend(displayWidths);
            }
        }

        /// <summary>
        /// This override is empty, so the type does no hardware work of its own.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
