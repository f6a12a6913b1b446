#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;

using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// This singleton listens for timecodes and calculates when clients
    /// must be alerted
    /// </summary>
    internal sealed class InputActionSingleton
        : InputActionRegistry<TimecodeInputAction>
    {
        #region Attributes
        
        #region Private Attributes

        /// <summary>
        /// A basic mutex object
        /// </summary>
        private readonly object locker = new object();
        
        /// <summary>
        /// A sorted list of input actions waiting to be alerted of a corresponding 
        /// timecode.
        /// </summary>
        private List<TimecodeInputAction> sortedInputActions =
            new List<TimecodeInputAction>();

        /// <summary>
        /// Describes a range of sortedInputActions that should be alerted if their
        /// corresponding timecode is detected.
        /// </summary>
        private DepthProvider lowerGroup;

        /// <summary>
        /// Describes a range of sortedInputActions that should be alerted if their
        /// corresponding timecode is detected.
        /// </summary>
        private DepthProvider upperGroup;

        #endregion // Private Attributes

        #region Private Static Attributes

        /// <summary>
        /// The lazily instantiated singleton instance.
        /// </summary>
        private static readonly Lazy<InputActionSingleton> lazyValue =
            new Lazy<InputActionSingleton>(
                () => new InputActionSingleton());

        #endregion // Private Static Attributes

        #endregion // Attributes

        #region Constructor
        
        /// <summary>
        /// Constructor for the InputActionSingleton singleton.
        /// Don't instantiate this singleton, use the Instance property instead.
        /// </summary>
        public InputActionSingleton()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The singleton instance of the InputActionSingleton class.
        /// </summary>
        public static InputActionSingleton Instance
        {
            get { return lazyValue.Value; }
        }

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Refreshes the sorted actions and listens for timecode input
        /// when an input action is registered.
        /// </summary>
        /// <param name="timecodeInputAction">The registered action.</param>
        protected override void OnRegistered(TimecodeInputAction timecodeInputAction)
        {
            if (timecodeInputAction == null)
                throw new ArgumentNullException("timecodeInputAction");

            lock (locker)
            {
                // The local list is rebuilt from the sorted copy of the base registry, so it stays
                // ordered by SortOn, which the group search relies on.
                sortedInputActions = new List<TimecodeInputAction>(this.Actions);
            }
            // This runs on every registration, so the same handler may be attached again each
            // time; how repeats are handled depends on TimecodePortManager.
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(
                new EventHandler<TimecodeInputEventArgs>(HandleInput));

            // Cached groups hold indexes into the old list, so they are cleared and rebuilt on the
            // next timecode.
            HandleInputActionRemoval();
        }

        /// <summary>
        /// Refreshes the sorted actions when an input action is unregistered and
        /// stops listening for timecode input when none is left.
        /// </summary>
        /// <param name="removedAction">The unregistered action.</param>
        protected override void OnUnregistered(TimecodeInputAction removedAction)
        {
            bool isEmpty;
            lock (locker)
            {
                sortedInputActions = new List<TimecodeInputAction>(this.Actions);
                // Count is read under the lock so the choice to detach matches the list just
                // built.
                isEmpty = sortedInputActions.Count == 0;
            }
            if (isEmpty)
            {
                // A new delegate of the same target and method is equal to the attached one, which
                // lets it be removed.
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(
                    new EventHandler<TimecodeInputEventArgs>(HandleInput));
            }
            HandleInputActionRemoval();
        }

        /// <summary>
        /// Drops both cached groups so HandleInput falls back to a full search on the next
        /// timecode.
        /// </summary>
        private void HandleInputActionRemoval()
        {
            lock (locker)
            {
                lowerGroup = null;
                upperGroup = null;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Listens to Timecode input port and iterates through the group of actions that will be invoked.
        /// </summary>
        /// <param name="sender">the slave servicing the timecode of a timecode input port.</param>
        /// <param name="args">Timecode Input event argument containing timecode infornmation.</param>
        public void HandleInput(object sender, TimecodeInputEventArgs args)
        {
            if (args == null || args.Data == null)
                throw new ArgumentNullException("input");

            Timecode targetTimecode = args.Data as Timecode;
            List<TimecodeInputAction> rangeInRange = null;

            lock (this.locker)
            {
                // The list can be empty, and Data that is not a Timecode is ignored.
                if (sortedInputActions.Count == 0 || targetTimecode == null)
                    return;

                // Fast path while timecode moves forward: the expected next group fires and both
                // groups step up by one.
                if (upperGroup != null && targetTimecode == upperGroup.Data)
                {
                    rangeInRange = sortedInputActions.GetRange(
                        upperGroup.Lower,
                        upperGroup.Count);

                    // The group that just fired becomes the lower group, keeping the two groups
                    // next to each other.
                    lowerGroup = upperGroup; // so next is contiguous

                    int startIndex = 
                        upperGroup.Upper + 1; // overflow check
                    // No upper group remains once the end of the list is reached.
                    upperGroup = startIndex < sortedInputActions.Count
                         ? FindDepthWindow(startIndex,
                            (Timecode)sortedInputActions.ElementAt(
                                startIndex).Data)
                        : null;
                }
                else if (lowerGroup != null && targetTimecode == lowerGroup.Data)
                {
                    rangeInRange = sortedInputActions.GetRange(
                            lowerGroup.Lower,
                            lowerGroup.Count);

                    upperGroup = lowerGroup; // so next is contiguous

                    int startIndex = 
                        lowerGroup.Lower - 1; // underflow check
                    // No lower group remains once the start of the list is passed.
                    lowerGroup = startIndex >= 0
                        ? FindDepthWindow_Backwards(startIndex,
                        (Timecode)sortedInputActions.ElementAt(
                      startIndex).Data)
                        : null;
                }
                else if ((upperGroup != null && targetTimecode > upperGroup.Data)
                    || (lowerGroup != null && targetTimecode < lowerGroup.Data)
                    || (lowerGroup == null && upperGroup == null))
                {
                    rangeInRange =
                        sortedInputActions.FindAll(
                        a => ((Timecode)a.Data) == targetTimecode)
                                .ToList();

                    SelectDepthWindows(targetTimecode);
                }
            }
            // Actions are fired outside the lock so a handler can register or unregister actions
            // without blocking timecode handling.
            if (rangeInRange != null && rangeInRange.Count > 0)
                InvokeActions(rangeInRange, args);
        }

        /// <summary>
        /// Locates the groups of sortedInputActions directly before and after
        /// the given timecode and updates lowerGroup and upperGroup to point
        /// to them.
        /// </summary>
        /// <param name="timecode">The timecode that should be alerted.</param>
        private void SelectDepthWindows(Timecode timecode)
        {
            lock (locker)
            {
                // Only called with a non-empty list, so the first and last elements exist.
                Timecode low = (Timecode)sortedInputActions.ElementAt(
                    0).Data;
                Timecode high = (Timecode)sortedInputActions.ElementAt(
                    sortedInputActions.Count - 1).Data;

                if (timecode < low)
                {
                    lowerGroup = null;
                    upperGroup = FindDepthWindow(0, low);
                }
                else if (timecode > high)
                {
                    upperGroup = null;
                    lowerGroup = FindDepthWindow_Backwards(
                        sortedInputActions.Count - 1, high);
                }
                else  // must perform exhustive search
                {
                    // The first action later than the timecode splits the list: the lower group
                    // ends just before it and the upper group starts at it.
                    for (int searchIndex = 0;
                        searchIndex < sortedInputActions.Count;
                        searchIndex++)
                    {
                        Timecode searchTarget =
                            (Timecode)sortedInputActions.ElementAt(
                            searchIndex).Data;
                        if (searchTarget > timecode)
                        {
                            // This is read before searchIndex is tested for zero, but the inner
                            // branch only runs when the timecode is at least the first element's,
                            // so searchIndex is at least 1 here.
                            Timecode lowerTimecode =
                                (Timecode)sortedInputActions.ElementAt(
                                searchIndex - 1).Data;
                            lowerGroup = searchIndex == 0? null
                                : FindDepthWindow_Backwards(searchIndex - 1,
                                lowerTimecode);
                            upperGroup = FindDepthWindow(searchIndex, searchTarget);
                            return;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Finds a contiguous group of TimecodeInputActions that should be alerted.
        /// </summary>
        /// <param name="startIndex">The index of the first element in the group.</param>
        /// <param name="timecode">The timecode that should be alerted.</param>
        /// <returns>A DepthProvider instance for the range of sortedInputActions 
        /// that should be
        /// checked when a timecode is served.</returns>
        private DepthProvider FindDepthWindow(int startIndex,
            Timecode timecode)
        {
            int count;
            lock (locker)
            {
                // Walks forward while timecodes match; count ends one past the group, so its size
                // is count - startIndex.
                for (count = startIndex; count < sortedInputActions.Count &&
                    ((Timecode)sortedInputActions.ElementAt(count).Data)
                        == timecode;
                    count++) ;
            }
            return new DepthProvider(startIndex, count - startIndex,
                timecode);
        }

        /// <summary>
        /// Finds a contiguous group of TimecodeInputActions that should be alerted.
        /// </summary>
        /// <param name="startIndex">The index of the last element in the group.</param>
        /// <param name="timecode">The timecode that should be alerted.</param>
        /// <returns>A DepthProvider instance for the range of sortedInputActions 
        /// that should be checked when a timecode is served.</returns>
        private DepthProvider FindDepthWindow_Backwards(int startIndex,
            Timecode timecode)
        {
            int index;
            lock (locker)
            {
                // Walks back while timecodes match; index ends one before the group. For example,
                // startIndex 7 with matches at 5..7 gives Lower 5 and Count 3.
                for (index = startIndex; index >= 0 &&
                    ((Timecode)sortedInputActions.ElementAt(index).Data)
                        == timecode;
                        index--) ;
            }
            return new DepthProvider(index + 1,
                startIndex - index,
                timecode);
        }

        /// <summary>
        /// Fires each of the given actions with the timecode input.
        /// </summary>
        /// <param name="actions">The actions to fire.</param>
        /// <param name="args">Timecode Input event argument containing timecode information.</param>
        private static void InvokeActions(List<TimecodeInputAction> actions,
            TimecodeInputEventArgs args)
        {
            if (actions == null || actions.Count == 0)
                return;

            // Null entries are skipped.
            foreach (TimecodeInputAction action in actions.Where(a => a != null))
                action.Fire(args);
        }
        #endregion // Event Handling

        #region Private Classes/Structs
        /// <summary>
        /// A range of equal-timecode actions in sortedInputActions. Upper is Lower + Count - 1, for
        /// example Lower 4 and Count 3 give Upper 6.
        /// </summary>
        private class DepthProvider
        {
            private int lowerIndex;
            private int range;
            private int upperIndex;
            private Timecode data;

            public DepthProvider(
                int lowerIndex,
                int range,
                Timecode data)
            {
                Lower = lowerIndex;
                Count = range;
                Upper = lowerIndex + range - 1;
                Data = data;
            }

            public int Lower { get { return lowerIndex; }
                private set { lowerIndex = value; } }
            public int Upper { get { return upperIndex; }
                private set { upperIndex = value; } }
            public int Count { get { return range; }
                private set { range = value; } }
            public Timecode Data { get { return data; }
                private set { data = value; } }
        }
        #endregion // Private Classes/Structs
    }
}
