using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
namespace PRIRORA.IOCard
{
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        private enum ParameterId
        {
            SrcEnabled,

            LockStatus,
        }

        private readonly Dictionary<ParameterId, DeviceParameter> parameters;

        private RensaviaInputPair(int indexOnCard, DeviceIO deviceIO, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            this.parameters = parameters;

            SubscribeToParameters();
        }

        internal DeviceParameter<bool> SrcEnabledParameter
        {
            get { return parameters[ParameterId.SrcEnabled] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<bool> LockStatusParameter
        {
            get { return parameters[ParameterId.LockStatus] as DeviceParameter<bool>; }
        }

        public override RensaviaInputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                return new RensaviaInputPairSettings {SrcEnabled = SrcEnabledParameter.FormattedValue, LockStatus = LockStatusParameter.FormattedValue};
            }
        }

        private void SubscribeToParameters()
        {
            SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
            LockStatusParameter.ValueUpdated += OnLockStatusUpdated;
        }

        public override bool ApplySettings(RensaviaInputPairSettings settings)
        {
            if (Disposed)
                return false;

            if (settings == null)
                return false;

            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabledParameter.RequestSet(settings.SrcEnabled);

            return true;
        }

        private static Dictionary<ParameterId, WordInMemory> CreateMemory(CardDriver driver)
        {
            return new Dictionary<ParameterId, WordInMemory>
                       {
                           {
                               ParameterId.SrcEnabled,
                               (WordInMemory)driver.CreateRegister(ParameterId.SrcEnabled.ToString(),
                                                                              Offsets.Register50, true, false)
                           },
                           {
                               ParameterId.LockStatus,
                               (WordInMemory)driver.CreateRegister(ParameterId.LockStatus.ToString(),
                                                                              Offsets.Register53, false, true)
                           },
                       };
        }

        internal static RensaviaInputPair[] RegisterNew(CardDriver driver, DeviceIO[] deviceIOs)
        {
            var memory = CreateMemory(driver);

            driver.AddWordsToCodeHandler(memory.Values);

            return deviceIOs
                .Select((deviceIO, index) => new RensaviaInputPair(index, deviceIO, memory.ToParameterDictionary(index)))
                .ToArray();
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings {SrcEnabled = e.Value});
        }

        private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings {LockStatus = e.Value});
        }
    }
}
