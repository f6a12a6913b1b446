/*
 * Builds the parameter controllers for a fixed set of ConnectionProviderBuilderType parameters. A
 * static map is built once from the ParameterMappingKeyAttribute annotations on the enum's
 * entries. It keeps only the entries that carry the attribute and pairs each with its
 * ParameterMappingKey. The public InsertPathAndClearCommand walks that map, creates a controller
 * for each entry through the private switch-based overload, and sets the mapping key on it.
 * Function ids come from the delegate given to the constructor, and most controllers also receive
 * the AutoSection given there.
 */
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
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    internal sealed class DeviceQueueBuilderType : EphemeralObject
    {
        /// <summary>
        /// Turns a parameter's string form into a FunctionId. Dispose clears it, so ids can only be
        /// resolved before disposing.
        /// </summary>
        private Func<string, FunctionId> keywordsCollectionAndrootName;

        /// <summary>
        /// Passed to most controllers. GainOffset, AchievedGain, the two clip flags and OwnerName
        /// get none, and the two compensating trims get default(AutoSection) instead.
        /// </summary>
        private readonly AutoSection nameMapAndrootName;
        public DeviceQueueBuilderType(Func<string, FunctionId> parentName, AutoSection lastSyncObject)
        {
            keywordsCollectionAndrootName = parentName;
            nameMapAndrootName = lastSyncObject;
        }

        /// <summary>
        /// Builds uriListAndrootName once. Entries whose attribute is null are dropped, and each
        /// remaining entry maps the enum value to the key its attribute produces for that value, so
        /// enum values without the attribute never get a controller.
        /// </summary>
        static DeviceQueueBuilderType()
        {
            Dictionary<ConnectionProviderBuilderType, ParameterMappingKeyAttribute> f =
                AttributeHelpers.GetFromEnumEntries<ConnectionProviderBuilderType, ParameterMappingKeyAttribute>();

            IEnumerable<KeyValuePair<ConnectionProviderBuilderType, ParameterMappingKeyAttribute>> g =
                f.Where(CleanEmulatorAndClearCommand);

            Func<KeyValuePair<ConnectionProviderBuilderType, ParameterMappingKeyAttribute>, ConnectionProviderBuilderType>
            h =
                NavigateToolbarAndClearCommand;

            Func<KeyValuePair<ConnectionProviderBuilderType, ParameterMappingKeyAttribute>, ParameterMappingKey>
            i = ClearMenuItemAndClearCommand;

            // The keys come from a dictionary, so they are already unique and ToDictionary cannot
            // hit a duplicate key.
            uriListAndrootName = g.ToDictionary(
                h
                ,
                i
                );
        }

        private static IEnumerable<KeyValuePair<ConnectionProviderBuilderType, ParameterMappingKey>>
        ClearOutlineAndClearCommand
        {
            get
            {
                return uriListAndrootName;
            }
        }

        private static readonly Dictionary
            <ConnectionProviderBuilderType, ParameterMappingKey>
        uriListAndrootName;

        // This class creates parameter controllers without having their mapping key. As a
        // result, they must always be associated with a parameter via an instance of the
        // ParameterControllerDictionary class.
        public Dictionary<ConnectionProviderBuilderType, ParameterController>
        InsertPathAndClearCommand()
        {
            // Each call builds new controllers, one per mapped enum value. If a mapped value has
            // no case in the switch, the ArgumentException escapes from here and no dictionary is
            // returned.
            return ClearOutlineAndClearCommand.ToDictionary
                (JoinServerAndClearCommand, EditSelectionAndClearCommand);
        }

        /// <summary>
        /// Converts the enum value to its string form through
        /// EmulatorTableBuilderType.RebuildOutline, then resolves that string with the
        /// constructor's delegate.
        /// </summary>
        public FunctionId QuoteOptionsAndClearCommand(ConnectionProviderBuilderType parentName)
        {
            return keywordsCollectionAndrootName(EmulatorTableBuilderType.RebuildOutline(parentName));
        }

        /// <summary>
        /// Chooses the controller class by parameter. The mapping key is set afterwards by
        /// EditSelectionAndClearCommand, not here.
        /// </summary>
        private ParameterController InsertPathAndClearCommand(ConnectionProviderBuilderType parentName)
        {
            FunctionId functionId = QuoteOptionsAndClearCommand(parentName);

            switch (parentName)
            {
                case ConnectionProviderBuilderType.Attention:
                    return new AttentionParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.PhantomPower:
                    return new PhantomPowerParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.Mute:
                    return new MuteParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.Gain:
                    return new AnalogueGainParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.GainOffset:
                    return new GainOffsetParameterController(functionId);
                case ConnectionProviderBuilderType.AchievedGain:
                    return new AchievedGainParameterController(functionId);
                case ConnectionProviderBuilderType.HighSensitivity:
                    return new HighGainSensitivityParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.Pad:
                    return new LiveMicAmpPadParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.HpfIn:
                    return new HpfInParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.NetIoMicGain:
                    // The NetIo mic and line gains get no label array. Their compensation point
                    // and trim entries each get one of the static arrays below.
                    return new GroupedFloatAnalogueGainParameterController(functionId, nameMapAndrootName, null);
                case ConnectionProviderBuilderType.NetIoMicGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionId, nameMapAndrootName,
                        handlerInstanceAndrootName);
                case ConnectionProviderBuilderType.NetIoMicGainCompensatingTrim:
                    // Unlike the compensation points, the trims pass default(AutoSection) rather
                    // than the shared section.
                    return new GroupedFloatAnalogueGainParameterController(functionId, default(AutoSection),
                        previousIdAndrootName);
                case ConnectionProviderBuilderType.ResetNetIoMicGainCompensation:
                    return new ResetGainCompensationParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.NetIoLineGain:
                    return new GroupedFloatAnalogueGainParameterController(functionId, nameMapAndrootName, null);
                case ConnectionProviderBuilderType.NetIoLineGainCompensationPoint:
                    return new GroupedFloatAnalogueGainParameterController(functionId, nameMapAndrootName,
                        dataCountAndrootName);
                case ConnectionProviderBuilderType.NetIoLineGainCompensatingTrim:
                    return new GroupedFloatAnalogueGainParameterController(functionId, default(AutoSection),
                        captionEnabledAndrootName);
                case ConnectionProviderBuilderType.ResetNetIoLineGainCompensation:
                    return new ResetGainCompensationParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.UncompensatedSignalClipFlag:
                    // Both clip flags use the same controller class and differ only by function
                    // id.
                    return new LatchedSignalClipFlagParameterController(functionId);
                case ConnectionProviderBuilderType.CompensatedSignalClipFlag:
                    return new LatchedSignalClipFlagParameterController(functionId);
                case ConnectionProviderBuilderType.NetIoAnalogueMicInputMode:
                    return new DanteMicModeParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.NetIoPad:
                    return new PadParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.LimiterIn:
                    return new LimiterParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.GainAudition:
                    return new AuditionParameterController(functionId, nameMapAndrootName);
                case ConnectionProviderBuilderType.OwnerName:
                    return new GroupedOwnerNameParameterController(functionId);
                case ConnectionProviderBuilderType.LocalOwnership:
                    return new GroupedLocalOwnershipStateParameterController
                        (functionId, nameMapAndrootName);
                default:
                    throw new ArgumentException("parameterId");
            }
        }

        /// <summary>
        /// Only the id delegate is released, because the section field is readonly and stays
        /// referenced. base.Dispose runs in finally, so it is reached even if the clearing step
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try {
                if (disposing) {
                    // Free other state (managed objects).
                    keywordsCollectionAndrootName = null;
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Three-string label arrays, each passed to one
        /// GroupedFloatAnalogueGainParameterController for a mic or line compensation point or
        /// trim.
        /// </summary>
        private static readonly string[] handlerInstanceAndrootName =
            {"MGCP", "Mic Gain Comp Pt", "Mic Gain Compensation Point"};

        private static readonly string[] previousIdAndrootName =
            {"MGCT", "Mic Gain Comp Trim", "Mic Gain Compensating Trim"};

        private static readonly string[] dataCountAndrootName =
            {"LGCP", "Line Gain Comp Pt", "Line Gain Compensation Point"};

        private static readonly string[] captionEnabledAndrootName =
            {"LGCT", "Line Gain Comp Trim", "Line Gain Compensating Trim"};

        private static ConnectionProviderBuilderType JoinServerAndClearCommand
        (KeyValuePair<ConnectionProviderBuilderType, ParameterMappingKey>
            parentName)
        {
            return parentName.Key;
        }

        /// <summary>
        /// Element selector for the public builder: it creates the controller for the key and
        /// copies the map's ParameterMappingKey onto it.
        /// </summary>
        private ParameterController EditSelectionAndClearCommand(KeyValuePair
            <ConnectionProviderBuilderType, ParameterMappingKey> parentName)
        {
            ParameterController parameterController = InsertPathAndClearCommand(parentName.Key);
            parameterController.MappingKey = parentName.Value;
            return parameterController;
        }

        /// <summary>
        /// Filter used by the static constructor. It keeps only enum entries whose
        /// ParameterMappingKeyAttribute is present.
        /// </summary>
        private static bool CleanEmulatorAndClearCommand(KeyValuePair
            <ConnectionProviderBuilderType, ParameterMappingKeyAttribute> parentName)
        {
            return parentName.Value != null;
        }

        private static ConnectionProviderBuilderType NavigateToolbarAndClearCommand
        (KeyValuePair
            <ConnectionProviderBuilderType, ParameterMappingKeyAttribute>
            parentName)
        {
            return parentName.Key;
        }

        /// <summary>
        /// Asks the attribute for the key of its own enum value. This only runs for non-null
        /// attributes because of the filter above.
        /// </summary>
        private static ParameterMappingKey ClearMenuItemAndClearCommand(KeyValuePair
            <ConnectionProviderBuilderType, ParameterMappingKeyAttribute>
            parentName)
        {
            return parentName.Value.GetParameterMappingKey(parentName.Key);
        }
    }
}
