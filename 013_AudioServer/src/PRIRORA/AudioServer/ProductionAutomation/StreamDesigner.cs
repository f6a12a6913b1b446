/*
 * Sets up the production automation control functions: an enable switch, a showfile-control flag
 * and, for each ControllerPathType, an integer knob counting enabled paths. The constructor first
 * asserts that both static lookup tables cover every path type. It then creates one BookmarkList
 * per path, whose maximum is the number of regulars for that path's regularity. Callers read the
 * two flags through the bool properties, and fetch a path's knob through DeployCommand to
 * subscribe to its sessionCount event, which fires whenever that knob's UpdateHardware override
 * runs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using Constants = PRIRORA.NetworkTypes.Constants;
using MethodContext = AudioServer.MethodContext;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    internal class StreamDesigner
    {
        #region member variables

        private readonly RegistryToken enableFunction;
        private readonly MethodContext showfileControlEnabledFunction;
        /// <summary>
        /// Filled in the constructor with exactly one knob per ControllerPathType value, so lookups
        /// by any defined path type succeed.
        /// </summary>
        private readonly Dictionary<ControllerPathType, BookmarkList> numPathsEnabledFunctions = new Dictionary<ControllerPathType, BookmarkList>();

        #endregion

        #region static data

        /// <summary>
        /// Must hold an entry for every ControllerPathType; the constructor asserts this, and
        /// DisposeStream indexes it to size each knob.
        /// </summary>
        private static readonly Dictionary<ControllerPathType, AssignerRegularity> pathRegularities = new Dictionary<ControllerPathType, AssignerRegularity>
                                                                                                 {
                                                                                                     { ControllerPathType.Channel, AssignerRegularity.PerControllerChan },
                                                                                                     { ControllerPathType.Master,  AssignerRegularity.PerControllerMaster}
                                                                                                 };

        /// <summary>
        /// Short and long display names for each path's knob, passed unchanged to BookmarkList; it
        /// also needs one entry per path type.
        /// </summary>
        private static readonly Dictionary<ControllerPathType, string[]> pathNames = new Dictionary<ControllerPathType, string[]>
                                                                                           {
                                                                                               {ControllerPathType.Channel, new string[] {"Chan", "Channel Paths Enabled"}},
                                                                                               {ControllerPathType.Master,  new string[] {"Mast", "Master Paths Enabled"}}
                                                                                           };

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new ProductionAutomationFunctions instance.
        /// </summary>
        public StreamDesigner(ProdAutoSystem system)
        {
            // These checks run before the loop below, which indexes both tables by every enum
            // value and would otherwise throw KeyNotFoundException for a missing entry.
            PriroraAssert.Assert(Enum.GetValues(typeof(ControllerPathType)).Length == pathRegularities.Count);
            PriroraAssert.Assert(Enum.GetValues(typeof(ControllerPathType)).Length == pathNames.Count);

            foreach (ControllerPathType controlPath in Enum.GetValues(typeof(ControllerPathType)))
            {
                // The id is built from the enum name, e.g. "NumChannelPathsEnabled". The knob's
                // maximum is the regular count for that path's regularity.
                numPathsEnabledFunctions.Add(controlPath, new BookmarkList("Num" + controlPath + "PathsEnabled", AssignerRegularity.PerConsole, 0, 0, pathNames[controlPath], DisposeStream(controlPath), controlPath));
            }

            enableFunction = new RegistryToken("ProductionAutomationEnable", AssignerRegularity.PerConsole, 0, 0);
            showfileControlEnabledFunction = new MethodContext("ProductionAutomationShowfileControlEnabled", AssignerRegularity.PerConsole, 0, 0, system);
        }

        #endregion

        #region Properties

        public bool DisposeGroup { get { return enableFunction.CurrentBoolValue.BoolValue; } }
        public bool QuoteActivity { get { return showfileControlEnabledFunction.CurrentBoolValue.BoolValue; } }

        /// <summary>
        /// Number of regulars for the path's regularity; this becomes the upper value of that
        /// path's knob.
        /// </summary>
        public static int DisposeStream(ControllerPathType controlPath)
        {
            return AssignerRegularityHelper.NumRegulars(pathRegularities[controlPath]);
        }

        public static AssignerRegularity BatchBuildEmulator(ControllerPathType controlPath)
        {
            return pathRegularities[controlPath];
        }

        #endregion

        /// <summary>
        /// Returns the shared knob instance created in the constructor; a path value outside the
        /// enum throws KeyNotFoundException.
        /// </summary>
        public BookmarkList DeployCommand(ControllerPathType controlPath)
        {
            return numPathsEnabledFunctions[controlPath];
        }

        public static int ReplacePage()
        {
            return Constants.Sizes.NumQuickLoadShowfiles;
        }
    }

    /// <summary>
    /// A bool function that defaults to false, with a switch assigner using switchNames, storage in
    /// the showfile under the ProductionAutomation item type, and no grouping.
    /// </summary>
    internal class RegistryToken : GenericFunctionLib.BoolGenericFunction
    {
        #region Static

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.GetBoolValueEventArgs(false);

        private static readonly string[] switchNames = { "Enbl", "Automation Control Enabled" };
        #endregion
        public RegistryToken(string id, AssignerRegularity regular, int edit, int index)
            : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(id, regular, edit, index, switchNames, this),
                         new GenericFunctionLib.ShowfileStorageGenericStorage(this, GenericFunctionLib.GenericStorageProjectItemType.ProductionAutomation),
                         new GenericFunctionLib.NoGenericGrouping(this));
        }

        #region Overrides of PersistentFunction

        /// <summary>
        /// Left empty, so changing this switch drives no hardware and raises nothing here.
        /// </summary>
        protected override void UpdateHardware()
        {
        }

        #endregion
    }

    internal class BookmarkList : GenericFunctionLib.IntRealGenericFunction
    {
        private readonly ControllerPathType pathType;
        /// <summary>
        /// Raised from UpdateHardware; the arguments are a DomainHelper carrying this knob's path
        /// type, so one handler can serve several paths.
        /// </summary>
        public event EventHandler sessionCount;

        public class DomainHelper : EventArgs
        {
            private readonly ControllerPathType pathType;
            public DomainHelper(ControllerPathType pathType)
            {
                this.pathType = pathType;
            }
            public ControllerPathType AddCommand { get { return pathType; } }
        }

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);
        /// <summary>
        /// The default value is 0, and 0 and maxValue are passed to the base alongside it; the knob
        /// displays as an integer.
        /// </summary>
        public BookmarkList(string id, AssignerRegularity regular, int edit, int index, string[] names, int maxValue, ControllerPathType pathType)
            : base(defaultValue, 0, maxValue)
        {
            this.pathType = pathType;
            SetFunctions(new KnobGenericAssignerFunction(id, regular, edit, index, DisplayAs.DisplayAsInt, names, this),
                         new GenericFunctionLib.ShowfileStorageGenericStorage(this, GenericFunctionLib.GenericStorageProjectItemType.ProductionAutomation),
                         new GenericFunctionLib.NoGenericGrouping(this));
        }

        private void OnNumEnabledPathsChanged()
        {
            // Copying the delegate to a local before the null check keeps a handler removed on
            // another thread from causing a NullReferenceException between the check and the call.
            var numEnabledPathsChanged = sessionCount;
            if ( numEnabledPathsChanged != null )
            {
                numEnabledPathsChanged(this, new DomainHelper(pathType));
            }
        }

        #region Overrides of PersistentFunction

        /// <summary>
        /// Every hardware update of this knob is turned into a sessionCount notification.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnNumEnabledPathsChanged();
        }

        #endregion
    }
}
