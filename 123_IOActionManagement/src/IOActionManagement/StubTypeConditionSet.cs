using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    // description=Responds to an incoming timecode session value and executes

    // primary class=timecodeInputAction
    internal sealed class StubTypeConditionSet : OptionsCollectionConditionSet<TimecodeInputAction>
    {
        #region Static Fields

        // the reference to this singleton instance
        private static readonly Lazy<StubTypeConditionSet> m_instance = new Lazy<StubTypeConditionSet>(() => new StubTypeConditionSet());

        #endregion

        // fields
        private FormSetConditionSet m_behind, m_ahead;

        // the internally stored collection we will process timecode events on
        private List<TimecodeInputAction> m_cache = new List<TimecodeInputAction>();
        // an explicit lock for thread safe consistency
        private readonly object m_locker = new object();

        // construction
        public StubTypeConditionSet()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the one and only <see cref="StubTypeConditionSet"/> instance.
        /// </summary>
        public static StubTypeConditionSet IncreaseConnection
        {
            // return the singleton reference
            get { return m_instance.Value; }
        }

        #endregion

        #region Protected Methods

        // override of the repository hook
        protected override void GenerateProject(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
            {
                throw new ArgumentNullException("timecodeInputAction");
            }

            // update the cache with the new action
            lock (m_locker)
            {
                // Rebuilds the cache from the sorted copy. The cursor code below depends on this
                // order, so timecodes must sort the same way SortOn does.
                m_cache = new List<TimecodeInputAction>(this.FormatVector);
                m_ahead = null;
                m_behind = null;
            }

            // hookup the event we want to process
            Singleton<PRIRORA.TalbeVik.TimecodeLib.TimecodePortManager>.Instance.AttachInputActionListener(this.DisableClient);

            // trash any local ref memory
            this.DetachWindow();
        }

        // override of the repository hook
        protected override void ResolveSymbol(TimecodeInputAction action)
        {
            bool shouldRemove;

            lock (m_locker)
            {
                // The listener is detached only once the cache is empty, so the last removal stops
                // all timecode processing.
                m_cache = new List<TimecodeInputAction>(this.FormatVector);
                m_ahead = null;
                m_behind = null;
                shouldRemove = m_cache.Count == 0;
            }

            // if we've got nothing left to process
            if (shouldRemove)
            {
                // we're done
                Singleton<PRIRORA.TalbeVik.TimecodeLib.TimecodePortManager>.Instance.DetachInputActionListener(this.DisableClient);
            }

            // trash any local ref memory
            this.DetachWindow();
        }

        #endregion

        #region Private Methods

        private void DetachWindow()
        {
            lock (m_locker)
            {
                // Clears both cursors after any change to the cache. Their indexes point into the
                // old list, and the next timecode then rebuilds them by a full search.
                m_ahead = null;
                m_behind = null;
            }
        }
        // attach to the incoming event and invoke our actions
        public void DisableClient(object sender, TimecodeInputEventArgs input)
        {
            List<TimecodeInputAction> matches = null;
            // get the library
            var one = new ToolbarInfoConditionSet();

            // A null event or null data throws. Data that is not a Timecode is dropped quietly by
            // the check below.
            if (input == null || input.Data == null)
            {
                throw new ArgumentNullException("input");
            }

            // clean and cast to what we expect
            one.m_timecode = input.Data as Timecode;

            // lock on the invocation logic
            lock (m_locker)
            {
                // check our message
                if (m_cache.Count == 0 || one.m_timecode == null)
                {
                    // go no further
                    return;
                }

                // if this is a new match for us
                if (m_behind != null && one.m_timecode == m_behind.Data)
                {
                    // update our match reference
                    matches = m_cache.GetRange(m_behind.Lower, m_behind.Count);
                    m_ahead = m_behind;
                    var newIndex = m_behind.Upper + 1;
                    m_behind = newIndex < m_cache.Count ? this.NavigateDomain(newIndex, m_cache.ElementAt(newIndex).Data) : null;
                }// secondary endpoint match
                else if (m_ahead != null && one.m_timecode == m_ahead.Data)
                {
                    // update our match reference
                    matches = m_cache.GetRange(m_ahead.Lower, m_ahead.Count);
                    m_behind = m_ahead;
                    var newIndex = m_ahead.Lower - 1;
                    m_ahead = newIndex >= 0 ? this.AddAspect(newIndex, m_cache.ElementAt(newIndex).Data) : null;
                }// fall through cases for invoking our actions
                else if ((m_behind != null && (one.m_timecode > m_behind.Data))
                   || (m_ahead != null && (one.m_timecode < m_ahead.Data))
                   || (m_ahead == null && m_behind == null))
                {
                    // get a new data set
                    matches = m_cache.FindAll(one.PublishAssistant).ToList();

                    // set our markers
                    this.ListPackage(one.m_timecode);
                }
            }

            // Batch invoke the actions
            if (matches != null && matches.Count > 0)
            {
                // assume n elements and invoke each
                BatchBuildPackage(matches, input);
            }
        }

        // update the cached position markers
        private void ListPackage(Timecode input)
        {
            // Sets the cursors around the input value. Callers must make sure the cache is not
            // empty, because index 0 is read right away.
            lock (m_locker)
            {
                // find the extents of our collection
                Timecode first = m_cache[0].Data;
                Timecode last = m_cache[m_cache.Count - 1].Data;

                // if the entry is before the start
                if (input < first)
                {
                    // move the index markers
                    m_ahead = null;
                    m_behind = this.NavigateDomain(0, first);
                    return;
                }// after end of the collection
                else if (input > last)
                {
                    // move the index markers
                    m_behind = null;
                    m_ahead = this.AddAspect(m_cache.Count - 1, last);
                    return;
                }

                // normal iteration
                for (int i = 0; i < m_cache.Count; i++)
                {
                    // The loop stops at the first entry that is later than the input. Even when
                    // the input equals last, i is never 0 here, because values below first have
                    // already returned.
                    var x = m_cache[i].Data;
                    if (x > input)
                    {
                        // the last element is behind the current input, but
                        // we need to know how many match the last element.
                        var lastIdentified = m_cache[i - 1].Data;

                        // move the index markers
                        m_ahead = i != 0 ? this.AddAspect(i - 1, lastIdentified) : null;
                        m_behind = this.NavigateDomain(i, x);
                        return;
                    }
                }
            }
        }
        // find the furthest point from the current index where the timecode value matches
        private FormSetConditionSet NavigateDomain(int startIndex, Timecode value)
        {
            var ii = startIndex;

            lock (m_locker)
            {
                while (ii < m_cache.Count && m_cache[ii].Data == value)
                {
                    ii = ii + 1;
                }
            }

            // Count is the length of the run of equal values that starts at startIndex. It is zero
            // if the value at startIndex differs.
            return new FormSetConditionSet(startIndex, ii - startIndex, value);
        }
        // find the backward most index for this value
        private FormSetConditionSet AddAspect(int startIndex, Timecode value)
        {
            var ii = startIndex;

            lock (m_locker)
            {
                while (ii >= 0 && m_cache[ii].Data == value)
                {
                    ii = ii - 1;
                }
            }

            // Scans backwards. Example: times 1,2,2 with startIndex 2 and value 2 stops at ii 0,
            // which gives Lower 1 and Count 2.
            return new FormSetConditionSet((ii + 1), startIndex - ii, value);
        }

        private static void BatchBuildPackage(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
        {
            if ((actions == null) || (actions.Count == 0))
            {
                return;
            }

            // Null entries are skipped. Actions fire in cache order, which is SortOn order.
            foreach (var action in actions.Where(qq => qq != null))
            {
                action.Fire(input);
            }
        }

        #endregion

        // utility class
        private class FormSetConditionSet
        {
            // construction
            public FormSetConditionSet(int lower, int count, Timecode input)
            {
                this.Lower = lower;
                this.Count = count;
                // Upper is inclusive. Example: Lower 3 with Count 2 gives Upper 4.
                this.Upper = lower + count - 1;
                this.Data = input;
            }

            // properties
            public int Lower { get; private set; }
            public int Upper { get; private set; }
            public int Count { get; private set; }
            public Timecode Data { get; private set; }
        }

        // utility class
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Required")]
        private sealed class ToolbarInfoConditionSet
        {
            public Timecode m_timecode;
            public bool PublishAssistant(TimecodeInputAction action)
            {
                // Used as the predicate for FindAll. Matches on equal timecodes only.
                return action.Data == this.m_timecode;
            }
        }
    }
}
