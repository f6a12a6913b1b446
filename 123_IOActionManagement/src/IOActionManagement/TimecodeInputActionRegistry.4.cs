/*
 * Fires the registered timecode input actions whose timecode equals each incoming timecode. Each
 * registration change copies the base's sorted actions into timecodeActions and clears
 * previousRange and nextRange, the cached groups of equal-timecode actions just behind and just
 * ahead of the last input. OnTimecodeInput checks those groups first, so stepping forward or back
 * needs no search; otherwise it scans every action and calls LocateRanges. Matching actions fire
 * after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class TimecodeInputActionRegistry : InputActionRegistry<TimecodeInputAction>
    {
        private static readonly Lazy<TimecodeInputActionRegistry> instance = new Lazy<TimecodeInputActionRegistry>((Func<TimecodeInputActionRegistry>)(() => new TimecodeInputActionRegistry()));
        private TimecodeRange previousRange;
        private TimecodeRange nextRange;
        /// <summary>
        /// Snapshot of the actions in base sort order, replaced on each change; the range logic
        /// expects equal timecodes to sit next to each other in ascending order.
        /// </summary>
        private List<TimecodeInputAction> timecodeActions = new List<TimecodeInputAction>();
        private readonly object syncRoot = new object();

        public static TimecodeInputActionRegistry Instance => TimecodeInputActionRegistry.instance.Value;

        protected override void OnRegistered(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
                throw new ArgumentNullException(nameof(timecodeInputAction));
            lock (this.syncRoot)
            {
                // Hooks run after the base lock is released, so SortedActions can be read here;
                // the old ranges index the previous list and are cleared.
                this.timecodeActions = new List<TimecodeInputAction>((IEnumerable<TimecodeInputAction>)this.SortedActions);
                this.ResetRanges();
            }
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(new EventHandler<TimecodeInputEventArgs>(this.OnTimecodeInput));
            this.ResetRanges();
        }

        protected override void OnUnregistered(TimecodeInputAction timecodeInputAction)
        {
            bool isEmpty;
            lock (this.syncRoot)
            {
                this.timecodeActions = new List<TimecodeInputAction>((IEnumerable<TimecodeInputAction>)this.SortedActions);
                // Decided from the new snapshot inside the lock; the listener is detached only
                // once no action remains.
                isEmpty = this.timecodeActions.Count == 0;
                this.ResetRanges();
            }
            if (isEmpty)
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(new EventHandler<TimecodeInputEventArgs>(this.OnTimecodeInput));
            this.ResetRanges();
        }

        private void ResetRanges()
        {
            lock (this.syncRoot)
            {
                this.previousRange = (TimecodeRange)null;
                this.nextRange = (TimecodeRange)null;
            }
        }

        public void OnTimecodeInput(object sender, TimecodeInputEventArgs input)
        {
            // A null input or null Data is rejected; Data that is not a Timecode casts to null and
            // is ignored below.
            if (input == null || ((InputDataEventArgs)input).Data == null)
                throw new ArgumentNullException(nameof(input));
            Timecode timecode = ((InputDataEventArgs)input).Data as Timecode;
            List<TimecodeInputAction> list = (List<TimecodeInputAction>)null;
            lock (this.syncRoot)
            {
                if (this.timecodeActions.Count == 0 || (Timecode)null == timecode)
                    return;
                // Input matches the cached next group: fire it, make it previousRange and find the
                // group after it. With timecodes [A, A, B, C] and nextRange over index 2, input B
                // fires index 2 and nextRange becomes index 3.
                if (this.nextRange != null && timecode == this.nextRange.Data)
                {
                    list = this.timecodeActions.GetRange(this.nextRange.Lower, this.nextRange.Count);
                    this.previousRange = this.nextRange;
                    int nextTimecodeIndex = this.nextRange.Upper + 1;
                    // After the last group Upper + 1 equals Count, so nextRange becomes null.
                    this.nextRange = nextTimecodeIndex < this.timecodeActions.Count ? this.GetRangeFrom(nextTimecodeIndex, (Timecode)this.timecodeActions.ElementAt<TimecodeInputAction>(nextTimecodeIndex).Data) : (TimecodeRange)null;
                }
                else if (this.previousRange != null && timecode == this.previousRange.Data)
                {
                    // Input matches the cached previous group when stepping back: fire it, make it
                    // nextRange and find the group before it, or null when it began at index 0.
                    list = this.timecodeActions.GetRange(this.previousRange.Lower, this.previousRange.Count);
                    this.nextRange = this.previousRange;
                    int nextTimecodeIndex = this.previousRange.Lower - 1;
                    this.previousRange = nextTimecodeIndex >= 0 ? this.GetRangeBackFrom(nextTimecodeIndex, (Timecode)this.timecodeActions.ElementAt<TimecodeInputAction>(nextTimecodeIndex).Data) : (TimecodeRange)null;
                }
                else if (this.nextRange != null && timecode > this.nextRange.Data || this.previousRange != null && timecode < this.previousRange.Data || this.previousRange == null && this.nextRange == null)
                {
                    // A jump beyond either cached group, or nothing cached: scan all actions for
                    // an equal timecode and rebuild both ranges. A timecode strictly between the
                    // two cached groups matches no test and fires nothing.
                    list = this.timecodeActions.FindAll(action => (Timecode)action.Data == timecode).ToList<TimecodeInputAction>();
                    this.LocateRanges(timecode);
                }
            }
            if (list == null || list.Count <= 0)
                return;
            // Fired outside syncRoot, from a list copied out of the snapshot.
            TimecodeInputActionRegistry.FireActions(list, input);
        }

        /// <summary>
        /// Sets both ranges around timecode. Before the first action only nextRange is set, and
        /// after the last only previousRange is set. Otherwise the first action with a greater
        /// timecode starts nextRange, and the group just before it becomes previousRange.
        /// </summary>
        private void LocateRanges(Timecode timecode)
        {
            lock (this.syncRoot)
            {
                Timecode firstTimecode = (Timecode)this.timecodeActions[0].Data;
                Timecode lastTimecode = (Timecode)this.timecodeActions[this.timecodeActions.Count - 1].Data;
                if (timecode < firstTimecode)
                {
                    this.previousRange = (TimecodeRange)null;
                    this.nextRange = this.GetRangeFrom(0, firstTimecode);
                }
                else if (timecode > lastTimecode)
                {
                    this.nextRange = (TimecodeRange)null;
                    this.previousRange = this.GetRangeBackFrom(this.timecodeActions.Count - 1, lastTimecode);
                }
                else
                {
                    for (int index = 0; index < this.timecodeActions.Count; ++index)
                    {
                        Timecode actionTimecode = (Timecode)this.timecodeActions[index].Data;
                        if (actionTimecode > timecode)
                        {
                            Timecode previousTimecode = (Timecode)this.timecodeActions[index - 1].Data;
                            // For [A, A, B, C] and input B, index 3 is the first greater one,
                            // giving previousRange lower 2, count 1 and nextRange lower 3, count
                            // 1.
                            this.previousRange = index != 0 ? this.GetRangeBackFrom(index - 1, previousTimecode) : (TimecodeRange)null;
                            this.nextRange = this.GetRangeFrom(index, actionTimecode);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks forward while timecodes equal timecode; for [A, A, B], GetRangeFrom(0, A) stops at
        /// index 2, giving lower 0, count 2.
        /// </summary>
        private TimecodeRange GetRangeFrom(
            int firstIndex,
            Timecode timecode)
        {
            int lower = firstIndex;
            lock (this.syncRoot)
            {
                while (lower < this.timecodeActions.Count && (Timecode)this.timecodeActions[lower].Data == timecode)
                    ++lower;
            }
            return new TimecodeRange(firstIndex, lower - firstIndex, timecode);
        }

        /// <summary>
        /// Walks backward while timecodes equal timecode; for [A, A, B], GetRangeBackFrom(1, A)
        /// stops at -1, giving lower 0, count 2.
        /// </summary>
        private TimecodeRange GetRangeBackFrom(
            int lastIndex,
            Timecode timecode)
        {
            int index = lastIndex;
            lock (this.syncRoot)
            {
                while (index >= 0 && (Timecode)this.timecodeActions[index].Data == timecode)
                    --index;
            }
            return new TimecodeRange(index + 1, lastIndex - index, timecode);
        }

        private static void FireActions(
            List<TimecodeInputAction> actions,
            TimecodeInputEventArgs input)
        {
            if (actions == null || actions.Count == 0)
                return;
            foreach (TimecodeInputAction timecodeInputAction in actions.Where<TimecodeInputAction>((Func<TimecodeInputAction, bool>)(timecodeIA => timecodeIA != null)))
                timecodeInputAction.Fire((InputDataEventArgs)input);
        }

        /// <summary>
        /// Inclusive index span of adjacent actions that share the timecode Data; lower 3 with
        /// count 2 gives Upper 4.
        /// </summary>
        private class TimecodeRange
        {
            public TimecodeRange(int lower, int count, Timecode data)
            {
                this.Lower = lower;
                this.Count = count;
                this.Upper = lower + count - 1;
                this.Data = data;
            }

            public int Lower { get; private set; }

            public int Upper { get; private set; }

            public int Count { get; private set; }

            public Timecode Data { get; private set; }
        }
    }
}
