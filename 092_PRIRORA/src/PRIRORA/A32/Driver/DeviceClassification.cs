/*
 * Identifies A32 devices: it passes "A32" to the base classification, reports one fixed model
 * identifier and supplies the default device name.
 */
using System.Collections.Generic;

using PRIRORA.TempestDante.IODevice;
using SolteRen;

namespace PRIRORA.A32.Driver
{
    public sealed class DeviceClassification : PriroraDeviceClassification
    {
        public DeviceClassification() : base("A32")
        {
        }

        private static readonly Id64 modelId
            = new Id64(new byte[] { 0, 0, 0, 0, 0, 171, 23, 154 });

        public override IEnumerable<Id64> ModelIds

        {
            // Yields exactly one element, the shared static id.
            get { yield return modelId; }
        }

        public override string DefaultName => "PRIRORA-NetIO-SBa32";
    }
}
