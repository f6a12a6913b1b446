using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    /// <summary>
    /// Keeps query mode and path link mode mutually exclusive: turning one on switches the other
    /// off.
    /// </summary>
    public class TemporaryLayerVisibilityManager : Singleton<TemporaryLayerVisibilityManager>
    {
        private bool monitorPathList;
        private bool monitorQuery;
        private AutoEventAssignerControl getCurrentPathListMode;
        private AutoEventAssignerControl getMode;
        private AutoEventAssignerControl removeMode;

        public TemporaryLayerVisibilityManager()
        {
        }

        /// <summary>
        /// Each mode is watched only if requested; controls for an unwatched mode stay null and the
        /// calls on them do nothing.
        /// </summary>
        public void Initialise(bool monitorQuery, bool monitorPathList)
        {
            if (monitorPathList)
            {
                getCurrentPathListMode = new AutoEventAssignerControl("TLVM.PathLinkModeCtrl",
                    AssignerRegularity.Screen, 0, 0);
                getCurrentPathListMode.DisplayChanged += ChangeComponent;
                Assigner.TheAssigner.AssignByName(getCurrentPathListMode, "PathLink.Mode",
                    AssignerRegularity.Board, 0, 0,
                    AssignerFunctionLocation.AssignerProfile);
            }

            if (monitorQuery)
            {
                getMode = new AutoEventAssignerControl("TLVM.QueryStateCtrl",
                    AssignerRegularity.Screen, 0, 0);
                getMode.DisplayChanged += SearchContext;

                removeMode = new AutoEventAssignerControl("TLVM.QueryClearCtrl",
                    AssignerRegularity.Screen, 0, 0);
                Assigner.TheAssigner.AssignByName(getMode, "QueryManager.QueryAssignState",
                    AssignerRegularity.Screen, 0, 0, AssignerFunctionLocation.AssignerProfile);
                Assigner.TheAssigner.AssignByName(removeMode, "QueryManager.Unquery",
                    AssignerRegularity.Screen, 0, 0, AssignerFunctionLocation.AssignerProfile);
            }
        }

        private void UnregisterBitmap()
        {
            getCurrentPathListMode?.Send(new EnumValueEventArgs<PathLinkMode>(PathLinkMode.Off));
        }

        private void FreePane()
        {
            // Simulates a press of the clear query switch.
            removeMode?.Send(new SwitchValueEventArgs(SwitchEventType.SwitchOn, 0));
        }

        private void SearchContext(object sender, ValueEventArgs e)
        {
            if (!(e is LedValueEventArgs l))
            {
                return;
            }

            // Any LED state other than Off counts as query active.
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

            // Compares against the enum's zero value; PathLinkMode.Off is used below, so both
            // checks must agree on which value means off.
            monitorPathList = l.EnumValue != 0;
            if (monitorQuery && l.EnumValue != PathLinkMode.Off)
            {
                FreePane();
            }
        }
    }
}
