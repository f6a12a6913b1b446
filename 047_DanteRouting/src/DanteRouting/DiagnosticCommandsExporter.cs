namespace PRIRORA.DanteRouting
{
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteRouting.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Exports diagnostic commands relating to the Dante routing layer.
    /// </summary>
    /// <seealso cref="ICommand"/>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DiagnosticCommandsExporter : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        /// <summary>
        /// Root command for one of these commands.
        /// </summary>
        private static readonly CmdLevel rootCommand;

        /// <summary>
        /// Initializes static members of the <see cref="DiagnosticCommandsExporter"/> class.
        /// </summary>
        static DiagnosticCommandsExporter()
        {
            // The static constructor runs once per process, so the "DanteRouting" command level is
            // added to the interpreter only once, even though many instances could be built.
            rootCommand
                = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");

            Singleton<Interp>.Instance.AddCmd(rootCommand);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticCommandsExporter"/> class.
        /// </summary>
        [ImportingConstructor]
        private DiagnosticCommandsExporter()
        {
            // Construction is traced so the bootstrap sequence records when this component was
            // created.
            this.TraceConstruction();
        }

        /// <summary>
        /// Traces construction.
        /// </summary>
        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }

        /// <summary>
        /// Handles components imported completion.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base completes the import first, so Components is fully populated before the
            // loop reads it.
            base.HandleImportsSatisfied();

            foreach (var c in this.Components)
            {
                // Every exported command is attached beneath the shared root level. Calling Cmd
                // builds a new command object each time it is read.
                rootCommand.AddCmd(c.Cmd);
            }
        }
    }
}
