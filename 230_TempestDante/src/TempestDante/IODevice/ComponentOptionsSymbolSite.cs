using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// This MEF composable part implements the command that provides the system information about which device classifications are supported
    /// by the current set of instances of device driver factories.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class ComponentOptionsSymbolSite : IDeviceCommand
    {
        
        /// <summary> Initializes a new instance of the <see cref="TempestDante.IODevice.ComponentOptionsSymbolSite"/> class. </summary>
        public ComponentOptionsSymbolSite()
        {
        }

        /// <summary>
        /// This method builds the command object; called by <see cref="IDeviceCommand"/>.
        /// </summary>
        /// <returns> A newly built command object. </returns>
        public CmdBase BuildCmd()
        {
            return new Cmd("SUPportedCLaSsifications", "Print information about supported dante device classifications.", new CmdArgsDelegate(HandleSupportedClassifications), Array.Empty<Argument>());
        }

        /// <summary>
        /// This method is the handler for the info command; prints information about which <see cref="Classification"/>s are supported.
        /// </summary>
        /// <param name="arguments"> A map with the arguments and their values passed on the command line. </param>
        private void HandleSupportedClassifications(UserArgumentValues arguments)
        {
            // Prints one line per supported classification, with its name and the namespace of its
            // driver type; prints nothing when none are supported.
            foreach (var supportedClassification in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                Console.WriteLine("\"{0}\" = {1}", supportedClassification.Key.Name, supportedClassification.Value.Namespace);
            }
        }
    }
}
