using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    ///     Names of dictionary parameters.
    /// </summary>
    sealed class DictionaryParameterFunctions
    {
        public DictionaryParameterFunctions() { }

        /// <summary>
        ///     Creates SetFunctions for the dictionary parameters.
        /// </summary>
        public static IEnumerable<AssignerFunction> CreateFunctions(Func<InputSourceControlParameterId, string, FunctionId> buildIdFromName)
        {
            // Each entry becomes one ReferenceSelector. Its target id is built from the key with
            // an empty prefix, so one selector exists per key, however many sources it reads.
            foreach (var conditionType in selectorsByParameter)
            {
                var referenceSelection = conditionType.Value;
                var parameter = buildIdFromName(conditionType.Key, String.Empty);
                // Two selectors pick between the two sources using the family index from
                // GetDictionaryIndex, where 0 is the first selector and 1 the second. Any other
                // length falls through to the prefix form, which reads only element 0. All current
                // entries have two selectors.
                if (referenceSelection.Length == 2)
                {
                    yield return new ReferenceSelector(referenceSelection[0].ParameterId, referenceSelection[1].ParameterId, parameter, GetDictionaryIndex);
                }
                else 
                {
                    // Single-selector form. The prefix and buildIdFromName let the selector build
                    // ids for the deeper dictionary level, such as "PressHold.".
                    yield return new ReferenceSelector(referenceSelection[0].ParameterId, referenceSelection[0].Prefix, parameter, buildIdFromName);
                }
            }
        }

        /// <summary>
        /// Holds a parameter id and an optional prefix. The prefix is empty for two-level
        /// dictionaries.
        /// </summary>
        private class DictionarySelector
        {
            private readonly InputSourceControlParameterId parameterId;
            private readonly string prefix;

            /// <summary>
            /// Constructor is used for parameters with 2 levels of dictionary parameter, the prefix string isn't needed in this case.
            /// </summary>
            /// <param name="parameterId">InputSourceControlParameterId</param>
            internal DictionarySelector(InputSourceControlParameterId parameterId)
                : this(parameterId, String.Empty) { }

            /// <summary>
            /// Constructor is used for parameters with 3 levels of dictionary parameter. Prefix is needed to differentiate between the other levels in a 3+ dictionary. e.g PressHold.HighSensitivity vs PressMomentary.HighSensitivity take PressHold or PressMomentary as specified in test file.
            /// </summary>
            /// <param name="parameterId">InputSourceControlParameterId</param>
            /// <param name="prefix">string prefix</param>
            internal DictionarySelector(InputSourceControlParameterId parameterId, string prefix)
            {
                this.parameterId = parameterId;
                this.prefix = prefix;
            }

            internal InputSourceControlParameterId ParameterId
            {
                get { return this.parameterId; }
            }

            internal string Prefix
            {
                get { return this.prefix; }
            }
        }

        /// <summary> This is to identify the 2nd level in my dictionary selection choices </summary>
        static readonly Dictionary<Families, int> familyDictionaryIndices =
            new Dictionary<Families, int>
            {
                {Families.Adc, 0},
                {Families.PriroraDante, 1}
            };

        /// <summary>
        ///     Translates the Family of the Instance in the dictionary to
        ///     one of the dictionaries.
        ///     <param name="args">The Family.</param>
        ///     <returns>The index in the dictionaries to find the correct value for this parameter based on its Instance.</returns>
        /// </summary>
        static int GetDictionaryIndex(EnumValueEventArgs<Families> args)
        {
            // An unknown family falls back to index 0, so it reads the first selector rather than
            // throwing.
            return DictionaryHelperFunctions.TryGetValueOrDefault(familyDictionaryIndices, args.EnumValue, 0);
        }


        /// <summary>
        /// The order inside each array matters. Element 0 must be the Overall source and element 1
        /// the Networked source, to match familyDictionaryIndices.
        /// </summary>
        static readonly
            Dictionary<InputSourceControlParameterId, DictionarySelector[]> selectorsByParameter = 
                new Dictionary<InputSourceControlParameterId, DictionarySelector[]>
            {
                {
                    InputSourceControlParameterId.ActiveGain, // Key
                    new [] { new DictionarySelector(InputSourceControlParameterId.Gain), new DictionarySelector(InputSourceControlParameterId.ActiveNetIoGain) }
                },//Dictionary[0]; 1st arg is the Gain selector, 2nd is the NetworkIO selector in the dictionary.
                {
                    InputSourceControlParameterId.ActivePad,
                    new [] { new DictionarySelector(InputSourceControlParameterId.Pad), new DictionarySelector(InputSourceControlParameterId.NetIoPad) }
                },//Dictionary[1]
                {
                    InputSourceControlParameterId.ActiveHighGainSensitivity, 
                    new [] { new DictionarySelector(InputSourceControlParameterId.HighSensitivity), new DictionarySelector(InputSourceControlParameterId.NetIoAnalogueMicInputMode)}
                },
                
                {
                    InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking, 
                    new [] { new DictionarySelector(InputSourceControlParameterId.HpfIn), new DictionarySelector(InputSourceControlParameterId.LimiterIn)}
                },
                {
                    InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity,
                    new [] { new DictionarySelector(InputSourceControlParameterId.HighSensitivity, "PressHold."), new DictionarySelector(InputSourceControlParameterId.NetIoAnalogueMicInputMode)}
                }, 
            };
    }

    /// <summary> Forces redundancy on the primary Madi ports according to the sample rate. </summary>
    public class SampleRateRedundancyController
    {
        private readonly BulkIOFamilyController controller;
        private bool forcingRedundancyOn;
        private SampleRate sampleRate;

        /// <summary> Constructor. </summary>
        /// <param name="controller">The Madi Functionality Controller.</param>
        public SampleRateRedundancyController(BulkIOFamilyController controller)
        {
            // Both asserts run before any state is set. A sample rate must already be known,
            // because Value is read without a fallback.
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            this.controller = controller;

            this.sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;

            // This goes through the property setter, so all primary port functions get the initial
            // state before the event handlers are attached.
            this.ForcingRedundancyOn = IsAtBaseSampleRate();

            this.controller.SampleRateChanged += this.OnSampleRateChanged;
            this.controller.ClearedSnapshotData += this.OnClearedSnapshotData;
        }

        /// <summary>
        /// Only 48K counts as base. Every other rate, including higher ones, turns forcing off.
        /// </summary>
        private bool IsAtBaseSampleRate()
        {
            return this.sampleRate == SampleRate.Rate48000;
        }

        /// <summary> Gets the Madi Functionality Controller. </summary>
        public BulkIOFamilyController Controller
        {
            get { return this.controller; }
        }

        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            get
            {
                // This is evaluated on each call, so ports added to the controller later are still
                // covered the next time forcing is applied.
                return this.controller.MadiPortRangeControllers.SelectMany(range => range.PrimaryMadiPortControllers.Select(port => port.RedundancyEnabledStateFunction));
            }
        }

        /// <summary>
        ///  Sets or gets the flag indicating that redundancy calls should force the Redundancy enabled port to disabled.
        /// </summary>
        public bool ForcingRedundancyOn
        {
            get
            {
                return this.forcingRedundancyOn;
            }

            // Every assignment pushes the value to all primary ports, even when it is unchanged.
            // This is what reapplies the state after a snapshot clear.
            protected set
            {
                this.forcingRedundancyOn = value;
                this.ApplyForcingRedundancy();
            }
        }

        /// <summary> Perform the port suppression required to enable (or disable) the high sample rate port functions. </summary>
        public virtual void UpdateForcingRedundancy()
        {
            this.ForcingRedundancyOn = this.IsAtBaseSampleRate();
        }

        /// <summary> Sets the state of the redundancy enabled port as required. </summary>
        protected void ApplyForcingRedundancy()
        {
            foreach (var f in this.RedundancyEnabledStateFunctions)
            {
                f.ForcingRedundancyOn = this.ForcingRedundancyOn;
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The stored rate must be updated before recomputing, because IsAtBaseSampleRate reads
            // the field, not the event args.
            this.sampleRate = e.SampleRate;
            this.UpdateForcingRedundancy();
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClearedSnapshotData(object sender, EventArgs e)
        {
            this.ForcingRedundancyOn = this.IsAtBaseSampleRate();
        }
    }
}
