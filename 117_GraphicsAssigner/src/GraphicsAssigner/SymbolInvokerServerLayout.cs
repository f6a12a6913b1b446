/*
 * Builds the small-screen path selector. The constructor creates a "FocusPathDisplayed"
 * StreamScopeServerLayout from three server-side ids (lock mode, fader lock state and setup mode).
 * It then creates a SymbolServerLayout selector over the master selected path, the focus fader
 * path and the client-side "FocusPathDisplayed" id. Next come a short-format number text and a
 * short regularity label. Finally it assigns an "Automatic" control to the selector's id on the
 * client. When that control's displayed value changes, OnPathSelectorChanged passes a path value
 * on to both text functions.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class SymbolInvokerServerLayout
    {
        /// <summary>
        /// object used for trace logging
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore =
          new SeverityTraceSource("SmallScreenPathSelectorAssigner", SourceLevels.Information, true, false);

        private readonly SymbolServerLayout pathSelector;
        private readonly ActionAttributeServerLayout pathNumberText;
        private readonly ConfigManagerServerLayout regularityText;

        public SymbolInvokerServerLayout()
        {
            NetworkFunctionId lockModeId = new NetworkFunctionId("FocusLockMode",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Server);
            NetworkFunctionId lockStateId = new NetworkFunctionId("FocusFaderLockState",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Server);
            NetworkFunctionId setupModeId = new NetworkFunctionId("SelectFocusFaderSetupModeOn",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Server);
            // Only constructed here and not kept in any field.
            new StreamScopeServerLayout("FocusPathDisplayed", lockModeId, lockStateId, setupModeId);

            pathSelector = new SymbolServerLayout("SmallScreenSelectedPath",
              new NetworkFunctionId("MasterSelectedPath",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Server),
              new NetworkFunctionId("FocusFaderPath",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Server),
              new NetworkFunctionId("FocusPathDisplayed",
              AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Client));

            // Shows the display number with "{0}", or "-" when the viewer returns -1 for the path.
            pathNumberText = new ActionAttributeServerLayout("SmallScreenPathShortFormatRegular", "{0}", "-");

            regularityText = new ConfigManagerServerLayout("SmallScreenPathShortFormatRegularity", false);

            AutoEventAssignerControl automaticControl = new AutoEventAssignerControl("Automatic",
              AssignerRegularity.Regular22, 0, 0);

            // Subscribed before AssignById, so the handler is attached by the time the control is
            // bound to the selector's id.
            automaticControl.DisplayChanged += OnPathSelectorChanged;
            Assigner.TheAssigner.AssignById(automaticControl, pathSelector.Id, AssignerFunctionLocation.Client);
        }

        private void OnPathSelectorChanged(object sender, ValueEventArgs args)
        {
            nextPropStore.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");

            // Values that are not paths are traced but otherwise ignored. A path updates both the
            // number text and the regularity label, and each of them sends new text only when its
            // own value changes.
            if (args is RegularityRegularValueEventArgs path)
            {
                pathNumberText.ConnectAssembly(path.Regularity, path.Regular);
                regularityText.UnregisterPackage = path.Regularity;
            }
        }
    }
}
