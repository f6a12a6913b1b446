/*
 * Builds one ParameterController for each InputSourceControlParameterId entry that has a
 * ParameterMappingKeyAttribute. Each controller gets a FunctionId from the caller's name-to-id
 * delegate and, for most entries, the AutoSection passed in. CreateParameterControllers walks the
 * static mapping table, CreateFunctionController picks the controller class with a switch, and
 * CreateParameterController then sets the entry's mapping key on the result. Function names are
 * the enum entry names, optionally prefixed, and ids must be created before Dispose because
 * disposing clears the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    sealed class ParameterIdToFunctionIidFactory : DisposableObject
    {
        /// <summary>
        /// Not readonly because Dispose clears it.
        /// </summary>
        private Func<string, FunctionId> functionIidFactory;
        private readonly AutoSection autoSection;
        /// <summary>
        /// Stores the delegate and AutoSection used for every controller this instance creates;
        /// neither is checked for null here.
        /// </summary>
        public ParameterIdToFunctionIidFactory(Func<string, FunctionId> functionIidFactory, AutoSection autoSection)
        {
            this.functionIidFactory = functionIidFactory;
            this.autoSection = autoSection;
        }

        /// <summary>
        /// Built once from the enum's attributes; entries whose attribute value is null are
        /// dropped, and the attribute produces each key, taking its own enum entry as the argument.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> MappingKeys = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>().Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value.GetParameterMappingKey(p.Key));
        /// <summary>
        /// Each of these arrays holds the three names passed to the matching grouped gain
        /// controller for a compensation point or compensating trim.
        /// </summary>
        private static readonly string[] MicGainCompensationPointNames = { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
        private static readonly string[] MicGainCompensatingTrimNames = { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
        private static readonly string[] LineGainCompensationPointNames = { "LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point" };
        private static readonly string[] LineGainCompensatingTrimNames = { "LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim" };

        private static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeyEntries
        {
            get
            {
                // Asserts that the static table exists, then exposes it only as a sequence of
                // entries.
                Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeys = ParameterIdToFunctionIidFactory.MappingKeys;
                PriroraAssert.Assert(mappingKeys != null);
                return mappingKeys;
            }
        }

        public Dictionary<InputSourceControlParameterId, ParameterController> CreateParameterControllers()
        {
            // The result's keys match the mapping table exactly. An entry that has a mapping key
            // but no case in CreateFunctionController makes the whole call throw
            // ArgumentException, so adding the attribute to an enum entry needs a matching case.
            return MappingKeyEntries.ToDictionary(p => p.Key, CreateParameterController);
        }

        public FunctionId CreateFunctionId(InputSourceControlParameterId parameterId, string functionNameSuffix)
        {
            // The suffix argument is prepended to the base name: "PressHold." with HighSensitivity
            // gives "PressHold.HighSensitivity", and null or empty gives the bare entry name. The
            // delegate must return a non-null id, which the assert checks.
            FunctionId functionId = this.functionIidFactory((string.IsNullOrEmpty(functionNameSuffix) ? string.Empty : functionNameSuffix) + parameterId.GetBaseFunctionName());
            PriroraAssert.Assert(functionId != null);
            return functionId;
        }

        public FunctionId CreateFunctionId(InputSourceControlParameterId parameterId)
        {
            return CreateFunctionId(parameterId, string.Empty);
        }

        private ParameterController CreateFunctionController(InputSourceControlParameterId parameterId)
        {
            FunctionId functionIid = CreateFunctionId(parameterId);
            // Most controllers take this instance's AutoSection. The compensating trims and
            // NetIoPadAmount take AutoSection.None, and the gain offset, achieved gain, clip flag,
            // owner name and wireless status controllers take none. Mic and line variants share
            // controller classes and differ only in the id and name list passed.
            switch (parameterId)
            {
                case InputSourceControlParameterId.Attention:
                    return new AttentionParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.PhantomPower:
                    return new PhantomPowerParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.Mute:
                    return new MuteParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(functionIid, autoSection);
                case InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(functionIid);
                case InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(functionIid);
                case InputSourceControlParameterId.HighSensitivity:
                    // HighSensitivity also receives the name of a second function id: the same
                    // entry with the "PressHold." prefix.
                    return new HighGainSensitivityParameterController(functionIid, autoSection, CreateFunctionId(InputSourceControlParameterId.HighSensitivity, "PressHold.").Name);
                case InputSourceControlParameterId.Pad:
                    return new LiveMicAmpPadParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.HpfIn:
                    return new HpfInParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoMicGain:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, this.autoSection, MicGainCompensationPointNames);
                case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, AutoSection.None, MicGainCompensatingTrimNames);
                case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, this.autoSection, LineGainCompensationPointNames);
                case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(functionIid, AutoSection.None, LineGainCompensatingTrimNames);
                case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(functionIid);
                case InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(functionIid);
                case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoAutoPadEngage:
                    return new AutoPadParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoPad:
                    return new PadParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.NetIoPadAmount:
                    return new PadAmountParameterController(functionIid, AutoSection.None);
                case InputSourceControlParameterId.LimiterIn:
                    return new LimiterParameterController(functionIid, this.autoSection);
                case InputSourceControlParameterId.LimiterActive:
                    return new LimiterActiveParameterController(functionIid, this.autoSection);

                case InputSourceControlParameterId.GainAudition:
                    return new AuditionParameterController(functionIid, this.autoSection);

                case InputSourceControlParameterId.OwnerName:
                    return new GroupedOwnerNameParameterController(functionIid);
                case InputSourceControlParameterId.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController(functionIid, this.autoSection);

                case InputSourceControlParameterId.WirelessStageboxRFPowerBars:
                    return new WirelessRfStatusParameterController(functionIid);
                case InputSourceControlParameterId.WirelessStageboxBatteryBars:
                    return new WirelessBatteryStatusParameterController(functionIid);

                // Any entry without a case here throws, and the message is the literal text
                // "parameterId".
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed disposal clears the delegate; the finally block makes sure the base
            // class still disposes if that step throws.
            try
            {
                if (disposing)
                    functionIidFactory = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private ParameterController CreateParameterController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> keyValuePair)
        {
            // The mapping key is set after construction, so controller constructors cannot see it.
            ParameterController parameterController = CreateFunctionController(keyValuePair.Key);
            parameterController.MappingKey = keyValuePair.Value;
            return parameterController;
        }
    }
}
