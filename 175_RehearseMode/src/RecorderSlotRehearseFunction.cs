/*
 * Binds one numbered slot to the recorder whose RecorderNumber equals the slot number, looked up
 * in XmlFileResolverMemoryResolver.ListProcess and looked up again each time childSession fires.
 * The AssignedRecorder setter moves the event handlers from the old recorder to the new one, marks
 * the function valid or invalid, and refreshes the LED and legends. Switch input then sets or
 * toggles that recorder's rehearse mode, and its change events drive the LED back to On or Off.
 * All access to the recorder field goes through syncLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    class RecorderSlotRehearseFunction : PRIRORA.AssignerLib.DisableableAssignerFunction
    {
        /// <summary>
        /// Guards the recorder field, because input, the setter and recorder events may run on
        /// different threads.
        /// </summary>
        private readonly object syncLock = new object();
        private PRIRORA.RehearseMode.Recorder recorder;

        public RecorderSlotRehearseFunction(int slotNumber) :
            base(CreateFunctionId(slotNumber), DisplayAs.RecallOnly, LedValueEventArgs.Off, InputValidity.DiscreteIncrement, OutputValidity.Toggling, DisplayUnits.OnOff, LedColourType.OnTwoColour)
        {
            XmlFileResolverMemoryResolver.childSession += OnRecordersChanged;
            AddLegends(GetLegends().ToArray());
                //show the outputs even though the device hasn't been enabled
            FindRecorder();
        }

        public const string FunctionName = "RecorderSlotRehearseEngaged";
        private const int FunctionNumber = 1;

        private static FunctionId CreateFunctionId(int slotNumber)
        {
            // The slot number becomes the id's index, which SlotNumber reads back, so slot 3
            // yields index 3.
            return new FunctionId(FunctionName, AssignerRegularity.Status, 0, slotNumber);
        }

        public int SlotNumber
        {
            get { return Id.Index; }
        }

        public PRIRORA.RehearseMode.Recorder AssignedRecorder
        {
            get
            {
                lock (syncLock) // make sure that only one thread is changing or using recorder at once
                {
                    return recorder;
                }
            }
            private set
            {
                lock (syncLock) // make sure that only one thread is changing or using recorder at once
                {
                    // Returning early on the same recorder keeps the handlers from being attached
                    // twice.
                    if (recorder == value)
                        return;

                    // The old recorder is unhooked first so that its later events no longer drive
                    // this slot's LED or legends.
                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }

                    recorder = value;

                    // A null recorder means no recorder carries this slot's number, so the
                    // function is marked invalid and the LED is left as it was.
                    if (recorder == null)
                        SetValidity(false);
                    else
                    {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnRecorderNameChanged;
                        SetValidity(true);

                        // The current state is pushed now, because the event only reports later
                        // changes.
                        UpdateDisplays(recorder);
                    }
                }
                // This runs outside the lock and also when the recorder is null, so the legend
                // drops the name; GetRecorderLegend takes syncLock itself.
                UpdateLegends();
            }
        }

        private IEnumerable<string> GetLegends()
        {
            // For slot 4 with a recorder named Main, the legends are "4" and "4 (Main)"; with no
            // recorder, both are "4".
            yield return SlotNumber.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderLegend();
        }

        private string GetRecorderLegend()
        {
            var current = SlotNumber.ToString(CultureInfo.InvariantCulture);
            lock (syncLock) // make sure that only one thread is changing or using recorder at once
            {
                var s = recorder;
                if (s != null)
                    current += string.Format(" ({0})", s.Name);
            }
            return current;
        }

        private void UpdateDisplays(PRIRORA.RehearseMode.Recorder source)
        {
            SendToDisplays(source.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void FindRecorder()
        {
            // FirstOrDefault gives null when nothing matches, which clears the assignment; if
            // several recorders match, the first in the list wins.
            AssignedRecorder = XmlFileResolverMemoryResolver.ListProcess.FirstOrDefault(IsMatchingRecorder);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not switch events are ignored, and so are switch values other than
            // the three handled below.
            var switchEventArgs = e as SwitchValueEventArgs;
            if (switchEventArgs == null)
                return;
            switch (switchEventArgs.SwitchValue)
            {
                case SwitchEventType.PressAndRelease:
                    ToggleRehearseMode();
                    break;
                case SwitchEventType.SwitchToOn:
                    SetRehearseMode(true);
                    break;
                case SwitchEventType.SwitchToOff:
                    SetRehearseMode(false);
                    break;
            }
        }

        private void SetRehearseMode(bool engaged)
        {
            lock (syncLock)
            {
                if (recorder != null)
                    recorder.RehearseModeEngaged = engaged;
            }
        }

        private void ToggleRehearseMode()
        {
            lock (syncLock)
            {
                // The read and the write happen under one lock, so the toggle acts on a single
                // recorder even if it is reassigned at the same time.
                if (recorder != null)
                    recorder.RehearseModeEngaged = !recorder.RehearseModeEngaged;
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


        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (syncLock)
            {
                // The current recorder is used instead of the sender, so a late event from a
                // replaced recorder still shows the assigned recorder's state.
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

        private bool IsMatchingRecorder(PRIRORA.RehearseMode.Recorder candidate)
        {
            return candidate.RecorderNumber == SlotNumber;
        }
    }
}
