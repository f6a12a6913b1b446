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
    public sealed class ANI22_DeviceClassification : RenveliaDeviceClassification
    {
        private static readonly Id64 Id = new(new byte[] { 0, 0, 0, 0, 0, 0, 0, 20 });
        public override IEnumerable<Id64> ModelIds
        {
            get
            {
                yield return Id;
            }
        }

        public override String DefaultName
        {
            get { return "Renvelia-ANI22"; }
        }

        public ANI22_DeviceClassification() : base("ANI22")
        {
        }
    }
}
