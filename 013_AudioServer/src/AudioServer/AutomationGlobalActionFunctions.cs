/*
 * Builds the per-console automation buttons (auto enable, new mix, all replay, discard, set and
 * clear section start) and a pending-data LED, and sends each button's callback to one method on
 * the automation system's global actions object. The constructor creates the functions and
 * registers all but the LED with the processing block. It then hooks the pending-data event and
 * passes itself to DisposeGroup as its last step. Auto enable turns switch events into an on or
 * off request, and Press flips the current AutomationEnabled state. UpdateFunctionValidity enables
 * or disables All Replay and Discard according to that state, and no code in this class calls it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AutomationGlobalActionFunctions
    {
        /// <summary>
        /// Kept so the handlers can read AutomationEnabled and PendingDataManager each time they
        /// run, rather than a value cached at construction.
        /// </summary>
        private readonly AutomationSystem automationSystem;
        /// <summary>
        /// Cached from automationSystem.AutomationSystemGlobalActions in the constructor; every
        /// button handler sends its action through this one object.
        /// </summary>
        private readonly AutomationSystemGlobalActions globalActions;
        private readonly EventSwitchAssignerFunction autoEnableFunction;
        private readonly LedEventTriggerSwitchAssignerFunction newMixFunction;
        private readonly LedEventTriggerSwitchAssignerFunction allReplayFunction;
        private readonly LedEventTriggerSwitchAssignerFunction discardFunction;
        private readonly LedEventTriggerSwitchAssignerFunction clearSectionStartTimeFunction;
        /// <summary>
        /// Section start is set through a DockingPaneQueue rather than a LED trigger switch, so it
        /// takes a parameterless callback and no legends.
        /// </summary>
        private readonly DockingPaneQueue setSectionStartTimeFunction;
        /// <summary>
        /// Display-only LED; its state is pushed only from OnPendingDataChanged.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction pendingDataFunction;

        /// <summary>
        /// The fields are assigned before the matching public properties are passed to
        /// StoreAssignerFunction, because each property just returns its field.
        /// </summary>
        public AutomationGlobalActionFunctions(AutomationSystem automationSystem, ProcessingBlock processingBlock)
        {
            this.automationSystem = automationSystem;
            globalActions = automationSystem.AutomationSystemGlobalActions;

            // Every function here uses PerConsole regularity with regular and index both 0, so the
            // processing block holds one of each per console; the legend arrays give short then
            // long text.
            autoEnableFunction = new EventSwitchAssignerFunction("AutomationEnable", AssignerRegularity.PerConsole, 0, 0, new[] { "A En", "Auto Enable" }, OnAutoEnableSwitched, LedStatus.On);
            processingBlock.StoreAssignerFunction(AutoEnableFunction);

            newMixFunction = new LedEventTriggerSwitchAssignerFunction("AutomationNewMix", AssignerRegularity.PerConsole, 0, 0, new[] { "NwMx", "New Mix" }, OnNewMix, LedStatus.On, LedStatus.On);
            processingBlock.StoreAssignerFunction(NewMixFunction);

            allReplayFunction = new LedEventTriggerSwitchAssignerFunction("AllReplay", AssignerRegularity.PerConsole, 0, 0, new[] { "Rply", "All Replay" }, OnAllReplay, LedStatus.On, LedStatus.On);
            processingBlock.StoreAssignerFunction(AllReplayFunction);

            discardFunction = new LedEventTriggerSwitchAssignerFunction("Discard", AssignerRegularity.PerConsole, 0, 0, new[] { "Dsgd", "Discard" }, OnDiscard, LedStatus.On, LedStatus.On);
            processingBlock.StoreAssignerFunction(DiscardFunction);

            setSectionStartTimeFunction = new DockingPaneQueue("SetSectionStart", AssignerRegularity.PerConsole, 0, 0, OnSetSectionStart);
            processingBlock.StoreAssignerFunction(SetSectionStartTimeFunction);

            clearSectionStartTimeFunction = new LedEventTriggerSwitchAssignerFunction("ClearSectionStart", AssignerRegularity.PerConsole, 0, 0, new[] { "Clr", "Clear", "Clear Section Start" }, OnClearSectionStart, LedStatus.On, LedStatus.On);
            processingBlock.StoreAssignerFunction(ClearSectionStartTimeFunction);

            // This LED is built but not passed to StoreAssignerFunction, unlike the buttons above.
            pendingDataFunction = new ReadonlyLedAssignerFunction("PendingData", AssignerRegularity.PerConsole, 0, 0, LedStatus.On, new[] { "Data", "Pending Data" });

            // The handler reads the current pending-data state instead of the event arguments, so
            // a repeated event just sends the same LED value again.
            automationSystem.PendingDataManager.activeNames += OnPendingDataChanged;
            // The PressHoldSwitch objects are keyed by the function's Id and a "PressHold." name,
            // and they are not stored in a field; they cover only auto enable and new mix.
            new PressHoldSwitch(AutoEnableFunction.Id, "PressHold." + AutoEnableFunction.Id.Name, false);
            new PressHoldSwitch(NewMixFunction.Id, "PressHold." + NewMixFunction.Id.Name, false);
            // Called last, so DisposeGroup receives an instance whose functions and subscriptions
            // are all in place.
            automationSystem.AutomationSystemGlobalActions.DisposeGroup(this);
        }
        public EventSwitchAssignerFunction AutoEnableFunction { get { return autoEnableFunction; } }
        public LedEventTriggerSwitchAssignerFunction NewMixFunction { get { return newMixFunction; } }
        public LedEventTriggerSwitchAssignerFunction AllReplayFunction { get { return allReplayFunction; } }
        public LedEventTriggerSwitchAssignerFunction DiscardFunction { get { return discardFunction; } }
        public LedEventTriggerSwitchAssignerFunction ClearSectionStartTimeFunction { get { return clearSectionStartTimeFunction; } }
        public DockingPaneQueue SetSectionStartTimeFunction { get { return setSectionStartTimeFunction; } }
        private ReadonlyLedAssignerFunction PendingDataFunction { get { return pendingDataFunction; } }

        /// <summary>
        /// Maps switch events to a nullable flag: On gives true and Off gives false. Press inverts
        /// the live state, so pressing while automation is enabled gives false and calls
        /// DisposeStream(false, true). Any other event type gives null and is ignored.
        /// </summary>
        private void OnAutoEnableSwitched(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
        {
            bool? enable;
            switch (args.SwitchValue)
            {
                case SwitchEventType.On: enable = true; break;
                case SwitchEventType.Off: enable = false; break;
                case SwitchEventType.Press: enable = !automationSystem.AutomationEnabled; break;
                default: enable = null; break;
            }

            if (enable.HasValue)
            {
                globalActions.DisposeStream(enable.Value, true);
            }
        }

        /// <summary>
        /// This and the four handlers below each send a trigger straight to one globalActions
        /// method and do no checks of their own.
        /// </summary>
        private void OnNewMix()
        {
            globalActions.BatchBuildEmulator();
        }

        private void OnAllReplay()
        {
            globalActions.DeployCommand();
        }

        private void OnDiscard()
        {
            globalActions.ReplacePage();
        }

        private void OnSetSectionStart()
        {
            globalActions.UpdateStub();
        }

        private void OnClearSectionStart()
        {
            globalActions.InsertEmulator();
        }


        /// <summary>
        /// Ignores sender and e and re-reads the manager's BatchBuildEmulator flag, so the LED
        /// shows the state at the moment of the event: true sends On, false sends Off.
        /// </summary>
        private void OnPendingDataChanged(object sender, System.EventArgs e)
        {
            var hasPendingData = automationSystem.PendingDataManager.BatchBuildEmulator;
            PendingDataFunction.SendToDisplays(hasPendingData ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Only All Replay and Discard depend on AutomationEnabled; the other buttons stay valid
        /// whether automation is enabled or not.
        /// </summary>
        public void UpdateFunctionValidity()
        {
            bool enabled = automationSystem.AutomationEnabled;
            AllReplayFunction.SetValidity(enabled);
            DiscardFunction.SetValidity(enabled);
        }
    }
}
