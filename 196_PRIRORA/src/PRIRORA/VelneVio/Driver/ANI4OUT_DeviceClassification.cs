/*
 * Describes one device model: a classification registered under the key passed to the base
 * constructor, reporting exactly one model identifier built from a fixed byte array, plus a
 * default display name.
 */
using System;
using System.Collections.Generic;
using SolteRen;

#pragma warning disable CS8618

namespace PRIRORA.VelneVio.Driver
{
    public sealed class ANI4OUT_DeviceClassification : RenveliaDeviceClassification
    {
        private static readonly Id64 Id = new(new byte[] { 0, 0, 0, 0, 0, 0, 0, 16 });
        public override IEnumerable<Id64> ModelIds
        {
            get
            {
                yield return Id;
            }
        }

        public override String DefaultName
        {
            get { return "Renvelia-ANI4OUT"; }
        }

        public ANI4OUT_DeviceClassification() : base("ANI4OUT")
        {
        }
    }
}
