using System.Collections.Generic;
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Device classification of the ZenleLin: the first of the supported model ids.
    /// </summary>
    internal sealed class ZenleLinDeviceClassification : PriroraDeviceClassification
    {
        public ZenleLinDeviceClassification()
            : base(HcConstants.Title)
        {
        }

        public override IEnumerable<Id64> ModelIds => ZenleLinModelIds.SupportedModelIds.Take(1);

        public override string UserFriendlyName => HcConstants.UserFriendlyTitle;

        public override string DefaultName => HcConstants.DefaultName;
    }
}
