/*
 * Manages the life of input actions. InputActionHost owns at most one action, guarded by its own
 * lock, and builds, edits, fires and destroys it through the static InputActionManager. The
 * manager keeps no list of its own. It places each action in one of four registries, chosen by the
 * runtime type of the settings on create and edit, and by asking each registry in turn for the uid
 * on lookup and delete. Uids come from one shared downward counter, and an edit keeps the uid and
 * the old fire handler but swaps in a new action object.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Derived hosts supply Dest, choose which settings they accept through ProcessesSettings, and
    /// feed incoming data to ProcessActivity.
    /// </summary>
    public abstract class InputActionHost : ActionHost<InputAction, InputActionEventArgs>
    {
        /// <summary>
        /// Guards mInputAction and mFireHandler for every read and write in this class.
        /// </summary>
        private readonly object mSyncObject = new object();
        private InputAction mInputAction;

        /// <summary>
        /// The handler given to newly created actions; Dispose sets it to null, after which
        /// BuildOrEditAction returns false.
        /// </summary>
        private InputAction.FireHandler mFireHandler;
        internal abstract ITriggerSignalDest Dest { get; }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="fireHandler">fire handler</param>
        protected InputActionHost(InputAction.FireHandler fireHandler)
        {
            // The setter is used only here and in Dispose. A null handler makes BuildOrEditAction
            // return false for any accepted settings.
            FireHandler = fireHandler;
        }

        /// <summary>
        /// Gets or sets the fire handler.
        /// </summary>
        /// <value>
        /// The fire handler.
        /// </value>
        private InputAction.FireHandler FireHandler {
            get => mFireHandler;
            set => mFireHandler = value;
        }

        #region InputActionHost Members

        public sealed override InputAction Action => mInputAction;

        /// <summary>
        /// Sets the input action.
        /// </summary>
        /// <param name="action">The action.</param>
        private void SetAction(InputAction action)
        {
            mInputAction = action;
        }

        /// <summary>
        /// Builds a new input action.
        /// </summary>
        /// <param name="inputActionSettings">The input action settings.</param>
        /// <exception cref="System.ArgumentException">No routing info builder for IInputActionSettings</exception>
        public sealed override bool BuildOrEditAction(InputActionEventArgs inputActionSettings)
        {
            // The arguments are checked before the lock is taken, so invalid settings throw even
            // after the host is disposed.
            if (inputActionSettings == null)
                throw new ArgumentNullException(nameof(inputActionSettings));
            if (!ProcessesSettings(inputActionSettings))
                throw new ArgumentException(@"Can not process " + inputActionSettings.GetType());

            lock (mSyncObject) {
                if (FireHandler == null)
                    return false;

                // With no current action, a new uid is created; otherwise the existing uid is kept
                // and the action object replaced. Either call can return null, for example for an
                // unrecognized settings type or, on edit, a uid no longer registered. Action then
                // becomes null while true is still returned.
                SetAction(Action == null
                    ? InputActionManager.Create(inputActionSettings, FireHandler)
                    : InputActionManager.Edit(Action.Uid, inputActionSettings));

                return true;
            }
        }

        /// <summary>
        /// Destroys the action if it is created.
        /// </summary>
        /// <returns>
        /// True if the action has been destroyed. False if nothing has been done.
        /// </returns>
        public override bool DestroyAction()
        {
            // DeleteAction takes no lock itself; both callers hold mSyncObject around it, and
            // Dispose also clears the handler under the same lock.
            lock (mSyncObject)
                return DeleteAction();
        }

        private bool DeleteAction()
        {
            if (Action == null)
                return false;

            // Removes the uid from whichever registry holds it; the local reference is cleared
            // even if no registry does.
            InputActionManager.Delete(Action.Uid);
            SetAction(null);

            return true;
        }

        protected void ProcessActivity(InputDataEventArgs inputActivityEventArgs)
        {
            InputAction action;

            // Only the reference is read under the lock. ShouldFire and Fire run without it, so a
            // slow handler does not block BuildOrEditAction or DestroyAction on other threads, and
            // the action fired may already have been replaced or deleted.
            lock (mSyncObject)
                action = Action;

            // When there is no current action nothing fires, and inputActivityEventArgs is only
            // dereferenced when an action exists.
            if (action != null && action.ShouldFire(inputActivityEventArgs.Data)) {
                action.Fire(inputActivityEventArgs);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try {
                // Calls with disposing false skip cleanup but still reach base.Dispose through the
                // finally block.
                if (!disposing)
                    return;

                lock (mSyncObject) {
                    // Clearing the handler first means a BuildOrEditAction waiting on the lock
                    // returns false instead of recreating an action.
                    FireHandler = null;
                    DeleteAction();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// Routes actions to four registries and hands out uids; its only static state is the uid
    /// counter and the trace source.
    /// </summary>
    public static class InputActionManager
    {
        /// <summary>
        /// Only the four middle values are handled; Unknown, and any other value, falls to each
        /// switch's logging default branch.
        /// </summary>
        public enum InputActionType
        {
            Unknown,
            TimecodeInputAction,
            MidiInputAction,
            GpiInputAction,
            EventInputAction,
            None
        }

        private static int mNextUid = Int32.MaxValue;
        /// <summary>
        /// Unrecognized types are logged here instead of thrown.
        /// </summary>
        private static readonly SeverityTraceSource mTraceSource = new SeverityTraceSource(nameof(InputActionManager), SourceLevels.All);

        public static InputAction GetInputAction(int uid)
        {
            // The registry is found by probing, so an unregistered uid yields Unknown, an error
            // trace and null.
            InputActionType type = GetActionType(uid);

            switch (type) {
                case InputActionType.TimecodeInputAction:
                    return global::IOActionManagement.InputActionMonitor.Instance.CopyCondition(uid);
                case InputActionType.MidiInputAction:
                    return global::IOActionManagement.MidiInputActionMonitor.Instance.CopyCondition(uid);
                case InputActionType.GpiInputAction:
                    return global::IOActionManagement.GpiInputActionMonitor.Instance.CopyCondition(uid);
                case InputActionType.EventInputAction:
                    return global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.CopyCondition(uid);
                default:
                    mTraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown type of input action {0}", type);
                    return null;
            }
        }

        /// <summary>
        /// Creates an input action from InputActionSettings.
        /// </summary>
        /// <param name="args">The input action settings</param>
        /// <param name="handle">A handle for an event to be called when the action is invoked.</param>
        /// <returns>
        /// An InputAction object created of the specified settings.
        /// </returns>
        public static InputAction Create(InputActionEventArgs args, InputAction.FireHandler handle)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // The uid is taken before the type check, so an unrecognized settings type still uses
            // one up.
            var uid = NextUid();
            InputActionType type = GetActionType(args);

            switch (type) {
                case InputActionType.TimecodeInputAction:
                    // The as-cast is non-null because GetActionType already matched the type; it
                    // also selects the matching CreateAction overload at compile time.
                    var ia = CreateAction(uid, args as TimecodeInputActionEventArgs, handle);
                    global::IOActionManagement.InputActionMonitor.Instance.ReplacePage(ia);
                    return ia;
                case InputActionType.MidiInputAction:
                    var mi = CreateAction(uid, args as MidiInputActionEventArgs, handle);
                    global::IOActionManagement.MidiInputActionMonitor.Instance.ReplacePage(mi);
                    return mi;
                case InputActionType.GpiInputAction:
                    var gp = CreateAction(uid, args as GpioInputActionEventArgs, handle);
                    global::IOActionManagement.GpiInputActionMonitor.Instance.ReplacePage(gp);
                    return gp;
                case InputActionType.EventInputAction:
                    var ea = CreateAction(uid, args as EventInputActionEventArgs, handle);
                    global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.ReplacePage(ea);
                    return ea;
                default:
                    mTraceSource.TraceEvent(TraceEventType.Error, 0, "Add: unknown type of input action {0}", args);
                    return null;
            }
        }

        public static void Delete(int uid)
        {
            // Probes the registries for the uid; if none holds it, nothing is removed and an error
            // is logged, probing again for the message.
            switch (GetActionType(uid)) {
                case InputActionType.TimecodeInputAction:
                    global::IOActionManagement.InputActionMonitor.Instance.UpdateStub(uid);
                    return;
                case InputActionType.MidiInputAction:
                    global::IOActionManagement.MidiInputActionMonitor.Instance.UpdateStub(uid);
                    return;
                case InputActionType.GpiInputAction:
                    global::IOActionManagement.GpiInputActionMonitor.Instance.UpdateStub(uid);
                    return;
                case InputActionType.EventInputAction:
                    global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.UpdateStub(uid);
                    return;
                default:
                    mTraceSource.TraceEvent(TraceEventType.Error, 0, "Delete: unknown type of input action {0}", GetActionType(uid));
                    return;
            }
        }

        public static InputAction Edit(int uid, InputActionEventArgs args)
        {
            // The registry is chosen by the new settings' type, not by where the uid is currently
            // stored. Null settings give Unknown, which logs and returns null.
            switch (GetActionType(args)) {
                case InputActionType.TimecodeInputAction:
                    // Reads the old action's handler and removes that action first, freeing the
                    // uid for the ReplacePage call below.
                    global::IOActionManagement.InputActionMonitor.Instance.UpdateStub(uid, out var f);
                    // A null handler means this registry did not hold the uid; nothing is added
                    // and control falls through to return null.
                    if (f != null) {
                        // The new action keeps the old uid and reuses the old action's handler,
                        // not the host's.
                        var ia = CreateAction(uid, args as TimecodeInputActionEventArgs, f);
                        global::IOActionManagement.InputActionMonitor.Instance.ReplacePage(ia);
                        return ia;
                    }
                    break;
                case InputActionType.MidiInputAction:
                    global::IOActionManagement.MidiInputActionMonitor.Instance.UpdateStub(uid, out var ff);
                    if (ff != null) {
                        var mi = CreateAction(uid, args as MidiInputActionEventArgs, ff);
                        global::IOActionManagement.MidiInputActionMonitor.Instance.ReplacePage(mi);
                        return mi;
                    }
                    break;
                case InputActionType.GpiInputAction:
                    global::IOActionManagement.GpiInputActionMonitor.Instance.UpdateStub(uid, out var fff);
                    if (fff != null) {
                        var gpi = CreateAction(uid, args as GpioInputActionEventArgs, fff);
                        global::IOActionManagement.GpiInputActionMonitor.Instance.ReplacePage(gpi);
                        return gpi;
                    }
                    break;
                case InputActionType.EventInputAction:
                    global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.UpdateStub(uid, out var ffff);
                    if (ffff != null) {
                        var ea = CreateAction(uid, args as EventInputActionEventArgs, ffff);
                        global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.ReplacePage(ea);
                        return ea;
                    }
                    break;
                default:
                    mTraceSource.TraceEvent(TraceEventType.Error, 0, "Edit: unknown type of input action {0}", args);
                    return null;
            }

            return null;
        }

        public static void SetArmed(int uid, bool armed)
        {
            // An unregistered uid is ignored here, apart from the error that GetInputAction logs.
            var action = GetInputAction(uid);
            if (action != null)
                action.Armed = armed;
        }

        public static void SetOneShot(int uid, bool oneShot)
        {
            var action = GetInputAction(uid);
            if (action != null)
                action.OneShot = oneShot;
        }

        #region Auxilliaries

        private static InputActionType GetActionType(InputActionEventArgs args)
        {
            // The checks run in a fixed order, so settings matching several of these types map to
            // the first; null matches none and gives Unknown.
            if (args is TimecodeInputActionEventArgs)
                return InputActionType.TimecodeInputAction;
            if (args is MidiInputActionEventArgs)
                return InputActionType.MidiInputAction;
            if (args is GpioInputActionEventArgs)
                return InputActionType.GpiInputAction;
            if (args is EventInputActionEventArgs)
                return InputActionType.EventInputAction;
            return InputActionType.Unknown;
        }

        private static InputActionType GetActionType(int uid)
        {
            // The first registry that reports the uid decides the type. Each probe is a separate
            // call, so another thread may change the registries between the probe and its use.
            if (global::IOActionManagement.InputActionMonitor.Instance.InsertEmulator(uid))
                return InputActionType.TimecodeInputAction;
            if (global::IOActionManagement.MidiInputActionMonitor.Instance.InsertEmulator(uid))
                return InputActionType.MidiInputAction;
            if (global::IOActionManagement.GpiInputActionMonitor.Instance.InsertEmulator(uid))
                return InputActionType.GpiInputAction;
            if (global::IOActionManagement.CommandFactoryDriveConverter.ListMemory.InsertEmulator(uid))
                return InputActionType.EventInputAction;
            return InputActionType.Unknown;
        }

        /// <summary>
        /// Thread-safe: concurrent callers each receive a distinct Uid. After Int32.MinValue it
        /// wraps to Int32.MaxValue in an unchecked context.
        /// </summary>
        private static int NextUid()
        {
            // Decrement returns the new value, so adding one gives the value before it: the first
            // call returns 2147483647 and the next 2147483646.
            return unchecked(Interlocked.Decrement(ref mNextUid) + 1);
        }

        private static TimecodeInputAction CreateAction(int uid, TimecodeInputActionEventArgs settings, InputAction.FireHandler handler)
        {
            // Each overload rejects null settings; Create and Edit pass the result of an as-cast
            // already matched by GetActionType.
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Armed and OneShot are copied from the settings here; SetArmed and SetOneShot change
            // them later by uid.
            return new TimecodeInputAction(uid, settings.Timecode, handler, settings.Armed, settings.OneShot);
        }

        private static MidiInputAction CreateAction(int uid, MidiInputActionEventArgs settings, InputAction.FireHandler handler)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Only the MIDI action also takes RespondToAllChannels.
            return new MidiInputAction(uid, settings.Message, handler, settings.Armed, settings.OneShot, settings.RespondToAllChannels);
        }

        private static GpiInputAction CreateAction(int uid, GpioInputActionEventArgs settings, InputAction.FireHandler handler)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            return new GpiInputAction(uid, settings.Message, handler, settings.Armed, settings.OneShot);
        }

        private static EventInputAction CreateAction(int uid, EventInputActionEventArgs settings, InputAction.FireHandler handler)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            return new EventInputAction(uid, settings.Message, handler, settings.Armed, settings.OneShot);
        }
        #endregion
    }
}
