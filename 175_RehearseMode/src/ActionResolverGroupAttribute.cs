/*
 * Exposes one recorder's rehearse-mode flag as an LED assigner function, picking the recorder
 * whose number matches this function's index. The constructor subscribes to recorder-list changes,
 * adds the legends, then looks up the recorder. Assigning the recorder property moves event
 * subscriptions from the old recorder to the new one, sets validity and refreshes the LED and
 * legends. Switch input writes the flag on the current recorder, and the recorder's change events
 * drive the LED. Every read and write of the recorder field happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    class ActionResolverGroupAttribute : DisableableAssignerFunction
    {
        public const string captionCountAndpropStoreLength = "RecorderSlotRehearseEngaged";

        public ActionResolverGroupAttribute(int recorderNumber)
            : base(CreateFunctionId(recorderNumber), DisplayAs.Led, LedValueEventArgs.Off, InputValidity.BothEdges, OutputValidity.Input, DisplayUnits.Default, LedColourType.Default)
        {
            // The recorder is looked up once the legends exist and again whenever the recorder
            // list changes.
            PartitionResolverGroupAttribute.lockList += new EventHandler(OnRecordersChanged);

            // No recorder is set yet, so for recorder 3 both legends start as "3".
            base.AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static FunctionId CreateFunctionId(int recorderNumber)
        {
            // The recorder number becomes the id's index, which CheckStreamAndClearServer returns
            // and IsMatchingRecorder compares against.
            return new FunctionId(captionCountAndpropStoreLength, AssignerRegularity.AudioSwitch, 0, recorderNumber);
        }

        public int CheckStreamAndClearServer
        {
            get
            {
                return Id.Index;
            }
        }

        Recorder recorder;
        private readonly object recorderLock = new object();

        public Recorder UnregisterVectorAndClearServer
        {
            get
            {
                lock (recorderLock)
                {
                    return recorder;
                }
            }

            private set
            {
                lock (recorderLock)
                {
                    // Assigning the same recorder again returns here, before the legend refresh,
                    // so handlers are never subscribed twice.
                    if (recorder == value)
                    {
                        return;
                    }

                    // Unsubscribing first stops a replaced recorder's events from still driving
                    // this LED.
                    if (recorder != null)
                    {
                        recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        recorder.NameChanged -= OnRecorderNameChanged;
                    }

                    recorder = value;

                    if (recorder == null)
                    {
                        // With no matching recorder the function is marked invalid and the LED is
                        // not sent a new value.
                        SetValidity(false);
                    }
                    else
                    {
                        recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        recorder.NameChanged += OnRecorderNameChanged;
                        SetValidity(true);
                        UpdateDisplay(recorder);
                    }
                }

                // Reached only when the recorder actually changed. This runs outside the lock, but
                // GetRecorderLegend takes the lock itself.
                UpdateLegends();
            }
        }

        private IEnumerable<string> GetLegends()
        {
            yield return CheckStreamAndClearServer.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderLegend();
        }

        /// <summary>
        /// Recorder 3 named "Main" gives "3 (Main)". With no recorder the legend is just "3".
        /// </summary>
        private string GetRecorderLegend()
        {
            string str = CheckStreamAndClearServer.ToString(CultureInfo.InvariantCulture);

            lock (recorderLock)
            {
                Recorder current = recorder;
                if (current != null)
                {
                    str += string.Format(" ({0})", current.Name);
                }
            }

            return str;
        }

        private void UpdateDisplay(Recorder current)
        {
            SendToDisplays(current.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void FindRecorder()
        {
            // Only the first recorder with a matching number is used. If none matches, null is
            // assigned, which marks the function invalid.
            UnregisterVectorAndClearServer = PartitionResolverGroupAttribute.RemoveDrive.FirstOrDefault(IsMatchingRecorder);
        }

        /// <summary>
        /// Input that is not a switch event, and any switch value other than Toggle, On or Off, is
        /// ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValueArgs = e as SwitchValueEventArgs;

            if (switchValueArgs == null)
                return;

            switch (switchValueArgs.SwitchValue)
            {
                case SwitchEventType.Toggle:
                    ToggleRehearseMode();
                    break;

                case SwitchEventType.On:
                    SetRehearseModeEngaged(true);
                    break;

                case SwitchEventType.Off:
                    SetRehearseModeEngaged(false);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Without a recorder, the request is dropped.
        /// </summary>
        private void SetRehearseModeEngaged(bool engaged)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    recorder.RehearseModeEngaged = engaged;
                }
            }
        }

        private void ToggleRehearseMode()
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    // The read and the write share the lock held by the setter, so the recorder
                    // cannot be swapped between them.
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
        /// The event argument is not used. The LED state is read again from the current recorder.
        /// </summary>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (recorderLock)
            {
                if (recorder != null)
                {
                    UpdateDisplay(recorder);
                }
            }
        }

        /// <summary>
        /// A rename rebuilds both legends so the second one shows the new name.
        /// </summary>
        private void OnRecorderNameChanged(object sender, EventArgs e)
        {
            UpdateLegends();
        }

        private bool IsMatchingRecorder(Recorder candidate)
        {
            return candidate.RecorderNumber == CheckStreamAndClearServer;
        }
    }
}
