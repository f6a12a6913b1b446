using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The bay popup's per-path groups, written from their callers: 109's
    /// <c>ChannelStripsInitialAssignments</c> assigns the "BayPopup" control group (its regular 1) to the selected
    /// path's "BayPopupFunctions", whose "BusDetails" and "InsertMeters" points the shared selection functions swap
    /// their blanks ("BusDetailsBlank", "InsertMetersFunctions.None") into; the controls are those the bay's
    /// channel details view model builds in its own scope (its lock button and its insert's two meters).
    /// </summary>
    internal partial class BayGroups
    {
        /// <summary>
        /// Builds the bay popup's control group: the lock button, then the insert meters and the bus details; and the
        /// fast setup linking group.
        /// </summary>
        private void BuildPathControlGroups()
        {
            ControlGroup bayPopup = new ControlGroup(GetControlGroupId("BayPopup"));
            bayPopup.AddControl("BayLockButton");

            ControlGroup insertMeters = new ControlGroup(GetControlGroupId("BayPopup.InsertMeters"));
            insertMeters.AddControl("BayFXInputMeter");
            insertMeters.AddControl("BayFXOutputMeter");
            bayPopup.AddControlGroup(insertMeters);

            bayPopup.AddControlGroup(new ControlGroup(GetControlGroupId("BayPopup.BusDetails")));

            // FastSetup's whole channel linking (FrontPanelInitialAssignments): no built view places its controls.
            new ControlGroup(GetControlGroupId("PathLinkFastSetupControls"));
        }

        /// <summary>
        /// Builds each swappable path's bay popup functions, slot for slot with the control group: the bus lock,
        /// then the insert meters and bus details points, which start on their blanks.
        /// </summary>
        private void BuildPathFunctionGroups()
        {
            FunctionGroupSpecifier blankGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerMatrixChan, 0, 0);
            s_blankInsertMetersFunctionGroup = new FunctionGroup(blankGroupSpecifier.ToFunctionGroupId("InsertMetersFunctions.None"));
            s_blankInsertMetersFunctionGroup.AddFunction(NoFunctionId);
            s_blankInsertMetersFunctionGroup.AddFunction(NoFunctionId);
            s_blankBusDetailsFunctionGroup = new FunctionGroup(blankGroupSpecifier.ToFunctionGroupId("BusDetailsBlank"));

            foreach (FunctionGroupSpecifier specifier in PathRegularityConfig.AllLayerablePathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r)))
            {
                FunctionGroup bayPopupFunctions = new FunctionGroup(specifier.ToFunctionGroupId("BayPopupFunctions"));
                bayPopupFunctions.AddFunction(m_bayBusLockFunctionId);
                bayPopupFunctions.AddFunctionGroup(s_blankInsertMetersFunctionGroup, "InsertMeters");
                bayPopupFunctions.AddFunctionGroup(s_blankBusDetailsFunctionGroup, "BusDetails");
            }
        }
    }
}
