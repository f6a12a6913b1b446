/*
 * Defines a singleton classification for one device kind: the private constructor and static
 * instance keep a single object, which gives its base class one model identifier and two names.
 */
namespace PRIRORA.XLightBridge.Driver
{
    using System.Collections.Generic;
    using SolteRen;
    using TempestDante.IODevice;

    public sealed class DeviceClassification :
        PriroraDeviceClassification
    {
        private DeviceClassification() : base("XL Bridge")
        {
        }

        private static readonly Id64 modelId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 147, 65 });

        private static readonly DeviceClassification instance = new DeviceClassification();

        public static DeviceClassification Instance => instance;

        public override string UserFriendlyName => "X-Light Bridge";

        public override IEnumerable<Id64> ModelIds
        {
            get
            {
                // The iterator yields exactly one identifier, so anything enumerating ModelIds
                // sees a single model.
                yield return modelId;
            }
        }

        public override string DefaultName => "PRIRORA-NetIO-XLightBridge";
    }
}
