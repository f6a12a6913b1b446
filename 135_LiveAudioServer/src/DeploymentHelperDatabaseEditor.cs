/*
 * Builds one ParameterController for each InputSourceControlParameterId that carries a
 * ParameterMappingKey attribute. Each controller is bound to a FunctionId that the caller-supplied
 * factory produces from the parameter's enum name, and most are also bound to the shared
 * AutoSection. RegisterPackageAndExtractControl drives the build: it walks the static mapping
 * table, CreateController picks the concrete controller type, and CreateMappedController attaches
 * the mapping key. Disposing clears the factory reference, so building after disposal fails with a
 * NullReferenceException when the factory is invoked.
 */
using LiveAudioServer.IO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Control;
using PRIRORA.NetworkTypes.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    sealed class DeploymentHelperDatabaseEditor : DisposableObject
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        Func<string, FunctionId> functionIdFactory;
        readonly AutoSection autoSection;
        public DeploymentHelperDatabaseEditor(Func<string, FunctionId> functionIdFactory, AutoSection autoSection)
        {
            this.functionIdFactory = functionIdFactory;
            this.autoSection = autoSection;
        }

        /// <summary>
        /// Entries whose attribute is null are filtered out first, so only ids carrying a
        /// ParameterMappingKeyAttribute get a controller; each key is computed from both the
        /// attribute and the id.
        /// </summary>
        static readonly Dictionary<InputSourceControlParameterId, ParameterMappingKey> mappingKeysById = AttributeHelpers.GetFromEnumEntries<InputSourceControlParameterId, ParameterMappingKeyAttribute>().Where(entry => entry.Value != null).ToDictionary(entry => entry.Key, entry => entry.Value.GetParameterMappingKey(entry.Key));
        /// <summary>
        /// Each gain-compensation name array gives a short, a medium and a full name; they are
        /// passed only to the grouped gain controllers for compensation point and compensating
        /// trim.
        /// </summary>
        static readonly string[] micGainCompensationPointNames = { "MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point" };
        static readonly string[] micGainCompensatingTrimNames = { "MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim" };
        static readonly string[] lineGainCompensationPointNames =
        {
            "LGCP",
            "Line Gain Comp Pt",
            "Line Gain Compensation Point"
        };

        static readonly string[] lineGainCompensatingTrimNames =
        {
            "LGCT",
            "Line Gain Comp Trim",
            "Line Gain Compensating Trim"
        };

        /// <summary>
        /// Returns the static table itself after asserting it is not null.
        /// </summary>
        static IEnumerable<KeyValuePair<InputSourceControlParameterId, ParameterMappingKey>> MappingKeys
        {
            get
            {
                var n = mappingKeysById;
                PriroraAssert.Assert(n != null);
                return n;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call, with one controller per mapped id. Any mapped id
        /// without a case in CreateController throws ArgumentException here and aborts the whole
        /// build.
        /// </summary>
        public Dictionary<InputSourceControlParameterId, ParameterController> RegisterPackageAndExtractControl()
        {
            return MappingKeys.ToDictionary(entry => entry.Key, CreateMappedController);
        }

        /// <summary>
        /// The factory key is the enum member name; for example, Gain is looked up as "Gain". A
        /// null result trips the assertion.
        /// </summary>
        public FunctionId ExitServerAndExtractControl(InputSourceControlParameterId parameterId)
        {
            var n = functionIdFactory(parameterId.EnableQueue());
            PriroraAssert.Assert(n != null);
            return n;
        }

        /// <summary>
        /// Maps each id to its concrete controller type; any id not listed falls to the default
        /// case and throws.
        /// </summary>
        private ParameterController CreateController(InputSourceControlParameterId parameterId)
        {
            var n = ExitServerAndExtractControl(parameterId);
            switch (parameterId)
            {
                case InputSourceControlParameterId.Attention:
                    return new AttentionParameterController(n, autoSection);
                case InputSourceControlParameterId.PhantomPower:
                    return new PhantomPowerParameterController(n, autoSection);
                case InputSourceControlParameterId.Mute:
                    return new MuteParameterController(n, autoSection);
                case InputSourceControlParameterId.Gain:
                    return new AnalogueGainParameterController(n, autoSection);
                case InputSourceControlParameterId.GainOffset:
                    return new GainOffsetParameterController(n);
                case InputSourceControlParameterId.AchievedGain:
                    return new AchievedGainParameterController(n);
                case InputSourceControlParameterId.HighSensitivity:
                    return new HighGainSensitivityParameterController(n, autoSection);
                case InputSourceControlParameterId.Pad:
                    return new LiveMicAmpPadParameterController(n, autoSection);
                case InputSourceControlParameterId.HpfIn:
                    return new HpfInParameterController(n, autoSection);
                case InputSourceControlParameterId.NetIoMicGain:
                    // Plain mic gain gets no alternative names, unlike its compensation point and
                    // trim.
                    return new GroupedFloatAnalogueGainParameterController(n, autoSection, null);
                case InputSourceControlParameterId.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(n, autoSection, micGainCompensationPointNames);
                case InputSourceControlParameterId.NetIoMicGainCompensatingTrim:
                    // The compensating trim gets default(AutoSection) instead of the instance
                    // field, as do the line trim and pad amount.
                    return new GroupedFloatAnalogueGainParameterController(n, default(AutoSection), micGainCompensatingTrimNames);
                case InputSourceControlParameterId.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(n, autoSection);
                case InputSourceControlParameterId.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(n, autoSection, null);
                case InputSourceControlParameterId.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(n, autoSection, lineGainCompensationPointNames);
                case InputSourceControlParameterId.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(n, default(AutoSection), lineGainCompensatingTrimNames);
                case InputSourceControlParameterId.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(n, autoSection);
                // Both clip flags use the same controller type and differ only by their
                // FunctionId.
                case InputSourceControlParameterId.UncompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(n);
                case InputSourceControlParameterId.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(n);
                case InputSourceControlParameterId.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController(n, autoSection);
                case InputSourceControlParameterId.NetIoAutoPadEngage:
                    return new AutoPadParameterController(n, autoSection);
                case InputSourceControlParameterId.NetIoPad:
                    return new PadParameterController(n, autoSection);
                case InputSourceControlParameterId.NetIoPadAmount:
                    return new PadAmountParameterController(n, default(AutoSection));
                case InputSourceControlParameterId.LimiterIn:
                    return new LimiterParameterController(n, autoSection);
                case InputSourceControlParameterId.LimiterActive:
                    return new LimiterActiveParameterController(n, autoSection);
                case InputSourceControlParameterId.GainAudition:
                    return new AuditionParameterController(n, autoSection);
                case InputSourceControlParameterId.OwnerName:
                    return new GroupedOwnerNameParameterController(n);
                case InputSourceControlParameterId.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController(n, autoSection);
                default:
                    throw new ArgumentException(nameof(parameterId));
            }
        }

        /// <summary>
        /// The try/finally makes base.Dispose run even if clearing the field throws; the field is
        /// cleared only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    functionIdFactory = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Used as the value selector in RegisterPackageAndExtractControl; it sets the mapping key
        /// after construction, so every returned controller carries its entry's key.
        /// </summary>
        ParameterController CreateMappedController(KeyValuePair<InputSourceControlParameterId, ParameterMappingKey> entry)
        {
            var n = CreateController(entry.Key);
            n.MappingKey = entry.Value;
            return n;
        }
    }
}
