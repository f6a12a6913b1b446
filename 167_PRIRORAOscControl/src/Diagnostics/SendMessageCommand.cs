/*
 * Defines a console command that sends one OSC message to a registered device chosen by index. The
 * address and message arguments are optional. A missing address, or one not starting with '/',
 * falls back to "/test", and a missing message falls back to a fixed mixed-type argument array. A
 * supplied message string becomes a single argument, tried as int, then float, then kept as a
 * string. The device lookup comes last, after the address and arguments are settled.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.OscControl.Diagnostics
{
    internal static class SendMessageCommand
    {
        public static Cmd Cmd { get; } = new Cmd("SendMessage", "Sends an OSC message to a UDP port.", Callback,
            new MandatoryArgument(DeviceIndexArgument, "The index of the device to send a message to."),
            new OptionalArgument(MessageArgument, "The OSC message to send. This should start with ',' followed by type tags, and finally "),
            new OptionalArgument(AddressArgument, "The OSC address of the message.")
        );

        private const string AddressArgument = "AddressArgument";
        private const string MessageArgument = "MessageArgument";
        private const string DeviceIndexArgument = "DeviceIndex";
        private const string TestAddressString = "/test";

        /// <summary>
        /// Shared across calls: the same array instance is sent every time no message argument is
        /// given.
        /// </summary>
        private static readonly object[] s_testMessageArguments = new object[]
        {
            "this is the message", 1, "plus", 1f, "equals", 2, new byte[] { 1, 2, 3 }
        };

        private static void Callback(UserArgumentValues args)
        {
            // Get the index of the device
            if (!args.GetValueForArgument(DeviceIndexArgument, out var argumentValue) || !int.TryParse(argumentValue, out var index))
            {
                Console.WriteLine("No or invalid IP address provided.");

                return;
            }

            // Try to get the address. If it hasn't been provided, use a defualt value for testing.
            if (!args.GetValueForArgument(AddressArgument, out var address) || !address.StartsWith("/"))
            {
                Console.WriteLine("No or invalid address argument provided (N.B. address must start with a '/'). Using default test value.");
                address = TestAddressString;
            }

            // Try to get the message. If it hasn't been provided, use some arbitrary test arguments.
            object[] messageArguments;
            if (args.GetValueForArgument(MessageArgument, out var messageString)
            )
            {
                // The order of these checks matters. "5" parses as int 5, "5.5" fails the int
                // parse and becomes 5.5f, and "abc" stays a string. Trying float first would turn
                // every integer into a float.
                if (int.TryParse(messageString, out var intArgument))
                {
                    messageArguments = new object[] {intArgument};
                }
                else if (float.TryParse(messageString, out var floatArgument))
                {
                    messageArguments = new object[] {floatArgument};
                }
                else
                {
                    messageArguments = new object[] {messageString};
                }
            }
            else
            {
                Console.WriteLine("No message provided. Using default test value instead.");
                messageArguments = s_testMessageArguments;
            }

            // An index with no registered device prints a message, and nothing is sent.
            if (!OscDevices.Instance.TryGetOscDevice(index, out var result))
            {
                Console.WriteLine("Could not find device.");
                return;
            }

            result.SendMessage(address, messageArguments);
        }
    }
}
