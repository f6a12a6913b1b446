using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace SyncCardAdapter
{
    /// <summary>
    /// Factory method for the NetIO and RouteIO domains.
    /// </summary>
    internal class TimecodeIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Public constructor.
        /// </summary>
        public TimecodeIOBuilder()
        {
        }
        /// <summary>
        /// Constant value used for priority and max line count.
        /// </summary>
        public const int PriorityAndMaxLineCount = int.MaxValue;
        
        /// <summary>
        /// Creates the IO set using the specified io family profile.
        /// </summary>
        /// <param name="ioFamilyProfile">The io family profile.</param>
        /// <returns>Returns an array of device IOs.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // A single timecode IO with one component numbered 1; int.MaxValue is passed for both
            // priority and line count.
            var deviceIO = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle,
                                           "1", Signals.Timecode, PriorityAndMaxLineCount);

            var deviceComp = new Component(deviceIO, 1, "1",
                                           Signals.Timecode, PriorityAndMaxLineCount);
           
            // Always exactly one DeviceIO, whatever the profile is.
            return new[]
                {
                    new DeviceIO(deviceIO, new[] { deviceComp })
                };
        }
    }
}
