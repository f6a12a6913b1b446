/*
 * Creates a boolean switch component, starting false, with the caller's name, regularity and two
 * integers, and with the labels TCnf, TileConf and Tile Configuration. Its UpdateHardware is
 * empty, so a value change triggers no hardware action here.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class DriveSite : ConnectionType
    {
        public DriveSite(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed)
            : base(BoolValueEventArgs.False)
        {
            // Create a physical switch component
            ReduceDatabase(new TextFile(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new[] { "TCnf", "TileConf", "Tile Configuration" }, this), new StubStack(this), new DeploymentScope(this));
        }

        protected override void UpdateHardware() { }
    }
}
