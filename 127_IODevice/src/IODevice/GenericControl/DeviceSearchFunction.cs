using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
// ReSharper disable AssignNullToNotNullAttribute

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Offers a button to the network that publishes the IDs of found devices.
    /// </summary>
    internal class DeviceSearchFunction : AssignerFunction
    {
        /// <summary>
        /// Shared initial value for every instance, so the button starts out publishing an empty ID
        /// list rather than nothing.
        /// </summary>
        private static readonly IntListValueEventArgs EmptyDeviceIds = new IntListValueEventArgs(new List<int>());

        /// <summary>
        /// Creates a new instance of <see cref="DeviceSearchFunction"/>.
        /// </summary>
        /// <param name="regularity">Network URI for this functionblock.</param>
        public DeviceSearchFunction(AssignerRegularity regularity) : base(CreateFunctionId(regularity), DisplayAs.Button, EmptyDeviceIds) { }

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The regularity's string form becomes the first part of the ID, paired with the fixed
            // DeviceSearch regularity, so each regularity gets its own search button.
            return new FunctionId(regularity.ToString(), AssignerRegularity.DeviceSearch);
        }

        /// <summary>
        /// Pushes the given device IDs to the displays of this button.
        /// </summary>
        /// <param name="deviceIds">IDs of the found devices.</param>
        public void PublishDeviceIds(IEnumerable<int> deviceIds)
        {
            // Copies the sequence into a list at once, so a lazy or later-changing source is read
            // exactly once, before sending.
            SendToDisplays(new IntListValueEventArgs(deviceIds.ToList()));
        }

        /// <inheritdoc />
        protected override void Input(ValueEventArgs e)
        {
            // Do nothing, this class is strictly for output.
        }
    }
}
