/*
 * Runs one loudness-meter processing block on the audio server. It registers the block's control,
 * settings, meter and history assigners, holds a pooled DSP loudness meter process, and pushes
 * settings, format gains and start/stop state to that process and to the displays. The selected
 * meter mode picks a preset from a static table, or the user-settings assigner in User mode;
 * AddLine stores the result in lastSettingsValue and fans it out to DSP thresholds, legends, units
 * and display assigners. The process is allocated in DisposeMenu and freed in SaveFunction, and
 * every touch of it is made under a lock on cancelList. Blocks are grouped as masters and slaves:
 * history indices exist only on masters, and triggers, gains and LED state spread across the
 * group.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer
{
    internal class TreeNodeDesigner : BitmapSettings, MemoryQueue
    {
        /// <summary>
        /// Shared by every instance; all trace output from this class goes through this one source,
        /// so each message carries Regularity and Regular to tell blocks apart.
        /// </summary>
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("LoudnessMeterBlock");

        /// <summary>
        /// Composed with a MeteredValue name through string.Format, so MomentaryPower gives
        /// "LoudnessMeterMomentaryPower"; the history window options and each per-value meter
        /// assigner use the same names.
        /// </summary>
        private const string sMeterAssignerDisplayNameFormat = "LoudnessMeter{0}";

        /// <summary>
        /// Used when the mode is User and as the initial value of the user-settings assigner. It
        /// matches the EbuPlus18Relative preset in every field except UnitsStyle, which is K here
        /// and U there.
        /// </summary>
        private static readonly LoudnessMeterSettingsValueEventArgs defaultUserSettings = new LoudnessMeterSettingsValueEventArgs
        {
            DisplayMode               = LoudnessDisplayMode.Relative,
            UnitsStyle                = LoudnessUnitsStyle.K,
            AbsoluteTarget            = -23.0d,
            RelativeTargetVariance    = 1.0d,
            ScaleMinRelativeToTarget  = -38,
            ScaleMaxRelativeToTarget  = 18,
            LiRelativeThreshold       = -10.0d,
            LraRelativeThreshold      = -20.0d,
        };

        /// <summary>
        /// Holds twelve presets, four each for the Ebu, Atsc and Arib families, and has no User
        /// entry, so User mode must be resolved elsewhere. The Plus9 presets use a scale of -45 to
        /// 9 around the target and the Plus18 presets use -38 to 18; the constructor and AddLine
        /// depend on these exact 9 and 18 values to choose the LoudnessMeterScaleMax enum.
        /// </summary>
        private static readonly Dictionary<LoudnessMeterMode, LoudnessMeterSettingsValueEventArgs> modeToSettingsMap = new Dictionary<LoudnessMeterMode, LoudnessMeterSettingsValueEventArgs>
        {
            [LoudnessMeterMode.EbuPlus9Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.U,
                AbsoluteTarget            = -23.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.EbuPlus18Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.U,
                AbsoluteTarget            = -23.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.EbuPlus9Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.U,
                AbsoluteTarget            = -23.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.EbuPlus18Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.U,
                AbsoluteTarget            = -23.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AtscPlus9Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 2.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AtscPlus18Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 2.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AtscPlus9Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 2.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AtscPlus18Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 2.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AribPlus9Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AribPlus18Relative] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Relative,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AribPlus9Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -45,
                ScaleMaxRelativeToTarget  = 9,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },

            [LoudnessMeterMode.AribPlus18Absolute] = new LoudnessMeterSettingsValueEventArgs
            {
                DisplayMode               = LoudnessDisplayMode.Absolute,
                UnitsStyle                = LoudnessUnitsStyle.K,
                AbsoluteTarget            = -24.0d,
                RelativeTargetVariance    = 1.0d,
                ScaleMinRelativeToTarget  = -38,
                ScaleMaxRelativeToTarget  = 18,
                LiRelativeThreshold       = -10.0d,
                LraRelativeThreshold      = -20.0d,
            },
        };

        /// <summary>
        /// Gives a DSP gain to each format component that is positionally equivalent to a key;
        /// UpdateDspFormatGains takes the first matching entry, and any component that matches no
        /// entry keeps a gain of 0. The Sub entry maps to 0.0 as well, so such a component is
        /// excluded just like an unmatched one.
        /// </summary>
        private static readonly Dictionary<FormatComponent, float> formatComponentToGainMap = new Dictionary<FormatComponent, float>
        {
            { new FormatComponent("", "", "", FormatComponentType.Xyz, -1, 0, 0), 1.0f },
            { new FormatComponent("", "", "", FormatComponentType.Xyz, +1, 0, 0), 1.0f },
            { new FormatComponent("", "", "", FormatComponentType.Xyz,  0, 0, 0), 1.0f },
            { new FormatComponent("", "", "", FormatComponentType.Sub, 0, 0, 0), 0.0f },
            { new FormatComponent("", "", "", FormatComponentType.Xyz, -1, 1, 0), 1.41f },
            { new FormatComponent("", "", "", FormatComponentType.Xyz, +1, 1, 0), 1.41f },
        };

        /// <summary>
        /// Static, so all blocks share one set of momentary history options; each master block gets
        /// its own index from BatchBuildEmulator. Its name is "LoudnessMeterMomentaryPower" and its
        /// colour comes from SelectAssembly, which gives Pink.
        /// </summary>
        private static readonly WindowOptions momentaryHistoryOptions = new WindowOptions(string.Format(sMeterAssignerDisplayNameFormat, LoudnessMeterProcess.MeteredValue.MomentaryPower), SelectAssembly(LoudnessMeterProcess.MeteredValue.MomentaryPower));
        /// <summary>
        /// Same arrangement as the momentary options, for short-term power: the name
        /// "LoudnessMeterShortTermPower" and the colour Cyan.
        /// </summary>
        private static readonly WindowOptions shortTermHistoryOptions = new WindowOptions(string.Format(sMeterAssignerDisplayNameFormat, LoudnessMeterProcess.MeteredValue.ShortTermPower), SelectAssembly(LoudnessMeterProcess.MeteredValue.ShortTermPower));

        /// <summary>
        /// Maps a metered value to the LED colour used for its assigner, so a value and its peak or
        /// range variants share a colour. Any value not listed, such as IntegratedPower, falls to
        /// NotSet.
        /// </summary>
        private static LedColourType SelectAssembly(LoudnessMeterProcess.MeteredValue meteredValue)
        {
            switch (meteredValue)
            {
                case LoudnessMeterProcess.MeteredValue.MomentaryPower: /* Fall Through */
                case LoudnessMeterProcess.MeteredValue.PeakMomentaryPower:
                    {
                        return LedColourType.Pink;
                    }
                case LoudnessMeterProcess.MeteredValue.ShortTermPower: /* Fall Through */
                case LoudnessMeterProcess.MeteredValue.PeakShortTermPower:
                    {
                        return LedColourType.Cyan;
                    }
                case LoudnessMeterProcess.MeteredValue.LoudnessRange: /* Fall Through */
                case LoudnessMeterProcess.MeteredValue.LoudnessRangeMin: /* Fall Through */
                case LoudnessMeterProcess.MeteredValue.LoudnessRangeMax:
                    {
                        return LedColourType.Green;
                    }
                default:
                    {
                        return LedColourType.NotSet;
                    }
            }
        }

        /// <summary>
        /// Filled in the constructor with one assigner for every MeteredValue enum member, so
        /// lookups by any defined member find an entry.
        /// </summary>
        private Dictionary<LoudnessMeterProcess.MeteredValue, GroupAwareMeterAssignerFunction> meterValueParameterAssigners;

        private readonly RegistryTree shortTermLoudnessAssigner;
        private readonly FileHelper startAssigner;
        private readonly BookmarkDictionary stopAssigner;
        private readonly BitmapLayout loudnessMeterEditAssigner;
        private readonly PartitionSite loudnessMeterModeAssigner;
        private readonly DriveType loudnessMeterEditModeAssigner;
        private readonly ViewInfo userSettingsAssigner;
        /// <summary>
        /// The seven settings assigners whose input validity UpdateGreyState sets together; they
        /// are added in the constructor only after all seven exist.
        /// </summary>
        private readonly List<DisableableAssignerFunction> assignersInSettingsCategory;

        /// <summary>
        /// The settings last resolved by AddLine. It is null before the first AddLine, and a failed
        /// preset lookup also resets it to null, because TryGetValue writes default to its out
        /// argument; the DSP threshold and legend updates check for null for this reason.
        /// </summary>
        private LoudnessMeterSettingsValueEventArgs lastSettingsValue;

        private readonly QueueFactory loudnessMeterSettingsAssigner;
        private readonly FunctionAttribute targetLoudnessOffsetAssigner;
        private readonly FunctionAttribute targetVarianceAssigner;
        private readonly FunctionAttribute currentUnitsAssigner;
        private readonly FunctionAttribute loudnessRangeAssigner;
        private readonly ContextFactory<LoudnessMeterScaleMax> max;
        private readonly ContextFactory<LoudnessDisplayMode> displayModeAssigner;
        private readonly ContextFactory<LoudnessUnitsStyle> loudnessUnitsScaleEnumAssigner;

        /// <summary>
        /// Set only on master blocks, in the constructor; on slaves both indices stay null, and
        /// every use checks for null first.
        /// </summary>
        private readonly int? momentaryHistoryIndex;
        private readonly int? shortTermHistoryIndex;

        /// <summary>
        /// Static and shared by all instances. They are created in EditStore, and each constructor
        /// subscribes its instance's callbacks to them, so EditStore must have run before the first
        /// instance is built.
        /// </summary>
        private static OptionsService globalStartAssigner;
        private static OptionsService globalStopAssigner;
        private static OptionsService globalResetAssigner;

        /// <summary>
        /// The order of construction matters. The history indices are assigned before the per-value
        /// meter loop, because GetParentParameterValue and GetGroupAwareMeterValue read them. The
        /// settings assigners must exist before their events are wired, before they are added to
        /// assignersInSettingsCategory, and before AddLine is called at the end.
        /// </summary>
        public TreeNodeDesigner(AssignerRegularity assignerRegularity, int assignerRegular, AutoSection autoSection) : base(assignerRegularity, assignerRegular, autoSection, LedColourType.NotSet, false, false)
        {
            meterValueParameterAssigners = new Dictionary<LoudnessMeterProcess.MeteredValue, GroupAwareMeterAssignerFunction>();
            assignersInSettingsCategory = new List<DisableableAssignerFunction>();

            this.AddGroupAwareFunction();
            this.AddResetFunction("LoudnessMeterReset");

            this.SelectDrive("LoudnessMeterIn", true, PathLoader.OptionsHelper.nameToken, StandardLegends.FxInLegends);
            this.StoreFunction(loudnessMeterEditAssigner = new BitmapLayout      ("LoudnessMeterGlobalControl",               assignerRegularity, assignerRegular, 0, this.AutoSection));
            this.StoreFunction(loudnessMeterModeAssigner = new PartitionSite            ("LoudnessMeterMode",                       assignerRegularity, assignerRegular, 0, this));
            this.StoreFunction(loudnessMeterEditModeAssigner     = new DriveType           ("LoudnessMeterEdit",                       assignerRegularity, assignerRegular, 0, this), LedColourType.Orange);
            this.StoreFunction(userSettingsAssigner      = new ViewInfo("LoudnessMeterUserSettings",           assignerRegularity, assignerRegular, 0, this, defaultUserSettings));

            ((GenericFunction)windowToken).GenericAssignerFunction.SetInputValidity(InputValidity.InputValid);

            // The history indices are created on the master block only.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                // Each call registers this block with the shared options and returns its slot,
                // which later calls to InsertEmulator and UpdateStub address.
                momentaryHistoryIndex = momentaryHistoryOptions.BatchBuildEmulator(this);
                shortTermHistoryIndex = shortTermHistoryOptions.BatchBuildEmulator(this);

                // The new instances are not kept in fields; they are built with the index values
                // that were just obtained.
                new ReadonlyIntAssignerFunction("LoudnessMeterMomentaryHistoryIndex", assignerRegularity, assignerRegular, 0, momentaryHistoryIndex.Value, LedColourType.NotSet);
                new ReadonlyIntAssignerFunction("LoudnessMeterShortTermHistoryIndex", assignerRegularity, assignerRegular, 0, shortTermHistoryIndex.Value, LedColourType.NotSet);
            }

            // Builds one meter assigner per MeteredValue. Only MomentaryPower and ShortTermPower
            // on a master get history options and an index; every other value, and both of them on
            // a slave, get null for each.
            foreach (var meteredValue in Enum.GetValues(typeof(LoudnessMeterProcess.MeteredValue)).Cast<LoudnessMeterProcess.MeteredValue>())
            {
                var meterAssigners = new TextFileList(
                    string.Format(sMeterAssignerDisplayNameFormat, meteredValue),
                    assignerRegularity,
                    assignerRegular,
                    0,
                    this,
                    GetParentParameterValue(meteredValue),
                    GetGroupAwareMeterValue(meteredValue),
                    meteredValue.ToMeterIndex());

                meterValueParameterAssigners.Add(meteredValue, meterAssigners);

                this.StoreAssignerFunction(meterAssigners, SelectAssembly(meteredValue));
            }

            // The histogram assigner takes the LoudnessRange colour, Green, so the range meter and
            // its histogram match.
            this.StoreAssignerFunction(shortTermLoudnessAssigner = new RegistryTree("LoudnessMeterLRAHistogram", assignerRegularity, assignerRegular, 0, this, 0, DisplayAs.DisplayAsGraph));
            shortTermLoudnessAssigner.SetBaseColour(SelectAssembly(LoudnessMeterProcess.MeteredValue.LoudnessRange));
            shortTermLoudnessAssigner.AddLegends(new[] { "LRA", "LRA Histogram" });

            this.StoreAssignerFunction(startAssigner = new FileHelper("LoudnessMeterStart", assignerRegularity, assignerRegular, 0, this));
            this.StoreAssignerFunction(stopAssigner  = new BookmarkDictionary("LoudnessMeterStop", assignerRegularity, assignerRegular, 0, this));

            // The reset-meters assigner is stored like the others and also gets a press-hold
            // companion through CreatePressHoldSwitch.
            var resetMetersAssigner = new DriveStack("LoudnessMeterResetMeters", assignerRegularity, assignerRegular, 0, this);
            this.StoreAssignerFunction(resetMetersAssigner);
            CreatePressHoldSwitch(resetMetersAssigner);

            // Chooses the settings the assigners below start with, from the static
            // PartitionSite.optionsToken value. A mode that is neither User nor in the map would
            // make the dictionary indexer throw KeyNotFoundException here, whereas AddLine logs
            // and returns in that case.
            var initialSettingsValue = PartitionSite.optionsToken.EnumValue == LoudnessMeterMode.User ? defaultUserSettings : modeToSettingsMap[PartitionSite.optionsToken.EnumValue];

            this.StoreAssignerFunction(loudnessMeterSettingsAssigner = new QueueFactory("LoudnessMeterSettings", assignerRegularity, assignerRegular, 0, initialSettingsValue));
            // Each of the four real-valued settings starts from the matching field of
            // initialSettingsValue, with two fixed numbers and legends that go from short to long.
            this.StoreAssignerFunction(targetLoudnessOffsetAssigner = new FunctionAttribute("LoudnessMeterTargetLoudness", assignerRegularity, assignerRegular, 0, initialSettingsValue.AbsoluteTarget, -48, 0, new[] {"Tar", "Target"}));
            this.StoreAssignerFunction(targetVarianceAssigner = new FunctionAttribute("LoudnessMeterTargetVariance", assignerRegularity, assignerRegular, 0, initialSettingsValue.RelativeTargetVariance, 1, 12, new[] {"Var", "Variance", "Target Variance"}));
            this.StoreAssignerFunction(currentUnitsAssigner = new FunctionAttribute("LoudnessMeterLIRelativeThresh", assignerRegularity, assignerRegular, 0, initialSettingsValue.LiRelativeThreshold, -40, -1, new[] {"IGte", "Int Gate", "Integrated Gate", "Integrated Loudness Gate Relative Threshold"}));
            this.StoreAssignerFunction(loudnessRangeAssigner = new FunctionAttribute("LoudnessMeterLRARelativeThresh", assignerRegularity, assignerRegular, 0, initialSettingsValue.LraRelativeThreshold, -40, -1, new[] {"RGte", "Rng Gate", "Range Gate", "Loudness Range Gate Relative Threshold"}));
            // The scale maximum is an enum rather than a number: a ScaleMaxRelativeToTarget of 9
            // gives Plus9 and any other value gives Plus18, so the default user settings, with 18,
            // start at Plus18.
            this.StoreAssignerFunction(max = new ContextFactory<LoudnessMeterScaleMax>("LoudnessMeterScaleMax", assignerRegularity, assignerRegular, 0, initialSettingsValue.ScaleMaxRelativeToTarget == 9 ? LoudnessMeterScaleMax.Plus9 : LoudnessMeterScaleMax.Plus18, new[] {"Max", "Scale Max"}));
            this.StoreAssignerFunction(displayModeAssigner = new ContextFactory<LoudnessDisplayMode>("LoudnessMeterDisplayMode", assignerRegularity, assignerRegular, 0, initialSettingsValue.DisplayMode, new[] { "Disp", "Display" }));
            this.StoreAssignerFunction(loudnessUnitsScaleEnumAssigner = new ContextFactory<LoudnessUnitsStyle>("LoudnessMeterUnitsStyle", assignerRegularity, assignerRegular, 0, initialSettingsValue.UnitsStyle, new[] { "Unts", "Units" }));

            // Each settings assigner's currentLogAndreasonCount event is routed to its own handler
            // on userSettingsAssigner, one handler per field.
            targetLoudnessOffsetAssigner.currentLogAndreasonCount += userSettingsAssigner.Reduce;
            targetVarianceAssigner.currentLogAndreasonCount += userSettingsAssigner.FindPane;
            currentUnitsAssigner.currentLogAndreasonCount += userSettingsAssigner.DisableWindow;
            this.loudnessRangeAssigner.currentLogAndreasonCount += this.userSettingsAssigner.PublishDeployment;
            this.max.currentLogAndreasonCount += this.userSettingsAssigner.AllocateAction;
            this.displayModeAssigner.currentLogAndreasonCount += this.userSettingsAssigner.DisableMethod;
            this.loudnessUnitsScaleEnumAssigner.currentLogAndreasonCount += this.userSettingsAssigner.OpenDeployment;
            this.assignersInSettingsCategory.AddRange(new DisableableAssignerFunction[] { this.targetLoudnessOffsetAssigner, this.targetVarianceAssigner, this.currentUnitsAssigner, this.loudnessRangeAssigner, this.max, this.displayModeAssigner, this.loudnessUnitsScaleEnumAssigner });

            // Subscribing here dereferences the static global assigners, so a null reference
            // results if EditStore has not yet run.
            globalStartAssigner.keywordsHandleAndreasonCount += this.OnGlobalMeterStartCallback;
            globalStopAssigner.keywordsHandleAndreasonCount += this.OnGlobalMeterStopCallback;
            globalResetAssigner.keywordsHandleAndreasonCount += this.OnGlobalMeterResetCallback;

            // AddLine applies the initial mode's settings to the DSP and displays. UpdateDriveType
            // sets the mode assigner's validity. Format gains are deferred until format info is
            // ready, because GetReferenceFormat needs it.
            this.AddLine();
            this.UpdateDriveType();
            this.CallWhenFormatInfoReady(this.OnFormatInfoReady);
        }
        /// <summary>
        /// Registers the global meter assigners.
        /// </summary>
        public static void EditStore()
        {
            // All three are PerConsole with index 0, so there is one of each for the console and
            // not one per block; each block's callbacks decide for themselves whether to act.
            globalStartAssigner = new OptionsService("LoudnessMeterGlobalStart", AssignerRegularity.PerConsole, 0, 0, new[] { "GlSt", "Glbl Strt", "Global Start" } );
            globalStopAssigner = new OptionsService("LoudnessMeterGlobalStop", AssignerRegularity.PerConsole, 0, 0, new[] { "GlPs", "Glbl Paus", "Global Pause" } );
            globalResetAssigner = new OptionsService("LoudnessMeterGlobalReset", AssignerRegularity.PerConsole, 0, 0, new[] { "GlRt", "Glbl Rst", "Global Reset" } );
            // Only the global reset assigner gets a press-hold companion; the global start and
            // pause assigners do not.
            CreatePressHoldSwitch( globalResetAssigner );
        }
        /// <summary>
        /// The PressHoldSwitch is given the header's Id and a name made of header.Id.Name followed
        /// by ".PressHold"; the instance is not kept here.
        /// </summary>
        private static void CreatePressHoldSwitch(AssignerFunction header)
        {
            new PressHoldSwitch(header.Id, header.Id.Name + ".PressHold", false, false, null, null);
        }

        /// <summary>
        /// Both properties filter the group's blocks down to TreeNodeDesigner instances, so other
        /// block types in the same group are skipped.
        /// </summary>
        private IEnumerable<TreeNodeDesigner> slaveBlocks => base.GroupingAwareFunction.GetSlaveBlocks().OfType<TreeNodeDesigner>();
        private IEnumerable<TreeNodeDesigner> masterBlocks => base.GroupingAwareFunction.GetMasterBlocks().OfType<TreeNodeDesigner>();

        /// <summary>
        /// Six inputs and six outputs, which matches the six-slot gain array built in
        /// UpdateDspFormatGains.
        /// </summary>
        public override int NumInputs => 6;
        public override int NumOutputs => 6;

        /// <summary>
        /// Views the base messageList through an as-cast, so the getter returns null when nothing
        /// is allocated or when messageList holds some other type. Every caller checks for null
        /// under the cancelList lock.
        /// </summary>
        private LoudnessMeterProcess loudnessMeterProcess
        {
            get => messageList as LoudnessMeterProcess;
            set => messageList = value;
        }

        /// <summary>
        /// Returns the history options only for MomentaryPower or ShortTermPower and only when the
        /// matching index exists, so on a slave block the result is always null.
        /// </summary>
        private WindowOptions GetParentParameterValue(LoudnessMeterProcess.MeteredValue meteredValue)
        {
            return meteredValue == LoudnessMeterProcess.MeteredValue.MomentaryPower && momentaryHistoryIndex != null ? momentaryHistoryOptions : meteredValue == LoudnessMeterProcess.MeteredValue.ShortTermPower && shortTermHistoryIndex != null ? shortTermHistoryOptions : null;
        }
        /// <summary>
        /// Passes the history index for the two history-backed values, which is null on slaves, and
        /// null for every other metered value.
        /// </summary>
        private int? GetGroupAwareMeterValue(LoudnessMeterProcess.MeteredValue meteredValue)
        {
            switch (meteredValue)
            {
                case LoudnessMeterProcess.MeteredValue.ShortTermPower:
                {
                    return shortTermHistoryIndex;
                }
                case LoudnessMeterProcess.MeteredValue.MomentaryPower:
                {
                    return momentaryHistoryIndex;
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Allocates a DSP loudness meter from the engine's pool under the cancelList lock.
        /// Allocation can return null, and then nothing else happens. On success, each meter
        /// assigner refreshes its source info, the block subscribes to running-state changes, and
        /// the start/stop LEDs are brought into line with the current state.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                loudnessMeterProcess = DspEngine.AddCommand.LoudnessMeters.Allocate();

                if (loudnessMeterProcess != null)
                {
                    foreach (var keyValuePair in this.meterValueParameterAssigners)
                    {
                        keyValuePair.Value.UpdateMeterSourceInfo();
                    }

                    this.loudnessMeterProcess.IsRunningChanged += this.OnDspIsRunningChanged;
                    this.UpdateStartStop(this.loudnessMeterProcess.IsRunning);
                }
            }
        }
        /// <summary>
        /// Undoes DisposeMenu in reverse order: it unsubscribes before freeing, so a late
        /// IsRunningChanged cannot reach a freed process, then clears the field and shows the
        /// stopped LED state.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    this.loudnessMeterProcess.IsRunningChanged -= this.OnDspIsRunningChanged;
                    DspEngine.AddCommand.LoudnessMeters.Free(this.loudnessMeterProcess);
                    this.loudnessMeterProcess = null;
                    this.UpdateStartStop(false);
                }
            }
        }

        /// <summary>
        /// Has every meter assigner re-read its source info, then calls CleanSolution on the
        /// histogram assigner.
        /// </summary>
        public void RemoveIcon()
        {
            foreach (var keyValuePair in this.meterValueParameterAssigners)
            {
                keyValuePair.Value.UpdateMeterSourceInfo();
            }

            this.shortTermLoudnessAssigner.CleanSolution();
        }

        /// <summary>
        /// Runs on the block whose format changed, and updates its own gains and its slave blocks.
        /// Gains are pushed first, then the start/stop LEDs are refreshed from the current DSP
        /// state.
        /// </summary>
        private void OnChannelPresencesSyncedWithChannels()
        {
            // The gains are set first on this block and then on each slave. A slave may have no
            // format of its own and then borrows a master's, so it has to be recomputed whenever a
            // master's format changes.
            this.UpdateDspFormatGains();

            foreach (var loudnessMeterGroupableFunction in this.slaveBlocks)
            {
                loudnessMeterGroupableFunction.UpdateDspFormatGains();

                lock (loudnessMeterGroupableFunction.cancelList)
                {
                    // The slave's running state is read under the slave's own lock; a slave with
                    // no allocated process is treated as stopped.
                    loudnessMeterGroupableFunction.UpdateStartStop(loudnessMeterGroupableFunction.loudnessMeterProcess != null && loudnessMeterGroupableFunction.loudnessMeterProcess.IsRunning);
                }
            }
        }

        private void OnFormatInfoReady()
        {
            // Without FormatInfo there is no event to subscribe to, but gains are still pushed
            // once, with GetReferenceFormat falling back to a master's format.
            if (this.FormatInfo != null)
            {
                this.FormatInfo.FormatChangedEvent += this.OnFormatChanged;
            }

            this.OnChannelPresencesSyncedWithChannels();
        }
        /// <summary>
        /// The change type is ignored, and every format change recomputes the gains of this block
        /// and its slaves.
        /// </summary>
        private void OnFormatChanged(FormatChangeType formatChangeType)
        {
            this.OnChannelPresencesSyncedWithChannels();
        }

        /// <summary>
        /// Slave blocks may have no FormatInfo of their own. In that case the first master block's
        /// format is used as the reference, or null when there is no master or it has no format.
        /// </summary>
        private Format GetReferenceFormat()
        {
            if (this.FormatInfo == null)
            {
                // Only the first non-null master is consulted. If that master has no FormatInfo,
                // the Select gives null and FirstOrDefault returns that null without trying later
                // masters.
                return this.masterBlocks?.Where(masterBlock => masterBlock != null).Select(masterBlock => masterBlock.FormatInfo?.GetFormat()).FirstOrDefault();
            }

            return this.FormatInfo.GetFormat();
        }

        /// <summary>
        /// Builds a six-entry gain array indexed by component position and sends it to the DSP. For
        /// example, if component 0 is equivalent to the first map key it gets 1.0; a component
        /// equivalent to the Sub key gets 0.0; a component matching nothing stays 0. With no
        /// reference format the array is sent with all six entries at zero.
        /// </summary>
        private void UpdateDspFormatGains()
        {
            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    var formatGains = new float[6];
                    var format = this.GetReferenceFormat();

                    if (format != null)
                    {
                        for (var referenceFormatComponentIndex = 0; referenceFormatComponentIndex < format.NumComponents; ++referenceFormatComponentIndex)
                        {
                            foreach (var mapEntry in formatComponentToGainMap)
                            {
                                // The break stops the search at the first equivalent key, so each
                                // component takes at most one gain.
                                if (format.FormatComponents.ElementAt(referenceFormatComponentIndex).IsPositionallyEquivalentTo(mapEntry.Key))
                                {
                                    formatGains[referenceFormatComponentIndex] = mapEntry.Value;
                                    break;
                                }
                            }
                        }
                    }

                    // The gains are sent even when the format is null, which clears any gains left
                    // over from an earlier format.
                    this.loudnessMeterProcess.SetFormatGains(formatGains);

                    logger.TraceEvent(TraceEventType.Verbose, 0, "UpdateDspFormatGains() called for \"{0} {1}\"; formatGains=[{2} {3} {4} {5} {6} {7}]", this.Regularity, this.Regular, formatGains[0], formatGains[1], formatGains[2], formatGains[3], formatGains[4], formatGains[5]);
                }
            }
        }
        /// <summary>
        /// Re-inserts the history emulator slots for this block, its slaves and its masters. Only
        /// blocks with history indices, which are masters, actually do anything in UpdateDspCount.
        /// The global reset callback calls this after a reset trigger.
        /// </summary>
        public void TestSolution()
        {
            this.UpdateDspCount();
            foreach (var loudnessMeterGroupableFunction in this.slaveBlocks)
            {
                loudnessMeterGroupableFunction.UpdateDspCount();
            }
            foreach (var loudnessMeterGroupableFunction in this.masterBlocks)
            {
                loudnessMeterGroupableFunction.UpdateDspCount();
            }
        }
        /// <summary>
        /// Each history index that exists is passed to InsertEmulator on its shared options; when
        /// both are null, as on a slave, the method does nothing.
        /// </summary>
        private void UpdateDspCount()
        {
            if (this.momentaryHistoryIndex != null)
            {
                momentaryHistoryOptions.InsertEmulator(this.momentaryHistoryIndex.Value);
            }

            if (this.shortTermHistoryIndex != null)
            {
                shortTermHistoryOptions.InsertEmulator(this.shortTermHistoryIndex.Value);
            }
        }
        /// <summary>
        /// Passes the running flag to the shared history options for each index this block holds.
        /// </summary>
        private void UpdateDspControlStates(bool isRunning)
        {
            if (this.momentaryHistoryIndex != null)
            {
                momentaryHistoryOptions.UpdateStub(this.momentaryHistoryIndex.Value, isRunning);
            }

            if (this.shortTermHistoryIndex != null)
            {
                shortTermHistoryOptions.UpdateStub(this.shortTermHistoryIndex.Value, isRunning);
            }
        }

        /// <summary>
        /// Drives the two LEDs as a complementary pair: when running, start is On and stop is Off;
        /// when stopped, for example with dspIsRunning false, start is Off and stop is On. The same
        /// LED values and running flag also go to the history options.
        /// </summary>
        private void UpdateStartStop(bool dspIsRunning)
        {
            logger.TraceEvent(TraceEventType.Verbose, 0, "UpdateStartStop() called for \"{0} {1}\". DspIsRunning={2} ", this.Regularity, this.Regular, dspIsRunning);

            var ledValueOn  = dspIsRunning ? LedValueEventArgs.On : LedValueEventArgs.Off;
            var ledValueOff = dspIsRunning ? LedValueEventArgs.Off : LedValueEventArgs.On;

            startAssigner.SendToDisplays(ledValueOn);
            stopAssigner.SendToDisplays(ledValueOff);
            this.UpdateDspControlStates(dspIsRunning);

            // When this block has slave regularity, its running state is also shown on the LEDs
            // and history of each master block in the group.
            if (AssignerRegularityHelper.IsSlaveRegularity(this.Regularity))
            {
                foreach (var slaveBlock in this.masterBlocks)
                {
                    slaveBlock.startAssigner.SendToDisplays(ledValueOn);
                    slaveBlock.stopAssigner.SendToDisplays(ledValueOff);
                    slaveBlock.UpdateDspControlStates(dspIsRunning);
                }
            }
        }
        /// <summary>
        /// Handler for the DSP's IsRunningChanged event. It rechecks the process under the lock,
        /// because SaveFunction may have cleared it between the event and this call.
        /// </summary>
        private void OnDspIsRunningChanged()
        {
            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    this.UpdateStartStop(this.loudnessMeterProcess.IsRunning);
                }
            }
        }

        /// <summary>
        /// A master first forwards the trigger to each slave, then triggers its own process. The
        /// forwarding happens outside this block's lock, so no lock is held while the slaves take
        /// theirs.
        /// </summary>
        public void ReduceOptions(LoudnessMeterProcess.DspTrigger dspTrigger)
        {
            if (AssignerRegularityHelper.IsMasterRegularity(this.Regularity))
            {
                foreach (var loudnessMeterFunction in this.slaveBlocks)
                {
                    loudnessMeterFunction.ReduceOptions(dspTrigger);
                }
            }

            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    this.loudnessMeterProcess.Trigger(dspTrigger);

                    logger.TraceEvent(TraceEventType.Verbose, 0, "Trigger {0} called for \"{1} {2}\".", dspTrigger, this.Regularity, this.Regular);
                }
            }
        }
        /// <summary>
        /// Copies the integrated-loudness gate threshold from the resolved settings to the DSP,
        /// narrowed from double to float. It does nothing when either the process or
        /// lastSettingsValue is null.
        /// </summary>
        private void UpdateDspIntegratedLoudnessRelativeThreshold()
        {
            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    if (lastSettingsValue != null)
                    {
                        this.loudnessMeterProcess.LiRelativeThreshold = (float) lastSettingsValue.LiRelativeThreshold;

                        logger.TraceEvent(TraceEventType.Verbose, 0, "UpdateIntegratedLoudnessRelativeThreshold called for \"{0} {1}\". LiRelativeThreshold={2}", this.Regularity, this.Regular, this.loudnessMeterProcess.LiRelativeThreshold);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as the integrated threshold, for the loudness-range gate threshold.
        /// </summary>
        private void UpdateDspLoudnessRangeRelativeThreshold()
        {
            lock (this.cancelList)
            {
                if (this.loudnessMeterProcess != null)
                {
                    if (lastSettingsValue != null)
                    {
                        this.loudnessMeterProcess.LraRelativeThreshold = (float) lastSettingsValue.LraRelativeThreshold;

                        logger.TraceEvent(TraceEventType.Verbose, 0, "UpdateLoudnessRangeRelativeThreshold called for \"{0} {1}\". LraRelativeThreshold={2}", this.Regularity, this.Regular, this.loudnessMeterProcess.LraRelativeThreshold);
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites the legends of the integrated and range meters to show the current units label
        /// in parentheses; if GetLoudnessUnitsLabel returned X, the integrated legends would become
        /// "Int (X)" and "Integrated (X)". It returns early when no settings have been resolved.
        /// </summary>
        private void UpdateLegendsWithCurrentUnitsLabel()
        {
            if (this.lastSettingsValue == null)
            {
                return;
            }

            if (this.meterValueParameterAssigners.ContainsKey(LoudnessMeterProcess.MeteredValue.IntegratedPower))
            {
                var unitsLabel = "(" + this.lastSettingsValue.GetLoudnessUnitsLabel() + ")";
                this.meterValueParameterAssigners[LoudnessMeterProcess.MeteredValue.IntegratedPower].ReplaceLegends(new[] { "Int " + unitsLabel, "Integrated " + unitsLabel }, true);
            }

            if (this.meterValueParameterAssigners.ContainsKey(LoudnessMeterProcess.MeteredValue.LoudnessRange))
            {
                var unitsLabel = "(" + this.lastSettingsValue.GetLoudnessRangeUnitsLabel() + ")";
                this.meterValueParameterAssigners[LoudnessMeterProcess.MeteredValue.LoudnessRange].ReplaceLegends(new[] { "LRA " + unitsLabel }, true);
            }
        }

        /// <summary>
        /// Resolves the active settings from the mode assigner: User mode reads
        /// userSettingsAssigner.ReplaceOptions, and any other mode looks up the preset table. The
        /// results then go to the DSP thresholds, meter legends, settings validity, units labels
        /// and each settings display. UpdateUnitsLabel reads lastSettingsValue without a null
        /// check, so it must come after a successful resolve, which the early return on a failed
        /// lookup makes sure of.
        /// </summary>
        public void AddLine()
        {
            var mode = this.loudnessMeterModeAssigner.CurrentEnumValue.EnumValue;

            if (mode == LoudnessMeterMode.User)
            {
                this.lastSettingsValue = this.userSettingsAssigner.ReplaceOptions;
            }
            else if (TreeNodeDesigner.modeToSettingsMap.TryGetValue(mode, out this.lastSettingsValue) == false)
            {
                // On a failed lookup TryGetValue has already set lastSettingsValue to null, so
                // later calls to the threshold and legend updates skip their work until a mode
                // resolves again.
                logger.TraceEvent(TraceEventType.Error, 0, "{0} {1}: Failed to find settings for mode {2}", this.Regularity, this.Regular, mode.ToDescription());
                return;
            }

            this.UpdateDspIntegratedLoudnessRelativeThreshold();
            this.UpdateDspLoudnessRangeRelativeThreshold();
            this.UpdateLegendsWithCurrentUnitsLabel();
            this.UpdateGreyState();
            this.UpdateUnitsLabel();

            // The settings assigner receives the result of Clone() instead of the instance held in
            // the preset table or user assigner.
            this.loudnessMeterSettingsAssigner.SendToDisplays((LoudnessMeterSettingsValueEventArgs) this.lastSettingsValue.Clone());
            this.targetLoudnessOffsetAssigner.SendToDisplays(new RealValueEventArgs(this.lastSettingsValue.AbsoluteTarget));
            this.targetVarianceAssigner.SendToDisplays(new RealValueEventArgs(this.lastSettingsValue.RelativeTargetVariance));
            this.currentUnitsAssigner.SendToDisplays(new RealValueEventArgs(this.lastSettingsValue.LiRelativeThreshold));
            this.loudnessRangeAssigner.SendToDisplays(new RealValueEventArgs(this.lastSettingsValue.LraRelativeThreshold));

            // The numeric scale maximum is turned back into the enum for display, so 9 and 18 from
            // the presets select Plus9 and Plus18.
            this.max.SendEnumValueToDisplays(this.lastSettingsValue.ScaleMaxRelativeToTarget.ToLoudnessMeterScaleMax());
            this.displayModeAssigner.SendEnumValueToDisplays(this.lastSettingsValue.DisplayMode);
            this.loudnessUnitsScaleEnumAssigner.SendEnumValueToDisplays(this.lastSettingsValue.UnitsStyle);
        }
        /// <summary>
        /// Re-applies settings only in User mode, since only then do the user-settings values
        /// decide what lastSettingsValue holds.
        /// </summary>
        public void CloseFile()
        {
            if (this.loudnessMeterModeAssigner.CurrentEnumValue.EnumValue == LoudnessMeterMode.User)
            {
                this.AddLine();
            }
        }
        /// <summary>
        /// Refreshes the input validity of the mode assigner and of the seven settings assigners.
        /// </summary>
        public void HideStore()
        {
            this.UpdateDriveType();
            this.UpdateGreyState();
        }
        /// <summary>
        /// Sets the mode assigner's input validity from a value computed using the edit-mode flag.
        /// </summary>
        private void UpdateDriveType()
        {
            var modeInputValidity = loudnessMeterEditModeAssigner.CurrentBoolValue.BoolValue ? InputValidity.InputValid : InputValidity.InputValid;

            this.loudnessMeterModeAssigner.GenericAssignerFunction.SetInputValidity(modeInputValidity);
        }
        /// <summary>
        /// Applies one computed validity to every assigner in assignersInSettingsCategory, using
        /// the edit-mode flag and whether the mode is User.
        /// </summary>
        private void UpdateGreyState()
        {
            var userInputValidity = this.loudnessMeterEditModeAssigner.CurrentBoolValue.BoolValue && this.loudnessMeterModeAssigner.CurrentEnumValue.EnumValue == LoudnessMeterMode.User ? InputValidity.InputValid : InputValidity.InputValid;

            foreach (var disableableAssignerFunction in this.assignersInSettingsCategory)
            {
                disableableAssignerFunction.SetInputValidity(userInputValidity);
            }
        }
        /// <summary>
        /// Maps display mode and units style to display units. Absolute gives the U or K absolute
        /// units. Relative gives the relative U units for U, and DisplayUnitsUnknown for K.
        /// </summary>
        private DisplayUnits SelectLoudnessMeterDisplayModeAndTextUnit(LoudnessDisplayMode loudnessDisplayMode, LoudnessUnitsStyle loudnessUnitsStyle)
        {
            if (loudnessDisplayMode == LoudnessDisplayMode.Relative)
            {
                return loudnessUnitsStyle == LoudnessUnitsStyle.U ? DisplayUnits.DisplayUnitsRelativeLoudnessU : DisplayUnits.DisplayUnitsUnknown;
            }

            return loudnessUnitsStyle == LoudnessUnitsStyle.U ? DisplayUnits.DisplayUnitsAbsoluteLoudnessU : DisplayUnits.DisplayUnitsAbsoluteLoudnessK;
        }
        /// <summary>
        /// The target loudness uses absolute units and the other four use relative units. With
        /// style U, for example, the target shows DisplayUnitsAbsoluteLoudnessU and the rest show
        /// DisplayUnitsRelativeLoudnessU.
        /// </summary>
        private void UpdateUnitsLabel()
        {
            var riseDisplayUnits = SelectLoudnessMeterDisplayModeAndTextUnit(LoudnessDisplayMode.Absolute, this.lastSettingsValue.UnitsStyle);
            var loudnessDisplayUnits = SelectLoudnessMeterDisplayModeAndTextUnit(LoudnessDisplayMode.Relative, this.lastSettingsValue.UnitsStyle);
            targetLoudnessOffsetAssigner.SetDisplayUnits(riseDisplayUnits);
            targetVarianceAssigner.SetDisplayUnits(loudnessDisplayUnits);
            currentUnitsAssigner.SetDisplayUnits(loudnessDisplayUnits);
            loudnessRangeAssigner.SetDisplayUnits(loudnessDisplayUnits);
            max.SetDisplayUnits(loudnessDisplayUnits);
        }
        /// <summary>
        /// The three global callbacks act only on blocks whose LoudnessMeterGlobalControl flag is
        /// set, so a console-wide start, pause or reset reaches just the opted-in blocks and, from
        /// masters, their slaves.
        /// </summary>
        private void OnGlobalMeterStartCallback()
        {
            if (this.loudnessMeterEditAssigner.CurrentBoolValue.BoolValue)
            {
                this.ReduceOptions(LoudnessMeterProcess.DspTrigger.Start);
            }
        }
        private void OnGlobalMeterStopCallback()
        {
            if (this.loudnessMeterEditAssigner.CurrentBoolValue.BoolValue)
            {
                this.ReduceOptions(LoudnessMeterProcess.DspTrigger.Stop);
            }
        }
        /// <summary>
        /// After the reset trigger, TestSolution re-inserts the history slots for this block's
        /// group so the history state is rebuilt after a reset.
        /// </summary>
        private void OnGlobalMeterResetCallback()
        {
            if (this.loudnessMeterEditAssigner.CurrentBoolValue.BoolValue)
            {
                this.ReduceOptions(LoudnessMeterProcess.DspTrigger.Reset);
                this.TestSolution();
            }
        }
    }
}
