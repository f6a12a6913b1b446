using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    /// <summary>
    /// Implements a command that shows information about supported Dante device classifications.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class SupportedClassificationsCommand : IDeviceCommand
    {

        #region Public Instance Methods

        /// <summary>
        /// The command name's mixed case appears to mark its abbreviated form for the command
        /// interpreter; the command takes no arguments.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return
                new Cmd(
                    "SUPportedCLaSsifications",
                    "Print information about supported dante device classifications.",
                    Execute,
                    new Argument[0]);
        }

		#endregion Public Instance Methods

        #region Private Member Functions

        private void Execute(UserArgumentValues args)
        {
            // One line per supported classification, giving the classification name and its
            // namespace.
            foreach (var e in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                Console.WriteLine("\"{0}\" = {1}", e.Key.Name, e.Value.Namespace);
            }
        }

		#endregion Private Member Functions
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *

    /// <summary>
    /// Contains commands that expose a diagnostic interface to Dante IO device drivers.
    /// </summary>
    [Export(typeof(DanteDotNet.Diagnostics.ICommand))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDiagnosticCommands :
        UtilsLib.Composition.InitComponentImporter<IDeviceCommand>, DanteDotNet.Diagnostics.ICommand
    {

        #region Private Instance Fields

        /// <summary>
        /// Created once per shared instance; both device-specific and global commands are attached
        /// to this single level.
        /// </summary>
        private readonly CmdLevel commandLevel = new CmdLevel(
            "IODevice", "Dante I/O Device diagnostics.");

        #endregion Private Instance Fields

        #region Public Instance Properties

        /// <summary>
        /// Gets the command level for commands related to displaying
        /// basic diagnostic information about the dante I/O devices loaded
        /// in the local system.
        /// </summary>
        public CmdLevel CommandLevel
        {
            get { return commandLevel; }
        }

        #endregion Public Instance Properties

        #region Public Instance Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDiagnosticCommands"/> class.
        /// </summary>
        public DeviceDiagnosticCommands()
            : base()
        {
        }

        #endregion Public Instance Constructors

        #region Protected Instance Methods

        /// <summary>
        /// Performs processing when a new imported component is discovered, e.g., by MEF.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base call runs first so that Components is populated before it is enumerated.
            base.HandleImportsSatisfied();

            // Every command is built once here, so commands added after imports are satisfied do
            // not appear unless this runs again.
            foreach (var component in Components)
            {
                commandLevel.AddCmd(component.BuildCmd());
            }
        }

        #endregion Protected Instance Methods

        #region Explicit Interface Methods

        /// <summary>
        /// Nests this whole level beneath the caller's level, not its individual commands.
        /// </summary>
        void DanteDotNet.Diagnostics.ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }

        #endregion Explicit Interface Methods
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
