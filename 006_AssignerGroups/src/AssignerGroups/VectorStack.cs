/*
 * A selectable LED function. A SwitchOpen or SwitchOn input lights it solid, informs the optional
 * selection helper and calls OrderDisk on its own BuilderCollection. PrintMethod instead shows a
 * flashing LED and does nothing else. Every instance is stored in a static dictionary keyed by its
 * id hash, and the SHOW and FIRE console commands, registered by the static constructor, look
 * instances up there. Instances created with selectAtStartup are queued until ToggleMenu sends a
 * SwitchOn into each of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// A function that swaps out one or more <see cref="FunctionGroup"/>s
    /// from the <see cref="ControlGroup"/>s they currently belong to with other
    /// <see cref="FunctionGroup"/>s (which are not in any other <see cref="ControlGroup"/>s).
    /// </summary>
    public class VectorStack : AssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("GroupSelectionFunction", true);
        /// <summary>
        /// All three LED events use red for both colour arguments, and m_lastValueEvent always
        /// refers to one of them.
        /// </summary>
        private static readonly LedValueEventArgs FlashOnLEDEvent = new LedValueEventArgs(LedStatus.Flash,
                                                                                       LedColourType.Red,
                                                                                       LedColourType.Red);
        private static readonly LedValueEventArgs SolidOnLEDEvent = new LedValueEventArgs(LedStatus.On,
                                                                                        LedColourType.Red,
                                                                                        LedColourType.Red);
        private static readonly LedValueEventArgs OffLedEvent = new LedValueEventArgs(LedStatus.Off, LedColourType.Red, LedColourType.Red);
        /// <summary>
        /// One shared SwitchOn event, reused for startup selection, for FIRE and for forwarding to
        /// the previous function.
        /// </summary>
        private static readonly SwitchValueEventArgs SwitchOnEvent = new SwitchValueEventArgs(SwitchEventType.SwitchOn);

        private readonly BuilderCollection m_componentManager;
        private readonly BookmarkHelper m_selectPrevFn;
        /// <summary>
        /// Only ever set to Off at construction, to solid on selection and to flashing in
        /// PrintMethod. After the first selection, its status is never Off again within this class.
        /// </summary>
        private LedValueEventArgs m_lastValueEvent;
        private readonly bool m_useSwitchOnWhenOff;

        public VectorStack(string name, AssignerRegularity regularity, int regular, int index, string[] legends, BookmarkHelper selectionHelper,
                            LedColourType ledColour = LedColourType.Red, bool selectAtStartup = false, bool useSwitchOnWhenOff = false)
            : base(name, regularity, regular, index, DisplayAs.Output, OffLedEvent, InputValidity.Contact, OutputValidity.Contact, DisplayUnits.LedStatus, ledColour, true)
        {
            base.AddLegends(legends);
            m_componentManager = new BuilderCollection();
            m_useSwitchOnWhenOff = useSwitchOnWhenOff;
            m_lastValueEvent = OffLedEvent;
            // Without a helper, m_selectPrevFn stays null and both helper calls in Input are
            // skipped.
            if (selectionHelper != null)
            {
                m_selectPrevFn = selectionHelper;
                selectionHelper.DetachMenu(this);
            }

            // Dictionary.Add throws ArgumentException if an instance with the same id hash already
            // exists, so ids must be unique among VectorStack instances.
            s_registeredFunctions.Add(base.Id.HashU64, this);
            if (selectAtStartup)
            {
                // Queued so that ToggleMenu can later send it a SwitchOn through Input.
                s_deferredFunctions.Add(this);
            }
        }

        public VectorStack(FunctionId functionId, string[] legends, BookmarkHelper selectionHelper, bool selectAtStartup = false, bool useSwitchOnWhenOff = false) :
            this(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, legends, selectionHelper, LedColourType.Red, selectAtStartup, useSwitchOnWhenOff)
        {
        }

        /// <summary>
        /// Exposes the owned BuilderCollection: the same instance Input calls OrderDisk on and SHOW
        /// calls AttachContext on.
        /// </summary>
        public BuilderCollection AddIcon { get { return m_componentManager; } }

        protected override void Input(ValueEventArgs e)
        {
            var switchArgs = e as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                // With useSwitchOnWhenOff, an open switch while the LED is not off hands selection
                // to the helper's previous function instead of reselecting this one.
                // Without a selection helper there is no previous function, so the input is
                // only ignored.
                if(m_useSwitchOnWhenOff && m_lastValueEvent.LedStatus != LedStatus.Off && switchArgs.SwitchValue == SwitchEventType.SwitchOpen)
                {
                    // Call select on previous function
                    var fn = m_selectPrevFn != null ? m_selectPrevFn.SelectOnSwitchOffFunction : null;
                    if (fn != null)
                        fn.Input(SwitchOnEvent);

                    return; // Ignore input
                }

                // SwitchOpen and SwitchOn both select this function. Any other switch value falls
                // through and is ignored without a trace.
                if (switchArgs.SwitchValue == SwitchEventType.SwitchOpen || switchArgs.SwitchValue == SwitchEventType.SwitchOn)
                {
                    m_lastValueEvent = SolidOnLEDEvent;
                    SendToDisplays(m_lastValueEvent);

                    // The helper is told about this selection before OrderDisk runs.
                    if (m_selectPrevFn != null)
                        m_selectPrevFn.SearchServer(this);

                    m_componentManager.OrderDisk();
                    return;
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Ignoring input of type {0}", e.GetType());
            }
        }

        /// <summary>
        /// Shows the flashing-state LED event without performing any swap.
        /// </summary>
        public void PrintMethod()
        {
            m_lastValueEvent = FlashOnLEDEvent;
            SendToDisplays(m_lastValueEvent);
        }

        #region Toolbar Methods

        private static List<VectorStack> s_deferredFunctions = new List<VectorStack>();
        /// <summary>
        /// Sends SwitchOn to each queued startup function in construction order, then drops the
        /// queue. Every selectAtStartup instance must be constructed before this runs, and it must
        /// run only once, because the queue is null afterwards.
        /// </summary>
        public static void ToggleMenu()
        {
            foreach (VectorStack fn in s_deferredFunctions)
                fn.Input(SwitchOnEvent);
            s_deferredFunctions = null;
        }

        private static readonly Dictionary<ulong, VectorStack> s_registeredFunctions = new Dictionary<ulong, VectorStack>();
        /// <summary>
        /// Adds a SELection command group holding SHOW and FIRE under the toolbar's group command
        /// level. Both commands take the name, regularity, regular and index arguments that
        /// FindFunction parses.
        /// </summary>
        private static void RegisterCommands()
        {
            // Get the GroupSelectionFunctions function group from toolbar and register commands
            PRIRORA.CmdInterp.AddinType groupCmdLevel = Singleton<ToolbarStack>.Instance.GroupCmdLevel;
            PRIRORA.CmdInterp.AddinType selectionGroup = new PRIRORA.CmdInterp.AddinType("SELection", "GroupSelectionFunction diagnostics");
            selectionGroup.ToggleConnection(new PRIRORA.CmdInterp.Symbol("SHOW", "Show info on a GroupSelectionFunction", ShowFunction,
                    new PRIRORA.CmdInterp.MenuItemResolver("name", "The name of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("regularity", "The regularity of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("regular", "The regularity of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("index", "The regularity of the FunctionGroup")));
            selectionGroup.ToggleConnection(new PRIRORA.CmdInterp.Symbol("FIRE", "Swap a GroupSelectionFunction's groups as if user has pressed it.", FireFunction,
                    new PRIRORA.CmdInterp.MenuItemResolver("name", "The name of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("regularity", "The regularity of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("regular", "The regularity of the FunctionGroup"),
                    new PRIRORA.CmdInterp.MenuItemResolver("index", "The regularity of the FunctionGroup")));
            groupCmdLevel.ToggleConnection(selectionGroup);
        }


        /// <summary>
        /// All four arguments must parse. The &amp;&amp; chain stops at the first failure and
        /// returns null with no message. An id that parses but matches no registered instance
        /// prints a message and also returns null. The lookup key is the HashU64 of a FunctionId
        /// built from the four values.
        /// </summary>
        private static VectorStack FindFunction(PRIRORA.CmdInterp.StreamStream args)
        {
            VectorStack fn = null;
            string name;
            AssignerRegularity regularity; int regular, idx;
            if (args.DisconnectServer("name", out name)
             && args.AttachContext("regularity", out regularity)
             && args.DisableNode("regular", out regular)
             && args.DisableNode("index", out idx))
            {
                FunctionId functionId = new FunctionId(name, regularity, regular, idx);
                VectorStack foundFn;
                if (s_registeredFunctions.TryGetValue(functionId.HashU64, out foundFn))
                {
                    fn = foundFn;
                }
                else
                {
                    Console.WriteLine("Failed to find GroupSelectionFunction {0}", functionId);
                }
            }
            return fn;
        }

        private static void ShowFunction(PRIRORA.CmdInterp.StreamStream args)
        {
            var fn = FindFunction(args);
            if (fn != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} contains swapper:", fn.Id);
                fn.AddIcon.AttachContext();
            }
        }

        private static void FireFunction(PRIRORA.CmdInterp.StreamStream args)
        {
            var fn = FindFunction(args);
            if (fn != null)
            {
                Console.WriteLine("GroupSelectionFunction {0} being applied.", fn.Id);
                // Takes the same Input path as a real press, including the useSwitchOnWhenOff
                // handoff to the previous function.
                fn.Input(SwitchOnEvent);
            }
        }

        /// <summary>
        /// Runs before the first instance is created or any static member is used, so the commands
        /// exist as soon as the type is first touched. Static field initializers, including
        /// s_registeredFunctions, run before this body.
        /// </summary>
        static VectorStack()
        {
            RegisterCommands();
        }
        #endregion
    }
}
