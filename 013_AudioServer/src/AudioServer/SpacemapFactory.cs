/*
 * Chooses the Spacemap configurer for a server view from the instance kind mapped for its
 * regularity. Channel adds a SpacemapChannelConfigurer, Mix adds a SpacemapMixConfigurer, and any
 * other kind adds none.
 */
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner.Spacemap;

namespace AudioServer
{
    internal class SpacemapFactory
    {
        #region Constructor
        public SpacemapFactory() { }
        #endregion
        #region Members

        #region Internal Methods
        /// <summary>
        /// Each configurer's constructor subscribes to manager and view events itself, so creating
        /// and adding it here is all the wiring needed.
        /// </summary>
        internal static void CreateConfigurer(OscServerView serverView)
        {
            var regularity = serverView.Regularity;
            var instance = OscDeviceMapping.GetSpacemapInstance(OscDeviceType.Spacemap, regularity);

            if (instance == SpacemapInstance.Channel)
            {
                serverView.AddChannelConfigurer(OscDeviceType.Spacemap, new SpacemapChannelConfigurer(serverView));
            }
            else if (instance == SpacemapInstance.Mix)
            {
                serverView.AddChannelConfigurer(OscDeviceType.Spacemap, new SpacemapMixConfigurer(serverView));
            }
        }
        #endregion
        #endregion
    }
}
