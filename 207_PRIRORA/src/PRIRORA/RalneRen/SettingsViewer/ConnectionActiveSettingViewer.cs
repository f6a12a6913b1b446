/*
 * Creates the single viewer for the "ConnectionActive" boolean setting at the AppNetwork location
 * and publishes it through a static property for other code to read.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
    public class ConnectionActiveSettingViewer
    {
        static ConnectionActiveSettingViewer theSettingsViewer;

        readonly BoolSettingViewer connectionActiveSetting;

        public ConnectionActiveSettingViewer()
        {
            // Only one instance may exist, and a second construction trips this assertion before
            // the static instance is overwritten.
            PriroraAssert.Assert(theSettingsViewer == null);

            var assignerFunctionId = new NetworkFunctionId("ConnectionActive", AssignerRegularity.Normal, 0, 0, AssignerFunctionLocation.AppNetwork);
            // False is the default value handed to the BoolSettingViewer.
            var defaultConnectionActive = new BoolValueEventArgs(false);
            connectionActiveSetting = new BoolSettingViewer(assignerFunctionId, defaultConnectionActive);
            theSettingsViewer = this;
        }

        public static ConnectionActiveSettingViewer TheSettingsViewer 
        { 
            get { return theSettingsViewer; } 
        }

        public BoolSettingViewer ConnectionActiveSetting
        { 
            get { return connectionActiveSetting; } 
        }
    }
}
