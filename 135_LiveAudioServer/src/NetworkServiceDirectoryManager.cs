/*
 * Builds the parameter controllers for input source control parameters, one for each parameter id
 * whose enum entry carries a non-null ParameterMappingKeyAttribute. For each id, a function id is
 * fetched from the supplied provider using a name made from an optional prefix and
 * ClientDirectoryManager.ConnectToolbox. A switch on the id then picks the controller type, which
 * gets that function id and, for most types, the shared AutoSection; the mapping key is set on it
 * last. Disposing clears the provider, so controllers must be built before disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    sealed class NetworkServiceDirectoryManager : DisposableObject
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null; any function id request after that throws
        /// NullReferenceException.
        /// </summary>
        private Func<String, FunctionId> functionIdProvider;

        private readonly AutoSection autoSection;

        public NetworkServiceDirectoryManager(Func<String, FunctionId> functionIdProvider, AutoSection autoSection)
        {
            this.functionIdProvider = functionIdProvider;
            this.autoSection = autoSection;
        }

        /// <summary>
        /// Built once per type from the enum's entries. Entries without the attribute are skipped,
        /// and each remaining key is computed by its attribute from the entry.
        /// </summary>
        private static readonly Dictionary<IO.InputSourceControlParameterId, ParameterMappingKey> MappingKeys = AttributeHelpers.GetFromEnumEntries<IO.InputSourceControlParameterId, ParameterMappingKeyAttribute>().Where(entry => entry.Value != null).ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));
        
        /// <summary>
        /// Three forms of a name, shortest first, handed to the mic and line gain compensation
        /// point and trim controllers.
        /// </summary>
        private static readonly String[] MicGainCompensationPointNames = {"MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point"};
        private static readonly String[] MicGainCompensatingTrimNames = {"MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim"};
        private static readonly String[] LineGainCompensationPointNames = {"LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point"};
        private static readonly String[] LineGainCompensatingTrimNames = {"LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim"};

        private static IEnumerable<KeyValuePair<IO.InputSourceControlParameterId, ParameterMappingKey>> ParameterMappingKeys
        {
            get
            {
                // Asserts the static table was built before exposing it as a sequence of id and
                // key pairs.
                Dictionary<IO.InputSourceControlParameterId, ParameterMappingKey> mappingKeys = MappingKeys;
                PriroraAssert.Assert(mappingKeys != null);
                return mappingKeys;
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, with one controller per mapped id. A mapped id
        /// with no case in CreateParameterController makes the whole call throw ArgumentException.
        /// </summary>
        public Dictionary<IO.InputSourceControlParameterId, ParameterController> SearchMenuAndReplaceDomain()
        {
            return ParameterMappingKeys.ToDictionary(entry => entry.Key, CreateMappedParameterController);
        }

        /// <summary>
        /// A null or empty prefix adds nothing, so the name is just the ConnectToolbox result; with
        /// "PressHold." the name is that prefix followed by the same text. The provider must return
        /// a non-null id, which is asserted.
        /// </summary>
        public FunctionId BatchBuildActionAndReplaceDomain(IO.InputSourceControlParameterId parameterId, String prefix)
        {
            FunctionId functionId = functionIdProvider((String.IsNullOrEmpty(prefix) ? String.Empty : prefix) + ClientDirectoryManager.ConnectToolbox(parameterId));
            PriroraAssert.Assert(functionId != null);
            return functionId;
        }

        /// <summary>
        /// Shorthand for the unprefixed function id that every controller is built with.
        /// </summary>
        public FunctionId BatchBuildActionAndReplaceDomain(IO.InputSourceControlParameterId parameterId)
        {
            return BatchBuildActionAndReplaceDomain(parameterId, String.Empty);
        }

        /// <summary>
        /// A function id is requested before the controller type is chosen, so the provider is
        /// called even for ids that end in the default case.
        /// </summary>
        private ParameterController CreateParameterController(IO.InputSourceControlParameterId parameterId)
        {
            FunctionId functionId = BatchBuildActionAndReplaceDomain(parameterId);
            switch (parameterId)
            {
                case IO.InputSourceControlParameterId.Attention:
                    return new PRIRORA.ConsoleIO.Control.AttentionParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.PhantomPower:
                    return new PRIRORA.ConsoleIO.Control.PhantomPowerParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.Mute:
                    return new PRIRORA.ConsoleIO.Control.MuteParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(functionId);
                case IO.InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(functionId);
                // High sensitivity needs a second function id, fetched with the "PressHold."
                // prefix, and that id's name is passed to the controller.
                case IO.InputSourceControlParameterId.HighSensitivity:
                    return new PRIRORA.ConsoleIO.Control.HighGainSensitivityParameterController(functionId, autoSection, BatchBuildActionAndReplaceDomain(parameterId, "PressHold.").Name);
                case IO.InputSourceControlParameterId.Pad:
                    return new PRIRORA.ConsoleIO.Control.LiveMicAmpPadParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.HpfIn:
                    return new PRIRORA.ConsoleIO.Control.HpfInParameterController(functionId, autoSection);
                // Gain values use the grouped float controller, and the compensation point
                // variants add their name set.
                case IO.InputSourceControlParameterId.NetIoMicGain:
                    return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, MicGainCompensationPointNames);
                // Compensating trims pass 0 where other controllers take the AutoSection.
                case IO.InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(functionId, 0, MicGainCompensatingTrimNames);
                case IO.InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new PRIRORA.ConsoleIO.Control.ResetGainCompensationParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionId, autoSection, LineGainCompensationPointNames);
                case IO.InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(functionId, 0, LineGainCompensatingTrimNames);
                case IO.InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new PRIRORA.ConsoleIO.Control.ResetGainCompensationParameterController(functionId, autoSection);
                // Both clip flags use the same latched controller type and differ only by function
                // id.
                case IO.InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new PRIRORA.ConsoleIO.Control.LatchedSignalClipFlagParameterController(functionId);
                case IO.InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new PRIRORA.ConsoleIO.Control.LatchedSignalClipFlagParameterController(functionId);
                case IO.InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return new PRIRORA.TempestDante.IODevice.GenericControl.DanteMicModeParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.NetIoAutoPadEngage:
                    return new PRIRORA.ConsoleIO.Control.AutoPadParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.NetIoPad:
                    return new PRIRORA.ConsoleIO.Control.PadParameterController(functionId, autoSection);
                // Pad amount also passes 0 in place of the AutoSection.
                case IO.InputSourceControlParameterId.NetIoPadAmount:
                    return new PRIRORA.ConsoleIO.Control.PadAmountParameterController(functionId, 0);
                case IO.InputSourceControlParameterId.LimiterIn:
                    return new PRIRORA.ConsoleIO.Control.LimiterParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.LimiterActive:
                    return new PRIRORA.ConsoleIO.Control.LimiterActiveParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.GainAudition:
                    return new PRIRORA.ConsoleIO.Control.AuditionParameterController(functionId, autoSection);
                case IO.InputSourceControlParameterId.OwnerName:
                    return new PRIRORA.TempestDante.IODevice.GenericControl.GroupedOwnerNameParameterController(functionId);
                case IO.InputSourceControlParameterId.LocalOwnership:
                    return new PRIRORA.TempestDante.IODevice.GenericControl.GroupedLocalOwnershipStateParameterController(functionId, autoSection);
                // Any id without a case here throws, with the argument's name as the message.
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        /// <summary>
        /// Only the provider is released, and base.Dispose sits in finally so it always runs.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    functionIdProvider = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The mapping key is set after construction, from the static table's value for that id.
        /// </summary>
        private ParameterController CreateMappedParameterController(KeyValuePair<IO.InputSourceControlParameterId, ParameterMappingKey> entry)
        {
            ParameterController controller = CreateParameterController(entry.Key);
            controller.MappingKey = entry.Value;
            return controller;
        }
    }
}
