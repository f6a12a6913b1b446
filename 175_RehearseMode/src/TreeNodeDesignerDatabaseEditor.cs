/*
 * Exposes one recorder's rehearse-mode flag as an LED-style assigner function that switch input
 * can toggle, engage or clear. The constructor subscribes to
 * OptionsHelperDatabaseEditor.variableHandle and then looks up the recorder whose RecorderNumber
 * equals AttachReference, and each raise of that event repeats the lookup. Assigning the result
 * through the DeleteCondition setter moves the event handlers from the old recorder to the new
 * one, sets validity, sends the engaged state to displays and rebuilds the legends. One lock
 * object guards the recorder field across input, events and lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    internal class TreeNodeDesignerDatabaseEditor : DisableableAssignerFunction
    {
        /// <summary>
        /// Used as the name part of this function's FunctionId.
        /// </summary>
        public const string childCancelAndfirstLog = "RecorderSlotRehearseEngaged";
        private const int Version = 1;

        private Recorder recorder;
        /// <summary>
        /// Guards the recorder field, its handler swap and every read of its engaged state or name
        /// made here.
        /// </summary>
        private readonly object syncRoot = new object();

        public TreeNodeDesignerDatabaseEditor(int recorderNumber)
           : base(CreateFunctionId(recorderNumber), DisplayAs.Led,
                  LedValueEventArgs.Off, InputValidity.CannotHandle, OutputValidity.UsesSetValidity, DisplayUnits.None, LedColourType.Toggle)
        {
            // Subscribing here means a recorder that appears later is picked up; a recorder that
            // already exists is looked up once below.
            OptionsHelperDatabaseEditor.variableHandle += OnRecordersChanged;

            // The legends are built before FindRecorder runs, so the recorder is still null and
            // both legends are the bare number. For recorder 3 that gives "3" and "3", which
            // becomes "3" and "3 (Main)" once a recorder named Main is found.
            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static FunctionId CreateFunctionId(Int32 recorderNumber)
        {
            return new FunctionId(childCancelAndfirstLog, AssignerRegularity.PresetNoModifier, 0, recorderNumber);
        }

        /// <summary>
        /// Number compared with each recorder's RecorderNumber and shown as the first legend.
        /// </summary>
        public int AttachReference => Id.Index;

        public Recorder DeleteCondition
        {
            get
            {
                lock (syncRoot)
                {
                    return recorder;
                }
            }
            private set
            {
                lock (syncRoot)
                {
                    // Returns early when the lookup finds the same recorder again, so the handlers
                    // are not attached twice and the display is not resent.
                    if (recorder == value)
                    {
                        return;
                    }

                    // The handlers are detached first so the previous recorder stops driving this
                    // LED.
                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnNameChanged;
                    }

                    recorder = value;

                    if (recorder == null)
                    {
                        SetValidity(false);
                    }
                    else
                    {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnNameChanged;
                        SetValidity(true);
                        ShowEngagedState(recorder);
                    }
                }

                // Runs after the lock is released, and GetRecorderLegend takes the lock again to
                // read the name.
                UpdateLegends();
            }
        }

        private IEnumerable<string> GetLegends()
        {
            yield return AttachReference.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderLegend();
        }

        private string GetRecorderLegend()
        {
            var name = AttachReference.ToString(CultureInfo.InvariantCulture);

            lock (syncRoot)
            {
                var current = recorder;

                if (current != null)
                {
                    name += String.Format(" ({0})", current.Name);
                }
            }

            return name;
        }

        private void ShowEngagedState(Recorder target)
        {
            SendToDisplays(target.RehearseModeEngaged
                        ? LedValueEventArgs.On
                        : LedValueEventArgs.Off);
        }

        private void FindRecorder()
        {
            // FirstOrDefault yields null when no recorder matches, which detaches the handlers and
            // marks the function invalid. If two recorders share the number, the first one wins.
            DeleteCondition = OptionsHelperDatabaseEditor.SortStream.FirstOrDefault(MatchesRecorderNumber);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values that are not switch events are ignored.
            SwitchValueEventArgs e2 = e as SwitchValueEventArgs;

            if (e2 == null)
            {
                return;
            }

            switch (e2.SwitchValue)
            {
                case SwitchEventType.Toggle:
                    ToggleEngaged();
                    break;
                case SwitchEventType.Engage:
                    SetEngaged(true);
                    break;
                case SwitchEventType.Clear:
                    SetEngaged(false);
                    break;
                // Timer events and any unknown switch value do nothing.
                case SwitchEventType.Timer:
                default:
                    break;
            }
        }

        /// <summary>
        /// Input is dropped when no recorder is attached. The LED is not updated here but through
        /// the recorder's RehearseModeEngagedChanged event.
        /// </summary>
        private void SetEngaged(bool engaged)
        {
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    recorder.RehearseModeEngaged = engaged;
                }
            }
        }

        private void ToggleEngaged()
        {
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    // The read and the write happen under one lock, so toggles arriving through
                    // this function cannot interleave.
                    recorder.RehearseModeEngaged = !recorder.RehearseModeEngaged;
                }
            }
        }

        private void UpdateLegends()
        {
            ReplaceLegends(GetLegends().ToArray(), true);
        }

        private void OnRecordersChanged(object sender, EventArgs e)
        {
            FindRecorder();
        }

        /// <summary>
        /// The event value is not used, and the state is read again from the recorder under the
        /// lock.
        /// </summary>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    ShowEngagedState(recorder);
                }
            }
        }

        /// <summary>
        /// A rename only rebuilds the legends and leaves the LED state unchanged.
        /// </summary>
        private void OnNameChanged(object sender, EventArgs e)
        {
            UpdateLegends();
        }

        private bool MatchesRecorderNumber(Recorder candidate)
        {
            return (candidate.RecorderNumber == AttachReference);
        }
    }
}
