/*
 * Exposes one input pair of a card as a settings object with two boolean fields, each backed by
 * one device parameter. Create asks the driver for one shared memory per parameter name and passes
 * them to the driver in one call. It then builds one pair per parent device, giving each the
 * device parameter at its own index in every memory. Settings reads a snapshot of both values.
 * ApplySettings forwards only the SRC flag. Value updates from either parameter are re-raised
 * through SettingChanged as settings holding just the changed field.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard {
    /// <summary>
    /// Controls an RENSAVIA input pair of a card.
    /// </summary>
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings> {
        #region Constructors / Members
        /// <summary>
        /// Underlying device parameter objects for this class
        /// </summary>
        private readonly Dictionary<ParameterName, DeviceParameter> parameters;

        /// <summary>
        /// Constructor for the RENSAVIA input pair
        /// </summary>
        /// <param name="index"></param>
        /// <param name="parent"></param>
        /// <param name="namedParameters"></param>
        private RensaviaInputPair(int index, DeviceIO parent, Dictionary<ParameterName, DeviceParameter> namedParameters)
            : base(index, parent, namedParameters.Values.ToArray()) {
            // Must be assigned before subscribing, because both parameter properties look up this
            // dictionary and would throw on a null field.
            parameters = namedParameters;
            SubscribeToParameters();
        }

        #endregion Constructors / Members

        #region IODevice Parameters

        /// <summary>
        /// SRC enabled parameter
        /// </summary>
        internal DeviceParameter<bool> SrcEnabledParameter { get { return parameters[ParameterName.activeSession] as DeviceParameter<bool>; } }

        /// <summary>
        /// Lock status parameter
        /// </summary>
        internal DeviceParameter<bool> LockStatusParameter { get { return parameters[ParameterName.parentLock] as DeviceParameter<bool>; } }


        private void SubscribeToParameters() {
            SrcEnabledParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<bool>>(OnSrcEnabledUpdated);
            LockStatusParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<bool>>(OnLockStatusUpdated);
        }
        #endregion Parameters

        #region CardIO Implementation

        public override RensaviaInputPairSettings Settings {
            get {
                if (Disposed)
                    return null;

                return new RensaviaInputPairSettings {
                    SrcEnabled = SrcEnabledParameter.FormattedValue,
                    LockStatus = LockStatusParameter.FormattedValue
                };
            }
        }

        public override bool ApplySettings(RensaviaInputPairSettings settings) {
            if (Disposed)
                return false;

            if (settings == null)
                return false;

            // Only fields marked as set are forwarded, so settings carrying only LockStatus change
            // nothing yet still return true.
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabledParameter.RequestSet(settings.SrcEnabled);

            return true; // Assume success! There isn't a way yet to tell the device to "apply"
        }

        #endregion CardIO Implementation

        #region Factory
        /// <summary>
        /// The memory names are the enum member names as strings, for example "activeSession".
        /// </summary>
        private static Dictionary<ParameterName, WordInMemory> CreateMemories(CardDriver driver) {
            return new Dictionary<ParameterName, WordInMemory> {
                { ParameterName.activeSession, driver.ExitIconAndSaveStream( ParameterName.activeSession.ToString(), PaneListSymbolSite.logCache , true, false )},
                { ParameterName.parentLock, driver.ExitIconAndSaveStream( ParameterName.parentLock.ToString(), PaneListSymbolSite.lastUrl , false, true )},
            };
        }

        internal static RensaviaInputPair[] Create(CardDriver driver, DeviceIO[] parents) {

            var memories = CreateMemories(driver);
            // Called once with all memories before any pair is constructed, so every pair is built
            // on memories the driver has already received.
            driver.FormatConnectionAndSaveStream(memories.Values);
            // Select's second lambda argument is the position, so three parents yield pairs 0, 1
            // and 2, each taking entry [i] of every memory's DeviceParameters; no parents gives an
            // empty array.
            var result = parents.Select((device, instance) => new RensaviaInputPair(instance,
                device, memories.ToDeviceParameters(instance))).ToArray();
            return result;
        }
        #endregion Factory

        #region Implementation
        /// <summary>
        /// Names of the parameters of an RENSAVIA input pair.
        /// </summary>
        private enum ParameterName {
            // Config Parameters
            activeSession = 0,
            /// <summary>
            /// Implicitly 1, following activeSession = 0.
            /// </summary>
            parentLock,
        }
        #endregion Implementation

        #region Event Methods
        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e) {
            // Only SrcEnabled is set here, so listeners of SettingChanged receive just the changed
            // field rather than a full snapshot.
            SettingChanged(new RensaviaInputPairSettings { SrcEnabled = e.Value });
        }

        private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e) {
            // Same pattern as the SRC handler, reporting only LockStatus.
            SettingChanged(new RensaviaInputPairSettings { LockStatus = e.Value });
        }
        #endregion Event Methods
    }
}
