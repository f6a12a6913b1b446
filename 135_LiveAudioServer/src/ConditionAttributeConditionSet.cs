/*
 * Builds one parameter controller for each input source control parameter marked with a
 * ParameterMappingKeyAttribute, and tags each controller with that attribute's mapping key. The
 * static parameterMappingKeys table is read from the enum's attributes once.
 * TogglePageAndPublishAssistant walks this table, and CreateMappedParameterController creates each
 * controller through the switch in CreateParameterController, then attaches the key. Each
 * controller gets a function ID by passing the parameter's enum name to the lookup delegate given
 * at construction, and most also get the auto section. Disposal drops the lookup, after which no
 * controllers can be built.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.ConsoleIO.Control;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SolraLor.Parameters.Annotations;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.IODevice.GenericControl;
    using PRIRORA.UtilsLib;
    using LiveAudioServer.IO;

    /// <summary>
    /// Builds (aka 'factory') parameter control objects to suit the live audio server input source control parameter IDs.
    /// </summary>
    internal sealed class ConditionAttributeConditionSet : DisposableObject
    {
        /// <summary>
        /// Maps a control parameter name, the enum member name produced by DeleteStore, to its
        /// function ID. Set to null on dispose.
        /// </summary>
        private Func<String, FunctionId> functionIdLookup;

        /// <summary>
        /// Passed to most controllers. The compensating trims and pad amount receive
        /// AutoSection.Off instead.
        /// </summary>
        private readonly AutoSection autoSection;

        public ConditionAttributeConditionSet(
            Func<String, FunctionId> functionIdLookup, 
            AutoSection autoSection)
        {
            this.functionIdLookup
                = functionIdLookup;
            this.autoSection
                = autoSection;
        }

        /// <summary>
        /// Enum members without a ParameterMappingKeyAttribute come back with a null value and are
        /// filtered out, so only attributed IDs produce controllers. Each key is computed by the
        /// attribute from the member it annotates. As a static readonly initializer, this runs once
        /// per process.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> parameterMappingKeys
            =
            AttributeHelpers
                .GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>()
                .Where((keyValuePair) => keyValuePair.Value != null)
                .ToDictionary(
                    (keyValuePair) => keyValuePair.Key, 
                    (keyValuePair) => keyValuePair.Value.GetParameterMappingKey(keyValuePair.Key));

        /// <summary>
        /// These four arrays give the grouped gain controllers for compensation points and trims an
        /// abbreviation, a short name and a long name. The main mic and line gain controllers pass
        /// null instead.
        /// </summary>
        private static readonly String[] micGainCompensationPointNames =
            new String[]
            {
                "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point"
            };

        private static readonly String[] micGainCompensatingTrimNames =
            new String[]
            {
                "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim"
            };

        private static readonly String[] lineGainCompensationPointNames =
            new String[]
            {
                "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point"
            };

        private static readonly String[] lineGainCompensatingTrimNames =
            new String[]
            {
                "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim"
            };

        /// <summary>
        /// Gets the meta data associated with the mandated input source mapped parameters.
        /// </summary>
        private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappedParameters
        {
            get 
            {
                // Returns the shared static dictionary itself; callers only enumerate it.
                Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappedParameters = parameterMappingKeys;
                PriroraAssert.Assert(mappedParameters != null);
                return mappedParameters;
            }
        }

        /// <summary>
        /// Gets a dictionary of input source control objects.
        /// </summary>
        /// <returns>Mapping from live audio server input source control parameter ID to controller.</returns>
        public Dictionary<InputSourceControlParameterId, ParameterController> TogglePageAndPublishAssistant()
        {
            // Creates new controllers on every call, one per mapped ID, keyed by that ID. If an ID
            // is in the attribute table but has no case in CreateParameterController's switch, the
            // whole call throws ArgumentException.
            return MappedParameters.ToDictionary(
                keyValuePair => keyValuePair.Key, 
                CreateMappedParameterController);
        }

        /// <summary>
        /// Gets the function ID corresponding to the supplied input source control parameter ID.
        /// </summary>
        /// <param name="parameterId">Input source control parameter ID.</param>
        /// <returns>Parameter function ID.</returns>
        public FunctionId OrderWindowAndPublishAssistant(InputSourceControlParameterId parameterId)
        {
            // The lookup key is the enum member name, because DeleteStore calls ToString; for
            // example, Gain is looked up as "Gain". After Dispose the delegate is null, so this
            // call throws NullReferenceException.
            FunctionId functionId = this.functionIdLookup(parameterId.DeleteStore());
            PriroraAssert.Assert(functionId != null);
            return functionId;
        }

        /// <summary>
        /// Creates (aka 'factory') a parameter controller from an input source control parameter ID.
        /// </summary>
        /// <param name="parameterId">Input source control parameter ID.</param>
        /// <returns>Freshly instantiated parameter controller.</returns>
        private ParameterController CreateParameterController(
            InputSourceControlParameterId parameterId)
        {
            // The function ID is resolved before the switch, so an unhandled ID still goes through
            // the lookup before ArgumentException is thrown.
            FunctionId inputSourceAttentionKeyParameterId 
                = this.OrderWindowAndPublishAssistant(parameterId);

            switch (parameterId)
            {
                // Most cases pass the instance's autoSection; the exceptions are noted where they
                // occur.
                case InputSourceControlParameterId.Attention:
                    return new AttentionParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.PhantomPower:
                    return new PhantomPowerParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.Mute:
                    return new MuteParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                // The gain offset and achieved gain controllers take only the function ID, with no
                // auto section.
                case InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(
                        inputSourceAttentionKeyParameterId);
                case InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(
                        inputSourceAttentionKeyParameterId);
                case InputSourceControlParameterId.HighSensitivity:
                    return new HighGainSensitivityParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.Pad:
                    return new LiveMicAmpPadParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.HpfIn:
                    return new HpfInParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                // Main mic gain uses the grouped float controller with null names. Its
                // compensation point and trim reuse the same type with their name arrays.
                case InputSourceControlParameterId.NetIoMicGain:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection,
                            null);
                case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection,
                            micGainCompensationPointNames);
                // The compensating trim always gets AutoSection.Off, whatever section was given at
                // construction. The line trim does the same.
                case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            AutoSection.Off,
                        micGainCompensatingTrimNames);
                // The mic and line reset parameters share one controller type; only the function
                // ID tells them apart.
                case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.NetIoLineGain:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection,
                            null);
                case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection,
                            lineGainCompensationPointNames);
                case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return
                        new GroupedFloatAnalogueGainParameterController(
                            inputSourceAttentionKeyParameterId,
                            AutoSection.Off,
                            lineGainCompensatingTrimNames);
                case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                // The uncompensated and compensated clip flags both use the latched clip flag
                // controller with just the function ID.
                case InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(
                        inputSourceAttentionKeyParameterId);
                case InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(
                        inputSourceAttentionKeyParameterId);
                case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return
                        new DanteMicModeParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection);
                case InputSourceControlParameterId.NetIoAutoPadEngage:
                    return
                        new AutoPadParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection);
                case InputSourceControlParameterId.NetIoPad:
                    return
                        new PadParameterController(
                            inputSourceAttentionKeyParameterId,
                            autoSection);
                // Pad amount always gets AutoSection.Off, unlike the pad and auto pad switches
                // above it.
                case InputSourceControlParameterId.NetIoPadAmount:
                    return new PadAmountParameterController(
                        inputSourceAttentionKeyParameterId,
                        AutoSection.Off);
                case InputSourceControlParameterId.LimiterIn:
                    return new LimiterParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.LimiterActive:
                    return new LimiterActiveParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                case InputSourceControlParameterId.GainAudition:
                    return new AuditionParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                // Owner name takes no auto section, whereas local ownership does.
                case InputSourceControlParameterId.OwnerName:
                    return
                        new GroupedOwnerNameParameterController(
                            inputSourceAttentionKeyParameterId);
                case InputSourceControlParameterId.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController(
                        inputSourceAttentionKeyParameterId,
                        autoSection);
                // Any ID without a case here ends in ArgumentException, even one that has a
                // mapping attribute.
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        /// <summary>
        /// Clears potentially heavyweight aggregate references.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the lookup is cleared when disposing; autoSection is readonly and is kept. The
            // finally block makes base disposal run in every case.
            try
            {
                if (disposing)
                {
                    this.functionIdLookup = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private ParameterController CreateMappedParameterController(
            KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> keyValuePair)
        {
            // The mapping key from the attribute table is set after construction, so every
            // controller returned by TogglePageAndPublishAssistant carries its key.
            ParameterController parameterController = CreateParameterController(keyValuePair.Key);

            parameterController.MappingKey = keyValuePair.Value;

            return parameterController;
        }
    }
}
