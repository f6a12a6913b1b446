using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Control that determines if Delay/Phase LCDs are on/off
    /// </summary>
    public class QueueInfo : FormHelper<PathLabelLcd>
    {
        /// <summary>
        /// Constructor.
        /// If null is passed as the list of paths then parameters named "Show" and "Show Mode"
        /// will be created.
        /// </summary>
        public QueueInfo(string responseDuration, AssignerRegularity handleAhead, int outboundLayout, int readConfig,
            EnumValueEventArgs<PathLabelLcd> generalResponse,
            string[] valueType = null)
            : base(generalResponse)
        {
            var viewLink = responseDuration;
            var paneIndex = handleAhead;
            var paneRows = outboundLayout;
            var sectionViews = readConfig;
            var paneLinks = valueType;

            // Convenient parameter list.
            if (valueType == null)
            {
                // Two parameter names are created when no list is supplied.
                paneLinks = new[] { "Show", "Show Mode" };
            }

            ReduceDatabase(new ControlConverter<PathLabelLcd>(viewLink, paneIndex, paneRows, sectionViews, paneLinks, this, DisplayAs.Indexed),
                new BitmapLayout(this, GenericStorageProjectItemType.PictureResourceReference),
                new DeploymentScope(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
