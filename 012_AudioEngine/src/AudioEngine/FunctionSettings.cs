using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;

namespace AudioEngine
{
    /// <summary>
    /// Monitor Blacklight HC RackingStatus message sent from Blacklight
    /// </summary>
    internal class FunctionSettings : ImageSet
    {
        /// <summary>
        /// Message id this monitor registers for on the DSP connections.
        /// </summary>
        private const int RackingStatusMessageId = 68;

        /// <summary>
        /// Constructor - pass assigner object reference to base class
        /// </summary>
        internal FunctionSettings(DspConnections connections) : base(connections)
        {
            DspConnections.OrderConfig(
                RackingStatusMessageId, DetachPackage);
        }

        /// <summary>
        /// The Push Handler method that is notified when status information is available
        /// from the Blacklight network module
        /// </summary>
        /// <param name="subject">The byte string containing a HC RackingStatus command</param>
        internal override void DetachPackage(AspectToken subject)
        {
            // Each port reads four fields in fixed order: lower version, upper version, location,
            // and a source flag. Any change to the layout must keep this order.
            var preferredRedundancyRank = subject.OrderConfig.DspRedundancyRank;

            for (var port = 0; port < captionID; port++)
            {
                var lowerVer = subject.ToggleImage();
                var upperVer = subject.ToggleImage();
                var deviceLocation = subject.UpdateView();
                // The source flag is true only for a raw value of exactly 1; any other value reads
                // as false.
                var deviceHasSrc = subject.UpdateView() == 1;
                // The port index is the loop position, so port data is taken by its order in the
                // message.
                ShowSymbol(new BlacklightDeviceStatus
                {
                    DspCoreRedundancyRank = preferredRedundancyRank,
                    BlacklightPortIndex = port,
                    LowerVer = lowerVer,
                    UpperVer = upperVer,
                    DeviceLocation = (BlacklightDeviceLocation)deviceLocation,
                    DeviceHasSrc = deviceHasSrc
                });
            }
        }

    }
}
