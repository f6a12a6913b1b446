/*
 * Exposes one input pair on an IO card as two boolean device parameters, source-enabled and lock
 * status, and maps them to and from RensaviaInputPairSettings. Create allocates and deploys the
 * card's memory words once, then builds one pair per DeviceIO, each bound to the parameters at its
 * own index in those shared words. Each pair subscribes to its parameters in its constructor, so
 * every value update is reported through SettingChanged as a settings object carrying only the
 * changed field. ApplySettings writes only SrcEnabled; lock status is reported but never requested
 * here.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;

namespace PRIRORA.IOCard
{
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        private enum Parameter
        {
            outputID,
            firstLog,
        }
        /// <summary>
        /// Keyed by the enum; the same values go to the base constructor, and the typed properties
        /// below cast them back, so keys and element types must stay in step with AllocateMemory.
        /// </summary>
        private readonly Dictionary<RensaviaInputPair.Parameter, DeviceParameter> parameters;

        private RensaviaInputPair(
            int             indexOnCard,
            DeviceIO     deviceIO,
            Dictionary<RensaviaInputPair.Parameter, DeviceParameter>   parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            this.parameters = parameters;
            SubscribeToParameters();
        }

		internal DeviceParameter<bool> SrcEnabledParameter
		{
			get { return parameters[Parameter.outputID] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<bool> LockStatusParameter
		{
			get { return parameters[Parameter.firstLog] as DeviceParameter<bool>; }
		}

        public override RensaviaInputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                return new RensaviaInputPairSettings
                {
                    SrcEnabled = SrcEnabledParameter.FormattedValue,
                    LockStatus = LockStatusParameter.FormattedValue
                };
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

            // A settings object with SrcEnabled unset leaves the parameter untouched but still
            // yields true, so true means the pair is live and settings is non-null, not that
            // anything was requested.
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabledParameter.RequestSet(settings.SrcEnabled);

            return true;
        }

        private static Dictionary<RensaviaInputPair.Parameter, WordInMemory> AllocateMemory(
            CardDriver driver)
        {
            return new Dictionary<RensaviaInputPair.Parameter, WordInMemory>()
            {
                { RensaviaInputPair.Parameter.outputID, driver.AllocateOptionsAndExtractControl(RensaviaInputPair.Parameter.outputID.ToString(), DirectoryCollectionDatabaseEditor.firstUserData, true, false) },
                { RensaviaInputPair.Parameter.firstLog, driver.AllocateOptionsAndExtractControl(RensaviaInputPair.Parameter.firstLog.ToString(), DirectoryCollectionDatabaseEditor.uriAvailable, false, true) },
            };
        }

        internal static RensaviaInputPair[] Create(CardDriver   driver, DeviceIO[] deviceIOs)
        {
            var memory = AllocateMemory(driver);
            // Deployment happens once, before any pair is built, so all pairs draw on the same
            // deployed words.
            driver.DeployMemoryAndExtractControl(memory.Values);
            // Select's index is the position in deviceIOs and becomes both the pair's index on
            // card and the slot read from each word; with three deviceIOs, the pair at index 2
            // gets DeviceParameters[2] of both words.
            return deviceIOs.Select((DeviceIO deviceIO, int index) => new RensaviaInputPair(index, deviceIO, memory.ToParameterDictionary(index))).ToArray();
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings { SrcEnabled = e.Value });
        }

        private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings { LockStatus = e.Value });
        }
    }
}
