/*
 * Redirects a group's per-rack-object functions to the effect currently in an effects rack slot,
 * if its rack type matches the group's or the group's type is NoType. Groups with equal
 * regularity, regular and index share one slave function and one cached slot-content control via
 * static dictionaries. Only the group creating that control assigns it to FXRackSlotContent. On
 * new content or invalid output, each group builds rack objects, stores the content and reapplies
 * functions under GroupManager.GroupContentLock. It then refreshes its LED, the slave function and
 * subscribers outside the lock. UncheckGroup later switches mapping to a slave regular.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using GraphicsAssigner;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A very specialized FunctionGroup for Effects Blocks that assigns its FunctionIds
    /// according to a specific EffectsRackType.
    /// If a non-null visibleFunctionName is passed to the constructor there will be a read only LedAssignerControl tied to that FunctionName.  
    /// 
    /// If multiple EffectFunctionGroups have the same FunctionGroupId, then they'll share
    /// a EffectSlaveAssignerFunction.
    /// </summary>
    public class EffectFunctionGroup : FunctionGroup
    {
        #region Consts and statics

        protected static readonly SeverityTraceSource Trace = new SeverityTraceSource("EffectFunctionGroup");

        /// <summary>
        /// These placeholder names are rewritten by MapFunctionId into rack-type specific In and
        /// Reset function names; other names pass through.
        /// </summary>
        public const string EffectInName = "EffectIn()";
        public const string EffectResetName = "EffectReset()";

        /// <summary>
        /// One builder is shared by all groups, so rack objects requested by several groups go
        /// through a single instance.
        /// </summary>
        static readonly InsertRackObjectBuilder s_rackObjectBuilder = new InsertRackObjectBuilder();

        /// Manages multiple EffectSlaveAssignerFunctions that FunctionGroups can rely on
        static readonly Dictionary<FunctionGroupSpecifier, EffectSlaveAssignerFunction> s_effectSlaveAssignerFunctions = new Dictionary<FunctionGroupSpecifier, EffectSlaveAssignerFunction>();
        /// <summary>
        /// Keyed like the slave dictionary: the first group for a specifier creates and assigns the
        /// control, and later groups only subscribe to it.
        /// </summary>
        static readonly Dictionary<FunctionGroupSpecifier, CachedEventAssignerControl> s_cachedSlotContentEventAssignerControls = new Dictionary<FunctionGroupSpecifier, CachedEventAssignerControl>();

        /// <summary>
        /// Returned for per-rack-object functions while the slot is empty, undefined or holds
        /// another rack type.
        /// </summary>
        static readonly NetworkFunctionId m_noEffectRackTypeFunctionId = new NetworkFunctionId(
                                            "No Function", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);

        /// <summary>
        /// Looked up by GetRackTypeFunctionNamePrefixString; a rack type without an entry uses its
        /// enum name instead.
        /// </summary>
        static readonly Dictionary<EffectsRackType, string> s_rackTypeEffectNamePrefixers = new Dictionary<EffectsRackType, string>();

        #endregion

        #region Constructor and delegate

        /// <summary>
        /// Creates EffectFunctionGroup
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="effectsRackType"></param>
        /// <param name="visibleFunctionName"></param>
        public EffectFunctionGroup(FunctionGroupId groupId, EffectsRackType effectsRackType, string visibleFunctionName = null)
            : base(groupId)
        {
            m_effectsRackType = effectsRackType;

            // The LED exists only when a name is given. It is created with LedStatus.Flash and
            // switched on or off by UpdateVisualStateAndEffectInOut.
            if (!string.IsNullOrEmpty(visibleFunctionName))
            {
                m_visibleLedAssignerFunction = new ReadonlyLedAssignerFunction(visibleFunctionName,
                                                        groupId.Regularity, groupId.Regular, groupId.Index,
                                                        LedStatus.Flash);
            }

            // get single EffectSlaveAssignerFunction per FunctionGroupId from dictionary and register for change to it
            FunctionGroupSpecifier funcGroupSpecifierId = new FunctionGroupSpecifier(groupId.Regularity, groupId.Regular, groupId.Index);
            // The first group with this specifier creates the slave function and later groups
            // reuse it; every group adds a reference to it.
            if (!s_effectSlaveAssignerFunctions.TryGetValue(funcGroupSpecifierId, out m_effectSlaveAssignerFunction))
            {
                m_effectSlaveAssignerFunction = new EffectSlaveAssignerFunction("EffectSlave", groupId.Regularity, groupId.Regular, groupId.Index);
                s_effectSlaveAssignerFunctions.Add(funcGroupSpecifierId, m_effectSlaveAssignerFunction);
            }
            m_effectSlaveAssignerFunction.AddRef(this);

            // hook to per FunctionGroupSpecifier EffectsRacks FunctionId's CachedEventAssignerControl
            // so we can get data AND lifetime management of the CachedEventAssignerControl at the same time
            CachedEventAssignerControl cachedSlotContentCtl = null;
            bool newCachedSlotContentCtl = false;
            // The same lookup is done for the slot content control; the flag records whether this
            // group created it.
            if (!s_cachedSlotContentEventAssignerControls.TryGetValue(funcGroupSpecifierId, out cachedSlotContentCtl))
            {
                cachedSlotContentCtl = new CachedEventAssignerControl(groupId.Name + "_SlotContentHelperCtl", groupId.Regularity, groupId.Regular, groupId.Index);
                newCachedSlotContentCtl = true;
                s_cachedSlotContentEventAssignerControls.Add(funcGroupSpecifierId, cachedSlotContentCtl);
            }

            // register for notifications from the shared CachedEventAssignerControl
            cachedSlotContentCtl.RegisterForPrepareEvent(OnCachedSlotContentCtlPrepareEvent);
            // The creating group subscribes before the assignment below, so it gets the first
            // prepare and display events.
            cachedSlotContentCtl.RegisterForDisplayEvent(OnCachedSlotContentCtlDisplayEvent);

            // only assign value to control if we just created it
            if (newCachedSlotContentCtl)
            {
                // Assigned once per specifier at index 0, so the slot followed depends only on the
                // group's regularity and regular.
                Assigner.TheAssigner.AssignById(cachedSlotContentCtl, new NetworkFunctionId("FXRackSlotContent",
                                    groupId.Regularity, groupId.Regular, 0, AssignerFunctionLocation.Here));
            }
        }

        /// <summary>
        /// The accessors combine and remove handlers in a compare-exchange retry loop. If another
        /// thread swapped the delegate between the read and the exchange, the returned value
        /// differs from oldDelegate and the change is redone on the newer list, so no concurrent
        /// add or remove is lost.
        /// </summary>
        public event EffectGroupContentChangedDelegate GroupContentChanged
        {
            add
            {
                var actualDelegate = m_cachedSlotContentOnEffectGroupContentChangedDelegate;
                EffectGroupContentChangedDelegate oldDelegate;
                do
                {
                    oldDelegate = actualDelegate;
                    var newDelegate = (EffectGroupContentChangedDelegate)Delegate.Combine(oldDelegate, value);
                    actualDelegate = Interlocked.CompareExchange(
                        ref m_cachedSlotContentOnEffectGroupContentChangedDelegate, newDelegate, oldDelegate);
                } while (actualDelegate != oldDelegate);
            }
            remove
            {
                var actualDelegate = m_cachedSlotContentOnEffectGroupContentChangedDelegate;
                EffectGroupContentChangedDelegate oldDelegate;
                do
                {
                    oldDelegate = actualDelegate;
                    var newDelegate = (EffectGroupContentChangedDelegate)Delegate.Remove(oldDelegate, value);
                    actualDelegate = Interlocked.CompareExchange(
                        ref m_cachedSlotContentOnEffectGroupContentChangedDelegate, newDelegate, oldDelegate);
                } while (actualDelegate != oldDelegate);
            }
        }

        #endregion

        #region Static public methods and Properties

        /// <summary>
        /// Exposes the shared builder that InitRackObject uses.
        /// </summary>
        public static InsertRackObjectBuilder RackObjectBuilder { get { return s_rackObjectBuilder; } }

        /// <summary>
        /// Example: a rack type with no dictionary entry and prefix "In" yields its enum name
        /// followed by "In". An entry replaces only the enum name part.
        /// </summary>
        static string GetRackTypeFunctionNamePrefixString(EffectsRackType rackType, string effectNamePrefix)
        {
            string rackTypePrefix;
            if (!s_rackTypeEffectNamePrefixers.TryGetValue(rackType, out rackTypePrefix))
                rackTypePrefix = rackType.ToString();

            return rackTypePrefix + effectNamePrefix;
        }
        #endregion

        #region Private methods

        private void UpdateVisualStateAndEffectInOut()
        {
            // An effect counts as showing exactly when MapFunctionId maps functions to it.
            bool effectIsCurrentlyShowing = (m_effectsRackSlotContent != null) && (m_effectsRackSlotContent.EffectsRackType != EffectsRackType.NoType) &&
                Enum.IsDefined(typeof(EffectsRackType), m_effectsRackSlotContent.EffectsRackType) &&
                ((m_effectsRackSlotContent.EffectsRackType == m_effectsRackType) || (m_effectsRackType == EffectsRackType.NoType));

            // update m_visibleLedAssignerFunction if we have it
            if (m_visibleLedAssignerFunction != null)
            {
                // The LED is on exactly while the effect shows.
                m_visibleLedAssignerFunction.SendToDisplays(effectIsCurrentlyShowing ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (effectIsCurrentlyShowing)
            {
                // Sends the slave regular (-1 for master) only while the effect shows; otherwise
                // the shared slave function keeps its last value.
                m_effectSlaveAssignerFunction.SendToDisplays(new IntValueEventArgs(m_slotSlaveRegular));
            }

            // call back to manager
            var groupContentChanged = m_cachedSlotContentOnEffectGroupContentChangedDelegate;
            // The delegate is read once, so a concurrent remove that empties the list between the
            // test and the call cannot cause a null invocation.
            if (groupContentChanged != null)
            {
                // Subscribers get the slot content (possibly null) and the current slave regular
                // after every content change or UncheckGroup.
                groupContentChanged(m_effectsRackSlotContent, m_slotSlaveRegular);
            }
        }

        private void OnCachedSlotContentCtlDisplayEvent(object sender, ValueEventArgs eventArgs)
        {
            // Display values are used only after a prepare event reported valid output. A payload
            // of another type becomes null and is handled as no content.
            if (m_cachedSlotContentAvailable)
            {
                EffectsRackSlotContentValueEventArgs slotContentEventArgs = eventArgs as EffectsRackSlotContentValueEventArgs;
                OnCachedSlotContentCtlChanged(slotContentEventArgs);
            }
        }

        private void OnCachedSlotContentCtlPrepareEvent(object sender, PrepareEventArgs e)
        {
            // Invalid output clears the content at once, so mapping falls back to No Function.
            m_cachedSlotContentAvailable = (e.OutputValid == OutputValidity.OutputValid);
            if (!m_cachedSlotContentAvailable)
            {
                OnCachedSlotContentCtlChanged(null);
            }
        }

        /// <summary>
        /// Ensures rack objects of the slot's rack type exist for the master regular and for each
        /// slave regular before any function maps to them.
        /// </summary>
        static void InitRackObject(EffectsRackSlotContentValueEventArgs slotContent)
        {
            s_rackObjectBuilder.EnsureRackObjectBuilt(slotContent.EffectsRackType, slotContent.MasterRegularity, slotContent.MasterRegular);
            foreach (var slaveRegular in slotContent.SlaveRegulars)
            {
                s_rackObjectBuilder.EnsureRackObjectBuilt(slotContent.EffectsRackType, slotContent.SlaveRegularity, slaveRegular);
            }
        }

       private void OnCachedSlotContentCtlChanged(EffectsRackSlotContentValueEventArgs content)
        {
            if (content != null)
            {
                // Done outside the group content lock; null content builds nothing.
                InitRackObject(content);
            }

            lock (GroupManager.GroupContentLock)
            {
                m_effectsRackSlotContent = content;
                // New content always restarts on the master regular; a slave must be selected
                // again through UncheckGroup.
                m_slotSlaveRegular = -1; // reset to master regular

                // Reapplying runs MapFunctionId against the new content while the lock is still
                // held.
                ApplyContainedFunctionsToAllControlGroups();
            }

            // Called after releasing the lock, so the LED, slave function and subscriber callbacks
            // run outside it.
            UpdateVisualStateAndEffectInOut();
        }

        #endregion

        #region protected overrides and methods

        /// <summary>
        /// Example: for slot content of type T with master (M, 2) and no slave showing, EffectIn()
        /// of regularity PerRackObject maps to T's In function at (M, 2) with the original index.
        /// After UncheckGroup(5), it maps to (slave regularity, 5) instead.
        /// </summary>
        protected override FunctionId MapFunctionId(FunctionId functionIdFromGroup)
        {
            // this causes no messages to be sent to user pressed function buttons from any functions outside
            // our regularity
            if (functionIdFromGroup.Regularity != AssignerRegularity.PerRackObject)
                return functionIdFromGroup;

            // we don't know whether to send fxin fxrst or anything yet
            if (m_effectsRackSlotContent == null ||
                m_effectsRackSlotContent.EffectsRackType == EffectsRackType.NoType ||
                !Enum.IsDefined(typeof(EffectsRackType), m_effectsRackSlotContent.EffectsRackType))
            {
                return m_noEffectRackTypeFunctionId;
            }

            // if this isn't our EffectRackType then we don't care - unless its the catch all type
            if ((m_effectsRackType != m_effectsRackSlotContent.EffectsRackType) &&
                (m_effectsRackType != EffectsRackType.NoType))
            {
                return m_noEffectRackTypeFunctionId;
            }

            // Only the two placeholder names are renamed. Any other name keeps its name and only
            // moves to the slot's regularity and regular.
            string inOrResetFunctionName;
            if (functionIdFromGroup.Name == EffectInName)
            {
                inOrResetFunctionName = GetRackTypeFunctionNamePrefixString(m_effectsRackSlotContent.EffectsRackType, "In");
            }
            else if (functionIdFromGroup.Name == EffectResetName)
            {
                inOrResetFunctionName = GetRackTypeFunctionNamePrefixString(m_effectsRackSlotContent.EffectsRackType, "Reset");
            }
            else
            {
                inOrResetFunctionName = functionIdFromGroup.Name;
            }

            // when there is a slaveRegular currently showing, we map to (SlaveRegularity, slaveRegular)
            // otherwise we map to (MasterRegularity, MasterRegular)
            if (m_slotSlaveRegular >= 0)
            {
                // The index is kept from the group's function, so only name, regularity and
                // regular change.
                return functionIdFromGroup.CloneAndModify(inOrResetFunctionName,
                                                          m_effectsRackSlotContent.SlaveRegularity, m_slotSlaveRegular,
                                                          functionIdFromGroup.Index);
            }
            else
            {
                return functionIdFromGroup.CloneAndModify(inOrResetFunctionName,
                                                          m_effectsRackSlotContent.MasterRegularity, m_effectsRackSlotContent.MasterRegular,
                                                          functionIdFromGroup.Index);
            }
        }

        /// <summary>
        /// Must be called in response to effect being displayed/installed
        /// </summary>
        internal void UncheckGroup(int slaveRegular)
        {
            if (m_effectsRackSlotContent != null)   // grid can't be bothered setting slaveRegular without outputValid == OutputValidity.OutputValid hapening first
            {
                lock (GroupManager.GroupContentLock)
                {
                    // Any negative value maps back to the master regular, as -1 does.
                    m_slotSlaveRegular = slaveRegular;
                    ApplyContainedFunctionsToAllControlGroups();
                }

                // Refreshes outside the lock, matching OnCachedSlotContentCtlChanged.
                UpdateVisualStateAndEffectInOut();
            }
        }

        protected override void ShowInfo()
        {
            base.ShowInfo();
            // Read once into a local so the summary stays consistent if the content is replaced
            // while printing.
            EffectsRackSlotContentValueEventArgs slotContent = m_effectsRackSlotContent;
            StringBuilder rackContentSummary = new StringBuilder();
            if (slotContent != null)
            {
                rackContentSummary.Append(slotContent.EffectsRackType.ToString()).
                    Append(", Master ").Append(slotContent.MasterRegularity).Append(" ").Append(slotContent.MasterRegular).
                    Append(", Slaves ").Append(slotContent.SlaveRegularity);

                foreach (int slaveRegular in slotContent.SlaveRegulars)
                {
                    rackContentSummary.Append(" ").Append(slaveRegular);
                }
            }
            else
            {
                rackContentSummary.Append("Unknown");
            }

            Console.WriteLine("Group Effect Type: {0}", m_effectsRackType);
            Console.WriteLine("Group's EffectsRack slot's content: {0}", rackContentSummary);
            Console.WriteLine("Group's current m_slotSlaveRegular: {0}", m_slotSlaveRegular);
        }

        #endregion

        #region Members

        private readonly EffectsRackType m_effectsRackType;
        /// <summary>
        /// Shared by every group with the same specifier, so whichever group shows its effect last
        /// sets the value it holds.
        /// </summary>
        private readonly EffectSlaveAssignerFunction m_effectSlaveAssignerFunction;      // shared between FunctionGroups via a dictionary

        private readonly ReadonlyLedAssignerFunction m_visibleLedAssignerFunction;     // may be null
        /// <summary>
        /// Follows the last prepare event. It is false until the first one arrives, so earlier
        /// display events are ignored.
        /// </summary>
        private bool m_cachedSlotContentAvailable = false;
        private EffectsRackSlotContentValueEventArgs m_effectsRackSlotContent = null;  // null means no effect or undefined
        /// <summary>
        /// Any negative value selects the master; only UncheckGroup sets a slave.
        /// </summary>
        private int m_slotSlaveRegular = -1;    // -1 means the master regular is showing

        /// <summary>
        /// Backing field for GroupContentChanged, swapped atomically by its accessors and read once
        /// before each invocation.
        /// </summary>
        private EffectGroupContentChangedDelegate m_cachedSlotContentOnEffectGroupContentChangedDelegate;
        #endregion
    }
}
