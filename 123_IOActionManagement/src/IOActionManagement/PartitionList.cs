namespace IOActionManagement {
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.OutputActionLib;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using System;

    /// <summary>
    /// Defines set of methods to manage output actions.
    /// </summary>
    public static class PartitionList {
        /// <summary>
        /// Indices for added actions count down from int.MaxValue, keeping them far from the small
        /// indices passed by callers.
        /// </summary>
        static int nextActionIndex = int.MaxValue;

        /// <summary>
        /// The kind is found by asking the MIDI list first, then the GPIO list; an index in neither
        /// gives null.
        /// </summary>
        public static OutputAction RebuildNode(int actionIndex) {
            var cl = DisconnectServer(actionIndex);

            switch (cl) {
                case ClientKind.Midi:
                    return PackageSite.DisconnectBookmark.ToggleConnection(actionIndex);

                case ClientKind.Gpio:
                    return SymbolLayout.DisconnectBookmark.ToggleConnection(actionIndex);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds data of specified action into output action list.
        /// </summary>
        /// <param name="args">Data of action to add.</param>
        /// <returns>The new action.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="args"/> is <b>null</b>.</exception>
        public static OutputAction DetachMenu(OutputActionEventArgs args) {
            if (args == null) {
                throw new ArgumentNullException(nameof(args));
            }

            OutputAction newAction = null;

            switch (DisconnectServer(args)) {
                case ClientKind.Midi:
                    // A MIDI message that is null yields no action, so nothing is stored and null
                    // is returned.
                    newAction = CloseConfig(AttachContext(), args as MidiOutputActionEventArgs);
                    if (newAction != null) {
                        // Only a non-null MIDI action is stored.
                        PackageSite.DisconnectBookmark.CleanTextFile((MidiOutputAction)newAction);
                    }
                    break;

                case ClientKind.Gpio:
                    newAction = CloseConfig(AttachContext(), args as GpioOutputActionEventArgs);
                    // GPIO settings always produce an action, so no null check is needed here.
                    SymbolLayout.DisconnectBookmark.CleanTextFile((GpiOutputAction)newAction);
                    break;
            }

            // Settings of an unknown type return null without consuming an index.
            return newAction;
        }

        /// <summary>
        /// Removes data of action with specified index from output action list.
        /// </summary>
        /// <param name="actionIndex">Index of the action, data of which has to be removed.</param>
        public static void SearchServer(int actionIndex) {
            // An index in neither list is ignored.
            switch (DisconnectServer(actionIndex)) {
                case ClientKind.Midi:
                    PackageSite.DisconnectBookmark.UnregisterProcess(actionIndex);
                    break;

                case ClientKind.Gpio:
                    SymbolLayout.DisconnectBookmark.UnregisterProcess(actionIndex);
                    break;
            }
        }

        /// <summary>
        /// Updates data of the action with specified index.
        /// </summary>
        /// <param name="actionIndex">Index of the action, data of which has to be updates.</param>
        /// <param name="settings">New action data which has to be set.</param>
        /// <returns>Replaced action.</returns>
        public static OutputAction OrderDisk(int actionIndex, OutputActionEventArgs settings) {
            // The kind comes from the new settings, not from the stored action, so a MIDI index
            // given GPIO settings is removed from whichever list holds it.
            switch (DisconnectServer(settings)) {
                case ClientKind.Midi:
                    // The old entry is removed before the new one is added so the index is not
                    // held twice.
                    PackageSite.DisconnectBookmark.UnregisterProcess(actionIndex);
                    // A null MIDI message removes the old action and stores nothing in its place.
                    var midiAction = CloseConfig(actionIndex, settings as MidiOutputActionEventArgs);
                    if (midiAction != null) {
                        PackageSite.DisconnectBookmark.CleanTextFile(midiAction);
                    }
                    return midiAction;

                case ClientKind.Gpio:
                    SearchServer(actionIndex);
                    var gpiAction = CloseConfig(actionIndex, settings as GpioOutputActionEventArgs);
                    SymbolLayout.DisconnectBookmark.CleanTextFile(gpiAction);
                    return gpiAction;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Toggle state of action with specified index.
        /// </summary>
        /// <param name="actionIndex">Index of the action to toggle state.</param>
        /// <param name="value">New Toggle value.</param>
        /// <remarks>Armed actions is actual actions which will be executed on some signal event.</remarks>
        public static void RebuildStore(int actionIndex, bool value) {
            var action = RebuildNode(actionIndex);

            if (action != null) {
                action.Armed = value;
            }
        }

        /// <summary>
        /// Toggle one-shot state of action with specified index.
        /// </summary>
        /// <param name="actionIndex">Index of the action to toggle state.</param>
        /// <param name="value">New Toggle value.</param>
        public static void AttachAssistant(int actionIndex, bool value) {
            var action = RebuildNode(actionIndex);

            if (action != null) {
                action.OneShot = value;
            }
        }

        enum ClientKind {
            Unknown,
            Midi,
            Gpio
        }

        static ClientKind DisconnectServer(OutputActionEventArgs args) {
            if (args is MidiOutputActionEventArgs) {
                return ClientKind.Midi;
            }

            if (args is GpioOutputActionEventArgs) {
                return ClientKind.Gpio;
            }

            return ClientKind.Unknown;
        }

        static ClientKind DisconnectServer(int actionIndex) {
            // The MIDI list wins if both lists hold the index.
            if (PackageSite.DisconnectBookmark.Exit(actionIndex)) {
                return ClientKind.Midi;
            }

            if (SymbolLayout.DisconnectBookmark.Exit(actionIndex)) {
                return ClientKind.Gpio;
            }

            return ClientKind.Unknown;
        }

        static int AttachContext() {
            // Post-decrement returns the current value, so the first call gives int.MaxValue and
            // the next int.MaxValue - 1.
            return nextActionIndex--;
        }

        static MidiOutputAction CloseConfig(int actionIndex, MidiOutputActionEventArgs settings) {
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }

            // A missing message is not an error; callers read null as nothing to store.
            if (settings.Message == null) {
                return null;
            }

            return new MidiOutputAction(actionIndex, settings.Message, settings.Armed,
                                      settings.OneShot, settings.SendToAllChannels);
        }

        static GpiOutputAction CloseConfig(int actionIndex, GpioOutputActionEventArgs settings) {
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }

            return new GpiOutputAction(actionIndex, settings.Message, settings.Armed,
                                       settings.OneShot);
        }
    }
}
