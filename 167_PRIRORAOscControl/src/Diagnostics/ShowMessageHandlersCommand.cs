/*
 * Defines a console command that looks up a registered device by index and prints every OSC
 * address it has handlers for. Only TranslatingOscDevice instances can be listed, because the
 * address set comes from that type's callback registry. Any other device type gets a message
 * instead.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.OscControl.Diagnostics
{
    internal static class ShowMessageHandlersCommand
    {
        public static Cmd Cmd { get; } = new Cmd(
            "ShowMessageHandlers",
            "Prints the addresses of all message handlers for the OSC device at the provided index.",
            Callback,
            new MandatoryArgument(IndexArgument, "The index of the device.")
        );

        private const string IndexArgument = "IndexArgument";

        private static void Callback(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument(IndexArgument, out var index))
            {
                Console.WriteLine("No valid index provided.");
                return;
            }

            if (!OscDevices.Instance.TryGetOscDevice(index, out var device))
            {
                Console.WriteLine("There is no device registered at index {0}", index.ToString());
                return;
            }

            // The pattern match both checks the type and binds the cast device for the print call.
            if (!(device is TranslatingOscDevice deviceToPrint))
            {
                Console.WriteLine("Cannot determine message handlers for this device.");
                return;
            }

            Console.WriteLine("Printing addresses of message handlers:");
            PrintMessageHandlerAddresses(deviceToPrint);
        }

        private static void PrintMessageHandlerAddresses(TranslatingOscDevice device)
        {
            // The addresses come from a HashSet, so each one is printed once and their order is
            // not defined.
            foreach (var address in device.GetAllHandledAddresses())
            {
                Console.WriteLine(address);
            }
        }
    }
}
