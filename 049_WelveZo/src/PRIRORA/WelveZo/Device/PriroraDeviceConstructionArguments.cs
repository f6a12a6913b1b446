/*
 * Extends the ConMon construction arguments with the set of device contract versions a device
 * supports, and asserts at construction that the set is not null.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

using ConMon = PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.WelveZo.Device
{
    public sealed class PriroraDeviceConstructionArguments : ConMon.DeviceConstructionArguments
    {
        private readonly HashSet<Version> supportedVersions;
        public PriroraDeviceConstructionArguments(string initialDeviceName, ConMon.Client conMonClient, HashSet<Version> supportedDeviceContractVersions, object deviceContext = null)
            : base(initialDeviceName, conMonClient, deviceContext)
        {
            PriroraAssert.Assert(supportedDeviceContractVersions != null);
            supportedVersions = supportedDeviceContractVersions;
        }

        public HashSet<Version> SupportedDeviceContractVersions
        {
            // Returns a new copy on each read, so callers can change the result without touching
            // the stored set; the stored set is still the one the constructor was given.
            get { return new HashSet<Version>(supportedVersions); }
        }
    }
}
