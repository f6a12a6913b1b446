/*
 * Builds one viewer control bound to the "AppNetworkMode" network function at the location passed
 * to the constructor, defaulting to OnlineEnabled, and exposes the most recently constructed
 * instance through a static property.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
    public class AppNetworkModeSettingsViewer
    {
        public class AppNetworkModeViewerControl : FunctionViewer.FunctionViewerControl
        {
            public AppNetworkModeViewerControl(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null)
                : base(assignerFunctionId, defaultValue)
            {
            }

            /// <summary>
            /// Uses an "as" cast, so this returns null whenever the current Value is not an
            /// AppNetworkModeValueEventArgs.
            /// </summary>
            public AppNetworkModeValueEventArgs ModeDataValue { get { return Value as AppNetworkModeValueEventArgs; } }
        }

        static AppNetworkModeSettingsViewer theAppNetworkModeSettingsViewer;

        readonly AppNetworkModeViewerControl appModeData;

        public AppNetworkModeSettingsViewer(AssignerFunctionLocation funcLocation)
        {
            var assignerFunctionId = new NetworkFunctionId(
                "AppNetworkMode", 
                AssignerRegularity.Normal, 
                0, 0, 
                funcLocation);
            var defaultValue = new AppNetworkModeValueEventArgs { Mode = AppNetworkMode.OnlineEnabled };
            appModeData = new AppNetworkModeViewerControl(assignerFunctionId, defaultValue);
            // Nothing stops a second construction, and a later instance replaces this one as
            // TheSettingsViewer.
            theAppNetworkModeSettingsViewer = this;
        }

        public static AppNetworkModeSettingsViewer TheSettingsViewer { get { return theAppNetworkModeSettingsViewer; } }

        public AppNetworkModeViewerControl AppModeData { get { return appModeData; } }

    }
}
