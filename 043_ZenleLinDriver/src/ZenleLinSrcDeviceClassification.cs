using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Device classification of the ZenleLin SRC: the second of the supported model ids.
    /// </summary>
    internal sealed class ZenleLinSrcDeviceClassification : PriroraDeviceClassification
    {
        public ZenleLinSrcDeviceClassification()
            : base(HcSrcConstants.Title)
        {
        }

        public override IEnumerable<Id64> ModelIds => ZenleLinModelIds.SupportedModelIds.Skip(1);

        public override string UserFriendlyName => HcSrcConstants.UserFriendlyTitle;

        public override string DefaultName => HcSrcConstants.DefaultName;
    }
}
