/*
 * A processing block that builds an optional set of bus behaviour settings, each created only when
 * its constructor flag or argument asks for it. The settings cover pan follow, mute follow,
 * pre-fade mute on fader off or on, per-bus control, a default feed point and PFL
 * cancel/re-enable. Some pairs are linked when both members exist: the two mute settings share one
 * intercancel set and gain a combined "none" function, and the PFL cancel setting gates the
 * re-enable setting. Each created setting is registered with StoreFunction or
 * StoreAssignerFunction and exposed through a property that stays null when it was not created.
 */
using PRIRORA.AudioServer.ProcessingBlocks.BusSettings;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    internal class PathCollection : ProcessingBlock
    {
        /// <summary>
        /// Pan follow and mute follow start on; all other boolean settings start off.
        /// </summary>
        private static readonly BoolValueEventArgs panFollowDefault = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs muteFollowDefault = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs muteOnFaderOffDefault = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs muteOnFaderOnDefault = BoolValueEventArgs.False;
        private static readonly BoolValueEventArgs perBusControlDefault = BoolValueEventArgs.False;

        /// <summary>
        /// Each legend array lists its forms from shortest to longest.
        /// </summary>
        private static readonly string[] panFollowLegends = new[] { "PFlw", "Follow Pan" };
        private static readonly string[] muteFollowLegends = new[] { "MFlw", "Follow Mute" };
        private static readonly string[] muteOnFaderOffLegends = new[] { "MOff", "Mute on Fader Off", "Pre Fader Mute on Fader Off" };
        private static readonly string[] muteOnFaderOnLegends = new[] { "MOn", "Mute on Fader On", "Pre Fader Mute on Fader On" };
        private static readonly string[] muteNoneLegends = new[] { "NoM", "None" };
        private static readonly string[] perBusControlLegends = new[] { "PBEn", "Per Bus Controls Enabled" };
        private static readonly string[] sendStemLegends = new[] { "Send", "Send Stem" };
        private static readonly string[] pflCancelLegends = new[] { "Cncl", "Cancel on Fader On", "PFL cancel on Fader On" };
        private static readonly string[] pflReenableLegends = new[] { "ReEn", "Re-enable on Fader Off", "PFL re-enable on Fader Off" };
        private static readonly string[] feedLegends = new[] { "Feed" };

        /// <summary>
        /// These fields stay null unless the matching constructor flag was set, so users of the
        /// properties must check for null.
        /// </summary>
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction panFollowFunction;
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction muteOnPathCutFunction;
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction preFadeMuteOnFaderOffFunction;
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction preFadeMuteOnFaderOnFunction;
        /// <summary>
        /// Readonly fields are assigned directly in the constructor and have no property setter.
        /// </summary>
        private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction perBusControlEnableFunction;
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction pflCancelOnFaderOnFunction;
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.BoolBusSettingFunction pflReenableOnFaderOffFunction;
        private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.BusDefaultFeedPointFunction defaultFeedPointFunction;

        public PathCollection(AssignerRegularity regularity, int regular, AutoSection autoSection,
            BusFeedPoint? defaultFeedPoint = null, BusFeedPoint[] feedPoints = null,
            bool panFollow = false, bool muteFollow = false, bool muteOnFaderOff = false, bool muteOnFaderOn = false, bool perBusControl = false, bool pflCancel = false)
            : base(regularity, regular, autoSection, LedColourType.NotSet)
        {
            if(panFollow)
            {
                StoreFunction(PanFollowFunction = new BoolBusSettingFunction("PanFollow",
                    regularity, regular, 0, panFollowLegends, this, panFollowDefault,
                    GenericFunctionStorageClass.ShowfileStorage));

                // The copy-send-pans switch is only added for non-slave regularities, even when
                // pan follow exists.
                if(!regularity.IsSlaveRegularity())
                {
                    StoreAssignerFunction(new CopySendPansFromPathMainPansSwitchFunction("CopySendPansFromPathMainPans",
                        regularity, regular, 0));
                }
            }

            if(muteFollow)
            {
                StoreFunction(MuteOnPathCutFunction = new BoolBusSettingFunction("MuteFollow",
                    regularity, regular, 0, muteFollowLegends, this, muteFollowDefault,
                    GenericFunctionStorageClass.ShowfileStorage));
            }

            // A shared set is created only when both mute-on-fader flags are true, and that same
            // instance is handed to both functions. If either flag is false, null is passed. For
            // example, muteOnFaderOff true with muteOnFaderOn false gives one mute function with
            // no intercancel set.
            IntercancelSet muteIntercancel = muteOnFaderOff & muteOnFaderOn ? new IntercancelSet(true) : null;

            if(muteOnFaderOff)
            {
                StoreFunction(PreFadeMuteOnFaderOffFunction = new BoolBusSettingFunction("MuteOnFaderOff", regularity,
                    regular, 0, muteOnFaderOffLegends, this, muteOnFaderOffDefault,
                    GenericFunctionStorageClass.ShowfileStorage, muteIntercancel));
            }

            if(muteOnFaderOn)
            {
                StoreFunction(PreFadeMuteOnFaderOnFunction = new BoolBusSettingFunction("MuteOnFaderOn", regularity,
                    regular, 0, muteOnFaderOnLegends, this, muteOnFaderOnDefault,
                    GenericFunctionStorageClass.ShowfileStorage, muteIntercancel));
            }

            if(perBusControl)
            {
                // The per-channel regularity uses the "Send Stem" legends instead of the per-bus
                // ones. NoStorage keeps this setting out of showfile storage, unlike the other
                // booleans.
                StoreFunction(perBusControlEnableFunction = new BoolBusSettingFunction("PerBusControlEnabled", regularity, regular, 0,
                    regularity == AssignerRegularity.PerChan ? sendStemLegends : perBusControlLegends, this, perBusControlDefault,
                    GenericFunctionStorageClass.NoStorage));
            }

            // The combined "none" function exists only when both mute-on-fader functions were
            // created, and it receives both of them.
            if(PreFadeMuteOnFaderOnFunction != null && PreFadeMuteOnFaderOffFunction != null)
            {
                StoreAssignerFunction(new ViewContext("MuteNoneFunction", regularity, regular, 0,
                    muteNoneLegends, new[] { PreFadeMuteOnFaderOffFunction, PreFadeMuteOnFaderOnFunction }));
            }

            // Both the default feed point and the list of feed points must be supplied; otherwise
            // CloseBuilder stays null.
            if(defaultFeedPoint != null && feedPoints != null)
            {
                StoreFunction(defaultFeedPointFunction = new BusDefaultFeedPointFunction("DefaultRouteFeed",
                    regularity, regular, 0, feedLegends, defaultFeedPoint.Value, feedPoints, AutoSection));
            }

            // The re-enable setting must be stored before the cancel setting is built, because the
            // GroupContext constructor immediately reads and writes the re-enable setting. Both
            // settings use a green base LED colour.
            if(pflCancel)
            {
                StoreFunction(PflReenableOnFaderOffFunction = new BoolBusSettingFunction("PflReenableOnFaderOff",
                    regularity, regular, 0, pflReenableLegends, this, BoolValueEventArgs.False,
                    GenericFunctionStorageClass.ShowfileStorage), baseColour: LedColourType.Green);

                GroupContext cancelFunction;

                StoreFunction(PflCancelOnFaderOnFunction = cancelFunction = new GroupContext("PflCancelOnFaderOn",
                    regularity, regular, 0, pflCancelLegends, this, BoolValueEventArgs.False, PflReenableOnFaderOffFunction),
                    baseColour: LedColourType.Green);
            }
        }

        /// <summary>
        /// All setters are private, so these values are fixed once the constructor has run.
        /// </summary>
        public BoolBusSettingFunction PanFollowFunction
        {
            get { return panFollowFunction; }
            private set { panFollowFunction = value; }
        }

        public BoolBusSettingFunction MuteOnPathCutFunction
        {
            get { return muteOnPathCutFunction; }
            private set { muteOnPathCutFunction = value; }
        }

        public BoolBusSettingFunction PreFadeMuteOnFaderOffFunction
        {
            get { return preFadeMuteOnFaderOffFunction; }
            private set { preFadeMuteOnFaderOffFunction = value; }
        }

        public BoolBusSettingFunction PreFadeMuteOnFaderOnFunction
        {
            get { return preFadeMuteOnFaderOnFunction; }
            private set { preFadeMuteOnFaderOnFunction = value; }
        }

        public BoolBusSettingFunction PerBusControlEnableFunction
        {
            get { return perBusControlEnableFunction; }
        }

        public BoolBusSettingFunction PflCancelOnFaderOnFunction
        {
            get { return pflCancelOnFaderOnFunction; }
            private set { pflCancelOnFaderOnFunction = value; }
        }

        public BoolBusSettingFunction PflReenableOnFaderOffFunction
        {
            get { return pflReenableOnFaderOffFunction; }
            private set { pflReenableOnFaderOffFunction = value; }
        }

        /// <summary>
        /// Returns the default feed point function, which is null unless both feed arguments were
        /// given.
        /// </summary>
        public BusDefaultFeedPointFunction CloseBuilder
        {
            get { return defaultFeedPointFunction; }
        }
    }
}
