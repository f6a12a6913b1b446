namespace PRIRORA.RalneRen.Hibernation
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Registers the external inputs that can request hibernation with the hibernation manager.
    /// </summary>
    public class RegisterExternalHibernationInputs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterExternalHibernationInputs"/> class.
        /// </summary>
        /// <param name="hibernationManager">
        /// The <see cref="SurfaceHibernationManager"/>.
        /// </param>
        public RegisterExternalHibernationInputs(SurfaceHibernationManager hibernationManager)
        {
            // Each source gets its own monitor; the monitor name is built from the source, so
            // every source must appear only once.
            this.AttachComponent(HibernationSource.FromBack, AssignerFunctionLocation.ControlSurface, hibernationManager);

            this.AttachComponent(HibernationSource.ManualStop, AssignerFunctionLocation.ControlSurface, hibernationManager);
        }

        private void AttachComponent(HibernationSource source, AssignerFunctionLocation location, SurfaceHibernationManager hibernationManager)
        {
            // Gives a name such as "HibernationInputMonitor.ManualStop", which stays distinct only
            // while each HibernationSource value gives its own text.
            var uniqueName = new NetworkFunctionId("HibernationInputMonitor." + source, AssignerRegularity.PerConsole, 0, 0, location);
            hibernationManager.RegisterInputMonitor(uniqueName, source);
        }
    }
}
