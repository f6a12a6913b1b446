namespace IOActionManagement
{
    using System;
    using System.Diagnostics;

    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    /// Static registry that routes every input action by its store id to one of four per-kind
    /// singleton stores. The kind is found by asking each store whether it holds the id, so an id
    /// belongs to exactly one store at a time.
    /// </summary>
    public static class WindowEditorServerLayout
    {
        /// <summary>
        /// Unknown is the zero value and is returned whenever args match no known kind or no store
        /// holds the id.
        /// </summary>
        private enum StoreType
        {
            Unknown = 0,
            Timecode,
            Midi,
            Gpio,
            Event
        }

        #region Fields

        /// <summary>
        /// Generates store ids for input actions
        /// </summary>
        private static int nextId = Int32.MaxValue;

        /// <summary>
        /// Trace source for this class
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("InputActionManager", SourceLevels.All, true, false);

        #endregion

        #region Exported methods

        /// <summary>
        /// Finds existing input action by id
        /// </summary>
        /// <param name="id">Store id</param>
        /// <returns>Found input action or NULL</returns>
        public static InputAction SearchPartition(int id)
        {
            // The id carries no kind of its own, so the stores are probed in turn; an id no store
            // holds falls to the default branch and yields null.
            switch (GetStoreType(id))
            {
                case StoreType.Timecode:
                    return ComponentScopeServerLayout.UpdateDisk.CheckMenuItem(id);

                case StoreType.Midi:
                    return BitmapDesignerServerLayout.UpdateDisk.CheckMenuItem(id);

                case StoreType.Gpio:
                    return StoreDesignerServerLayout.UpdateDisk.CheckMenuItem(id);

                case StoreType.Event:
                    return OutlineQueueServerLayout.UpdateDisk.CheckMenuItem(id);

                default:
                    // The stores are probed a second time here only to put the kind into the trace
                    // text; the result is Unknown again.
                    traceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Unknown type of input action {0}", 
                        GetStoreType(id));
                    return null;
            }
        }

        /// <summary>
        /// Adds new input action
        /// </summary>
        /// <param name="args">Add input action arguments</param>
        /// <param name="fireHandler">Input action firing handler</param>
        /// <returns>Added input action</returns>
        public static InputAction DeployIcon(
            InputActionEventArgs args, 
            InputAction.FireHandler fireHandler)
        {
            // Null args would otherwise fall through as Unknown and return null quietly, so the
            // caller is told at once instead.
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // The id is taken before the kind is checked, so args of an unknown kind still use up
            // one id.
            int id = GenerateId();

            // The kind comes from the runtime type of args, not from the id, because the new id is
            // not yet in any store.
            switch (GetStoreType(args))
            {
                case StoreType.Timecode:
                    TimecodeInputAction tic = CreateAction(id, args as TimecodeInputActionEventArgs, fireHandler);
                    ComponentScopeServerLayout.UpdateDisk.CleanAddin(tic);
                    return tic;

                case StoreType.Midi:
                    MidiInputAction mia = CreateAction(id, args as MidiInputActionEventArgs, fireHandler);
                    BitmapDesignerServerLayout.UpdateDisk.CleanAddin(mia);
                    return mia;

                case StoreType.Gpio:
                    GpiInputAction gia = CreateAction(id, args as GpioInputActionEventArgs, fireHandler);
                    StoreDesignerServerLayout.UpdateDisk.CleanAddin(gia);
                    return gia;

                case StoreType.Event:
                    EventInputAction eia = CreateAction(id, args as EventInputActionEventArgs, fireHandler);
                    OutlineQueueServerLayout.UpdateDisk.CleanAddin(eia);
                    return eia;

                // Args of an unknown kind are only traced; the caller gets null and nothing is
                // stored.
                default:
                    traceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Add: unknown type of input action {0}", 
                        args);
                    return null;
            }
        }

        /// <summary>
        /// Deletes existing input action
        /// </summary>
        /// <param name="id">Input action store id</param>
        public static void PrintStub(int id)
        {
            // Deleting an id no store holds is traced and otherwise ignored; it does not throw.
            switch (GetStoreType(id))
            {
                case StoreType.Timecode:
                    ComponentScopeServerLayout.UpdateDisk.AttachNode(id);
                    break;

                case StoreType.Midi:
                    BitmapDesignerServerLayout.UpdateDisk.AttachNode(id);
                    break;

                case StoreType.Gpio:
                    StoreDesignerServerLayout.UpdateDisk.AttachNode(id);
                    break;

                case StoreType.Event:
                    OutlineQueueServerLayout.UpdateDisk.AttachNode(id);
                    break;

                default:
                    traceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Delete: unknown type of input action {0}", 
                        GetStoreType(id));
                    break;
            }
        }

        /// <summary>
        /// Edits existing input action
        /// </summary>
        /// <param name="id">Input action store id</param>
        /// <param name="args">Edit input action arguments</param>
        /// <returns>Edited input action</returns>
        public static InputAction DisconnectAspect(int id, InputActionEventArgs args)
        {
            // Edit removes the old action and adds a new one under the same id, keeping the fire
            // handler taken from the old entry.
            InputAction.FireHandler handler = null;

            // The kind is taken from the new args, so the old action is looked for only in the
            // store that matches them; an id held by another store yields no handler there and
            // null is returned.
            switch (GetStoreType(args))
            {
                case StoreType.Timecode:
                    ComponentScopeServerLayout.UpdateDisk.AttachNode(id, out handler);
                    // A null handler means the store gave nothing back for this id, so no
                    // replacement is built and the method returns null.
                    if (handler != null)
                    { 
                        // The same id is reused, so callers holding the id keep addressing the
                        // edited action.
                        TimecodeInputAction tic = CreateAction(id, args as TimecodeInputActionEventArgs, handler); 
                        ComponentScopeServerLayout.UpdateDisk.CleanAddin(tic);
                        return tic;
                    }

                    break;

                case StoreType.Midi:
                    BitmapDesignerServerLayout.UpdateDisk.AttachNode(id, out handler);
                    if (handler != null)
                    { 
                        MidiInputAction mia = CreateAction(id, args as MidiInputActionEventArgs, handler); 
                        BitmapDesignerServerLayout.UpdateDisk.CleanAddin(mia);
                        return mia;
                    }

                    break;

                case StoreType.Gpio:
                    StoreDesignerServerLayout.UpdateDisk.AttachNode(id, out handler);
                    if (handler != null)
                    { 
                        GpiInputAction gia = CreateAction(id, args as GpioInputActionEventArgs, handler); 
                        StoreDesignerServerLayout.UpdateDisk.CleanAddin(gia);
                        return gia;
                    }

                    break;

                case StoreType.Event:
                    OutlineQueueServerLayout.UpdateDisk.AttachNode(id, out handler);
                    if (handler != null)
                    { 
                        EventInputAction eia = CreateAction(id, args as EventInputActionEventArgs, handler); 
                        OutlineQueueServerLayout.UpdateDisk.CleanAddin(eia);
                        return eia;
                    }

                    break;

                default:
                    traceSource.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Edit: unknown type of input action {0}", 
                        args);
                    break;
            }

            // Reached for Unknown args or when the store returned no handler.
            return null;
        }

        /// <summary>
        /// Arms/disarms existing input action
        /// </summary>
        /// <param name="id">Input action store id</param>
        /// <param name="status">Armed status</param>
        public static void QuoteReference(int id, bool status)
        {
            // Arming an id no store holds does nothing and reports nothing.
            InputAction action = SearchPartition(id);
            if (action != null)
            {
                action.Armed = status;
            }
        }

        /// <summary>
        /// Turns on/off OneShot mode on existing input action
        /// </summary>
        /// <param name="id">Input action store id</param>
        /// <param name="status">OneShot mode status</param>
        public static void UncheckMethod(int id, bool status)
        {
            // An unknown id is ignored in the same way as in arming.
            InputAction action = SearchPartition(id);
            if (action != null)
            {
                action.OneShot = status;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Generates store type id from input action args
        /// </summary>
        /// <param name="eventArgs">Input action args</param>
        /// <returns>Store type id</returns>
        private static StoreType GetStoreType(InputActionEventArgs eventArgs)
        {
            // The order of these checks decides the kind if one args type derives from another.
            if (eventArgs is TimecodeInputActionEventArgs)
            {
                return StoreType.Timecode;
            }

            if (eventArgs is MidiInputActionEventArgs)
            {
                return StoreType.Midi;
            }

            if (eventArgs is GpioInputActionEventArgs)
            {
                return StoreType.Gpio;
            }

            if (eventArgs is EventInputActionEventArgs)
            {
                return StoreType.Event;
            }

            return StoreType.Unknown;
        }

        /// <summary>
        /// Generates store type id from store id
        /// </summary>
        /// <param name="id">Store id</param>
        /// <returns>Store type id</returns>
        private static StoreType GetStoreType(int id)
        {
            // Probe order is timecode, MIDI, GPI, event; the first store that holds the id wins.
            if (ComponentScopeServerLayout.UpdateDisk.InsertSymbol(id))
            {
                return StoreType.Timecode;
            }

            if (BitmapDesignerServerLayout.UpdateDisk.InsertSymbol(id))
            {
                return StoreType.Midi;
            }

            if (StoreDesignerServerLayout.UpdateDisk.InsertSymbol(id))
            {
                return StoreType.Gpio;
            }

            if (OutlineQueueServerLayout.UpdateDisk.InsertSymbol(id))
            {
                return StoreType.Event;
            }

            return StoreType.Unknown;
        }

        /// <summary>
        /// Generates new store id
        /// </summary>
        /// <returns>New store id</returns>
        private static int GenerateId()
        {
            // Ids count down from Int32.MaxValue, so the first three ids are 2147483647,
            // 2147483646 and 2147483645. The decrement is not synchronized.
            return nextId--;
        }

        /// <summary>
        /// Creates timecode input action
        /// </summary>
        /// <param name="id">Id action store id</param>
        /// <param name="settings">Timecode input action settings</param>
        /// <param name="fireHandler">Input action firing handler</param>
        /// <returns>Created timecode input action</returns>
        private static TimecodeInputAction CreateAction(int id, TimecodeInputActionEventArgs settings, InputAction.FireHandler fireHandler)
        {
            // Null here means args passed the type check but the as-cast gave null, which cannot
            // happen from the callers shown; the check guards any other caller.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            return new TimecodeInputAction(id, settings.Timecode, fireHandler, settings.Armed, settings.OneShot);
        }

        /// <summary>
        /// Creates MIDI input action
        /// </summary>
        /// <param name="id">Id action store id</param>
        /// <param name="settings">MIDI input action settings</param>
        /// <param name="fireHandler">Input action firing handler</param>
        /// <returns>Created MIDI input action</returns>
        private static MidiInputAction CreateAction(int id, MidiInputActionEventArgs settings, InputAction.FireHandler fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Only the MIDI action takes RespondToAllChannels; the other kinds pass just id,
            // settings, handler, Armed and OneShot.
            return new MidiInputAction(id, settings.Message, fireHandler, settings.Armed, settings.OneShot, settings.RespondToAllChannels);
        }

        /// <summary>
        /// Creates gpi input action
        /// </summary>
        /// <param name="id">Id action store id</param>
        /// <param name="settings">Gpi input action settings</param>
        /// <param name="fireHandler">Input action firing handler</param>
        /// <returns>Created gpi input action</returns>
        private static GpiInputAction CreateAction(int id, GpioInputActionEventArgs settings, InputAction.FireHandler fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            return new GpiInputAction(id, settings.Message, fireHandler, settings.Armed, settings.OneShot);
        }

        /// <summary>
        /// Creates event input action
        /// </summary>
        /// <param name="id">Id action store id</param>
        /// <param name="settings">Event input action settings</param>
        /// <param name="fireHandler">Input action firing handler</param>
        /// <returns>Created event input action</returns>
        private static EventInputAction CreateAction(int id, EventInputActionEventArgs settings, InputAction.FireHandler fireHandler)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            return new EventInputAction(id, settings.Message, fireHandler, settings.Armed, settings.OneShot);
        }

        #endregion
    }
}
