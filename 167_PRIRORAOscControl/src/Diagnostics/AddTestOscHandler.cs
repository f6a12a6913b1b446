using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Diagnostics
{
    /// <summary>
    /// Diagnostic support to a add an OSC address handler
    /// that simply writes to the console when it's invoked.
    /// </summary>
    static class AddTestOscHandler
    {
        /// <summary>
        /// The name of the OSC address argument.
        /// </summary>
        const string OscAddressArgument = "OscAddressArgument";

        /// <summary>
        /// The name of the device index argument.
        /// </summary>
        const string DeviceIndexArgument = "DeviceIndexArgument";

        /// <summary>
        /// The last used OSC device.
        /// Keep track of this to avoid doing a device lookup each time.
        /// As this is a really rough and ready diagnostic - no attempt is made
        /// to guard against or manage thread concurrency issues here.
        /// </summary>
        static OscDevice s_lastUsedOscDevice;
		
        public static Cmd Cmd { get; } = new Cmd("AddTestHandler", "Adds a test handler for a given OSC address on a given OSC device.", Callback,
            new MandatoryArgument(DeviceIndexArgument, "The index of the OSC device."),
            new MandatoryArgument(OscAddressArgument, "The OSC address to handle."));

        static void Callback(UserArgumentValues args)
        {
            // Addresses not starting with '/' are rejected here, before any device lookup.
            if (!args.GetValueForArgument(OscAddressArgument, out string addressString) || !addressString.StartsWith("/"))
            {
                Console.WriteLine("No or invalid address argument provided (N.B. address must start with a '/').");
                return;
            }

            // The device index must parse as an integer; a missing or non-numeric value stops the
            // command.
            if (!args.GetValueForArgument(DeviceIndexArgument, out string deviceIndexString) || !int.TryParse(deviceIndexString, out int deviceIndex))
            {
                Console.WriteLine("No or invalid device index provided.");
                return;
            }

            // Attempt to get the OSC device.
            if (OscDevices.Instance.TryGetOscDevice(deviceIndex, out OscDevice device))
            {
                // The device is kept so that TestHandler can report its IP address. A later call
                // for another device changes the address shown by handlers added earlier.
                s_lastUsedOscDevice = device;
                // The parameter id is a fixed float parameter with number 1 and no translater,
                // because the test handler only prints what it receives.
                var callback = new OscAddressCallback(addressString, new DeviceParameterId(ParameterType.Real, 1), null);
                callback.AddCallback(TestHandler);
                s_lastUsedOscDevice.RegisterHandler(addressString, callback);
            }
            else
            {
                // Nothing is registered when no device has the given index.
                Console.WriteLine("Couldn't register a handler - no OscDevice found for IP address.");
            }
        }

        static void TestHandler(object argument)
        {
            Console.WriteLine("Test Handler Invoked for OSC device at IP address {0}", s_lastUsedOscDevice.IpAddress);

            // An array argument is printed one element at a time; anything else is printed as one
            // value.
            if (argument is object[] arguments)
            {
                foreach (object o in arguments)
                {
                    Console.WriteLine("Received a {0} with value {1}", o.GetType(), o);
                }
            }
            else
            {
                Console.WriteLine("Received a single argument of type {0} and value {1}", argument.GetType(), argument);
            }
        }
    }
}
