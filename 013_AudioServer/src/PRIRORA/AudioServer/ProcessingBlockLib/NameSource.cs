/*
 * Builds the name processing block of a path and the functions behind its label. NameBlock stores
 * a NameGenericFunction, which picks a MappedNameAssignerFunction for PerMatrix and PerMatrixChan
 * paths and a FunctionSerializer otherwise, and raises NameChanged when that function updates
 * hardware. On output, NameGenericAssignerFunction gathers the name value, its own labels, the
 * labels of a single master and, when long names are enabled, route names from a NameLabelOverride
 * into NameDisplayParameters, then lets each channel-name option fill in its part. NameBlock also
 * registers a NAMEs console level with commands to list master regularities, show path names and
 * set a long name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.AudioServer.CentreSectionLib;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;

using PRIRORA.CmdInterp;

using PRIRORA.GenericFunctionLib;

using PRIRORA.NetworkTypes;

using PRIRORA.AudioServer.PathLib;


using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

using PRIRORA.UtilsLib;
using AudioServer;

#pragma warning disable CA1000

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// Name function for paths whose label shows the group and index mapped from the path number map viewer.
    /// </summary>
    internal class MappedNameAssignerFunction : NameGenericAssignerFunction
    {
        /// <summary>
        /// Present only for non-slave regularities; slave instances never subscribe to map changes.
        /// </summary>
        private readonly PathNumMapViewerControl mapViewerControl;
        /// <summary>
        /// Group and index last read from the map; both stay 0 until a map change maps them, which
        /// the labels show as "-:0".
        /// </summary>
        private int mappedGroup;
        private int mappedIndex;

        internal MappedNameAssignerFunction(string name, AssignerRegularity regularity, int regular, int numberRegulars, string initialName, NameGenericFunction containingNameFunction)
            : base(name, regularity, regular, numberRegulars, initialName, containingNameFunction, false)
        {
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
                mapViewerControl.ValueChanged += OnMapViewerValueChanged;
            }
        }

        /// <summary>
        /// Slave paths are labelled with their regular number, such as "&lt;label&gt; 5" for
        /// regular 5; other paths use the mapped group and index, so an unmapped path reads
        /// "&lt;label&gt; -:0".
        /// </summary>
        protected override string GetLabelName()
        {
            var label = new StringBuilder();
            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                label.Append(AssignerRegularityPathNameHelper.PathNameLabel(Regularity)).Append(" ").Append(Regular);
            }
            else
            {
                label.Append(AssignerRegularityPathNameHelper.PathNameLabel(Regularity)).Append(" ").Append(mappedGroup == 0 ? "-" : Matrices.CloneFunction(mappedGroup)).Append(":").Append(mappedIndex);
            }
            return label.ToString();
        }

        /// <summary>
        /// Same scheme as GetLabelName but with the short label and no space between label and
        /// group, such as "&lt;short&gt;-:0"; slave paths keep the space before the regular.
        /// </summary>
        protected override string GetShortLabelName()
        {
            var label = new StringBuilder();
            if (AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                label.Append(AssignerRegularityPathNameHelper.PathNameShortLabel(Regularity)).Append(" ").Append(Regular);
            }
            else
            {
                label.Append(AssignerRegularityPathNameHelper.PathNameShortLabel(Regularity)).Append(mappedGroup == 0 ? "-" : Matrices.CloneFunction(mappedGroup)).Append(":").Append(mappedIndex);
            }
            return label.ToString();
        }

        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            // Regular is the index into the viewer's display numbers; -1 there means no display
            // number, which resets group and index to 0.
            int displayNumber = mapViewerControl.DisplayNumbers[Regular];
            int group = 0;
            int index = 0;
            if (displayNumber != -1)
            {
                TempestCentreSection.TheCentreSection.SaveStub.DisposeAddin(displayNumber, out group, out index);
            }

            // Outputs are refreshed only when group or index actually changes, so repeated map
            // events with the same result do not trigger a refresh.
            if (group != mappedGroup || index != mappedIndex)
            {
                mappedGroup = group;
                mappedIndex = index;
                containingNameFunction.RefreshOutputs();
            }
        }
    }

    /// <summary>
    /// Generic function holding a path's name value; chooses its assigner function from the
    /// regularity and wires snapshot storage and master/slave grouping to it.
    /// </summary>
    internal class NameGenericFunction : GenericFunction
    {
        private readonly NameBlock containingNameBlock;

        public NameGenericFunction(string name, AssignerRegularity regularity, int regular, int numberRegulars, NameValueEventArgs initialValue, NameBlock containingNameBlock, bool longNameCapable)
            : base(initialValue, false)
        {
            this.containingNameBlock = containingNameBlock;

            NameGenericAssignerFunction assignerFunction;
            // Matrix paths get map-based labels and are built with long names off, so
            // longNameCapable only reaches FunctionSerializer.
            if (regularity == AssignerRegularity.PerMatrix || regularity == AssignerRegularity.PerMatrixChan)
            {
                assignerFunction = new MappedNameAssignerFunction(name, regularity, regular, numberRegulars, "Name", this);
            }
            else
            {
                assignerFunction = new global::AudioServer.FunctionSerializer(name, regularity, regular, numberRegulars, "Name", this, longNameCapable);
            }

            SetFunctions(assignerFunction,
                new SnapshotStorageGenericStorage(this, containingNameBlock.AutoSection, null),
                new NameMasterSlaveGenericGrouping(this));
        }

        public NameBlock ContainingNameBlock => containingNameBlock;

        public NameValueEventArgs CurrentName => CurrentValue as NameValueEventArgs;

        /// <summary>
        /// Returns null both when the block has no master and when it has several, so
        /// GetAvailableMasterNames falls back to empty master names in either case.
        /// </summary>
        public NameGenericFunction GetSingleMaster()
        {
            var masters = containingNameBlock.GetMasterNameFunctions();
            if (masters.Count != 1)
            {
                return null;
            }
            return masters[0];
        }

        /// <summary>
        /// For a name, the hardware update is only a notification: it raises the containing block's
        /// NameChanged event.
        /// </summary>
        protected override void UpdateHardware()
        {
            containingNameBlock.NotifyNameChanged();
        }
    }

    /// <summary>
    /// Base for name assigner functions: turns incoming name edits into new name values and builds
    /// the displayed output, with subclasses supplying the long and short labels.
    /// </summary>
    internal abstract class NameGenericAssignerFunction : GenericAssignerFunction
    {
        protected static readonly SeverityTraceSource Logger = new SeverityTraceSource("NameGenericAssignerFunction");

        protected readonly NameGenericFunction containingNameFunction;
        /// <summary>
        /// Null unless long names are enabled; then it supplies the input route names passed into
        /// the display parameters.
        /// </summary>
        private readonly NameLabelOverride nameLabelOverride;
        private readonly bool isLongNameCapable;

        protected abstract string GetLabelName();

        protected abstract string GetShortLabelName();

        internal NameGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int numberRegulars, string initialName, NameGenericFunction containingNameFunction, bool longNameCapable = false)
            : base(name, regularity, regular, numberRegulars, DisplayAs.DisplayAsInt, new[] { initialName }, containingNameFunction, DisplayUnits.DisplayUnitsUnknown)
        {
            this.containingNameFunction = containingNameFunction;
            isLongNameCapable = longNameCapable;
            if (isLongNameCapable)
            {
                // UpdateFunctionDisplay is handed over so that route name or A/B selection changes
                // refresh this function's display.
                nameLabelOverride = new NameLabelOverride(UpdateFunctionDisplay, Regularity, Regular);
            }
        }

        /// <summary>
        /// The new value is always built from the current ungrouped value; only a
        /// LongNameSetValueEventArgs input adds an edit status and long name, and any other input
        /// passes null for both. ignoreAction is always false, so every input is acted on.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {

            var currentUngroupedVal = currentUngroupedValue as NameValueEventArgs;
            PriroraAssert.Assert(currentUngroupedVal!= null, "curUngroupedNameVal != null");

            Logger.TraceEvent(TraceEventType.Verbose, 0,
                "processing an input {0} current is {1}", linkedRawInputVal,
                currentUngroupedVal);

            NameValueEventArgs newValue;

            if (linkedRawInputVal is LongNameSetValueEventArgs)
            {
                newValue = new NameValueEventArgs(currentUngroupedVal,
                    ((LongNameSetValueEventArgs)linkedRawInputVal).LongNameEditStatus, ((LongNameSetValueEventArgs)linkedRawInputVal).LongName);
            }
            else
            {
                newValue = new NameValueEventArgs(currentUngroupedVal, null, null);
            }

            ignoreAction = false;
            return newValue;
        }

        /// <summary>
        /// The displayed value comes from DriveManager.OrderResource for the built parameters. With
        /// long names enabled it is wrapped, and each option in
        /// ChannelNameOptionHelper.PriorityOrder fills in its field, skipping options with no
        /// generator; otherwise the plain value is returned.
        /// </summary>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            var nameDisplayParams = CreateNameDisplayParams(currentDisplayVal);
            var namedValue = DriveManager.OrderResource(nameDisplayParams);

            ChannelNameOptionDisplayValueEventArgs channelNameOptionValue = null;
            if (isLongNameCapable)
            {
                channelNameOptionValue = new ChannelNameOptionDisplayValueEventArgs(namedValue);
                foreach (ChannelNameOption channelNameOption in ChannelNameOptionHelper.PriorityOrder)
                {
                    var nameGenerator = NameDisplayFactory.GetDisplayOption(channelNameOption);
                    nameGenerator?.GenerateNameDisplay(nameDisplayParams, channelNameOptionValue);
                }

                channelNameOptionValue.FormatCompString = NameDisplayFactory.GetFormatCompString(nameDisplayParams);
            }

            Logger.TraceEvent(TraceEventType.Verbose, 0,
                "NameGenericAssignerFunction: ConvertToOutput called for {0} {1}, returning: {2}", Regularity, Regular,
                channelNameOptionValue ?? (ValueEventArgs)namedValue);

            return channelNameOptionValue ?? (ValueEventArgs)namedValue;

        }

        /// <summary>
        /// Item1 is the master's long label and Item2 its short label. Both stay empty when there
        /// is not exactly one master, or when the master's assigner function is not a
        /// NameGenericAssignerFunction, which is also logged as an error.
        /// </summary>
        private Tuple<string, string> GetAvailableMasterNames()
        {
            string logicalDisplayName = string.Empty;
            string logicalSearchName = string.Empty;

            var masterFunction = containingNameFunction.GetSingleMaster();
            if (masterFunction != null)
            {
                var nameGenericFunction = masterFunction.GenericAssignerFunction as NameGenericAssignerFunction;
                if (nameGenericFunction != null)
                {
                    logicalDisplayName = nameGenericFunction.GetLabelName();
                    logicalSearchName = nameGenericFunction.GetShortLabelName();
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Error, 0,
                        "GetAvailableMasterNames found Master function with assigner function of unsupported type {0}",
                        masterFunction.GenericAssignerFunction.GetType());
                }
            }

            return new Tuple<string, string>(logicalDisplayName, logicalSearchName);
        }

        /// <summary>
        /// Expects a NameValueEventArgs. Route names are null when long names are off, and
        /// otherwise a copy of the list chosen by the A/B selection.
        /// </summary>
        private NameDisplayParameters CreateNameDisplayParams(ValueEventArgs nameValueArgs)
        {
            var nameValue = nameValueArgs as NameValueEventArgs;
            PriroraAssert.Assert(nameValue != null, "currentNameDisplayVal != null");

            var available = GetAvailableMasterNames();
            var nameDisplayParams = new NameDisplayParameters(containingNameFunction, nameValue,
                GetLabelName(), GetShortLabelName(), 
                available.Item1, available.Item2,
                AssignerRegularityHelper.IsSlaveRegularity(Regularity), Regularity, Regular,
                nameLabelOverride?.DeployCommand());

            return nameDisplayParams;
        }

        /// <summary>
        /// Callback given to NameLabelOverride; forwards to CallUpdateDisplay.
        /// </summary>
        private void UpdateFunctionDisplay()
        {
            CallUpdateDisplay();
        }
    }

    /// <summary>
    /// Processing block for a path's name; owns one NameGenericFunction named "PathLabel" and
    /// exposes name changes as an event.
    /// </summary>
    internal class NameBlock : ProcessingBlock
    {
        public static readonly SeverityTraceSource Logger = new SeverityTraceSource("NameBlock");
        private readonly NameGenericFunction nameFunction;

        /// <summary>
        /// A static constructor runs once for the type, so the NAMEs command level is registered
        /// once however many blocks exist.
        /// </summary>
        static NameBlock()
        {
            RegisterCommands();
        }

        public NameBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, bool longNameCapable)
            : base(regularity, regular, autoSection, LedColourType.Red, false, false)
        {
            AddGroupAwareFunction();
            StoreFunction(nameFunction = new NameGenericFunction("PathLabel", regularity, regular, 0, new NameValueEventArgs(), this, longNameCapable), null);
        }

        /// <summary>
        /// Only master blocks that are NameBlocks contribute; others are dropped, so the list can
        /// be shorter than the number of masters.
        /// </summary>
        internal List<NameGenericFunction> GetMasterNameFunctions()
        {
            var masters = GroupingAwareFunction.GetMasterBlocks();
            return masters.OfType<NameBlock>().Select(block => block.nameFunction).ToList();
        }

        public NameValueEventArgs CurrentName => nameFunction.CurrentName;

        internal void NotifyNameChanged()
        {
            OnNameChanged();
        }

     
        public event EventHandler NameChanged;

        protected virtual void OnNameChanged()
        {
            // The delegate is copied first so a handler removed between the check and the call
            // cannot cause a null invocation.
            var handler = NameChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        #region CommandLine interface

        /// <summary>
        /// Prints each master regularity with its numeric value, which is the form SHOW and SETLong
        /// expect as their first argument.
        /// </summary>
        private static void ShowRegularities()
        {
            Console.WriteLine("Regularities available are:");
            foreach (AssignerRegularity regularity in Enum.GetValues(typeof(AssignerRegularity)))
            {
                if (regularity.IsMasterRegularity())
                {
                    Console.WriteLine("{0} {1}", (int)regularity, regularity);
                }
            }
        }

        /// <summary>
        /// Reads regularity and regular from the command line and rejects undefined or non-master
        /// regularities. It then prints the master path's names followed by those of every path in
        /// InsertPath; with no such paths, a message is printed after the master names.
        /// </summary>
        private static void ShowNamesCommand()
        {
            int regularity;
            int regular;

            Singleton<Interp>.Instance.GetInt(out regularity);
            Singleton<Interp>.Instance.GetInt(out regular);

            if (!Enum.IsDefined(typeof(AssignerRegularity), regularity))
            {
                Console.WriteLine("Regularity {0} is not a valid regularity. Use REG to see valid entries", regularity);
                return;
            }

            var masterAsr =(AssignerRegularity)regularity;

            if (!masterAsr.IsMasterRegularity())
            {
                Console.WriteLine("Regularity {0} is not a Master regularity. Use REG to see valid entries", masterAsr);
                return;
            }

            var pathFormatter = DiskLoader.IncreaseProject.ConnectPath(masterAsr, regular);

            if (pathFormatter == null)
            {
                Console.WriteLine("Couldn't find formatted entry for {0} {1}", masterAsr, regular);
                return;
            }

            ShowPathNames(pathFormatter.UpdateWindow);

            var paths = pathFormatter.InsertPath.ToList();
            if(paths.Count == 0)
            {
                Console.WriteLine("{0} {1} doesn't have a format, so doesn't have any slaves to show", masterAsr, regular);
            }
                
            foreach (var path in paths)
            {
                ShowPathNames(path);
            }
        }

        private static void SetLongNameCommand()
        {
            SetLongName();
        }
        /// <summary>
        /// Arguments are regularity, regular, slave index, and then the rest of the line as the
        /// name. A slave index of 0 or more picks that entry of InsertPath, so 2 with three slaves
        /// sets the third and 3 reports a bad index; any negative index sets the master path
        /// itself.
        /// </summary>
        private static void SetLongName()
        {
            int regularity;
            int regular;
            int slaveReg;

            Singleton<Interp>.Instance.GetInt(out regularity);
            Singleton<Interp>.Instance.GetInt(out regular);
            Singleton<Interp>.Instance.GetInt(out slaveReg);
            var newName = Singleton<Interp>.Instance.RestOfLine();

            Console.WriteLine("regularity {0}, reg {1}, slreg {2}, str '{3}'", regularity, regular, slaveReg, newName);

            if (!Enum.IsDefined(typeof(AssignerRegularity), regularity))
            {
                Console.WriteLine("Regularity {0} is not a valid regularity. Use REG to see valid entries", regularity);
                return;
            }

            var masterAsr = (AssignerRegularity)regularity;

            if (!masterAsr.IsMasterRegularity())
            {
                Console.WriteLine("Regularity {0} is not a Master regularity. Use REG to see valid entries", masterAsr);
                return;
            }

            var pathFormatter = DiskLoader.IncreaseProject.ConnectPath(masterAsr, regular);

            if (pathFormatter == null)
            {
                Console.WriteLine("Couldn't find formatted entry for {0} {1}", masterAsr, regular);
                return;
            }

            if (slaveReg >= 0)
            {
                var pathsAtThisSlaveIndex = pathFormatter.InsertPath.ToArray();

                if (pathsAtThisSlaveIndex.Length == 0)
                {
                    Console.WriteLine("{0} {1} doesn't have a format, so doesn't have any slaves to set", masterAsr, regular);
                    return;
                }
                if (slaveReg < pathsAtThisSlaveIndex.Length)
                {
                    SetPathLongName(pathsAtThisSlaveIndex[slaveReg], newName);
                    return;
                }
                Console.WriteLine("bad slave index {0}", slaveReg);
                return;
            }
            SetPathLongName(pathFormatter.UpdateWindow, newName);
        }

        /// <summary>
        /// Keeps the rest of the current name and marks the long name as user-edited before setting
        /// it on the generic function.
        /// </summary>
        private static void SetPathLongName(Path path, string longName)
        {
            var nameBlock = path.GetProcessingBlock(Path.ProcessingBlockType.NameBlock) as NameBlock;
            if (nameBlock == null)
            {
                Console.WriteLine("Path {0} doesn't have a name block to set", path);
                return;
            }

            var currentValue = nameBlock.nameFunction.CurrentName;
            var newValue = new NameValueEventArgs(currentValue, NameEditStatus.User, longName);
            nameBlock.nameFunction.GenericAssignerFunction.GenericFunction.SetValue(newValue, false);
        }

        private static void ShowPathNames(Path path)
        {

            var nameBlock = path.GetProcessingBlock(Path.ProcessingBlockType.NameBlock) as NameBlock;
            if (nameBlock == null)
            {
                Console.WriteLine("Path {0} doesn't have a name block to show", path);
                return;
            }

            nameBlock.ShowNames();
        }

        /// <summary>
        /// Prints the assigner function and the last value it displayed, not the stored current
        /// name.
        /// </summary>
        private void ShowNames()
        {
            Console.WriteLine("'Func {0}': Names are :{1}", nameFunction.GenericAssignerFunction, nameFunction.GenericAssignerFunction.LastDisplayedValue.ToDisplayString());
        }

        /// <summary>
        /// All three commands sit under the NAMEs level of the console interpreter.
        /// </summary>
        private static void RegisterCommands()
        {
            var nameLevel = new CmdLevel("NAMEs", "Channel names diagnostics");
            nameLevel.AddCmd(new Cmd("REG", "Shows the regularity numbers taken by other commands",
                                     ShowRegularities));
            nameLevel.AddCmd(new Cmd("SETLong", "<MasterRegularity> <MasterRegular> <SlaveIndex | -1> <Name> Sets the long name for path",
                                      SetLongNameCommand));
            nameLevel.AddCmd(new Cmd("SHOW", "<MasterRegularity> <MasterRegular> Displays the names for path",
                                      ShowNamesCommand));
            Singleton<Interp>.Instance.AddCmd(nameLevel);
        }



    }
    #endregion CommandLine interface
}
