using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;

namespace AudioServer
{
    /// <summary>
    /// Factory class for creating OSC channel configurers.
    /// </summary>
    internal class OscChannelConfigurerFactory
    {
        public OscChannelConfigurerFactory()
        { }

        /// <summary>
        /// Creates the OSC channel configurer matching the protocol used for
        /// the context's regularity, or null if there is none.
        /// </summary>
        internal static OscChannelConfigurer CreateChannelConfigurer(ToolbarContext context)
        {
            AssignerRegularity regularity = context.Regularity;

            // Only two protocol results map to a configurer; any other result, including one not
            // yet handled here, yields null, so callers must handle a null configurer.
            switch (StreamProvider.ProcessDrive(OscDeviceType.AudioDevice, regularity))
            {
                case FileStream.firstPath:
                    return new SpacemapChannelConfigurer(context);
                case FileStream.timerDisposed:
                    return new MenuEditor(context);
            }

            // Null means the regularity has no OSC channel configurer.
            return null;
        }
    }
}
