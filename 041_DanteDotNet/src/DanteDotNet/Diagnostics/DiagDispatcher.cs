namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// The diag dispatcher.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DiagDispatcher : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        /// <summary>
        /// The cmd level.
        /// </summary>
        private readonly CmdLevel cmdLevel = new CmdLevel("DANTE", "Dante diagnostics.");

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagDispatcher"/> class.
        /// </summary>
        [ImportingConstructor]
        public DiagDispatcher()
        {
            // Registers the top "DANTE" level with the shared interpreter while still empty;
            // diagnostic levels are attached later, once imports are satisfied.
            Singleton<Interp>.Instance.AddCmd(this.cmdLevel);
        }

        /// <summary>
        /// The handle imports satisfied.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call has to run first so that Components is populated before the loop reads
            // it.
            base.HandleImportsSatisfied();
            foreach (var cmd in this.Components)
            {
                // Each imported diagnostic adds its own level beneath "DANTE".
                cmd.AddToLevel(this.cmdLevel);
            }
        }
    }
}
