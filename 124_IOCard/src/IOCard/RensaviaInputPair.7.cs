/*
 * Models one input channel pair backed by two card memory words, source-enable and lock status,
 * that hold one parameter per channel. Create opens both words, passes them to
 * QuoteProjectAndClearServer and builds one pair per device, using device index i to pick the i-th
 * parameter of each word. Updates to either parameter are forwarded to SettingChanged as
 * single-field settings. ApplySettings writes only the source-enable value, so lock status is
 * reported but never requested from this class.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// One RENSAVIA input channel pair on a card, exposing rate conversion and lock status, each backed
    /// by its own card memory word.
    /// </summary>
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        #region Non-public fields

        /// <summary>
        /// Member names double as the memory word names passed to the card driver through ToString.
        /// </summary>
        private enum WordsInMemory
        {
            srcEnabled,
            lockStatus
        }

        private readonly Dictionary<WordsInMemory, DeviceParameter> parameterList;

        #endregion

        /// <summary>
        /// Passes every parameter to the base class and keeps the keyed dictionary for the typed
        /// properties; handlers are attached here, once per instance.
        /// </summary>
        private RensaviaInputPair(int slotPosition, DeviceIO card, Dictionary<WordsInMemory, DeviceParameter> parameterList) : base(slotPosition, card, parameterList.Values.ToArray())
        {
            this.parameterList = parameterList;
            addEventHandlers();
        }


        #region RensaviaInputPair Members

        internal DeviceParameter<bool> SrcEnabled
        {
            get { return parameterList[WordsInMemory.srcEnabled] as DeviceParameter<bool>; }
        }


        internal DeviceParameter<bool> LockStatus
        {
            get { return parameterList[WordsInMemory.lockStatus] as DeviceParameter<bool>; }
        }


        /// <summary>
        /// Returns null once disposed; otherwise a snapshot of both current formatted values.
        /// </summary>
        public override RensaviaInputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;
                return new RensaviaInputPairSettings
                       {
                           SrcEnabled = SrcEnabled.FormattedValue,
                           LockStatus = LockStatus.FormattedValue
                       };
            }
        }

        #endregion

        private void addEventHandlers()
        {
            SrcEnabled.ValueUpdated += srcEnabledParameter_ValueUpdated;
            LockStatus.ValueUpdated += lockStatusParameter_ValueUpdated;
        }


        /// <summary>
        /// Any LockStatus field in the settings is ignored; returns false when disposed or given
        /// null, and true otherwise, even if no field was set.
        /// </summary>
        public override bool ApplySettings(RensaviaInputPairSettings settings)
        {
            if (Disposed)
                return false;
            if (settings == null)
                return false;
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                SrcEnabled.RequestSet(settings.SrcEnabled);
            return true;
        }


        #region Factory methods

        /// <summary>
        /// The Select index i is both the pair's slot position and the index of its parameter
        /// within each shared word, so the cards array must follow the words' parameter order.
        /// </summary>
        internal static RensaviaInputPair[] Create(CardDriver card, DeviceIO[] cards)
        {
            var memories = CreateMemories(card);
            card.QuoteProjectAndClearServer(memories.Values);
            return
                cards.Select(
                             (c, i) =>
                             new RensaviaInputPair(i, c,
                                              memories.CreateParameters(i))).ToArray();
        }


        #endregion

        #region Non-public methods

        /// <summary>
        /// The two words are opened with opposite values for both flag arguments.
        /// </summary>
        private static Dictionary<WordsInMemory, WordInMemory> CreateMemories(CardDriver card)
        {
            return
                new Dictionary<WordsInMemory, WordInMemory>
                {
                    {
                        WordsInMemory.srcEnabled,
                        card.OpenStreamAndClearServer(WordsInMemory.srcEnabled.ToString(),
                                            ContextDesignerGroupAttribute.optionsCount, true, false)
                    },

                    {
                        WordsInMemory.lockStatus,
                        card.OpenStreamAndClearServer(WordsInMemory.lockStatus.ToString(),
                                            ContextDesignerGroupAttribute.previousPropStore, false, true)
                    }
                };
        }


        private void srcEnabledParameter_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<bool> args)
        {
            SettingChanged(new RensaviaInputPairSettings
                           {
                               SrcEnabled = args.Value
                           });
        }


        /// <summary>
        /// Lock status changes arrive only through parameter updates, so this handler is how
        /// listeners learn of them.
        /// </summary>
        private void lockStatusParameter_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<bool> args)
        {
            SettingChanged(new RensaviaInputPairSettings
                           {
                               LockStatus = args.Value
                           });
        }

        #endregion
    }
}
