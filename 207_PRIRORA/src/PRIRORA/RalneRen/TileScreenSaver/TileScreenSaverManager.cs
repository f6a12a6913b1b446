/*
 * Screen saver manager whose default state is Off and whose user enable follows the
 * TileScreenSaverEnabled switch.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.InputMonitor;

namespace PRIRORA.RalneRen.TileScreenSaver
{
    public class TileScreenSaverManager : InputManager<TileScreenSaverState>
    {
        public TileScreenSaverManager()
            : base("TileScreenSaverState", TileScreenSaverState.Off)
        {
            Assigner.TheAssigner.AssignByName(m_inputManagerEnabledCtrl, "TileScreenSaverEnabled", AssignerRegularity.PerConsole, 0, 0);
        }
    }
}
