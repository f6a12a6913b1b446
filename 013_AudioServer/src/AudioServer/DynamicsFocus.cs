/*
 * Builds a family of parameter objects, each tying one control value to an AssistantStream. The
 * real-valued and bool-valued classes pass a static default to their base, plus numeric arguments
 * for real values. They then hand SetFunctions three collaborators: an assigner (knob, switch or
 * enum), snapshot storage bound to the stream's AutoSection, and a master/slave grouping. Most
 * UpdateHardware overrides make a single call on the stream, so each parameter reaches the stream
 * through one method of its own. The enum classes pass an option list and default to their base,
 * while the path-loader classes pass name strings and call no SetFunctions at all.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;

    /// <summary>
    /// Enum parameter restricted to the seven filter types in nextQuery, with LowPass12 as its
    /// default. It keeps no stream field of its own; both the snapshot storage and the hardware
    /// calls go through the inherited DisconnectDockingPane.
    /// </summary>
    internal class GroupSite : ContextSerializer
    {
        public GroupSite(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, windowCount, activeNames, nextQuery)
        {
            // The storage argument reads AutoSection through DisconnectDockingPane, so that
            // inherited member must already be usable once the base constructor call has finished
            // and this body runs.
            this.SetFunctions(
                new EnumGenericAssignerFunction<DynamicsFilterType>(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    StandardLegends.FilterTypeLegends,
                    this,
                    DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, this.DisconnectDockingPane.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Option list handed to the base together with the default; LowPass12, the default, is its
        /// first entry. The field is public and a List, so its contents are shared by every
        /// GroupSite and can be changed by any code that can reach it.
        /// </summary>
        public static readonly List<DynamicsFilterType> nextQuery = new List<DynamicsFilterType>
        {
            DynamicsFilterType.LowPass12,
            DynamicsFilterType.LowPass18,
            DynamicsFilterType.LowPass24,
            DynamicsFilterType.HighPass12,
            DynamicsFilterType.HighPass18,
            DynamicsFilterType.HighPass24,
            DynamicsFilterType.BandPass
        };
        /// <summary>
        /// Static field initializers run before the first instance is built, so this default is
        /// already set when the constructor passes it to the base, even though it is declared
        /// further down.
        /// </summary>
        private static readonly EnumValueEventArgs<DynamicsFilterType> windowCount =
            EnumValueEventArgs<DynamicsFilterType>.GetEnumValueEventArgs(DynamicsFilterType.LowPass12);

        /// <summary>
        /// The base update runs first, and then the two DisconnectDockingPane calls follow in this
        /// fixed order; FormDesigner uses the same pattern with different stream methods.
        /// </summary>
        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            this.DisconnectDockingPane.AddActivity();
            this.DisconnectDockingPane.ReplaceAspect();
        }
    }

    /// <summary>
    /// Real parameter shown as a time on a linear knob. Its base receives the default 0.0 and the
    /// numbers 0.0, 1000.0 and 1.0.
    /// </summary>
    internal class DriveContext : RealGenericFunction
    {
        /// <summary>
        /// Holds the same number as the first numeric base argument, but the constructor uses a
        /// literal, so editing this constant does not change what the base receives.
        /// </summary>
        public const double childContainer = 0;

        /// <summary>
        /// Matches the 1000.0 passed to the base; as with childContainer, the two are separate, and
        /// changing one leaves the other as it is.
        /// </summary>
        public const double filterHandle = 1000.0;

        /// <summary>
        /// Stream this parameter stores into and calls on update; it is set once in the constructor
        /// and read by both SetFunctions and UpdateHardware.
        /// </summary>
        private readonly AssistantStream rootUserData;

        public DriveContext(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, 0.0, 1000.0, 1.0)
        {
            // Must come before SetFunctions, because the storage argument below reads
            // rootUserData.AutoSection; with the two steps swapped, that read would see the field
            // still null.
            this.rootUserData = activeNames;
            // The knob uses LinkBehaviour.Offset and is paired with offset snapshot storage and
            // offset-relative grouping, the same trio used by every real class here except
            // EmulatorEventArgs.
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsTime,
                    StandardLegends.DynHoldLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        /// <summary>
        /// Default 0.0, the same number as the first numeric base argument. The object is a single
        /// static instance shared by all DriveContext objects.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

        private void DeployAssistant()
        {
        }
        
        /// <summary>
        /// Calls only ListMethod on the stream and, unlike GroupSite, does not run
        /// base.UpdateHardware first.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.rootUserData.ListMethod();
        }
    }

    /// <summary>
    /// Path-loader parameter whose base gets the bool flag, the stream, OptionsHelper.reasonCount
    /// and the two strings in nextUri. No SetFunctions call is made here.
    /// </summary>
    internal class VectorResolver : PathLoader
    {
        private readonly AssistantStream rootUserData;

        public VectorResolver(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            bool activeNames,
            AssistantStream colorEnabled)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, OptionsHelper.reasonCount, nextUri)
        {
            // Kept so that UpdateHardware can reach the stream; the same stream object is also
            // handed to the base.
            this.rootUserData = colorEnabled;
        }

        /// <summary>
        /// Two name strings, a short form and a longer form, passed together to the base
        /// constructor.
        /// </summary>
        private static readonly string[] nextUri =
            {
                "CpIN",
                "Comp IN"
            };

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// The single hardware step for this parameter is BatchBuildResource on the stored stream.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.rootUserData.BatchBuildResource();
        }
    }

    /// <summary>
    /// Real parameter shown as gain on a skew-scaled knob, with base numbers 0.0 and 24.0 and
    /// default 0.0.
    /// </summary>
    internal class ProjectEventArgs : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// The last base argument, 0.009999999776482582, is exactly the float 0.01f widened to
        /// double: 0.01 rounded to single precision and then stored as a double.
        /// </summary>
        public ProjectEventArgs(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, 0.0, 24.0, 0.009999999776482582) // 24dB max knee
        {
            // Assigned before SetFunctions for the same reason as in DriveContext: the storage
            // argument reads AutoSection from this field.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.DynKneeLegends,
                    this,
                    false,
                    ScaleType.Skew,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        private static readonly RealValueEventArgs windowCount =
            new RealValueEventArgs(0.0);

        private void DeployAssistant()
        {
        }
        
        /// <summary>
        /// Forwards the update to ListProject on the stream, with no base call.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.rootUserData.ListProject();
        }
    }

    /// <summary>
    /// Gain knob on a skew scale whose base call passes only the default and 0.0 and 40.0, leaving
    /// out the fourth 1.0 argument that DriveContext passes.
    /// </summary>
    internal class WindowTree : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public WindowTree(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(
                windowCount,
                0.0,
                40.0)
        {
            // The field has to be set before SetFunctions, since the storage argument reads
            // rootUserData.AutoSection.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.DynMakeUpGainLegends,
                    this,
                    false,
                    ScaleType.Skew,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to InsertActivator on the stream.
            this.rootUserData.InsertActivator();
        }
    }

    /// <summary>
    /// Bool switch labelled with DynPeakModeLegends and defaulting to false. NetworkDesigner is
    /// built the same way and differs only in the stream method its UpdateHardware calls.
    /// </summary>
    internal class LineInvoker : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;
        public LineInvoker(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, false)
        {
            // Set before SetFunctions because the snapshot storage reads this field's AutoSection.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    StandardLegends.DynPeakModeLegends,
                    this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// BoolValueEventArgs.False is a shared static member, so all LineInvoker objects start
        /// from the same default object.
        /// </summary>
        private static readonly BoolValueEventArgs windowCount =
            BoolValueEventArgs.False;

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            // Forwards to IncreaseLine on the stream.
            this.rootUserData.IncreaseLine();
        }
    }

    /// <summary>
    /// Real parameter whose base receives the default 1.0 and the numbers 1.0, 1e12, NaN and 30.0.
    /// It is built the same way as FormCollection and differs only in UpdateHardware. Its knob,
    /// like FormCollection's, passes true as the sixteenth argument, where the other knobs pass
    /// false.
    /// </summary>
    internal class TemplateCollection : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public TemplateCollection(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, 1.0, 1e12, double.NaN, 30.0)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsPercentRatio,
                    StandardLegends.DynRatioLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    true,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        /// <summary>
        /// Default 1.0 equals the first numeric base argument, so a new instance starts at that
        /// number.
        /// </summary>
        private static readonly RealValueEventArgs windowCount =
            new RealValueEventArgs(1.0);

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to ExtractXmlFile on the stream, whereas FormCollection calls
            // DisposeToolbar.
            this.rootUserData.ExtractXmlFile();
        }
    }

    /// <summary>
    /// Time knob whose base receives 10.0 and 1200 (an int literal that converts to double) and
    /// then two NaN values.
    /// </summary>
    internal class AddinLoader : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public AddinLoader(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(
                windowCount,
                10.0,
                1200,
                double.NaN,
                double.NaN)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsTime,
                    StandardLegends.DynReleaseLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        /// <summary>
        /// Default 100.0, which lies between the 10.0 and 1200 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to CloneProject on the stream.
            this.rootUserData.CloneProject();
        }
    }

    /// <summary>
    /// Bool switch labelled with ExtSidechainLegends, defaulting to false, with the usual switch,
    /// snapshot and link-to-master trio.
    /// </summary>
    internal class DeviceScope : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;
        public DeviceScope(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, false)
        {
            // Needed before SetFunctions, whose storage argument reads AutoSection from it.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    StandardLegends.ExtSidechainLegends,
                    this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            // Forwards to CloseSymbol on the stream.
            this.rootUserData.CloseSymbol();
        }
    }

    /// <summary>
    /// Thin ToolboxContext subclass: the constructor only forwards its arguments and keeps no
    /// stream field.
    /// </summary>
    internal class ConditionType : ToolboxContext
    {
        public ConditionType(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames)
        {
        }

        /// <summary>
        /// Reaches its target through the inherited ParentBlock instead of a stream field, and does
        /// not call base.UpdateHardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.ParentBlock.ClearTextFile();
        }
    }

    /// <summary>
    /// Frequency knob whose base receives 1000 and 15000 as int literals and then two NaN values.
    /// It is the only real class here using the Factor storage and grouping variants, while its
    /// knob still passes LinkBehaviour.Offset.
    /// </summary>
    internal class EmulatorEventArgs : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public EmulatorEventArgs(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(
                windowCount,
                1000,
                15000,
                double.NaN,
                double.NaN)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsFreq,
                    StandardLegends.FreqLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new FactorRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this, null));
        }

        /// <summary>
        /// Default 5000.0, which lies between the 1000 and 15000 given to the base.
        /// </summary>
        private static readonly RealValueEventArgs windowCount =
            new RealValueEventArgs(5000.0);

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to AttachCondition on the stream.
            this.rootUserData.AttachCondition();
        }
    }

    /// <summary>
    /// Same shape as GroupSite but limited to four filter types and defaulting to HighPass12. Its
    /// UpdateHardware runs the base update and then calls PublishCommand and LoadAddin.
    /// </summary>
    internal class FormDesigner : ContextSerializer
    {
        public FormDesigner(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, windowCount, activeNames, nextQuery)
        {
            this.SetFunctions(
                new EnumGenericAssignerFunction<DynamicsFilterType>(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    StandardLegends.FilterTypeLegends,
                    this,
                    DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, this.DisconnectDockingPane.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// GroupSite.nextQuery minus the three low-pass entries, in the same order; the default
        /// HighPass12 is its first entry.
        /// </summary>
        public static readonly List<DynamicsFilterType> nextQuery = new List<DynamicsFilterType>
        {
            DynamicsFilterType.HighPass12,
            DynamicsFilterType.HighPass18,
            DynamicsFilterType.HighPass24,
            DynamicsFilterType.BandPass
        };
        /// <summary>
        /// Static, so it is initialized before the constructor hands it to the base, despite being
        /// declared after the constructor.
        /// </summary>
        private static readonly EnumValueEventArgs<DynamicsFilterType> windowCount =
            EnumValueEventArgs<DynamicsFilterType>.GetEnumValueEventArgs(DynamicsFilterType.HighPass12);

        /// <summary>
        /// The base update comes first, followed by the two DisconnectDockingPane calls in this
        /// order.
        /// </summary>
        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            this.DisconnectDockingPane.PublishCommand();
            this.DisconnectDockingPane.LoadAddin();
        }
    }

    /// <summary>
    /// Built exactly like VectorResolver but with its own two names. Its UpdateHardware calls
    /// DisconnectWindow.
    /// </summary>
    internal class ToolboxDictionary : PathLoader
    {
        private readonly AssistantStream rootUserData;
        public ToolboxDictionary(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            bool activeNames,
            AssistantStream colorEnabled)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, OptionsHelper.reasonCount, nextUri)
        {
            // Kept only for UpdateHardware; the base also receives this stream.
            this.rootUserData = colorEnabled;
        }

        /// <summary>
        /// A short and a long name string, passed together to the base.
        /// </summary>
        private static readonly string[] nextUri =
            {
                "DeIN",
                "DeEsser IN"
            };

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            this.rootUserData.DisconnectWindow();
        }
    }

    /// <summary>
    /// Bool switch that labels itself with its own three strings instead of a StandardLegends
    /// entry. It defaults to false and calls DisposeAssistant on update.
    /// </summary>
    internal class CommandSerializer : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public CommandSerializer(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, false)
        {
            // Must precede SetFunctions, since the storage argument reads AutoSection from this
            // field.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    nextUri,
                    this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Three name strings of increasing length, handed to the switch as its legends.
        /// </summary>
        private static readonly string[] nextUri =
            {
                "DEs",
                "DeEss",
                "DeEsser"
            };
        /// <summary>
        /// Shared default object, the same BoolValueEventArgs.False used by the other false-default
        /// switches.
        /// </summary>
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
        
        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to DisposeAssistant on the stream.
            this.rootUserData.DisposeAssistant();
        }
    }

    /// <summary>
    /// Same legends, default and collaborators as LineInvoker; only the stream method in
    /// UpdateHardware differs.
    /// </summary>
    internal class NetworkDesigner : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;
        public NetworkDesigner(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, false)
        {
            // Set first so the snapshot storage below can read AutoSection from it.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    StandardLegends.DynPeakModeLegends,
                    this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }
        
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            // Forwards to ClearProject on the stream.
            this.rootUserData.ClearProject();
        }
    }

    /// <summary>
    /// Built the same way as TemplateCollection: default 1.0, and base numbers 1.0, 1e12, NaN and
    /// 30.0.
    /// </summary>
    internal class FormCollection : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public FormCollection(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, 1.0, 1e12, double.NaN, 30.0)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsPercentRatio,
                    StandardLegends.DynRatioLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    true,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        
        /// <summary>
        /// Default 1.0, the same number as the first numeric base argument.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1.0);

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            // Forwards to DisposeToolbar on the stream.
            this.rootUserData.DisposeToolbar();
        }
    }

    /// <summary>
    /// Bool switch labelled by its own two strings. Its default windowCount is True, the only bool
    /// class here not defaulting to False, while the second base argument is still false as in the
    /// others.
    /// </summary>
    internal class AddinStack : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;
        public AddinStack(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(windowCount, false)
        {
            // Set before SetFunctions because the storage argument reads rootUserData.AutoSection.
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    nextUri,
                    this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Two name strings, short and long, used as the switch's legends.
        /// </summary>
        private static readonly string[] nextUri =
            {
                "Splt",
                "Split"
            };
        /// <summary>
        /// Every new AddinStack therefore starts from BoolValueEventArgs.True.
        /// </summary>
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.True;
        
        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Forwards to ProcessBitmap on the stream.
            this.rootUserData.ProcessBitmap();
        }
    }

    /// <summary>
    /// Gain knob on a skew scale whose base receives -48 and 0 as int literals and then two NaN
    /// values.
    /// </summary>
    internal class EmulatorLayout : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public EmulatorLayout(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            AssistantStream activeNames)
            : base(
                windowCount,
                -48,
                0,
                double.NaN,
                double.NaN)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.DynThresholdLegends,
                    this,
                    false,
                    ScaleType.Skew,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    this.rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        /// <summary>
        /// Default 0.0 equals the second numeric base argument, whereas DriveContext's default
        /// matches its first.
        /// </summary>
        private static readonly RealValueEventArgs windowCount =
            new RealValueEventArgs(0.0);

        private void DeployAssistant()
        {
        }
        
        protected override void UpdateHardware()
        {
            // Forwards to InsertContext on the stream.
            this.rootUserData.InsertContext();
        }
    }
}
