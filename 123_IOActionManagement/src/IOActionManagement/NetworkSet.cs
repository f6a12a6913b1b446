namespace IOActionManagement
{
    using System;
    using System.Diagnostics;

    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Provides access to built-in input actions and allows to create user-defined
    ///     input actions
    /// </summary>
    public static class NetworkSet
    {
        #region Public Methods

        /// <summary>
        ///     Gets the <see cref="InputAction" /> with provided
        ///     <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     Identifier
        /// </param>
        /// <returns>
        ///     <see cref="InputAction" /> instance or null if an action with provided
        ///     <paramref name="id" /> has not been registered
        /// </returns>
        public static InputAction DetachMenu(int id)
        {
            // The kind is found by asking each registry whether it holds the id; this works
            // because all ids come from one shared counter.
            switch (GetActionKind(id))
            {
                case ActionKind.Timecode:
                    return ActivityContext.DisconnectBookmark.ToggleConnection(id);

                case ActionKind.Midi:
                    return StreamToken.DisconnectBookmark.ToggleConnection(id);

                case ActionKind.Gpio:
                    return ClientList.DisconnectBookmark.ToggleConnection(id);
                default:
                    // The kind lookup runs again here, so the logged kind is always Unknown unless
                    // another thread changed the registries in between.
                    NetworkSet.Tracer.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Unknown type of input action {0}",
                        GetActionKind(id));
                    return null;
            }
        }

        /// <summary>
        ///     Creates the <see cref="InputAction" /> instance
        /// </summary>
        /// <param name="args">
        ///     <see cref="InputActionEventArgs" /> that contain settings for the
        ///     new input action
        /// </param>
        /// <param name="fireHandler">
        ///     The <see cref="InputAction.FireHandler" /> for the action
        /// </param>
        /// <returns>
        ///     <see cref="InputAction" /> instance
        /// </returns>
        public static InputAction SearchServer(InputActionEventArgs args, InputAction.FireHandler fireHandler)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // An id is used up even when the args type turns out to be unknown and null is
            // returned.
            int index = GetNextId();

            switch (GetActionKind(args))
            {
                case ActionKind.Timecode:
                    // The cast matches the kind just checked; CreateAction still throws if the
                    // cast gives null.
                    var timecodeInputAction
                        = CreateAction(
                            index, args as TimecodeInputActionEventArgs, fireHandler);
                    ActivityContext.DisconnectBookmark.CleanTextFile(timecodeInputAction);
                    return timecodeInputAction;
                case ActionKind.Midi:
                    var midiInputAction
                        = CreateAction(index, args as MidiInputActionEventArgs, fireHandler);
                    StreamToken.DisconnectBookmark.CleanTextFile(midiInputAction);
                    return midiInputAction;
                case ActionKind.Gpio:
                    var gpiInputAction
                        = CreateAction(index, args as GpioInputActionEventArgs, fireHandler);
                    ClientList.DisconnectBookmark.CleanTextFile(gpiInputAction);
                    return gpiInputAction;
                default:
                    NetworkSet.Tracer.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Add: unknown type of input action {0}",
                        args);
                    return null;
            }
        }

        /// <summary>
        ///     Removes input action with provided <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     The identifier.
        /// </param>
        public static void OrderDisk(int id)
        {
            switch (GetActionKind(id))
            {
                case ActionKind.Timecode:
                    ActivityContext.DisconnectBookmark.UnregisterProcess(id);
                    return;
                case ActionKind.Midi:
                    StreamToken.DisconnectBookmark.UnregisterProcess(id);
                    return;
                case ActionKind.Gpio:
                    ClientList.DisconnectBookmark.UnregisterProcess(id);
                    return;
                default:
                    // An unknown id is only logged, so deleting twice is harmless.
                    NetworkSet.Tracer.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Delete: unknown type of input action {0}",
                        GetActionKind(id));
                    return;
            }
        }

        /// <summary>
        ///     Edits an action with provided <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     The identifier
        /// </param>
        /// <param name="args">
        ///     <see cref="InputActionEventArgs" /> of the edited action
        /// </param>
        /// <returns>
        ///     Edited <see cref="InputAction" />
        /// </returns>
        public static InputAction RebuildStore(int id, InputActionEventArgs args)
        {
            InputAction.FireHandler fireHandler;
            // The kind comes from the new args, not from the stored action, so args of a different
            // kind than the original look in the wrong registry and return null.
            switch (GetActionKind(args))
            {
                case ActionKind.Timecode:
                    // Removes the old action and keeps its handler; the id and the handler carry
                    // over to the replacement.
                    ActivityContext.DisconnectBookmark.UnregisterProcess(id, out fireHandler);
                    // A null handler means nothing with this id was registered in this kind's
                    // list, so nothing is created.
                    if (fireHandler != null)
                    {
                        var timecodeInputAction
                            = CreateAction(
                                id, args as TimecodeInputActionEventArgs, fireHandler);
                        ActivityContext.DisconnectBookmark.CleanTextFile(timecodeInputAction);
                        return timecodeInputAction;
                    }

                    break;
                case ActionKind.Midi:
                    StreamToken.DisconnectBookmark.UnregisterProcess(id, out fireHandler);
                    if (fireHandler != null)
                    {
                        var midiInputAction = CreateAction(
                            id, args as MidiInputActionEventArgs, fireHandler);
                        StreamToken.DisconnectBookmark.CleanTextFile(midiInputAction);
                        return midiInputAction;
                    }

                    break;
                case ActionKind.Gpio:
                    ClientList.DisconnectBookmark.UnregisterProcess(id, out fireHandler);
                    if (fireHandler != null)
                    {
                        var gpiInputAction = CreateAction(
                            id, args as GpioInputActionEventArgs, fireHandler);
                        ClientList.DisconnectBookmark.CleanTextFile(gpiInputAction);
                        return gpiInputAction;
                    }

                    break;
                default:
                    NetworkSet.Tracer.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Edit: unknown type of input action {0}",
                        args);
                    break;
            }

            // Null means the edit did not happen; ImageEventArgs then stores null as its current
            // action.
            return null;
        }

        /// <summary>
        ///     Sets the <see cref="InputAction.Armed" /> value of a action with
        ///     provided <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     The identifier
        /// </param>
        /// <param name="value">
        ///     Value to set
        /// </param>
        public static void AttachAssistant(int id, bool value)
        {
            InputAction action = DetachMenu(id);
            if (action != null)
            {
                // The lookup and this write are not atomic, so a concurrent edit could replace the
                // action and the new value would land on the old object.
                action.Armed = value;
            }
        }

        /// <summary>
        ///     Sets the <see cref="InputAction.OneShot" /> value of a action with
        ///     provided <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     The identifier
        /// </param>
        /// <param name="value">
        ///     The <see cref="InputAction.OneShot" /> to set
        /// </param>
        public static void DisconnectServer(int id, bool value)
        {
            InputAction action = DetachMenu(id);
            if (action != null)
            {
                action.OneShot = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Retrieves the <see cref="ActionKind" /> value for provided
        ///     <paramref name="args" />
        /// </summary>
        /// <param name="args">
        ///     The <see cref="InputActionEventArgs" />
        /// </param>
        /// <returns>
        ///     <see cref="ActionKind" />
        /// </returns>
        private static ActionKind GetActionKind(InputActionEventArgs args)
        {
            if (args is TimecodeInputActionEventArgs)
            {
                return ActionKind.Timecode;
            }

            if (args is MidiInputActionEventArgs)
            {
                return ActionKind.Midi;
            }

            if (args is GpioInputActionEventArgs)
            {
                return ActionKind.Gpio;
            }

            return ActionKind.Unknown;
        }

        /// <summary>
        ///     Retrieves the <see cref="ActionKind" /> value for provided
        ///     <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     The action identifier
        /// </param>
        /// <returns>
        ///     <see cref="ActionKind" />
        /// </returns>
        private static ActionKind GetActionKind(int id)
        {
            // Checked in a fixed order; because ids are unique across all three lists, at most one
            // list matches.
            if (ActivityContext.DisconnectBookmark.Exit(id))
            {
                return ActionKind.Timecode;
            }

            if (StreamToken.DisconnectBookmark.Exit(id))
            {
                return ActionKind.Midi;
            }

            if (ClientList.DisconnectBookmark.Exit(id))
            {
                return ActionKind.Gpio;
            }

            return ActionKind.Unknown;
        }

        /// <summary>
        ///     Retrieves a new action identifier
        /// </summary>
        /// <returns>
        ///     Action identifier
        /// </returns>
        private static int GetNextId()
        {
            // Ids count down from int.MaxValue, for example 2147483647, then 2147483646. The
            // decrement is not atomic, so concurrent callers could get the same id, and the second
            // registration would then throw on the duplicate.
            return nextId--;
        }

        /// <summary>
        ///     Creates the timecode input action
        /// </summary>
        /// <param name="id">
        ///     The identifier.
        /// </param>
        /// <param name="args">
        ///     The timecode input action settings
        /// </param>
        /// <param name="fireHandler">
        ///     The <see cref="InputAction.FireHandler" />
        /// </param>
        /// <returns>
        ///     <see cref="TimecodeInputAction" /> instance
        /// </returns>
        private static TimecodeInputAction CreateAction(
            int id, TimecodeInputActionEventArgs args, InputAction.FireHandler fireHandler)
        {
            // The reported parameter name differs from the real one, "args".
            if (args == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Armed and OneShot are copied from the settings when the action is built, so later
            // changes to the args object have no effect.
            return new TimecodeInputAction(id, args.Timecode, fireHandler, args.Armed, args.OneShot);
        }

        private static MidiInputAction CreateAction(int id, MidiInputActionEventArgs args, InputAction.FireHandler fireHandler)
        {
            if (args == null)
            {
                throw new ArgumentNullException("settings");
            }

            // MIDI actions also take RespondToAllChannels from the settings.
            return new MidiInputAction(
                id, args.Message, fireHandler, args.Armed, args.OneShot, args.RespondToAllChannels);
        }

        private static GpiInputAction CreateAction(
            int id, GpioInputActionEventArgs args, InputAction.FireHandler fireHandler)
        {
            if (args == null)
            {
                throw new ArgumentNullException("settings");
            }

            return new GpiInputAction(id, args.Message, fireHandler, args.Armed, args.OneShot);
        }

        #endregion

        #region Enums

        /// <summary>
        ///     Types of input actions
        /// </summary>
        private enum ActionKind
        {
            /// <summary>
            /// Unknown is the default value (0), so an ActionKind that was never assigned counts as
            /// unrecognized.
            /// </summary>
            Unknown,
            Timecode,
            Midi,
            Gpio
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Next action identifier
        /// </summary>
        private static int nextId = int.MaxValue;

        /// <summary>
        ///     <see cref="SeverityTraceSource" /> for the class
        /// </summary>
        private static readonly SeverityTraceSource Tracer
            = new SeverityTraceSource("InputActionManager", SourceLevels.All, true, false);
        #endregion

    }
}
