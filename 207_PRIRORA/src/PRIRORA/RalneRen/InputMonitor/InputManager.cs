/*
 * Combines state reports from several input sources into one published enum state for a console,
 * and gates it by a user enable switch and by tile test mode. Each source added with
 * RegisterInputMonitor gets its own control, and its updates are stored per source. The overall
 * state is the lowest enum value among all stored reports. Every change of enable, test mode or
 * state goes through UpdateScreen, which lights the enabled LED and sends either the combined
 * state or, when disabled or in test mode, the default state. Console commands Set and Show let
 * the state be forced or inspected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.RalneRen.InputMonitor
{
    public abstract class InputManager<TEnum> where TEnum :  struct, Enum
    {
        /// <summary>
        /// Static fields are separate for each closed TEnum, so each enum type gets its own trace
        /// source.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InputManager." + typeof(TEnum).Name, SourceLevels.Information);

        private readonly string _name;

        protected bool IsEnabled { get; private set; }
        protected TEnum CurrentTEnumState { get; private set; }

        private readonly EventAssignerControl _userEnableCtrl;
        /// <summary>
        /// Exposed so a derived class can assign this control to its own enable function;
        /// TileScreenSaverManager binds it to TileScreenSaverEnabled.
        /// </summary>
        protected EventAssignerControl m_inputManagerEnabledCtrl { get { return _userEnableCtrl; } }

        private readonly ReadonlyEnumAssignerFunction<TEnum> _startState;
        private readonly ReadonlyLedAssignerFunction _inputManagerEnabledLed;
        /// <summary>
        /// A source gets an entry only after its first report, so sources that have never reported
        /// take no part in the minimum.
        /// </summary>
        private readonly Dictionary<HibernationSource, TEnum> _stateByInputSource = new Dictionary<HibernationSource, TEnum>();
        private bool _testMode;
        private readonly TEnum _defaultState;

        //CONSTRUCTOR
        protected InputManager(string enumName, TEnum defaultState)
        {
            _name = enumName;
            IsEnabled = true; // default to enabled
            _defaultState = defaultState;
            CurrentTEnumState = _defaultState;

            _userEnableCtrl = new EventAssignerControl("InputManager." + _name + ".UserEnabled", AssignerRegularity.PerConsole, 0, 0);
            _userEnableCtrl.DisplayChanged += UserEnableChanged;

            // Published state, starting at default(TEnum) until the first UpdateScreen call sends
            // a value.
            _startState = new ReadonlyEnumAssignerFunction<TEnum>("InputManager." + _name + ".State", AssignerRegularity.PerConsole, 0, 0, default(TEnum));
            // InputMonitor listens to a function of this name built from the enum type name, so
            // the two match when enumName equals that type name, as with the
            // "TileScreenSaverState" that TileScreenSaverManager passes.
            _inputManagerEnabledLed = new ReadonlyLedAssignerFunction("InputManager." + _name + ".InputMonitorEnabledLed", AssignerRegularity.PerConsole, 0, 0, LedStatus.Off, new[] { "InEn", "InpEnb", "Input " + _name + " Enabled" }, LedColourType.Yellow);

            var location = Options.Options.IsControlRoomCoreFamily ? AssignerFunctionLocation.Here : AssignerFunctionLocation.Here;
            var assignerControl = new EventAssignerControl("InputManager."+_name+".TileTestModeMonitor", AssignerRegularity.PerConsole, 0, 0);
            assignerControl.DisplayChanged += UpdateTestMode;
            // Test mode changes from the TileTestMode function arrive in UpdateTestMode.
            Assigner.TheAssigner.AssignById(assignerControl, new NetworkFunctionId("TileTestMode", AssignerRegularity.PerConsole, 0, 0, location));

            CreateInputManagerTestCommands();
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Created InputManager."+_name);
        }

        /// <summary>
        /// User enabled changed, or initial hardware values received on connect
        /// </summary>
        private void UserEnableChanged(object sender, ValueEventArgs e)
        {
            var led = e as LedValueEventArgs;
            if (led == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"User Enabled received unexpected args {e}, expected LedValueEventArgs");
                return;
            }

            // Any LED status other than Off counts as enabled.
            IsEnabled = !(led.LedStatus == LedStatus.Off);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"User enabled state changed to {IsEnabled}");
            UpdateScreen();

        }

        //Register an input monitor function to receive the state of an input source from
        public void RegisterInputMonitor(FunctionId inputMonitorFuncId, HibernationSource inputSource)
        {
            var userEventAssignerControl = new EventAssignerControl($"InputManager.{_name}.{inputSource}.InputMonitorCtrl", AssignerRegularity.PerConsole, 0, 0);
            // The lambda captures inputSource, so the shared handler knows which source sent each
            // update.
            userEventAssignerControl.DisplayChanged += (s, e) => UpdateStateForInputSource(e, inputSource);
            Assigner.TheAssigner.AssignById(userEventAssignerControl, inputMonitorFuncId);
        }

        private void UpdateScreen()
        {
            // Example: user enabled but test mode on gives fullyEnabled false, so the LED goes off
            // and the default state is sent.
            var fullyEnabled = IsEnabled && !(_testMode);
            _inputManagerEnabledLed.SendToDisplays(fullyEnabled ? LedValueEventArgs.On : LedValueEventArgs.Off);

            // CurrentTEnumState is kept while not fully enabled, so re-enabling sends the combined
            // state again without waiting for new reports.
            var state = fullyEnabled ? CurrentTEnumState : _defaultState;
            s_trace.TraceEvent(TraceEventType.Verbose, 0,
                $"InputManager.{_name} user enabled {IsEnabled}. Applying state {state}");
            _startState.SendEnumValueToDisplays(state);
        }

        /// <summary>
        /// Input states from all sources received here, determine overall state from the min over all sources
        /// </summary>
        private void UpdateStateForInputSource(ValueEventArgs e, HibernationSource inputSource)
        {
            var tEnumValueEventArgs = e as EnumValueEventArgs<TEnum>;
            if (tEnumValueEventArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"InputMonitor state changed received unexpected args {e}, expected EnumValueEventArgs");
                return;
            }

            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Input source {inputSource} updated TEnum state to {tEnumValueEventArgs.EnumValue}");

            _stateByInputSource[inputSource] = tEnumValueEventArgs.EnumValue;
            // Enum values compare by underlying value, so if one source reports a state with value
            // 2 and another a state with value 0, the overall state is the one with value 0.
            CurrentTEnumState = _stateByInputSource.Values.Min();
            UpdateScreen();
        }

        #region TestCommands
        /// <summary>
        /// Entering and exiting test modes disables/enables the user button
        /// </summary>
        private void UpdateTestMode(object sender, ValueEventArgs e)
        {
            var testMode = e as EnumValueEventArgs<TileTestModeType>;
            if (testMode == null)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Invalid test mode args");
                return;
            }

            // Any test mode other than Off turns the manager's output to the default state.
            _testMode = (testMode.EnumValue != TileTestModeType.Off);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Notified that test mode is set to {testMode.EnumValue}. TestMode Active {_testMode}");
            UpdateScreen();
        }

        private void CreateInputManagerTestCommands()
        {
            var inputManagerTopLevel = Singleton<Interp>.Instance.FindOrAddLevel("InputManger", "Input Manager test commands");
            var tEnumChildLevel = inputManagerTopLevel.FindOrAddLevel(_name, _name + " test commands");

            // The enum names joined by "|" serve both in the help text and as the choices given to
            // the state argument.
            var tEnumChoices = string.Join("|", Enum.GetNames(typeof(TEnum)));
            tEnumChildLevel.AddCmd(new Cmd("Set", "Sets the current " + _name + " state (" + tEnumChoices + ")", TileScreenSaverSetTestState,
                new MandatoryArgument("state", tEnumChoices)));

            tEnumChildLevel.AddCmd(new Cmd("Show", "Shows debug information",(CmdDelegate)TileScreensaverDebugInfo));
        }

        private void TileScreensaverDebugInfo()
        {
            var knownInputSources = _stateByInputSource.ToArray(); //Take a copy so the printed data stays consistent
            Console.WriteLine($"Current state: {CurrentTEnumState}");
            Console.WriteLine($"{_name} manager enabled : {IsEnabled}");
            foreach (var knownInputSource in knownInputSources)
            {
                Console.WriteLine($" Input source {knownInputSource.Key} is in {knownInputSource.Value} {_name} state");
            }
        }

        private void TileScreenSaverSetTestState(UserArgumentValues args)
        {
            TEnum tEnumState;
            if (args.GetEnumValueForArgument("state", out tEnumState))
            {
                // A forced state lasts until the next source report recomputes the minimum, and
                // the default still replaces it while not fully enabled.
                CurrentTEnumState = tEnumState;
                UpdateScreen();
            }
        }
        #endregion
    }
}
