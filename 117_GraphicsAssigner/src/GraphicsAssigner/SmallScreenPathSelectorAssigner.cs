/*
 * Sets up the small-screen path selector. The constructor creates a FocusPathDisplayed function
 * from three network ids, a selected-path function built from the MasterSelectedPath,
 * FocusFaderPath and FocusPathDisplayed ids, and a number function and a label function. It then
 * assigns an automatic SmallScreen control to the selected-path function. Whenever that control's
 * display changes, OnPathSelectorChanged copies the path into the number and label functions, so
 * both show the path that the control shows.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using PRIRORA.RalneRen;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    public class SmallScreenPathSelectorAssigner
    {
        public SmallScreenPathSelectorAssigner()
        {
            NetworkFunctionId lockModeId = new NetworkFunctionId("FocusLockMode", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Network);
            NetworkFunctionId lockStateId = new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Network);
            NetworkFunctionId setupModeId = new NetworkFunctionId("SelectFocusFaderSetupModeOn", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Network);

            // Created under the name that the third id of the selected-path function refers to at
            // the Virtual location.
            new IconResolverRegistryTree("FocusPathDisplayed", lockModeId, lockStateId, setupModeId);

            selectedPathFunction = new ProjectFactoryRegistryTree("SmallScreenSelectedPath", new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Network), new NetworkFunctionId("FocusFaderPath", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Network), new NetworkFunctionId("FocusPathDisplayed", AssignerRegularity.All, 0, 0, AssignerFunctionLocation.Virtual));

            numberFunction = new PathNumberTextFunction("SmallScreenPathShortFormatRegular", "{0}", "-");
            labelFunction = new PathTypeLabelFunction("SmallScreenPathShortFormatRegularity", false);

            AutoEventAssignerControl autoEventAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.SmallScreen, 0, 0);

            // The handler is attached before the control is assigned, so changes raised during
            // assignment also reach the text functions.
            autoEventAssignerControl.DisplayChanged += new System.EventHandler<ValueEventArgs>(OnPathSelectorChanged);

            // The control is assigned by the selected-path function's id, so it reaches the
            // function through that id at the Virtual location.
            Assigner.TheAssigner.AssignById(autoEventAssignerControl, selectedPathFunction.Id, AssignerFunctionLocation.Virtual);
        }

        public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SmallScreenPathSelectorAssigner", SourceLevels.Information, true, false);

        private void OnPathSelectorChanged(object sender, ValueEventArgs e)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");

            RegularityRegularValueEventArgs pathArgs = e as RegularityRegularValueEventArgs;

            // Values that are not paths are only traced and leave both text functions unchanged.
            if (pathArgs != null)
            {
                // The number uses the short format, so regular 4 shows "4", and "-" is shown when
                // the map has no number for the path.
                numberFunction.SetPath(pathArgs.Regularity, pathArgs.Regular);
                labelFunction.Regularity = pathArgs.Regularity;
            }
        }

        private readonly ProjectFactoryRegistryTree selectedPathFunction;

        private readonly PathNumberTextFunction numberFunction;

        private readonly PathTypeLabelFunction labelFunction;
    }
}
