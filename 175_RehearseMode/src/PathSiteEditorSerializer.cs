/*
 * Binds a boolean, two-state assigner function to the recorder in
 * ActivitySiteEditorSerializer.DisconnectPage whose RecorderNumber equals this function's id
 * index, and shows that recorder's rehearse-mode flag on the LED. Switch input toggles, engages or
 * disengages rehearse mode on the bound recorder. The LED is refreshed from the recorder's own
 * change event, not from the input. Binding goes through the CloseMethod setter, which moves the
 * event subscriptions, sets validity and rebuilds the legends. Every read or write of the recorder
 * field happens under syncRoot.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RehearseMode
{
    internal class PathSiteEditorSerializer : DisableableAssignerFunction
    {
        /// <summary>
        /// Every slot uses this same id name; only the index passed to FunctionId differs between
        /// instances.
        /// </summary>
        public const string nodeEnabledAndcancelAvailable = "RecorderSlotRehearseEngaged";
        private const int SlotBase = 1;

        private Recorder recorder;
        private readonly object syncRoot = new object();

        /// <summary>
        /// The recorder is looked up once the legends exist, and again whenever the
        /// recorders-changed event fires; while none matches, the function stays unbound and the
        /// legend shows only the slot number.
        /// </summary>
        public PathSiteEditorSerializer(int slot)
            : base(CreateFunctionId(slot), DisplayAs.Logic2State, LedValueEventArgs.Off, InputValidity.BooleanInput, OutputValidity.BooleanOutput, DisplayUnits.Boolean, LedColourType.Traffic)
        {
            // The static recorders-changed event makes this instance run FindRecorder again
            // whenever it fires.
            ActivitySiteEditorSerializer.generatorInstance += OnRecordersChanged;
            // The recorder is still null here, so both legends are the bare index, for example "3"
            // and "3".
            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static FunctionId CreateFunctionId(int slot)
        {
            return new FunctionId(nodeEnabledAndcancelAvailable, AssignerRegularity.OneWay, 0, slot);
        }

        public int DisposeTemplate
        {
            // MatchesSlot compares this index with each recorder's RecorderNumber.
            get { return Id.Index; }
        }

        public Recorder CloseMethod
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
                    // Assigning the same instance returns before UpdateLegends, so a repeated
                    // lookup neither subscribes twice nor redraws.
                    if (ReferenceEquals(recorder, value))
                    {
                        return;
                    }

                    // The old recorder is unhooked first, so its events no longer reach this
                    // function once it is replaced.
                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }

                    recorder = value;
                    if (recorder != null)
					{
						recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
						recorder.NameChanged += OnRecorderNameChanged;
                        // Validity and the LED follow the new recorder's current state at once,
                        // without waiting for its next change event.
                        SetValidity(true);
                        UpdateDisplay(recorder);
                    }
					else
					{
                        // Null means no recorder has this number, so the function is marked
                        // invalid and the LED is left as it was.
                        SetValidity(false);
                    }
                }

                // This runs after the lock is released; GetRecorderLegend takes the lock itself to
                // read the recorder's name.
                UpdateLegends();
            }
        }

        private IEnumerable<string> GetLegends()
        {
            yield return DisposeTemplate.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderLegend();
        }

        private string GetRecorderLegend()
        {
            string legend = DisposeTemplate.ToString(CultureInfo.InvariantCulture);
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    // For example, index 3 bound to a recorder named "Drums" gives "3 (Drums)".
                    legend += string.Format(" ({0})", recorder.Name);
                }
            }
            return legend;
        }

        private void UpdateDisplay(Recorder target)
        {
            SendToDisplays(target.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

		private void FindRecorder()
        {
            // The first recorder with a matching number wins; if none matches, null unbinds the
            // current one.
            CloseMethod = ActivitySiteEditorSerializer.DisconnectPage.FirstOrDefault(MatchesSlot);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Non-switch input is ignored, and so is any switch value other than One, Three or
            // Four.
            var rArgs = e as SwitchValueEventArgs;
            if (rArgs == null)
            {
                return;
            }

            switch (rArgs.SwitchValue)
            {
                case SwitchEventType.SwitchEventTypeOne:
                    ToggleRehearseEngaged();
                    break;

                case SwitchEventType.SwitchEventTypeThree:
                    SetRehearseEngaged(true);
                    break;

                case SwitchEventType.SwitchEventTypeFour:
                    SetRehearseEngaged(false);
                    break;
            }
        }

        private void SetRehearseEngaged(bool engaged)
        {
            lock (syncRoot)
            {
                if (recorder == null)
                {
                    return;
                }

                // Only the flag is written; the LED is refreshed in OnRehearseModeEngagedChanged.
                recorder.RehearseModeEngaged = engaged;
            }
        }

        private void ToggleRehearseEngaged()
        {
            lock (syncRoot)
            {
                if (recorder == null)
                {
                    return;
                }

                // The read and the write happen under one lock, so two toggles through this
                // function cannot interleave.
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
            lock (syncRoot)
            {
                // The field is checked again because the event can arrive after the recorder was
                // replaced or cleared.
                if (recorder != null)
                {
                    UpdateDisplay(recorder);
                }
            }
        }

        private void OnRecorderNameChanged(object sender, EventArgs e)
        {
            // A name change affects only the second legend, but both legends are rebuilt.
            UpdateLegends();
        }

        private bool MatchesSlot(Recorder candidate)
        {
            return candidate.RecorderNumber == DisposeTemplate;
        }
    }
}
