/*
 * Builds the small-screen path selection chain. A PluginLayout is created under the function id
 * "FocusPathDisplayed". The NodeScope uses that same id string as its selector LED, so the
 * combined LED decides whether the master or the focus fader path is chosen. An automatic control
 * listens to the NodeScope output and passes each chosen path to the number display and the
 * regularity display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    public class ServerSite
    {
        #region "Construction"


        readonly NodeScope pathSelector;	   		// Select path
        readonly FunctionCollection pathNumberDisplay;			// Display selected path number
        readonly PathService regularityDisplay;			// Display selected path regularity, regular
        #endregion

        #region "Methods"
        public ServerSite()
        {
            NetworkFunctionId lockModeId = new NetworkFunctionId("FocusLockMode", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchBuild);
            NetworkFunctionId lockStateId = new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchBuild);
            NetworkFunctionId setupModeId = new NetworkFunctionId("SelectFocusFaderSetupModeOn", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchBuild);

            // The instance is not kept in a field, and only its assigner registration connects it
            // to the selector.
            new PluginLayout("FocusPathDisplayed", lockModeId, lockStateId, setupModeId);
            // The fourth id uses the batch user location, matching where the PluginLayout
            // publishes its LED.
            pathSelector = new NodeScope("SmallScreenSelectedPath",
                new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchBuild),
                new NetworkFunctionId("FocusFaderPath", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchBuild),
                new NetworkFunctionId("FocusPathDisplayed", AssignerRegularity.MasterFader, 0, 0, AssignerFunctionLocation.TFunctionLocatedInBatchUser));

            // Shows the bare path number, or "-" when the path has no display number.
            pathNumberDisplay = new FunctionCollection("SmallScreenPathShortFormatRegular", "{0}", "-");
            regularityDisplay = new PathService("SmallScreenPathShortFormatRegularity", false);

            AutoEventAssignerControl selectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Function, 0, 0);
            selectorControl.DisplayChanged += OnSelectedPathChanged;
            // Listens to the NodeScope's own output id, so every path it displays reaches
            // OnSelectedPathChanged.
            Assigner.TheAssigner.AssignById(selectorControl, pathSelector.Id, AssignerFunctionLocation.TFunctionLocatedInBatchUser);
        }

        #endregion
        #region "Methods"

        public static readonly SeverityTraceSource childHandler = new SeverityTraceSource("SmallScreenPathSelectorAssigner",
           SourceLevels.Information, true, false);

        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            childHandler.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
            RegularityRegularValueEventArgs pathData = e as RegularityRegularValueEventArgs;
            // Values that are not paths are ignored, so both displays keep their previous content.
            if (null != pathData)
            {
                pathNumberDisplay.AttachImage(pathData.Regularity, pathData.Regular);
                // The regularity display only refreshes when the regularity differs from the one
                // it already shows.
                regularityDisplay.BatchBuildForm = pathData.Regularity;
            }
        }
        #endregion
    }
}
