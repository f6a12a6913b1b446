using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.InputMonitor;

namespace PRIRORA.RalneRen.Hibernation
{
    public class SurfaceHibernationManager : InputManager<HibernationState>
    {
        
        /// <summary>
        /// Starts in the Disabled state. On families other than control-room core and broadcast,
        /// the enable control is never assigned here.
        /// </summary>
        public SurfaceHibernationManager()
            : base("HibernationState", HibernationState.Disabled)
        {
            if (Options.Options.IsControlRoomCoreFamily)
            {
                Assigner.TheAssigner.AssignByName(m_inputManagerEnabledCtrl, "TileScreenSaverEnabled", AssignerRegularity.ControlHibernationLocal);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                // Broadcast builds take the enable switch from the LED-on function under TL
                // locking regularity.
                Assigner.TheAssigner.AssignByName(m_inputManagerEnabledCtrl, "LedOn", AssignerRegularity.TlLocking);
            }
        }
    }
}
