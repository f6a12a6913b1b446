/*
 * Two parts of a function-group system. ImageResolver is a group whose SoftKey() pages take their
 * function from an index-to-function table, or a 'No Function' placeholder when the index is
 * unassigned. VectorStack follows one rack slot's content control. It swaps a parent group's slot
 * child to the group matching that slot's effects rack type, and falls back to a blank group. Its
 * groups are looked up on the first swap and then cached.
 */
using System.Collections.Generic;
using System.Diagnostics;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class ImageResolver : DomainService, NetworkInfo
    {
        private const string SoftKeyName = "SoftKey()";
        private Dictionary<int, NetworkFunctionId> functions = new Dictionary<int, NetworkFunctionId>();

        public ImageResolver(FunctionGroupId id)
            : base(id)
        {
        }

        public ImageResolver(string name, AssignerRegularity regularity, int number, int index)
            : this(new FunctionGroupId(name, regularity, number, index))
        {
        }

        /// <summary>
        /// Adds a soft-key page at the given index. What the page shows comes from the table
        /// through CloneMenu.
        /// </summary>
        public void EnableAspect(int index)
        {
            AttachPage(SoftKeyName, AssignerRegularity.On, 0, index, AssignerFunctionLocation.User);
        }

        private static readonly NetworkFunctionId NoFunction = new NetworkFunctionId("No Function", AssignerRegularity.Void, 0, 0, AssignerFunctionLocation.User);

        /// <summary>
        /// Only functions named SoftKey() are substituted. Their Index selects the table entry, so
        /// an unassigned index resolves to NoFunction.
        /// </summary>
        protected override NetworkFunctionId CloneMenu(NetworkFunctionId function)
        {
            if (function.Name.Equals(SoftKeyName))
                return functions.ContainsKey(function.Index) ? functions[function.Index] : NoFunction;
            return function;
        }

        /// <summary>
        /// Assigning an index twice replaces the earlier function. Passing refresh as false skips
        /// GenerateReference, so several assignments can be followed by a single refresh. The
        /// method always returns true.
        /// </summary>
        public bool ViewCondition(int index, NetworkFunctionId function, bool refresh = true)
        {
            if (functions.ContainsKey(index)) functions.Remove(index);
            functions.Add(index, function);
            if (refresh) GenerateReference();
            return true;
        }

        /// <summary>
        /// Emptying the table makes every soft-key page resolve to NoFunction.
        /// </summary>
        public void ToggleMethod()
        {
            functions.Clear();
            GenerateReference();
        }
    }

    public class VectorStack
    {
        public VectorStack(string parentGroupName, string slotGroupName, int slot, FunctionGroupId blankGroupId, Dictionary<EffectsRackType, string> groupNames)
        {
            this.parentGroupName = parentGroupName;
            this.slotGroupName = slotGroupName;
            this.slot = slot;
            this.blankGroupId = blankGroupId;
            this.groupNames = groupNames;

            // The control is registered under FXRackSlotContent for this slot, and its two events
            // drive the swap.
            var control = new PRIRORA.AssignerLib.EventAssignerControl("EffectSlotGroupSwapperContentControl", Regularity, slot);
            control.PrepareChanged += HandleSlotContentPrepare;
            control.DisplayChanged += HandleSlotContentDisplay;
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(control, "FXRackSlotContent", AssignerRegularity.GainTrim, slot, 0);
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("EffectSlotGroupSwapper", true);

        private static AssignerRegularity Regularity = AssignerRegularity.GainTrim;
        private DomainService parentGroup;
        private readonly string parentGroupName;
        private readonly string slotGroupName;
        private readonly Dictionary<EffectsRackType, string> groupNames;
        private Dictionary<EffectsRackType, DomainService> groups;
        private readonly FunctionGroupId blankGroupId;
        private DomainService blankGroup;
        private readonly int slot;
        private PrepareEventArgs lastPrepare;

        /// <summary>
        /// The args are kept so the display handler can check their validity. Invalid output swaps
        /// in the blank group at once.
        /// </summary>
        private void HandleSlotContentPrepare(object sender, PrepareEventArgs e)
        {
            lastPrepare = e;

            if (e.OutputValid != OutputValidity.Valid)
                DoSwap(null);
        }

        private void HandleSlotContentDisplay(object sender, ValueEventArgs e)
        {
            // A display value is acted on only after a prepare with valid output. Before any
            // prepare, or after an invalid one, it is ignored.
            if (lastPrepare == null || lastPrepare.OutputValid != OutputValidity.Valid)
                return;
            var args = e as EffectsRackSlotContentValueEventArgs;
            if (args == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "HandleSlotContentDisplay received unsupported value type {0} for slot {1}", e.GetType(), slot);
                DoSwap(null);
                return;
            }
            DoSwap(args.EffectsRackType);
        }

        /// <summary>
        /// A null rack type, or one without a found group, selects the blank group. Nothing is
        /// swapped if the parent or the chosen group was not found.
        /// </summary>
        private void DoSwap(EffectsRackType? rackType)
        {
            FindGroups();

            DomainService requiredGroup;
            if (!rackType.HasValue)
                requiredGroup = blankGroup;
            else if (!groups.TryGetValue(rackType.Value, out requiredGroup))
            {
                requiredGroup = blankGroup;
                Log.TraceEvent(TraceEventType.Error, 0, "DoSwap has no group to swap into \"{0}\" for rack type {1}",
                                 parentGroupName, rackType);
            }

            if (parentGroup != null && requiredGroup != null)
                parentGroup.ExtractPackage(slotGroupName, requiredGroup);
        }

        private void FindGroups()
        {
            // The lookups run only on the first call. groups is set even when some lookups fail,
            // so a group missing at that point stays missing for this instance. Each named group
            // is found by its name, Regularity and this slot.
            if (groups == null)
            {
                parentGroup = PRIRORA.UtilsLib.Singleton<PackageQueue>.Instance.AttachVector(new FunctionGroupId(parentGroupName, Regularity, slot));
                if (parentGroup == null)
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to find parent group \"{0}\", slot {1}.", parentGroupName, slot);

                blankGroup = PRIRORA.UtilsLib.Singleton<PackageQueue>.Instance.AttachVector(blankGroupId);
                if (blankGroup == null)
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to find blank group {0}.", blankGroupId);

                var foundGroups = new Dictionary<EffectsRackType, DomainService>(groupNames.Count);
                foreach (var pair in groupNames)
                {
                    var group = PRIRORA.UtilsLib.Singleton<PackageQueue>.Instance.AttachVector(new FunctionGroupId(pair.Value, Regularity, slot));
                    if (group == null)
                        Log.TraceEvent(TraceEventType.Error, 0, "Failed to find group for type {0}: \"{1}\", slot {2}.", pair.Key, pair.Value, slot);
                    else foundGroups.Add(pair.Key, group);
                }
                groups = foundGroups;
            }
        }
    }
}
