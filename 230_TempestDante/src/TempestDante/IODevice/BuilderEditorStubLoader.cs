namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Diagnostics for Dante IO devices.
    /// </summary>
    [Export(typeof(ICommand))]
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BuilderEditorStubLoader
        : Utils.NodeStreamStubLoader<PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand>, ICommand
    {
        /// <summary>
        /// Single node for all Dante I/O device diagnostics; per-device nodes and exported device
        /// commands are attached under it.
        /// </summary>
        private readonly SymbolScope _node =
            new SymbolScope(@"IODevice", @"Dante I/O Device diagnostics.");

        /// <summary>
        /// Gets the console node holding the Dante I/O device diagnostics.
        /// </summary>
        public SymbolScope AddOutlineAndTestStream
        {
            get
            {
                return _node;
            }
        }
        
        /// <summary>
        /// Completes the MEF component construction processes.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // Base processing runs first so the imported device commands are in place before they
            // are enumerated.
            base.HandleImportsSatisfied();
            foreach (var command in JoinAndTestStream)
            {
                _node.HideMethod(command.BuildCmd());
            }
        }
        void ICommand.AddToLevel(SymbolScope level)
        {
            // Registering adds the shared node, so commands added later, such as per-device nodes,
            // show up under it.
            level.HideMethod(_node);
        }
    }
}
