/*
 * Creates the single viewer for the "ConnectivityMode" enum setting at the AppNetwork location,
 * defaulting to Online, and publishes it through a static property.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
    public class ConnectivityModeSettingViewer
    {
        static ConnectivityModeSettingViewer theSettingsViewer;

        readonly EnumSettingViewer<ConnectivityMode> currentMode;

        public ConnectivityModeSettingViewer()
        {
            // Guards the singleton, so constructing a second viewer trips this assertion.
            PriroraAssert.Assert(theSettingsViewer == null);

            var assignerFunctionId = new NetworkFunctionId("ConnectivityMode", AssignerRegularity.Normal, 0, 0, AssignerFunctionLocation.AppNetwork);
            // Online is the initial value the EnumSettingViewer holds.
            var currentConnectivityMode = new EnumValueEventArgs<ConnectivityMode>(ConnectivityMode.Online);
            currentMode = new EnumSettingViewer<ConnectivityMode>(assignerFunctionId, currentConnectivityMode);
            theSettingsViewer = this;
        }

        public static ConnectivityModeSettingViewer TheSettingsViewer 
        { 
            get { return theSettingsViewer; } 
        }

        public EnumSettingViewer<ConnectivityMode> CurrentMode
        { 
            get { return currentMode; } 
        }
    }
}
