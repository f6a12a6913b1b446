namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using System.ComponentModel.Composition;
    using UtilsLib;
    using UtilsLib.Composition;

    /// <summary>
    /// The Dante diagnostics component.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ProcessInfo
        : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        // cmds
        private readonly CmdLevel danteLevel = new CmdLevel("DANTE", "Dante diagnostics.");

        /// <summary>
        /// Initializes the Dante diagnostics component.
        /// </summary>
        [ImportingConstructor]
        public ProcessInfo()
        {
            TraceConstruction();

            // The level is registered with the interpreter here, before imports are satisfied, so
            // commands added to it later in HandleImportsSatisfied appear under the already
            // registered DANTE group.
            Singleton<Interp>.Instance.AddCmd(danteLevel);
        }

        /// <summary>
        /// Called when imports are resolved.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // Base handling runs first so Components is populated before each command is attached
            // to the level.
            base.HandleImportsSatisfied();

            foreach (ICommand command in Components)
            {
                command.AddToLevel(danteLevel);
            }
        }

        /// <summary>
        /// Emits an event when an instance is constructed.
        /// </summary>
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
