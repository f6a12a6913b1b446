/*
 * Binds a switchable assigner function, by its index, to the recorder whose RecorderNumber
 * matches, lets switch input toggle or set that recorder's RehearseModeEngaged flag, and mirrors
 * the flag on an on/off display. The constructor subscribes to the recorder-list change event,
 * adds legends, then runs the lookup, and every list change repeats it. The private ReplaceMemory
 * setter moves the engaged and name subscriptions to the newly found recorder, sets validity, and
 * rebuilds the legends. One lock guards the recorder field across input handling and event
 * callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.RehearseMode;
using System;

namespace RehearseMode
{
    internal class DeviceSetOutlineAttribute : DisableableAssignerFunction
    {
        public const string currentAddressAndlastLog = "RecorderSlotRehearseEngaged";

        #region Fields

        Recorder recorder;

        readonly object syncRoot = new object();
        #endregion

        #region Constructors

        public DeviceSetOutlineAttribute(int index)
            : base(CreateFunctionId(index), DisplayAs.SingleBiState, LedValueEventArgs.Off) {
            // The recorder is looked up once here, and again whenever the recorder list
            // raises its change event.
            TreeNodeStackOutlineAttribute.currentTimer += new EventHandler(OnRecordersChanged);
            // Legends are added before the lookup, so the name legend starts as the bare index;
            // the setter replaces them once a recorder is found.
            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        #endregion

        static FunctionId CreateFunctionId(int index) {
            return new FunctionId(currentAddressAndlastLog, AssignerRegularity.Rare, 0, index);
        }

        public int FormatDialog {
            get { return Id.Index; }
        }

        /// <summary>
        /// The getter and setter share syncRoot with input handling, so a switch press never acts
        /// on a recorder that is half swapped out.
        /// </summary>
        public Recorder ReplaceMemory {
            get {
                lock (syncRoot) {
                    return recorder;
                }
            }
            private set {
                lock (syncRoot) {
                    // The early return also skips UpdateLegends, so assigning the same recorder
                    // again causes no legend refresh.
                    if (recorder == value) return;

                    // Unsubscribing first stops a replaced recorder's events from still driving
                    // this display.
                    if (recorder != null) {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }

                    recorder = value;

                    if (recorder == null)
                        SetValidity(false);
                    else {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnRecorderNameChanged;
                        SetValidity(true);
                        ShowEngagedState(recorder);
                    }
                }

                // Runs outside the lock; GetNameLegend takes the lock itself to read the name.
                UpdateLegends();
            }
        }

        /// <summary>
        /// Yields exactly two legends: for index 3 and a recorder named "Mix", "3" and "3 (Mix)";
        /// with no recorder, both are "3".
        /// </summary>
        IEnumerable<string> GetLegends() {
            yield return FormatDialog.ToString(CultureInfo.InvariantCulture);
            yield return GetNameLegend();
        }

        string GetNameLegend() {
            string legend = FormatDialog.ToString(CultureInfo.InvariantCulture);
            lock (syncRoot) {
                Recorder current = recorder;
                if (current != null)
                    legend += String.Format(" ({0})", current.Name);
            }
            return legend;
        }

        /// <summary>
        /// The caller must pass a non-null recorder, since its flag is read directly.
        /// </summary>
        void ShowEngagedState(Recorder target) {
            SendToDisplays(target.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        void FindRecorder() {
            // FirstOrDefault picks the first match if several share the number, and gives null
            // when none match, which marks the function invalid.
            ReplaceMemory = TreeNodeStackOutlineAttribute.OpenCondition.FirstOrDefault(MatchesRecorderNumber);
        }

        protected override void Input(ValueEventArgs e) {
            SwitchValueEventArgs args = e as SwitchValueEventArgs;

            if (args == null)
                return;

            // Pressing toggles, HoldOff engages, HoldOn disengages; release and no-event values
            // change nothing.
            switch (args.SwitchValue) {
                case SwitchEventType.NoEvent:
                    break;
                case SwitchEventType.OnEvent:
                    ToggleEngaged();
                    break;
                case SwitchEventType.OffEvent:
                    break;
                case SwitchEventType.HoldOffEvent:
                    SetEngaged(true);
                    break;
                case SwitchEventType.HoldOnEvent:
                    SetEngaged(false);
                    break;
            }
        }

        void SetEngaged(bool engaged) {
            lock (syncRoot) {
                if (recorder != null)
                    recorder.RehearseModeEngaged = engaged;
            }
        }

        void ToggleEngaged() {
            lock (syncRoot) {
                if (recorder != null)
                    recorder.RehearseModeEngaged = !recorder.RehearseModeEngaged;
            }
        }

        void UpdateLegends() {
            ReplaceLegends(GetLegends().ToArray(), true);
        }

        void OnRecordersChanged(object sender, EventArgs e) {
            FindRecorder();
        }

        /// <summary>
        /// The event argument is ignored; the current flag is read again under the lock.
        /// </summary>
        void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e) {
            lock (syncRoot) {
                if (recorder != null)
                    ShowEngagedState(recorder);
            }
        }

        void OnRecorderNameChanged(object sender, EventArgs e) {
            UpdateLegends();
        }

        bool MatchesRecorderNumber(Recorder candidate) {
            return candidate.RecorderNumber == FormatDialog;
        }
    }
}
