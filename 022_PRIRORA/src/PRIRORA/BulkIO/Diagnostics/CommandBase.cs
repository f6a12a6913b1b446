/*
 * Shared base for the diagnostic console commands, which MEF exports as CommandBase. It supplies
 * the imported DeviceManager, a common set of argument definitions, and lookup helpers. The
 * helpers turn the user's 1-based host and port numbers into port-range and port drivers. On a
 * failed lookup a helper prints a message and returns null, so callers only need to check for
 * null.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.BulkIO.Diagnostics
{
    public abstract class CommandBase
    {
        /// <summary>
        /// MEF sets this field after the importing constructor has run, so DeviceManager is not yet
        /// available inside a derived command's constructor.
        /// </summary>
        [Import]
        private DeviceManager deviceManager;

        /// <summary>
        /// The static argument objects are shared by every command. The optional and mandatory
        /// variants use the same name, so Execute methods can look up values through either one's
        /// Name.
        /// </summary>
        protected static Argument OptionalHostArgument = new OptionalArgument("hostNumber", "1-based host number (integer).");
        protected static Argument MandatoryHostArgument = new MandatoryArgument("hostNumber", "1-based host number (integer).");

        protected static Argument OptionalPortArgument = new OptionalArgument("portNumber", "1-based MADI port number (integer).");
        protected static Argument MandatoryPortArgument = new MandatoryArgument("portNumber", "1-based MADI port number (integer).");

        protected static Argument SwitchAllArgument = new SwitchArgument('a', "all", "Applies command to all devices.");
        protected static Argument SwitchPendingArgument = new SwitchArgument('p', "pending", "Applies command to pending devices.");
        protected static Argument SwitchSupportedArgument = new SwitchArgument('s', "supported", "All supported device types.");
        protected static Argument SwitchVerboseArgument = new SwitchArgument('v', "verbose", "Do verbose display.");

        protected DeviceManager DeviceManager { get { return this.deviceManager; } }

        protected NetworkTypes.IODevice.DeviceSettings GetDeviceSettings(string deviceTypeString)
        {
            // Takes the first supported classification whose Name exactly equals the string. The
            // comparison is case-sensitive, so "madi" would not match "MADI".
            var classification = DeviceFactoryRegistry.Instance.SupportedClassifications.FirstOrDefault(c => c.Name.Equals(deviceTypeString));
            if (classification == null)
            {
                Console.WriteLine("Unable to resolve device type: \"{0}\"", deviceTypeString);
                return null;
            }
            return new DeviceSettings { Classification = classification };
        }

        public abstract Cmd Cmd { get; }

        /// <summary>
        /// Converts the 1-based number to an array index. For example, 1 maps to element 0. A value
        /// of 0 or less, or one past the registered count, leaves the result null and prints a
        /// message.
        /// </summary>
        protected MadiPortRangeDriver GetMadiPortRange(int portRangeNumber)
        {
            int portRangeIndex = portRangeNumber - 1;
            MadiPortRangeDriver portRangeDriver = null;
            if (portRangeIndex >= 0)
            {
                var allPortRanges = this.deviceManager.MadiPortRangeDrivers.AllRegisteredMadiPortRangeDrivers;
                if (portRangeIndex < allPortRanges.Length)
                    portRangeDriver = allPortRanges[portRangeIndex];
            }
            if (portRangeDriver == null)
                Console.WriteLine("Invalid port range number {0}", portRangeNumber);
            return portRangeDriver;
        }

        /// <summary>
        /// Resolves the range first; if that fails, only the range message is printed and null is
        /// returned.
        /// </summary>
        protected MainDspCorePrimaryMadiPortDriver GetMadiPort(int portRangeNumber, int madiPortNumber)
        {
            MainDspCorePrimaryMadiPortDriver madiPort = null;
            var portRange = GetMadiPortRange(portRangeNumber);
            if (portRange != null)
            {
                // Port 1 becomes index 0. The as-cast yields null when no port is found or the
                // port is not a main DSP-core driver, and both cases print the port message.
                madiPort = portRange.GetPrimaryMadiPort((uint)(madiPortNumber - 1)) as MainDspCorePrimaryMadiPortDriver;
                if (madiPort == null)
                    Console.WriteLine("Invalid port number {0}", madiPortNumber);
            }
            return madiPort;
        }
    }
}
