/*
 * Binds one assigner function to a slot number and drives rehearse mode on the recorder whose
 * RecorderNumber equals that number. The constructor subscribes to recorder-list changes and runs
 * FindRecorder, which searches ServerAttributeActivityService.QuoteOptions and assigns the match
 * through the RegisterClientAndClonePane setter. That setter moves the rehearse and name event
 * subscriptions to the new recorder, sets validity, lights the LED and refreshes the legends.
 * Switch input then engages, disengages or toggles rehearse mode on that recorder, and recorder
 * events send the LED state back out. Access to the recorder field is guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Toggle rehearse mode for the recorder currently assigned to this slot
    /// </summary>
    class DiskStackActivityService : DisableableAssignerFunction
    {
        /// <summary>
        /// Name text for every slot's FunctionId; CreateFunctionId passes the slot number as the
        /// last argument.
        /// </summary>
        public const string firstNamesAndlogCount = "RecorderSlotRehearseEngaged";

        
         const int Revision = 1;
        
        
    /// <summary>
    /// The recorder matched to this slot, or null when none matches; read and written under
    /// syncRoot.
    /// </summary>
    Recorder recorder;
        
    readonly object syncRoot = new object();


        public DiskStackActivityService(int slot)
            : base(CreateFunctionId(slot), DisplayAs.Input, LedValueEventArgs.Off, InputValidity.SubscribedIfSources, OutputValidity.SubscribedIfMappingToMe, DisplayUnits.Default)
        {
            // Resolves the slot's recorder now and again whenever the recorder list changes.
            ServerAttributeActivityService.managerList += OnRecordersChanged;
            // At this point recorder is still null, so both legends are just the slot number, such
            // as "3" and "3".
            AddLegends(GetLegends().ToArray());
            // If no recorder matches, the setter returns early on null equals null, so validity
            // and legends stay as the base constructor left them.
            FindRecorder();
        }


        static FunctionId CreateFunctionId(int slot)
        {
            return new FunctionId(firstNamesAndlogCount, AssignerRegularity.EventHandling, 0, slot);
        }


        public int TestProcessAndClonePane
        {
            get
            {
                return Id.Index;
            }
        }


        public Recorder RegisterClientAndClonePane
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
                    // Returning here also skips UpdateLegends, so re-finding the same recorder
                    // causes no legend refresh.
                    if (recorder == value) return;

                    if (recorder != null)
                    {
                        // Unhooking the old recorder keeps its events from driving this slot's LED
                        // or legends after a swap.
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }
                    recorder = value;

                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnRecorderNameChanged;
                        SetValidity(true);
                        // Sends the new recorder's current state at once instead of waiting for
                        // its next change event.
                        ShowEngaged(recorder);
                    }
                    else
                    {
                        SetValidity(false);
                    }
                }

                // Runs after the lock is released; GetRecorderLegend takes syncRoot again to read
                // the name.
                UpdateLegends();
            }
        }


        IEnumerable<string> GetLegends()
        {
            yield return TestProcessAndClonePane.ToString(CultureInfo.InvariantCulture);
            // For slot 3 with a recorder named A this yields "3 (A)"; without a recorder it yields
            // "3".
            yield return GetRecorderLegend();
        }


        string GetRecorderLegend()
        {
            string legend;

            legend = TestProcessAndClonePane.ToString(CultureInfo.InvariantCulture);

            lock (syncRoot)
            {
                Recorder current = recorder;
                if (current != null)
                {
                    legend += string.Format(" ({0})", current.Name);
                }
            }

            return legend;
        }


        void ShowEngaged(Recorder target)
        {
            SendToDisplays(target.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }


        void FindRecorder()
        {
            RegisterClientAndClonePane = ServerAttributeActivityService.QuoteOptions.FirstOrDefault(IsAssignedRecorder);
        }


        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            // Any input other than a switch event is ignored.
            if (switchValue == null) return;

            switch (switchValue.SwitchValue)
            {
                // A Raise flips the current state, while Engage and Disengage set it outright.
                case SwitchEventType.Raise:
                    ToggleEngaged();
                    break;
                case SwitchEventType.Engage:
                    SetEngaged(true);
                    break;
                case SwitchEventType.Disengage:
                    SetEngaged(false);
                    break;
            }
        }


        void SetEngaged(bool engaged)
        {
            lock (syncRoot)
            {
                // With no recorder assigned, switch input does nothing.
                if (recorder != null)
                {
                    recorder.RehearseModeEngaged = engaged;
                }
            }
        }


        void ToggleEngaged()
        {
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    // Read and write happen under syncRoot, so the recorder cannot be swapped
                    // between them.
                    recorder.RehearseModeEngaged = !recorder.RehearseModeEngaged;
                }
            }
        }


        void UpdateLegends()
        {
            ReplaceLegends(GetLegends().ToArray(), true);
        }


        void OnRecordersChanged(object sender, EventArgs e)
        {
            FindRecorder();
        }


        void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    // Reads the state from the current recorder rather than from the event
                    // arguments.
                    ShowEngaged(recorder);
                }
            }
        }


        void OnRecorderNameChanged(object sender, EventArgs e)
        {
            // Rebuilds both legends so the bracketed recorder name follows the rename.
            UpdateLegends();
        }


        bool IsAssignedRecorder(Recorder candidate)
        {
            // The match compares RecorderNumber with the slot number from TestProcessAndClonePane.
            return candidate.RecorderNumber == TestProcessAndClonePane;
        }
    }
    }
