namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// An action host that processes no settings.
    /// </summary>
    internal abstract class EmptyActionHost<TSignalIO, TSettings>
        : ActionHost<TSignalIO, TSettings>
    {
        private EmptyActionHost()
        {
        }

        /// <summary>
        /// Refuses all settings, so no action is ever handed to this host.
        /// </summary>
        public override bool ProcessesSettings(TSettings actionSettings)
        {
            return false;
        }
    }
}
