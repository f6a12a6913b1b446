/*
 * Base for per-tile objects. The constructor assigns an EventAssignerControl by the name
 * TileTestMode. On each display change carrying a TileTestModeType, it calls the subclass's
 * DoAssignment.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace ControlSurfaceInfo
{
    public abstract class PluginDictionary
    {
        protected PluginDictionary(int helpIndex)
        {
            var  tileTestModeFunc = new EventAssignerControl(
                "TileAssignment Test Mode Monitor",
                AssignerRegularity.Serial,
                0,
                helpIndex);

            tileTestModeFunc.DisplayChanged += OnTestModeChanged;
            Assigner.TheAssigner.AssignByName(
                tileTestModeFunc,
                "TileTestMode",
                AssignerRegularity.Serial,
                0,
                0,
                AssignerFunctionLocation.ServerInfo);
        }

        private void OnTestModeChanged(object sender, ValueEventArgs e)
        {
            // Test, Soak and Mole all give DoAssignment(true); only TileTestOff gives false. Other
            // argument types are ignored.
            var thisType = e as EnumValueEventArgs<TileTestModeType>;
            if (thisType != null)
            {
                DoAssignment(
                    thisType.EnumValue != TileTestModeType.TileTestOff);
            }
        }

        public abstract void DoAssignment(bool inTestMode = false);
    }
}
