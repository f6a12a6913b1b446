/*
 * Builds the Assigner description of three tablet effects (a ReverbHall-style reverb, LeVerb and
 * SimpleDelay) as named controls on the tablet and named functions on the audio server. Control
 * ids carry the tablet instance prefix, so each tablet instance gets its own control group, while
 * function ids are built from the effect type alone. In each builder the function list is written
 * in the same order as the matching control list, with each function name appearing twice to line
 * up with a value control and its label or display control. For the reverb pair, the control list
 * and the function list each come to 31 entries, and padding keeps that count when a type has no
 * early-reflection type functions. The SimpleDelay builder here produces only its control group.
 */
using PRIRORA.AssignerGroups;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    //-------------------------------------------------------------------------
    // Descibes the control and function group needed by Assigner for the Effects
    //-------------------------------------------------------------------------
    public partial class TabletEffectsGroups : AssignerGroups.GroupBuilder
    {
        //-------------------------------------------------------------------------
        // Build the control group for the ReverbHall effect
        //-------------------------------------------------------------------------
        static AssignerGroups.ControlGroup BuildReverbHallControlGroup(AssignerGroups.ControlGroupSpecifier groupSpec, NetworkTypes.EffectsRackType type, string tabletInstancePrefix)
        {
            // The enum member name goes straight into every control id, so instance prefix "Tab1"
            // with ReverbHall gives "Tab1FxReverbHall" and controls such as
            // "Tab1FxReverbHall.Mix". Renaming an enum member therefore renames all of its
            // controls.
            string prefix = tabletInstancePrefix + "Fx" + type.ToString();

            // The group id comes from the specifier plus the same prefix, so two tablet instances
            // with different prefixes get distinct control groups for one effect type.
            var controlGroup = new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(prefix));

            // Add the controls to the group
            controlGroup.AddControl(prefix + ".Mix")
                .AddControl(prefix + ".MixLabel")
                .AddControl(prefix + ".ErVerbMix")
                .AddControl(prefix + ".ErVerbMixLabel")
                .AddControl(prefix + ".PreDelay")
                .AddControl(prefix + ".PreDelayLabel")
                .AddControl(prefix + ".VerbSize")
                .AddControl(prefix + ".VerbSizeLabel")
                .AddControl(prefix + ".VerbDecay")
                .AddControl(prefix + ".VerbDecayLabel")
                .AddControl(prefix + ".VerbDampingLow")
                .AddControl(prefix + ".VerbDampingLowLabel")
                .AddControl(prefix + ".VerbDampingHigh")
                .AddControl(prefix + ".VerbDampingHighLabel")
                .AddControl(prefix + ".ErTypeRecordingRoom")
                .AddControl(prefix + ".ErTypeStadium")
                .AddControl(prefix + ".ErTypeCathedral")
                .AddControl(prefix + ".ErTypeTight")
                .AddControl(prefix + ".ErTypeAmbient")
                .AddControl(prefix + ".ErSize")
                .AddControl(prefix + ".ErSizeLabel")
                .AddControl(prefix + ".ErDensity")
                .AddControl(prefix + ".ErDensityLabel")
                .AddControl(prefix + ".ErLength")
                .AddControl(prefix + ".ErLengthLabel")
                .AddControl(prefix + ".ErCurve")
                .AddControl(prefix + ".ErCurveLabel")
                .AddControl(prefix + ".ErDampingLow")
                .AddControl(prefix + ".ErDampingLowLabel")
                .AddControl(prefix + ".ErDampingHigh")
                .AddControl(prefix + ".ErDampingHighLabel");

            // The 31 controls are 14 reverb value/label entries, the five ErType buttons and 12
            // early-reflection value/label entries. The ErType buttons are added whatever the type
            // is, and the function group fills their slots with padding when the type is not
            // ReverbHall.
            return controlGroup;
        }

        //-------------------------------------------------------------------------
        // Build the function group for the ReverbHall effect
        //-------------------------------------------------------------------------
        static AssignerGroups.FunctionGroup BuildReverbHallFunctionGroup(AssignerGroups.FunctionGroupSpecifier groupSpec, NetworkTypes.EffectsRackType type)
        {
            // No instance prefix and no "Fx" here, so function names are shared across tablets:
            // ReverbHall gives "ReverbHallMix", "ReverbHallPreDelay" and so on.
            string prefix = type.ToString();

            // The function group id adds "Fx" and "Functions" around the type name, for example
            // "FxReverbHallFunctions". The effect type is passed along so the group is tied to
            // that rack type.
            var functionGroup = new GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + prefix + "Functions"), type);

            // Add the functions to the group
            functionGroup.AddFunction(prefix + "Mix", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "Mix", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERVerbMix", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERVerbMix", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "PreDelay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "PreDelay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDecay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDecay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDampingLow", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDampingLow", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDampingHigh", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "VerbDampingHigh", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer);

            // Only the ReverbHall type gets real early-reflection type functions. Every other type
            // passed to this builder takes the padding branch, which holds the list at 31 entries
            // and keeps the later ERSize through ERDampingHigh functions in the same slots as
            // their controls.
            if (type == NetworkTypes.EffectsRackType.ReverbHall)
            {
                // These five single entries line up one-to-one with the five ErType controls,
                // which have no label partners. Note that the last function name here ends in
                // "Ambience" while its control ends in "Ambient", so the names are not a reliable
                // way to pair them; the slot order is.
                functionGroup.AddFunction(prefix + "ERTypeRecordingRoom", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                    .AddFunction(prefix + "ERTypeStadium", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                    .AddFunction(prefix + "ERTypeCathedral", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                    .AddFunction(prefix + "ERTypeTight", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                    .AddFunction(prefix + "ERTypeAmbience", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer);
            }
            else
            {
                // Pad the functions to make functioncore happy if there is no l/d era
                for (int i = 0; i < 5; ++i)
                {
                    // Each pass adds one NoFunctionId placeholder, giving five empty slots where
                    // the ErType functions would be. Changing the loop count would shift every
                    // following function off its control.
                    functionGroup.AddFunction(NoFunctionId);
                }
            }

            // These six early-reflection parameters are each added twice, matching the value/label
            // control pairs ErSize through ErDampingHigh. That covers the last 12 of the 31 slots.
            functionGroup.AddFunction(prefix + "ERSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDensity", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDensity", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERLength", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERLength", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERCurve", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERCurve", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDampingLow", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDampingLow", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDampingHigh", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction(prefix + "ERDampingHigh", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer);

            // The group returned is an EffectFunctionGroup created with the rack type. It is
            // handed back as a plain FunctionGroup.
            return functionGroup;
        }

        //-------------------------------------------------------------------------
        // Build the control group for the LeVerb effect
        //-------------------------------------------------------------------------
        static AssignerGroups.ControlGroup BuildLeVerbControlGroup(AssignerGroups.ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // The prefix is fixed rather than taken from a type, so there is a single LeVerb
            // control layout per tablet instance, for example "Tab1FxLeVerb.Input".
            string prefix = tabletInstancePrefix + "FxLeVerb";

            // The group id follows the same specifier-plus-prefix rule as the other control
            // groups, so it stays distinct per tablet instance.
            var controlGroup = new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(prefix));

            // Add the controls to the group
            controlGroup.AddControl(prefix + ".Input")
                .AddControl(prefix + ".InputDisplay")
                .AddControl(prefix + ".Pre")
                .AddControl(prefix + ".PreDisplay")
                .AddControl(prefix + ".Room")
                .AddControl(prefix + ".RoomDisplay")
                .AddControl(prefix + ".Reflect")
                .AddControl(prefix + ".ReflectDisplay")
                .AddControl(prefix + ".LowPass")
                .AddControl(prefix + ".LowPassDisplay")
                .AddControl(prefix + ".HighPass")
                .AddControl(prefix + ".HighPassDisplay")
                .AddControl(prefix + ".Output")
                .AddControl(prefix + ".OutputDisplay")
                .AddControl(prefix + ".Mix")
                .AddControl(prefix + ".MixDisplay");

            // There are 16 controls: eight parameters, each followed by its "Display" partner,
            // which the function group below matches slot for slot.
            return controlGroup;
        }

        //-------------------------------------------------------------------------
        // Build the function group for the LeVerb effect
        //-------------------------------------------------------------------------
        static AssignerGroups.FunctionGroup BuildLeVerbFunctionGroup(AssignerGroups.FunctionGroupSpecifier groupSpec)
        {
            // LeVerb controls are served by functions of the Reverb rack type under a fixed group
            // id, so every tablet instance refers to the same "FxLeVerbFunctions" set.
            var functionGroup = new GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxLeVerbFunctions"), NetworkTypes.EffectsRackType.Reverb);

            // Add the functions to the group
            functionGroup.AddFunction("ReverbInputGain", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbInputGain", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbPreDelay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbPreDelay", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbRoomSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbRoomSize", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDamp", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDamp", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbLPFFreq", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbLPFFreq", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbHPFFreq", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbHPFFreq", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbOutputGain", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbOutputGain", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDryWet", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDryWet", NetworkTypes.AssignerRegularity.PerRackObject, location: NetworkTypes.AssignerFunctionLocation.AudioServer);

            // The control and function names do not follow one naming scheme (Pre matches
            // ReverbPreDelay, Reflect matches ReverbDamp, Mix matches ReverbDryWet). The pairing
            // depends only on both lists keeping the same order of eight doubled entries.
            return functionGroup;
        }

        //-------------------------------------------------------------------------
        // Build the control group for the SimpleDelay effect
        //-------------------------------------------------------------------------
        static AssignerGroups.ControlGroup BuildSimpleDelayControlGroup(AssignerGroups.ControlGroupSpecifier groupSpec, NetworkTypes.EffectsRackType type, string tabletInstancePrefix)
        {
            // Only ShortSimpleDelay changes the prefix. Any other type value, including ones that
            // are not delay types, produces "FxSimpleDelay", so both delay variants share the same
            // control names apart from this prefix.
            string prefix = tabletInstancePrefix + (type == NetworkTypes.EffectsRackType.ShortSimpleDelay ? "FxShortSimpleDelay" : "FxSimpleDelay");

            // As in the other builders, the instance prefix becomes part of the group id, so each
            // tablet instance and delay variant gets its own control group.
            var controlGroup = new AssignerGroups.ControlGroup(groupSpec.ToControlGroupId(prefix));

            // Add the controls to the group
            controlGroup.AddControl(prefix + ".Mix")
                .AddControl(prefix + ".MixDisplay")
                .AddControl(prefix + ".DelayTime")
                .AddControl(prefix + ".DelayTimeDisplay")
                .AddControl(prefix + ".Feedback")
                .AddControl(prefix + ".FeedbackDisplay")
                .AddControl(prefix + ".LowPass")
                .AddControl(prefix + ".LowPassDisplay")
                .AddControl(prefix + ".HighPass")
                .AddControl(prefix + ".HighPassDisplay")
                .AddControl(prefix + ".ModRate")
                .AddControl(prefix + ".ModRateDisplay")
                .AddControl(prefix + ".ModDepth")
                .AddControl(prefix + ".ModDepthDisplay")
                .AddControl(prefix + ".TempoLink")
                .AddControl(prefix + ".DelayTimeTempo")
                .AddControl(prefix + ".BPM")
                .AddControl(prefix + ".NoteValue");

            // There are 18 controls. The first 14 are seven value/display pairs, and the last four
            // (TempoLink, DelayTimeTempo, BPM and NoteValue) are single entries with no display
            // partner, so any function list built to match must not simply double every entry.
            return controlGroup;
        }
    }
}
