using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The export component that provides the runtime profile collection command to the Dante command-line component.
    /// </summary>
    [Export(typeof (ICommand))]
    internal sealed class RuntimeCommandLevel : ICommand
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RuntimeCommandLevel()
        {
            // Each instance builds its own "Runtime" sub-level, which AddToLevel hangs under
            // whatever level it is given.
            this.source = new CmdLevel(
                "Runtime",
                "Runtime commands");

            this.source.AddCmd(new RuntimeProfileCommands().ProfileCmd);
        }

        /// <inheritdoc />
        public void AddToLevel(CmdLevel level)
        {
            // Adding twice to the same level would register this sub-level twice; AddCmd is called
            // without any check.
            level.AddCmd(this.source);
        }

        private readonly CmdLevel source;
    }
}
