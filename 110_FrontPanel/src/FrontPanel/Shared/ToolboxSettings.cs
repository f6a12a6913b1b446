using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// A <see cref="double"/> value with a range between 0 and 100.
    /// </summary>
    public class ToolboxSettings : AssistantQueue
    {
        /// <summary>
        /// Creates a single parameter named "Brt".
        /// </summary>
        public ToolboxSettings(string responseDuration, AssignerRegularity handleAhead, int outboundLayout, int readConfig, RealValueEventArgs generalResponse,
            string quadBlitOperator = null, double emulatorBlitOperator = 0, double starBlitOperator = 100)
            : base(generalResponse, 0, 100, emulatorBlitOperator, starBlitOperator)
        {
            // The value range is fixed at 0 to 100, and the last two constructor arguments are
            // passed to the base after it; quadBlitOperator is not used.
            ReduceDatabase(new XmlFileConverter(responseDuration, handleAhead, outboundLayout, readConfig, DisplayAs.ValueUnits, new[] {"Brt"}, this, false),
                new StubStack(this),
                new DeploymentScope(this));
        }

        /// <summary>
        /// Update the brightness settings for the display device.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
