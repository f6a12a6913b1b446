/*
 * Provides the REASSIGN command, which moves an offline device configuration's link to a different
 * Dante device. Execute first resolves the device name and then the configuration UID through the
 * base-class helpers, stopping when either returns null. It refuses a device already assigned to
 * any configuration, and only then calls ReassignConfiguration and prints the outcome.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [ Export(typeof(IOfflineSetupCommand)) ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal sealed class ReassignCommand
        :   OfflineSetupCommandBase
        ,   IOfflineSetupCommand
    {
        public ReassignCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN","Replaces the assignment at a given offline device configuration.",this.Execute,
                new MandatoryArgument(DeviceArgument,"Name of the Dante device to be reassigned."),
                new MandatoryArgument(UidArgument,"UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        void Execute(UserArgumentValues args)
        {
            // The driver is resolved before the UID, so a bad device name ends the command without
            // the UID ever being examined.
            DanteDeviceDriver newDev=this.GetDeviceDriver(args);
            if(newDev==null)
            {
                return;
            }

            ISpecifiesOfflineDevice configToEdit=this.GetConfiguration(args);
            if(configToEdit==null)
            {
                return;
            }

            ISpecifiesOfflineDevice configForDev=this.OfflineDevicesConfig.GetOfflineDeviceConfiguration(newDev);
            // The check covers every configuration, including the one being edited: if the device
            // is already linked at UID 3, reassigning it to 3 also fails here.
            if(configForDev!=null)
            {
                Console.WriteLine("Failed: specified device is already assigned at {0}.",configForDev.Uid);
                return;
            }

            if(!this.OfflineDevicesConfig.ReassignConfiguration(configToEdit.Uid,newDev))
            {
                Console.WriteLine("Failed to change link at offline device configuration {0}.",configToEdit.Uid);
                return;
            }

            Console.WriteLine("Configured device with offline device configuration {0}.",configToEdit.Uid);
        }
    }
}
