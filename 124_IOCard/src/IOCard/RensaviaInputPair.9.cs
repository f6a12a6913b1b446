namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IOCard;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.IODevice.Memory;

    /// <summary>
    /// RensaviaInputPair concrete class.
    /// </summary>
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        // The member names are used as the names of the words in memory.
        private enum ParameterName
        {
            /// <summary>
            /// Each member name becomes a word name in card memory, so renaming a member changes
            /// which word it binds to; previousKeywords holds the SRC enabled flag.
            /// </summary>
            previousKeywords,
            /// <summary>
            /// urlInstance holds the lock status flag for the pair.
            /// </summary>
            urlInstance
        }

        /// <summary>
        /// Keyed by ParameterName and built per pair from the shared words, so each entry is this
        /// pair's own slice of that word.
        /// </summary>
        private readonly Dictionary<ParameterName, DeviceParameter> parameterMap;

        #region Constructor

        /// <summary>
        /// This constructor is private; it only gets called by the Create factory method.
        /// </summary>
        /// <param name="indexOnCard">Index of the RensaviaInputPair on its card.</param>
        /// <param name="deviceIO">Reference to the card that this RensaviaInputPair sits on.</param>
        /// <param name="parameters">Dictionary of parameters of the WordInMemory objects that were previously created by the card.</param>
        private RensaviaInputPair(int indexOnCard, DeviceIO deviceIO, Dictionary<ParameterName, DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            // The map is assigned before handlers are registered, because the parameter accessors
            // read from it.
            parameterMap = parameters;
            RegisterParameterHandlers();
        }

        #endregion

        #region IODevice protected accessors

        /// <summary>
        /// The cast gives null if the word was created with a different value type, so the word
        /// type in CreateWordsInMemory must stay bool.
        /// </summary>
        internal DeviceParameter<bool> SrcEnabledParameter { get { return parameterMap[ParameterName.previousKeywords] as DeviceParameter<bool>; } }

        internal DeviceParameter<bool> LockStatusParameter { get { return parameterMap[ParameterName.urlInstance] as DeviceParameter<bool>; } }

        #endregion

        #region Implementation of CardIO<RensaviaInputPairSettings>

        #region Settings Property

        /// <summary>
        /// Builds a fresh snapshot from the current formatted values each time; it returns null
        /// once the pair is disposed.
        /// </summary>
        public override RensaviaInputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                var currentSettings = new RensaviaInputPairSettings
                {
                    SrcEnabled = SrcEnabledParameter.FormattedValue,
                    LockStatus = LockStatusParameter.FormattedValue
                };

                return currentSettings;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Forwards every hardware value change as a partial settings object holding only the
        /// changed field.
        /// </summary>
        private void RegisterParameterHandlers()
        {
            // register parameter value updated handler for each parameter
            SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
            LockStatusParameter.ValueUpdated += OnLockStatusUpdated;
        }

        /// <summary>
        /// Only SrcEnabled is written; LockStatus is reported by the card and a set LockStatus
        /// field is ignored. It returns false for a disposed pair or null settings, and true
        /// otherwise, even when no field is set.
        /// </summary>
        public override bool ApplySettings(RensaviaInputPairSettings settings)
        {
            if (Disposed)
                return false;

            if (settings == null)
                return false;

            // force set parameters to the current card
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabledParameter.RequestSet(settings.SrcEnabled);

            return true;
        }

        /// <summary>
        /// One WordInMemory per parameter serves every pair on the card; each pair later takes the
        /// DeviceParameter at its own index.
        /// </summary>
        private static Dictionary<ParameterName, WordInMemory> CreateWordsInMemory(CardDriver cardDriver)
        {
            // associate RensaviaInputPair objects with objects in memory
            return new Dictionary<ParameterName, WordInMemory>
            {
                {
                    ParameterName.previousKeywords,
                    cardDriver.OrderResourceAndJoinDirectory(ParameterName.previousKeywords.ToString(), EditorCollectionMemoryResolver.uriInitialized,
                              true, false)
                    },

                {
                    ParameterName.urlInstance,
                    cardDriver.OrderResourceAndJoinDirectory(ParameterName.urlInstance.ToString(), EditorCollectionMemoryResolver.messageHandle,
                              false, true)
                    }
                };
        }

        /// <summary>
        /// Factory method that should be called by the CardDriver class.
        /// </summary>
        /// <param name="cardDriver">Driver of the card that the RensaviaInputPairs sit on.</param>
        /// <param name="devices">Devices of the RensaviaInputPairs, in the order of their index on the card.</param>
        /// <returns>New RensaviaInputPairs.</returns>
        internal static RensaviaInputPair[] Create(CardDriver cardDriver, DeviceIO[] devices)
        {
            // associate RensaviaInputPair objects with objects in memory
            var wordsInMemory = CreateWordsInMemory(cardDriver);

            // Called once for all words before any pair is built, so every pair sees words that
            // are already joined.
            cardDriver.UncheckSymbolAndJoinDirectory(wordsInMemory.Values);

            // Create an RensaviaInputPair for each device and return the array of RensaviaInputPairs
            return devices.Select((device, index) => new RensaviaInputPair(index, device, wordsInMemory.ToParameterDictionary(index))).ToArray();
        }

        /// <summary>
        /// The partial settings object carries only SrcEnabled, so receivers see which field
        /// changed.
        /// </summary>
        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings
            { SrcEnabled = e.Value });
        }

        private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings
            { LockStatus = e.Value });
        }

        #endregion

        #endregion
    }
}
