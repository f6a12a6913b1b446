/*
 * This abstract base for concrete controls adds registration with the global Assigner, timing of
 * display and prepare, and routing of user messages. Each instance is registered while it is being
 * constructed. DoTimedDisplay and DoTimedPrepare run the subclass's Display or Prepare and log a
 * warning when a call takes longer than 20 ms. A message goes to a display registered for its
 * exact runtime type, otherwise to a per-instance default. That default starts as a copy of a
 * class-wide default. PrepareForDestroy undoes the assignment and the registration, in that order.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
    /// <seealso cref="AssignableControl"/>
    public abstract class AssignerControl : AssignableControl {
        /// <summary>
        /// This starts as the static default at construction time, so a later
        /// SetDefaultDefaultMessageDisplay call does not change controls that already exist.
        /// </summary>
        private IUserMessageDisplay defaultMessageDisplay;
        /// <summary>
        /// This stays null until AddSpecificMessageDisplay is first called. DisplayMessage and Show
        /// both handle that null.
        /// </summary>
        private Dictionary<Type, IUserMessageDisplay> messageDisplays;
        private static IUserMessageDisplay defaultDefaultMessageDisplay;
        /// <inheritdoc cref="AssignableControl"/>
        /// <param name="index">Optional in index</param>
        protected AssignerControl(string name, AssignerRegularity regularity, int regular, int index = 0)
            : this(new ControlId(name, regularity, regular, index)) { }

        /// <inheritdoc cref="AssignableControl"/>
        protected AssignerControl(ControlId controlId)
            : base(controlId) {
            // This runs in the base constructor before the bodies of the derived constructors. The
            // Assigner therefore receives the control before the fields of any subclass have been
            // set.
            Assigner.TheAssigner.CloneAction(this);

            defaultMessageDisplay = defaultDefaultMessageDisplay;
        }

        private static readonly SeverityTraceSource myTrace = new SeverityTraceSource("AssignerControl");
        /// <inheritdoc/>
        protected override void DoTimedDisplay(ValueEventArgs e) {
            long startStamp = Stopwatch.GetTimestamp();
            Display(e);
            // Display has already run by this point, so the check only skips measuring and logging
            // when warnings are switched off.
            if (!myTrace.Switch.ShouldTrace(TraceEventType.Warning))
                return;

            float deltaTime = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - startStamp);

            // The threshold is in milliseconds. For example, 25.3 ms logs a warning, while exactly
            // 20 ms does not.
            if (deltaTime > 20)
                myTrace.TraceEvent(TraceEventType.Warning, 0, "{0} took {1} to execute Display. TOO LONG!", this, deltaTime);
        }

        /// <inheritdoc/>
        protected override void DoTimedPrepare(PrepareEventArgs e) {
            long startStamp = Stopwatch.GetTimestamp();
            Prepare(e);
            if (!myTrace.Switch.ShouldTrace(TraceEventType.Warning))
                return;

            float deltaTime = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - startStamp);

            if (deltaTime > 20)
                myTrace.TraceEvent(TraceEventType.Warning, 0, "{0} took {1} to execute Prepare. TOO LONG!", this, deltaTime);
        }


        /// <inheritdoc />
        public void PrepareForDestroy() {
            // The function is released first, which calls ProcessDisconnection and clears the
            // assignment, and only then is the control handed to UncheckGroup.
            DeassignFunction();
            Assigner.TheAssigner.UncheckGroup(this);
        }

        /// <inheritdoc cref="AssignableControl"/>
        public override void DisplayMessage(MsgEventArgs m) {
            myTrace.TraceEvent(TraceEventType.Information, 0, "I want to display message \"{0}\"", m.Message);
            // The lookup uses the message's exact runtime type. A message whose type derives from
            // a registered type falls through to the default display. If the default is also null,
            // the message is dropped.
            if (messageDisplays != null && messageDisplays.TryGetValue(m.GetType(), out IUserMessageDisplay display)) {
                display.DisplayUserMessage(m);
            } else
                defaultMessageDisplay?.DisplayUserMessage(m);
        }

        /// <inheritdoc />
        public override void AllDisplayMessage(MsgEventArgs m) {
            // Messages meant for all controls are handled exactly like messages meant for this
            // control.
            DisplayMessage(m);
        }

        /// <summary>
        /// sets the default message display for this control.
        /// </summary>
        /// <param name="display">control</param>
        public void SetDefaultMessageDisplay(IUserMessageDisplay display) {
            defaultMessageDisplay = display;
        }

        /// <summary>
        /// sets the default, default message display for all controls to use this display (unless overridden by instance specific settings).
        /// </summary>
        /// <param name="display">control</param>
        public static void SetDefaultDefaultMessageDisplay(IUserMessageDisplay display) {
            defaultDefaultMessageDisplay = display;
        }

        /// <summary>
        /// adds a messages display for a specified message type
        /// </summary>
        /// <param name="messageType">message to receive</param>
        /// <param name="disp">display</param>
        public void AddSpecificMessageDisplay(Type messageType, IUserMessageDisplay disp) {
            // ReSharper disable once UseObjectOrCollectionInitializer
            if (messageDisplays == null)
                messageDisplays = new Dictionary<Type, IUserMessageDisplay>();

            // Dictionary.Add throws on a duplicate key, so registering a second display for the
            // same message type fails instead of replacing the first one.
            messageDisplays.Add(messageType, disp);
        }

        /// <inheritdoc />
        public override void Show(string preamble) {
            base.Show(preamble);

            Console.WriteLine("{0}Default message display: {1}", preamble, defaultMessageDisplay);
            // A null dictionary means no specific displays were ever added.
            if (messageDisplays == null) {
                Console.WriteLine("{0}No specific message displays.", preamble);
                return;
            }

            Console.WriteLine("{0}Specific message displays:", preamble);
            foreach (KeyValuePair<Type, IUserMessageDisplay> keyValuePair in messageDisplays)
                Console.WriteLine("{0}  {1}: {2}", preamble, keyValuePair.Key, keyValuePair.Value);
        }
    }
}
