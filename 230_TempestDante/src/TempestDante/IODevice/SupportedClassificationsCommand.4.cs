/*
 * Provides a device diagnostics command that prints each classification supported by the global
 * device driver factory, one line per entry.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Diagnostics;

    /// <summary>
    /// Exported as IDeviceCommand, so DeviceDiagnosticsCommands picks it up and adds its command to
    /// the IODevice level.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class SupportedClassificationsCommand
        : IDeviceCommand
    {
        #region Constructors and Destructors

        public SupportedClassificationsCommand()
        {
        }

        #endregion

        #region Public Methods and Operators

        public CmdBase BuildCmd()
        {
            var cmd = new Cmd(
                "SUPportedCLaSsifications",
                "Print information about supported dante device classifications.",
                PrintSupportedClassifications);

            return cmd;
        }

        #endregion

        #region Methods

        private void PrintSupportedClassifications(UserArgumentValues arguments)
        {
            foreach (var classification in
                GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                // Each line shows the classification key's name in double quotes, then the
                // namespace of its value; the user arguments are ignored.
                Console.WriteLine(@"""{0}"" = {1}", classification.Key.Name, classification.Value.Namespace);
            }
        }

        #endregion
    }
}
