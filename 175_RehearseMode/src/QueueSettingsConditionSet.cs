/*
 * Binds an assigner switch to the recorder whose RecorderNumber equals this function's index, and
 * lets the switch engage or release that recorder's rehearse mode. The constructor subscribes to
 * recorder-list changes and runs a first lookup. Each lookup assigns ProcessStore, whose setter
 * moves the event handlers, validity, LED state and legends to the new recorder. The recorder
 * field is shared by switch input, recorder events and lookups, so each access to it takes
 * recorderLock.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    internal class QueueSettingsConditionSet : DisableableAssignerFunction
    {
        /// <summary>
        /// Name part of the FunctionId that CreateFunctionId builds for each slot.
        /// </summary>
        public const string keywordsAndwrapperAvailable = "RecorderSlotRehearseEngaged";
        private Recorder recorder;
        /// <summary>
        /// Guards the recorder field against concurrent swaps and reads.
        /// </summary>
        private readonly object recorderLock = new object();

        public QueueSettingsConditionSet(int slotNumber) : base(
            CreateFunctionId(slotNumber), DisplayAs.Switch, LedValueEventArgs.Off)
        {
            // Every change to the recorder list re-runs the lookup, so the binding follows
            // recorders as they appear, vanish or renumber. One lookup also runs here, once the
            // legends exist, so a recorder already present is bound at once.
            MenuItemTableConditionSet.activeOutput += OnRecordersChanged;

            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static FunctionId CreateFunctionId(int slotNumber)
        {
            return new FunctionId(keywordsAndwrapperAvailable, AssignerRegularity.MixedDevice, 0, slotNumber);
        }

        /// <summary>
        /// Index of this function's id, matched against RecorderNumber when binding and printed in
        /// both legends.
        /// </summary>
        public int HideSolution
        {
            get { return Id.Index; }
        }

        public Recorder ProcessStore
        {
            get
            {
                lock (recorderLock)
                {
                    return recorder;
                }
            }
            // Assigning the same recorder returns early, so repeated lookups don't subscribe the
            // handlers twice or resend LED state. The old recorder is unhooked first so its events
            // stop driving this switch.
            private set
            {
                lock (recorderLock)
                {
                    if (ReferenceEquals(recorder, value))
                    {
                        return;
                    }

                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }

                    recorder = value;

                    if (recorder == null)
                    {
                        SetValidity(false);
                    }
                    else
                    {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnRecorderNameChanged;

                        SetValidity(true);
                        UpdateDisplays(recorder);
                    }
                }

                // Runs after the lock is released; FormatRecorderLegend takes the lock itself to
                // read the name.
                UpdateLegends();
            }
        }

        /// <summary>
        /// With index 3 and a recorder named A, this yields "3" and "3 (A)"; with no recorder, both
        /// legends are "3".
        /// </summary>
        private IEnumerable<string> GetLegends()
        {
            yield return HideSolution.ToString(CultureInfo.InvariantCulture);
            yield return FormatRecorderLegend();
        }
        private string FormatRecorderLegend()
        {
            string legend = HideSolution.ToString(CultureInfo.InvariantCulture);

            lock (recorderLock)
            {
                Recorder currentRecorder = recorder;

                if (currentRecorder != null)
                {
                    legend += String.Format(" ({0})", currentRecorder.Name);
                }
            }

            return legend;
        }

        private void UpdateDisplays(Recorder source)
        {
            SendToDisplays(source.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
        private void FindRecorder()
        {
            // FirstOrDefault returns null when nothing matches, which unbinds and marks the
            // function invalid. If several recorders share the number, the first in list order
            // wins.
            ProcessStore = MenuItemTableConditionSet.InsertBuilder.FirstOrDefault(IsMatchingRecorder);
        }

        /// <summary>
        /// Only switch values act, and any other value is ignored. Press toggles the mode, the
        /// digital ramps set it explicitly, and Release, Hold or any other switch value changes
        /// nothing.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchEventArgs = e as SwitchValueEventArgs;

            if (switchEventArgs == null)
            {
                return;
            }

            switch (switchEventArgs.SwitchValue)
            {
                case SwitchEventType.Release:
                case SwitchEventType.Hold:
                    break;

                case SwitchEventType.Press:
                    ToggleRehearseMode();
                    break;

                case SwitchEventType.DigitalRampUp:
                    SetRehearseMode(true);
                    break;

                case SwitchEventType.DigitalRampDown:
                    SetRehearseMode(false);
                    break;
            }
        }
        private void SetRehearseMode(bool engaged)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    recorder.RehearseModeEngaged = engaged;
                }
            }
        }
        /// <summary>
        /// Holding the lock across the read and the write keeps the recorder from being swapped
        /// between them.
        /// </summary>
        private void ToggleRehearseMode()
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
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
        /// Refreshes from the currently bound recorder rather than the sender.
        /// </summary>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    UpdateDisplays(recorder);
                }
            }
        }
        private void OnRecorderNameChanged(object sender, EventArgs e)
        {
            UpdateLegends();
        }
        private bool IsMatchingRecorder(Recorder candidate)
        {
            return candidate.RecorderNumber == HideSolution;
        }
    }
}
