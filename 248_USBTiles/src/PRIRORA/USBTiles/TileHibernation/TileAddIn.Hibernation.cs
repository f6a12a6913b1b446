/*
 * Registers one hibernation input monitor for the network source with the surface hibernation
 * manager as soon as the object is constructed; the object keeps no state of its own.
 */
namespace PRIRORA.USBTiles.TileHibernation
{
    using NetworkTypes;

    using PRIRORA.RalneRen.Hibernation;

    public class RegisterExternalHibernationInputs
    {
        public RegisterExternalHibernationInputs(SurfaceHibernationManager hibernationManager)
        {
            this.ProcessPlugin(
                HibernationSource.Network,
                AssignerFunctionLocation.HibernationStrategies,
                hibernationManager);
        }

        private void ProcessPlugin(
            HibernationSource hardwareConnected,
            AssignerFunctionLocation propertyUi,
            SurfaceHibernationManager surfaceHibernationManager)
        {
            // The monitor id joins a fixed prefix with the source's string form and marks it slow,
            // so each source gets its own distinct id.
            var uniqueId =
                new FunctionId("HibernationInputMonitor." + hardwareConnected, AssignerRegularity.Slow);
            surfaceHibernationManager.RegisterHibernationInputMonitor(
                uniqueId,
                hardwareConnected,
                propertyUi);
        }
    }
}
