using SolteRen;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A single PRIRORA instruction comprising a device's Dante Id and a set of operation arguments.
    /// </summary>
    public class Instruction
    {
        /// <summary>
        /// Both fields are asserted non-null at construction, so readers of this class can rely on
        /// them.
        /// </summary>
        private readonly DeviceId deviceId;
        private readonly Arguments operationArguments;

        /// <summary>
        /// Initializes a new instance of the <see cref="Instruction"/> class.
        /// </summary>
        /// <param name="deviceId">PRIRORA device ID.</param>
        /// <param name="operationArguments">Arguments of PRIRORA operation.</param>
        public Instruction(DeviceId deviceId, Arguments operationArguments)
        {
            // The device ID and the arguments are checked before assignment, so a bad instruction
            // fails here instead of later when it is sent.
            PriroraAssert.Assert(deviceId != null, "deviceId is null");
            PriroraAssert.Assert(operationArguments != null, "operationArguments is null");

            this.deviceId = deviceId;
            this.operationArguments = operationArguments;
        }

        /// <summary>
        /// Gets PRIRORA device ID.
        /// </summary>
        public DeviceId DeviceId { get { return deviceId; } }

        /// <summary>
        /// Gets arguments of PRIRORA operation.
        /// </summary>
        public Arguments OperationArguments { get { return operationArguments; } }

        /// <summary>
        /// Returns a string that represents the current <see cref="Instruction"/> instance.
        /// </summary>
        /// <returns>A string that represents the current <see cref="Instruction"/> instance.</returns>
        public override string ToString()
        {
            // The output includes both parts so that a logged instruction can be traced back to
            // its device.
            return string.Format(
                "PRIRORA Vendor instruction [Device ID: {0}] [arguments: {1}]",
                DeviceId,
                OperationArguments);
        }
    }
}
