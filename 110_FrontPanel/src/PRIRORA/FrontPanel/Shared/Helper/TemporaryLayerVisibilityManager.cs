/*
 * Keeps the path-link mode and the query state from both being active. When one becomes active
 * while the other is active, it switches the other off. Initialise creates and assigns only the
 * requested controls, listening to the path-link mode and the query assign state. The two flags
 * record the last state seen from each source. A query starting while path link is active sends
 * Disabled to the path-link mode, and path link turning on during a query presses Unquery.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class TemporaryLayerVisibilityManager : Singleton<TemporaryLayerVisibilityManager>
    {
        /// <summary>
        /// Both flags start false and are set only by the event handlers; Initialise's parameters
        /// of the same names shadow them.
        /// </summary>
        private bool monitorPathList;
        private bool monitorQuery;
        private AutoEventAssignerControl getCurrentPathListMode;
        private AutoEventAssignerControl getMode;
        private AutoEventAssignerControl removeMode;

        public TemporaryLayerVisibilityManager()
        {
        }

        /// <summary>
        /// Controls that are not requested stay null, and the null-conditional sends below then do
        /// nothing.
        /// </summary>
        public void Initialise(bool monitorQuery, bool monitorPathList)
        {
            if (monitorPathList)
            {
                getCurrentPathListMode = new AutoEventAssignerControl("TLVM.PathLinkModeCtrl",
                    AssignerRegularity.PerScreen, 0, 0);
                getCurrentPathListMode.DisplayChanged += ChangeComponent;
                Assigner.TheAssigner.AssignByName(getCurrentPathListMode, "PathLink.Mode",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.Here);
            }

            if (monitorQuery)
            {
                getMode = new AutoEventAssignerControl("TLVM.QueryStateCtrl",
                    AssignerRegularity.PerScreen, 0, 0);
                getMode.DisplayChanged += SearchContext;

                // The clear control is assigned but has no handler; it is used only to send a
                // press.
                removeMode = new AutoEventAssignerControl("TLVM.QueryClearCtrl",
                    AssignerRegularity.PerScreen, 0, 0);
                Assigner.TheAssigner.AssignByName(getMode, "QueryManager.QueryAssignState",
                    AssignerRegularity.PerScreen, 0, 0, AssignerFunctionLocation.Here);
                Assigner.TheAssigner.AssignByName(removeMode, "QueryManager.Unquery",
                    AssignerRegularity.PerScreen, 0, 0, AssignerFunctionLocation.Here);
            }
        }

        private void UnregisterBitmap()
        {
            getCurrentPathListMode?.Send(EnumValueEventArgs<PathLinkMode>.GetEnumValueEventArgs(PathLinkMode.Disabled));
        }

        private void FreePane()
        {
            // Sends only a press, with no matching release.
            removeMode?.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
        }

        private void SearchContext(object sender, ValueEventArgs e)
        {
            if (!(e is LedValueEventArgs l))
            {
                return;
            }

            // Any LED status other than Off counts as querying.
            monitorQuery = l.LedStatus != LedStatus.Off;
            if (monitorPathList && l.LedStatus != LedStatus.Off)
            {
                UnregisterBitmap();
            }
        }

        private void ChangeComponent(object sender, ValueEventArgs e)
        {
            if (!(e is EnumValueEventArgs<PathLinkMode> l))
            {
                return;
            }

            // Any value other than the enum's zero value counts as active.
            monitorPathList = l.EnumValue != 0;
            if (monitorQuery && l.EnumValue != PathLinkMode.Disabled)
            {
                FreePane();
            }
        }
    }
}
