using System;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary> Provides methods for converting action setting objects to action trees. </summary>
    public static class ToolbarProviderRegistryTree
    {
        /// <summary>
        /// Temporary indexes count down from int.MaxValue, so they stay clear of the small fixed
        /// slot indexes.
        /// </summary>
        private static int temporaryIndex = int.MaxValue;

        /// <summary> Gets the output action at specified index. </summary>
        /// <param name="actionIndex">The index of action to get.</param>
        /// <returns></returns>
        public static OutputAction TestStream(int actionIndex)
        {
            // The kind is found by asking each registry in turn, MIDI first, then GPIO, then
            // Event, so the first registry that reports the index wins.
            ActionType type = GetActionType(actionIndex);

            switch (type)
            {
                case ActionType.Midi:
                    return DomainEditorRegistryTree.ProcessNetwork.HideMethod(actionIndex);
                case ActionType.Gpio:
                    return IconInfoRegistryTree.ProcessNetwork.HideMethod(actionIndex);
                case ActionType.Event:
                    return FileInvokerRegistryTree.ProcessNetwork.HideMethod(actionIndex);
            }

            // An index that no registry reports gives null instead of throwing.
            return null;
        }

        /// <summary> Converts provided action settings to an action. </summary>
        /// <param name="args">The action settings.</param>
        /// <returns>The action which represents provided action settings.</returns>
        public static OutputAction DetachBookmark(OutputActionEventArgs args)
        {
            // Only null is rejected; an unknown settings type falls through the switch and returns
            // null.
            if (args == null)
                throw new ArgumentNullException("args");

            OutputAction action = null;

            switch (GetActionType(args))
            {
                case ActionType.Midi:
                    // A MIDI action with no message is not created and is not registered, and null
                    // is returned.
                    action = CreateAction(NextTemporaryIndex(), args as MidiOutputActionEventArgs);
                    if (action != null)
                        DomainEditorRegistryTree.ProcessNetwork.RebuildImage((MidiOutputAction)action);
                    break;
                case ActionType.Gpio:
                    action = CreateAction(NextTemporaryIndex(), args as GpioOutputActionEventArgs);
                    // Every call uses a fresh temporary index, so repeated conversions never
                    // replace one another.
                    IconInfoRegistryTree.ProcessNetwork.RebuildImage((GpiOutputAction)action);
                    break;
                case ActionType.Event:
                    // NextTemporaryIndex is not synchronised, so concurrent calls may receive the
                    // same index.
                    action = CreateAction(NextTemporaryIndex(), args as EventOutputActionEventArgs);
                    FileInvokerRegistryTree.ProcessNetwork.RebuildImage((EventOutputAction)action);
                    break;
            }

            return action;
        }

        /// <summary> Unregisters action at specified index. </summary>
        /// <param name="actionIndex">The index of action to unregister.</param>
        public static void JoinAspect(int actionIndex)
        {
            switch (GetActionType(actionIndex))
            {
                case ActionType.Midi:
                    DomainEditorRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    break;
                case ActionType.Gpio:
                    IconInfoRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    break;
                case ActionType.Event:
                    FileInvokerRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    break;
            }
        }

        /// <summary> Registers provided action settings at specified index. </summary>
        /// <param name="actionIndex">The index where action will be registered.</param>
        /// <param name="settings">The action settings to register.</param>
        /// <returns>An instance of a new action which is created from provided settings and registered at specified index.</returns>
        public static OutputAction UnregisterEditor(int actionIndex, OutputActionEventArgs settings)
        {
            // An unrecognised or null settings object matches no case and returns null without
            // changing anything.
            switch (GetActionType(settings))
            {
                case ActionType.Midi:
                    // The slot is looked up before the new action is created and registered.
                    DomainEditorRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    var action = CreateAction(actionIndex, settings as MidiOutputActionEventArgs);
                    // As in DetachBookmark, a MIDI action with no message leaves the slot empty
                    // and returns null.
                    if (action != null)
                        DomainEditorRegistryTree.ProcessNetwork.RebuildImage(action);
                    return action;
                case ActionType.Gpio:
                    IconInfoRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    var action2 = CreateAction(actionIndex, settings as GpioOutputActionEventArgs);
                    IconInfoRegistryTree.ProcessNetwork.RebuildImage(action2);
                    return action2;
                case ActionType.Event:
                    FileInvokerRegistryTree.ProcessNetwork.ResolveDockingPane(actionIndex);
                    var action3 = CreateAction(actionIndex, settings as EventOutputActionEventArgs);
                    FileInvokerRegistryTree.ProcessNetwork.RebuildImage(action3);
                    return action3;
            }
            return null;
        }

        /// <summary> Sets the armed state of the specified output action. </summary>
        /// <param name="actionIndex">The index where action is registered.</param>
        /// <param name="armed">The value to assign to the action's armed state.</param>
        public static void InsertPane(int actionIndex, bool armed)
        {
            // Changing the armed state of an unregistered index does nothing.
            OutputAction action = TestStream(actionIndex);
            if (action != null)
                action.Armed = armed;
        }

        /// <summary> Sets a value indicating whether the specified output action is one shot action. </summary>
        /// <param name="actionIndex">The index where action is registered.</param>
        /// <param name="oneShot">The value to assign to the action's one-shot flag.</param>
        public static void LoadControl(int actionIndex, bool oneShot)
        {
            // Changing the one-shot flag of an unregistered index does nothing.
            OutputAction action = TestStream(actionIndex);
            if (action != null)
                action.OneShot = oneShot;
        }

        private static ActionType GetActionType(OutputActionEventArgs settings)
        {
            // Checks use the is operator, so subclasses match the first listed kind they derive
            // from.
            if (settings is MidiOutputActionEventArgs)
                return ActionType.Midi;
            if (settings is GpioOutputActionEventArgs)
                return ActionType.Gpio;
            if (settings is EventOutputActionEventArgs)
                return ActionType.Event;

            return ActionType.Unknown;
        }

        private static ActionType GetActionType(int actionIndex)
        {
            // The order of these checks decides which kind is reported when more than one registry
            // accepts the same index.
            if (DomainEditorRegistryTree.ProcessNetwork.CheckMenuItem(actionIndex))
                return ActionType.Midi;
            if (IconInfoRegistryTree.ProcessNetwork.CheckMenuItem(actionIndex))
                return ActionType.Gpio;
            if (FileInvokerRegistryTree.ProcessNetwork.CheckMenuItem(actionIndex))
                return ActionType.Event;

            return ActionType.Unknown;
        }

        private static int NextTemporaryIndex()
        {
            // Each call returns the current value and then decrements it; after 2^31 calls the
            // value reaches negative numbers and eventually wraps around.
            return temporaryIndex--;
        }

        private static MidiOutputAction CreateAction(int actionIndex, MidiOutputActionEventArgs settings)
        {
            // A wrong settings type arrives here as null through the as cast and throws
            // ArgumentNullException.
            if (settings == null)
                throw new ArgumentNullException("settings");

            // A null message means no MIDI action can be built, so null is returned rather than an
            // exception thrown.
            if (settings.Message == null)
                return null;

            return new MidiOutputAction(actionIndex, settings.Message, settings.Armed, settings.OneShot, settings.SendToAllChannels);
        }

        private static GpiOutputAction CreateAction(int actionIndex, GpioOutputActionEventArgs settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            return new GpiOutputAction(actionIndex, settings.Message, settings.Armed, settings.OneShot);
        }

        private static EventOutputAction CreateAction(int actionIndex, EventOutputActionEventArgs settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            return new EventOutputAction(actionIndex, settings.Message, settings.Armed, settings.OneShot);
        }

        private enum ActionType
        {
            Unknown,
            Midi,
            Gpio,
            Event
        }
    }
}
