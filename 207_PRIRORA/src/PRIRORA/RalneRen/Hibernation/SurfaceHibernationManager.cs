/*
 * An input manager that publishes HibernationState under the name "HibernationState", starting at
 * None. Its enable control is bound to a per-console setting that depends on the build family.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.InputMonitor;

namespace PRIRORA.RalneRen.Hibernation
{
    public class SurfaceHibernationManager : InputManager<HibernationState>
    {
        
        public SurfaceHibernationManager()
            : base("HibernationState", HibernationState.None)
        {
            if (Options.Options.IsControlRoomCoreFamily)
            {
                Assigner.TheAssigner.AssignByName(m_inputManagerEnabledCtrl, "TileScreenSaverEnabled", AssignerRegularity.PerConsole, 0, 0);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                // Broadcast builds enable it from LedOn. Builds outside both families leave the
                // control unassigned.
                Assigner.TheAssigner.AssignByName(m_inputManagerEnabledCtrl, "LedOn", AssignerRegularity.PerConsole, 0, 0);
            }
        }
    }
}
