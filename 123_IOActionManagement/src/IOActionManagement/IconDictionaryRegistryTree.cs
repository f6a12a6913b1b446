/*
 * Static front end that routes input-action operations to one of four singleton registries:
 * timecode, MIDI, GPIO and event. For an id, the kind is found by asking each registry in turn
 * whether it holds that id; for event args, by the runtime type of the args. JoinAspect gives new
 * actions descending ids starting at Int32.MaxValue, while InsertPane builds a replacement under
 * an existing id, reusing the stored fire handler. Unknown kinds are logged as warnings and yield
 * null or do nothing.
 */
#region

using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;

#endregion

namespace IOActionManagement
{
    public static class IconDictionaryRegistryTree
    {
        #region static methods

        /// <summary>
        /// Returns the action stored under id in whichever registry claims it; an id no registry
        /// holds is logged and gives null.
        /// </summary>
        public static InputAction DetachBookmark(int id)
        {
            var actionType = GetActionType(id);
            switch (actionType)
            {
                case ActionKind.Timecode:
                    return DockingPaneSerializerRegistryTree.ProcessNetwork.HideMethod(id);
                case ActionKind.Midi:
                    return EmulatorContextRegistryTree.ProcessNetwork.HideMethod(id);
                case ActionKind.Gpio:
                    return AspectEventArgsRegistryTree.ProcessNetwork.HideMethod(id);
                case ActionKind.Event:
                    return SymbolInfoRegistryTree.ProcessNetwork.HideMethod(id);
                default:
                    Log.TraceEvent(TraceEventType.Warning, 0, "Unknown type of input action {0}", actionType);
                    break;
            }
            return null;
        }

        /// <exception cref="ArgumentNullException">
        /// </exception>
        public static InputAction JoinAspect(InputActionEventArgs args, InputAction.FireHandler fireHandler)
        {
            // Without this check null args would fall through GetActionType as Unknown and return
            // null silently; here it is an error instead.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            // The id is taken before the kind is checked, so a call with an unknown args type
            // still uses up an id.
            var id = NextActionId();
            var actionType = GetActionType(args);
            switch (actionType)
            {
                case ActionKind.Timecode:
                {
                    // The as cast cannot yield null here, because GetActionType already matched
                    // this exact type.
                    var newAction = CreateAction(
                        id, args as TimecodeInputActionEventArgs, fireHandler);
                    DockingPaneSerializerRegistryTree.ProcessNetwork.RebuildImage(newAction);
                    return newAction;
                }
                case ActionKind.Midi:
                {
                    var newAction = CreateAction(
                        id, args as MidiInputActionEventArgs, fireHandler);
                    EmulatorContextRegistryTree.ProcessNetwork.RebuildImage(newAction);
                    return newAction;
                }
                case ActionKind.Gpio:
                {
                    var newAction = CreateAction(
                        id, args as GpioInputActionEventArgs, fireHandler);
                    AspectEventArgsRegistryTree.ProcessNetwork.RebuildImage(newAction);
                    return newAction;
                }
                case ActionKind.Event:
                {
                    var newAction = CreateAction(
                        id, args as EventInputActionEventArgs, fireHandler);
                    SymbolInfoRegistryTree.ProcessNetwork.RebuildImage(newAction);
                    return newAction;
                }
                default:
                    Log.TraceEvent(
                        TraceEventType.Warning, 0, "Add: unknown type of input action {0}", args);
                    break;
            }
            return null;
        }

        /// <summary>
        /// The registry is picked by who holds the id; an id held by none only produces a warning.
        /// </summary>
        public static void UnregisterEditor(int id)
        {
            var actionType = GetActionType(id);
            switch (actionType)
            {
                case ActionKind.Timecode:
                    DockingPaneSerializerRegistryTree.ProcessNetwork.ResolveDockingPane(id);
                    break;
                case ActionKind.Midi:
                    EmulatorContextRegistryTree.ProcessNetwork.ResolveDockingPane(id);
                    break;
                case ActionKind.Gpio:
                    AspectEventArgsRegistryTree.ProcessNetwork.ResolveDockingPane(id);
                    break;
                case ActionKind.Event:
                    SymbolInfoRegistryTree.ProcessNetwork.ResolveDockingPane(id);
                    break;
                default:
                    // The message calls GetActionType(id) again, repeating the four registry
                    // lookups, and it reports Unknown.
                    Log.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "Delete: unknown type of input action {0}",
                        GetActionType(id));
                    break;
            }
        }

        /// <summary>
        /// The kind comes from the new args, not from the id, so the edit only succeeds when the id
        /// already sits in the registry of that same kind; changing an action's kind through this
        /// method returns null.
        /// </summary>
        public static InputAction InsertPane(int id, InputActionEventArgs args)
        {
            var actionType = GetActionType(args);
            switch (actionType)
            {
                case ActionKind.Timecode:
                {
                    DockingPaneSerializerRegistryTree.ProcessNetwork.ResolveDockingPane(
                        id,
                        out var fireHandle);
                    // A null handler means the registry of this kind gave none back for id, so no
                    // action is built and the method ends with null.
                    if (fireHandle != null)
                    {
                        var newAction = CreateAction(
                            id, args as TimecodeInputActionEventArgs, fireHandle);
                        // The replacement keeps the caller's id and the previous fire handler but
                        // takes Armed and OneShot from the new args.
                        DockingPaneSerializerRegistryTree.ProcessNetwork.RebuildImage(newAction);
                        return newAction;
                    }
                    break;
                }
                case ActionKind.Midi:
                {
                    EmulatorContextRegistryTree.ProcessNetwork.ResolveDockingPane(
                        id,
                        out var fireHandle);
                    if (fireHandle != null)
                    {
                        var newAction = CreateAction(
                            id, args as MidiInputActionEventArgs, fireHandle);
                        EmulatorContextRegistryTree.ProcessNetwork.RebuildImage(newAction);
                        return newAction;
                    }
                    break;
                }
                case ActionKind.Gpio:
                {
                    AspectEventArgsRegistryTree.ProcessNetwork.ResolveDockingPane(
                        id,
                        out var fireHandle);
                    if (fireHandle != null)
                    {
                        var newAction = CreateAction(
                            id, args as GpioInputActionEventArgs, fireHandle);
                        AspectEventArgsRegistryTree.ProcessNetwork.RebuildImage(newAction);
                        return newAction;
                    }
                    break;
                }
                case ActionKind.Event:
                {
                    SymbolInfoRegistryTree.ProcessNetwork.ResolveDockingPane(
                        id,
                        out var fireHandle);
                    if (fireHandle != null)
                    {
                        var newAction = CreateAction(
                            id, args as EventInputActionEventArgs, fireHandle);
                        SymbolInfoRegistryTree.ProcessNetwork.RebuildImage(newAction);
                        return newAction;
                    }
                    break;
                }
                default:
                    Log.TraceEvent(
                        TraceEventType.Warning, 0, "Edit: unknown type of input action {0}", args);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Unknown ids are ignored here apart from the warning that DetachBookmark logs.
        /// </summary>
        public static void LoadControl(int id, bool armed)
        {
            var action = DetachBookmark(id);
            if (action != null)
            {
                action.Armed = armed;
            }
        }

        /// <summary>
        /// Same lookup as LoadControl; only the OneShot flag of an existing action changes.
        /// </summary>
        public static void QuoteOptions(int id, bool oneShot)
        {
            var action = DetachBookmark(id);
            if (action != null)
            {
                action.OneShot = oneShot;
            }
        }

        #endregion

        #region methods

        private enum ActionKind
        {
            /// <summary>
            /// Unknown is the first member and so the enum's default value.
            /// </summary>
            Unknown,
            Timecode,
            Midi,
            Gpio,
            Event
        }

        /// <summary>
        /// Checks run in a fixed order and the first matching type wins; null args match none and
        /// give Unknown.
        /// </summary>
        private static ActionKind GetActionType(InputActionEventArgs args)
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
            if (args is EventInputActionEventArgs)
            {
                return ActionKind.Event;
            }
            return ActionKind.Unknown;
        }

        /// <summary>
        /// Each registry is asked in the order timecode, MIDI, GPIO, event, so an id held by more
        /// than one resolves to the earliest, and an unheld id costs four lookups.
        /// </summary>
        private static ActionKind GetActionType(int id)
        {
            if (DockingPaneSerializerRegistryTree.ProcessNetwork.CheckMenuItem(id))
            {
                return ActionKind.Timecode;
            }
            if (EmulatorContextRegistryTree.ProcessNetwork.CheckMenuItem(id))
            {
                return ActionKind.Midi;
            }
            if (AspectEventArgsRegistryTree.ProcessNetwork.CheckMenuItem(id))
            {
                return ActionKind.Gpio;
            }
            if (SymbolInfoRegistryTree.ProcessNetwork.CheckMenuItem(id))
            {
                return ActionKind.Event;
            }
            return ActionKind.Unknown;
        }

        /// <summary>
        /// Ids count down from the top of the int range, so those handed out by JoinAspect start
        /// far above small ids.
        /// </summary>
        private static int nextActionId = Int32.MaxValue;

        private static int NextActionId()
        {
            // Post-decrement returns the current value before lowering it: the first call gives
            // 2147483647, the second 2147483646.
            return nextActionId--;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "InputActionManager", SourceLevels.All, true, false);

        /// <summary>
        /// The four CreateAction overloads are chosen at compile time by the static type of
        /// settings; each throws when settings is null, which happens if an as cast did not match.
        /// </summary>
        private static TimecodeInputAction CreateAction(
            int                                     id,
            TimecodeInputActionEventArgs            settings,
            InputAction.FireHandler fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            return new TimecodeInputAction(
                id,
                settings.Timecode,
                fireHandler,
                settings.Armed,
                settings.OneShot);
        }

        private static MidiInputAction CreateAction(
            int                              id,
            MidiInputActionEventArgs settings,
            InputAction.FireHandler  fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            // Only the MIDI action also carries RespondToAllChannels from its args.
            return new MidiInputAction(
                id,
                settings.Message,
                fireHandler,
                settings.Armed,
                settings.OneShot,
                settings.RespondToAllChannels);
        }

        private static GpiInputAction CreateAction(
            int                              id,
            GpioInputActionEventArgs settings,
            InputAction.FireHandler  fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            // GPIO args produce a GpiInputAction built from the message and the two flags.
            return new GpiInputAction(
                id,
                settings.Message,
                fireHandler,
                settings.Armed,
                settings.OneShot);
        }

        private static EventInputAction CreateAction(
            int                               id,
            EventInputActionEventArgs settings,
            InputAction.FireHandler   fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            // Event actions take the same fields as GPIO ones: message, handler, Armed and
            // OneShot.
            return new EventInputAction(
                id,
                settings.Message,
                fireHandler,
                settings.Armed,
                settings.OneShot);
        }

        #endregion
    }
}
