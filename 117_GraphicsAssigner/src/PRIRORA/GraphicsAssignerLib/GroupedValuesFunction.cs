using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Receives all the values that the slavegroup has received and represents
    /// them together in a list.
    /// </summary>
    public class GroupedValuesFunction :  AssignerFunction
    {
        #region Private hook

        /// <summary>
        /// Shared across instances: the monitor controls for a slave regularity.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, Dictionary<int /*regular*/, EventAssignerControl>> s_DictOfSlavesToInstanceSets = new Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>>();

        /// <summary>
        /// Shared across instances: the monitor controls for an original function name and slave
        /// regularity are built once and reused by every function grouping that pair.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<AssignerRegularity, Dictionary<int /*regular*/, EventAssignerControl>>> s_DictOfFunctionsToSlaveSets = new Dictionary<string, Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>>>();

        #endregion Private hook

        #region Private Variables

        /// <summary>
        /// <para>Remaining update counter.</para>
        /// <para>This function has to wait for the initialisation period when it's getting
        /// all the regulars of an object registering the regulars a different time,
        /// otherwise the first regular to register will be updated to create a list
        /// with only the values of the carers which were available at the start.</para>
        /// </summary>
        private int m_remainingCounter = 0;

        /// <summary>
        /// Regularity of the Slave
        /// </summary>
        private readonly AssignerRegularity m_SlaveRegularity;

        /// <summary>
        /// the previous function value assigned for each regular
        /// </summary>
        private readonly Dictionary<int, int> m_Last = new Dictionary<int, int>();

        /// <summary>
        /// Lock for m_Last
        /// </summary>
        private readonly object m_Lock = new object();

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// <para>This constructor ensures all regulars in the specified slave group also provide the function specified in originalFunctionName.</para>
        /// <para>Will provide (but not actually display) the resulting values grouped into an IntList list to its partner GroupedEncoderFunction.</para>
        /// <para>Only sends data when one of the slave functions changes its state from displayed or hidden.</para>
        /// </summary>
        /// <param name="name">Name of Function</param>
        /// <param name="regularity">Regularity of Function</param>
        /// <param name="regular">Regular of Function</param>
        /// <param name="index">Index of Function</param>
        /// <param name="originalFunctionName">Name of Functions to be grouped</param>
        /// <param name="groupSlaveRegularity">Regularity of Slaves to group (Last G2Widgets)</param>
        public GroupedValuesFunction(string name, AssignerRegularity regularity, int regular, int index, string originalFunctionName, AssignerRegularity groupSlaveRegularity)
            : base(name, regularity, regular, index,       // This is a core-level function, no point in inputting into it.
                  DisplayAs.DisplayAsIntList, null,    // In future we might actually want to display stuff, but not now.
                  InputValidity.InputInvalid,
                  OutputValidity.OutputValid,
                  DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            Dictionary<int, EventAssignerControl> instanceSet;
            Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>> slaveSets;
            if (!s_DictOfFunctionsToSlaveSets.TryGetValue(originalFunctionName, out slaveSets))
            {
                slaveSets = new Dictionary<AssignerRegularity, Dictionary<int, EventAssignerControl>>();
                s_DictOfFunctionsToSlaveSets[originalFunctionName] = slaveSets;
            }
            if (!slaveSets.TryGetValue(groupSlaveRegularity, out instanceSet))
            {
                // Create all the monitor functions (mostly so that if the focus fader doesn't use a
                // particular value, then we don't see it in the grouped list, but also to keep this function linked to the objects.
                instanceSet = new Dictionary<int, EventAssignerControl>(AssignerRegularityHelper.NumRegulars(groupSlaveRegularity));
                // One hidden monitor control per regular, assigned to the grouped function in the
                // screen groups.
                foreach (int slaveRegular in AssignerRegularityHelper.AllRegulars(groupSlaveRegularity))
                {
                    // Note the agent on the monitors is also 0 since they are hidden.
                    EventAssignerControl resControl = new EventAssignerControl("GroupedValueHelperCtl", groupSlaveRegularity, slaveRegular, 0);
                    Assigner.TheAssigner.AssignById(resControl, new NetworkFunctionId(originalFunctionName, groupSlaveRegularity, slaveRegular, 0, AssignerFunctionLocation.Here));
                    instanceSet[slaveRegular] = resControl;
                }
                slaveSets[groupSlaveRegularity] = instanceSet;
                s_DictOfSlavesToInstanceSets[groupSlaveRegularity] = instanceSet;
            }

            m_SlaveRegularity = groupSlaveRegularity;
            // Holds back sends until about one display event per regular has come in; events can
            // come from any regular, repeated ones included.
            m_remainingCounter = AssignerRegularityHelper.NumRegulars(groupSlaveRegularity);     // don't send anything up to me until I'm reasonably consistent.

            // Handlers are added for every instance, including one that reused a shared monitor
            // set.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            foreach (int slaveRegular in AssignerRegularityHelper.AllRegulars(groupSlaveRegularity))
            {
                instanceSet[slaveRegular].DisplayChanged += OnSlaveDisplayChanged;
            }
        }

        #endregion Constructor

        #region Event handling

        /// <summary>
        /// When the path number map of the slave regularity changes, refresh the
        /// display numbers we hold and resend the lot.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Regularity whose map changed</param>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == m_SlaveRegularity)
            {
                lock (m_Lock)
                {
                    // The keys are copied to an array because the loop writes back into the
                    // dictionary.
                    foreach (int key in m_Last.Keys.ToArray())
                    {
                        // Display numbers are refreshed only for regulars that are being tracked.
                        m_Last[key] = PathNumMapViewer.TheViewer.GetDisplayNumber(m_SlaveRegularity, key);
                    }
                }
                DecideWhetherItIsAppropriateToSend();
            }
        }

        /// <summary>
        /// Decide what updated values to send to hardware
        /// </summary>
        private void DecideWhetherItIsAppropriateToSend()
        {
            List<int> resources;
            lock (m_Lock)
            {
                // A display number of -1 is dropped; the rest are sorted and duplicates removed,
                // so {2:5, 4:-1, 9:3, 11:5} sends [3, 5].
                resources = new SortedSet<int>(m_Last.Values.Where(v => v != -1)).ToList();
            }
            // The list is sent outside the lock.
            SendToDisplays(new IntListValueEventArgs(resources));
        }

        /// <summary>
        /// Every time one of the functions that we are grouping changes its state between
        /// hidden and displayed, we resend the lot.
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnSlaveDisplayChanged(object sender, ValueEventArgs e)
        {
            int regular = ((AssignableControl)sender).Regular;
            bool needsToSend =
                e is IntListValueEventArgs listArgs && listArgs.IntListValue.Contains(Regular);
            bool haveUpdated = false;

            lock (m_Lock)
            {
                // The stored values change only when the tracked state flips; repeat events in the
                // same state change nothing.
                if (needsToSend != m_Last.ContainsKey(regular))
                {
                    if (needsToSend)        // Need to start sending.
                    {   // It doesn't even have to be displayed
                        int othResource = PathNumMapViewer.TheViewer.GetDisplayNumber(m_SlaveRegularity, regular);
                        // The display number is stored as soon as tracking starts, whether or not
                        // the path is shown.
                        m_Last[regular] = othResource;
                    }
                    else
                    {   // We no longer care, delete the record.
                        m_Last.Remove(regular);
                    }
                    haveUpdated = true;
                }

                // During countdown every event, changed or not, uses up one count, and sends are
                // held back until the count reaches zero.
                if (m_remainingCounter > 0)
                {   // We're still counting down the number of regulars that we have received but are not
                    // sending any values yet.
                    --m_remainingCounter;
                    if (m_remainingCounter > 0)
                    {   // still not there yet
                        haveUpdated = false;
                    }
                    else
                    {   // definitely got a reasonably complete list of regulars, so update now.
                        haveUpdated = true;
                    }
                }
            }

            if (haveUpdated)
            {
                DecideWhetherItIsAppropriateToSend();
            }
        }

        #endregion Event Handling

        #region Part of IGenericAssignerFunction

        /// <summary>
        /// Input is set to None, so values coming in are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Do nothing
        }

        #endregion Part of IGenericAssignerFunction
    }
}
