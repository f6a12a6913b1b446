/*
 * Switch-type function that turns switch or boolean input into a boolean state and that state into
 * an LED output. ClearDrive derives the new boolean: On toggles the current value, Operate sets
 * true, Reset sets false, and a boolean input passes straight through. ReplaceAddin picks one of
 * three LED presets from the current and previous booleans, and UnregisterTeltanex turns a boolean
 * back into switch On or Off. The presets start from shared static instances and can be replaced
 * through DeployImageAndTestStream, which then calls SortCommandAndTestStream.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class ControlTypeRegistryTree : PathInfoRegistryTree
    {
        #region Statics
        /// <summary>
        /// One trace source for all instances, used for verbose input tracing and type errors.
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource("SwitchGenericAssignerFunction", true);

        /// <summary>
        /// Shared presets, all with red main and alternate colour; their properties have private
        /// setters, so sharing them across instances cannot change them.
        /// </summary>
        protected static readonly SelectionScopeRegistryTree flashingState = new SelectionScopeRegistryTree(LedStatus.Flashing);
        protected static readonly SelectionScopeRegistryTree onState = new SelectionScopeRegistryTree(LedStatus.On);
        protected static readonly SelectionScopeRegistryTree offState = new SelectionScopeRegistryTree(LedStatus.Off);

        /// <summary>
        /// An LED status with a main and an alternate colour, both red unless given; its values are
        /// fixed once it is built.
        /// </summary>
        public class SelectionScopeRegistryTree
        {
            public SelectionScopeRegistryTree(LedStatus urlList, LedColourType cancelInitialized = LedColourType.RedColour,
                                   LedColourType parentVersion = LedColourType.RedColour)
            {
                LedStatus = urlList;
                MainColour = cancelInitialized;
                AltColour = parentVersion;
            }

            public LedStatus LedStatus { get; private set; }

            public LedColourType MainColour { get; private set; }

            public LedColourType AltColour { get; private set; }
        }
        #endregion

        #region Settings
        /// <summary>
        /// The preset shown while the state is on, while it is off, and when it has just turned on;
        /// ReplaceAddin chooses among them.
        /// </summary>
        private SelectionScopeRegistryTree onStateAssigned;
        private SelectionScopeRegistryTree offStateAssigned;
        private SelectionScopeRegistryTree lastStateAssigned;

        private void ProcessDeviceAndTestStream()
        {
        }

        /// <summary>
        /// A null argument leaves that slot as it is, so a slot can be replaced but never cleared;
        /// SortCommandAndTestStream runs after every call, even one that changed nothing.
        /// </summary>
        public void DeployImageAndTestStream(SelectionScopeRegistryTree urlList = null, SelectionScopeRegistryTree cancelInitialized = null,
                                 SelectionScopeRegistryTree parentVersion = null)
        {
            if (urlList != null)
                onStateAssigned = urlList;

            if (cancelInitialized != null)
                offStateAssigned = cancelInitialized;

            if (parentVersion != null)
                lastStateAssigned = parentVersion;
            SortCommandAndTestStream();
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults: on shows flashing, off shows LED on, and the last slot holds the off preset.
        /// </summary>
        public ControlTypeRegistryTree(FunctionId urlList, string[] cancelInitialized, DeploymentTokenRegistryTree parentVersion)
            : base(urlList, DisplayAs.Switch, cancelInitialized, parentVersion, DisplayUnits.Current)
        {
            onStateAssigned = flashingState;
            offStateAssigned = onState;
            lastStateAssigned = offState;
        }

        public ControlTypeRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string[] userDataID,
                         DeploymentTokenRegistryTree categoryID)
            : this(new FunctionId(urlList, cancelInitialized, parentVersion, childUrl), userDataID, categoryID)
        {
        }

        /// <summary>
        /// Wraps the single name in a one-element array for the main constructor.
        /// </summary>
        public ControlTypeRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string userDataID,
                         DeploymentTokenRegistryTree categoryID)
            : this(new FunctionId(urlList, cancelInitialized, parentVersion, childUrl), new string[] { userDataID }, categoryID)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The second argument is the function's current boolean and the third the new input. The
        /// out flag is set true, with a false output, for an input that is neither switch nor
        /// boolean and for a switch value other than On, Operate or Reset.
        /// </summary>
        public override ValueEventArgs ClearDrive(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion, out bool childUrl)
        {
            log.TraceEvent(TraceEventType.Verbose, 0, "processing an input {0} current is {1}, {2}", parentVersion, urlList, cancelInitialized);
            childUrl = false;

            BoolValueEventArgs functionsBoolValue = cancelInitialized as BoolValueEventArgs;
            SwitchValueEventArgs inValue = parentVersion as SwitchValueEventArgs;
            BoolValueEventArgs inDValue = parentVersion as BoolValueEventArgs;

            //calculate the analog or digital output
            bool outVal;
            if (inValue == null && inDValue == null)
            {
                log.TraceEvent(TraceEventType.Error, 0, "SwitchGenericAssignerFunction {0} passed value of type {1}", Name, parentVersion.GetType());
                childUrl = true;
                outVal = false;
            }
            else if (inValue != null)
            {
                // Toggle: current false gives true, current true gives false. This branch needs
                // the second argument to be a BoolValueEventArgs, or reading BoolValue throws
                // NullReferenceException.
                if (inValue.SwitchValue == SwitchEventType.On)
                {
                    if (!functionsBoolValue.BoolValue)
                        outVal = true;
                    else
                        outVal = false;
                }
                else if (inValue.SwitchValue == SwitchEventType.Operate)
                    outVal = true;
                else if (inValue.SwitchValue == SwitchEventType.Reset)
                    outVal = false;
                else
                {
                    outVal = false;
                    childUrl = true;
                }
            }
            else
                outVal = inDValue.BoolValue;


            return BoolValueEventArgs.GetBoolValueEventArgs(outVal);
        }

        /// <summary>
        /// Both arguments must be BoolValueEventArgs, the first holding the current state and the
        /// second the previous one. Off uses the off preset; a change from false to true uses the
        /// last preset unless its status is Off, and then the on preset; staying true uses the on
        /// preset. With the defaults, turning on finds the last preset Off, so it shows flashing.
        /// </summary>
        public override ValueEventArgs ReplaceAddin(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion)
        {
            bool functionsBoolVal = (urlList as BoolValueEventArgs).BoolValue;
            bool lastBoolVal = (cancelInitialized as BoolValueEventArgs).BoolValue;
            SelectionScopeRegistryTree ledRegion;
            if (!functionsBoolVal)
                ledRegion = offStateAssigned;
            else
            {
                if (!lastBoolVal)
                    ledRegion = lastStateAssigned.LedStatus != LedStatus.Off ? lastStateAssigned : onStateAssigned;
                else
                    ledRegion = onStateAssigned;
            }
            return new LedValueEventArgs(ledRegion.LedStatus, ledRegion.MainColour, ledRegion.AltColour);
        }
        #endregion


        /// <summary>
        /// Only the third argument is read; anything but a BoolValueEventArgs throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override ValueEventArgs UnregisterTeltanex(ValueEventArgs urlList, ValueEventArgs cancelInitialized, ValueEventArgs parentVersion)
        {
            BoolValueEventArgs boolValue = parentVersion as BoolValueEventArgs;
            if (boolValue == null)
                throw new ArgumentOutOfRangeException("inputFunctionNewUngroupedValue", @"not a BoolValueEventArgs");
            return boolValue.BoolValue ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
        }
    }
}
