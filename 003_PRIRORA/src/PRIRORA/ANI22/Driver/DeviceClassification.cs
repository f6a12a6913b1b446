/*
 * Names the ANI22 device classification, gives the single Dante model id it matches and sets the
 * default device name.
 */
using System.Collections.Generic;

using SolteRen;
using PRIRORA.UtilsLib;

namespace PRIRORA.ANI22.Driver
{
    public sealed class DeviceClassification : PRIRORA.TempestDante.IODevice.DanteDeviceClassification
    {
        public DeviceClassification() : base(@"ANI22")
        {
        }

        // "Device ID" - 000000000014
        private static readonly SolteRen.Id64 MyDanteModelDeviceId =
            new SolteRen.Id64(new byte[] { 0, 0, 0, 0, 0, 0, 0, 20 });

        public override IEnumerable<SolteRen.Id64> ModelIds
        {
            get
            {
                yield return MyDanteModelDeviceId;
            }
        }

        public override string DefaultName => "Renvelia-ANI22";
    }
}
