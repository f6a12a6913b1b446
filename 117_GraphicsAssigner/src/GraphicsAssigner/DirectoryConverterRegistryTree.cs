/*
 * Sets which menu group sits under childName in a parent group for one effects rack slot,
 * following that slot's content. A control bound to "FXRackSlotContent" reports prepare and
 * display changes. A prepare result that isn't Good switches to the blank group, and each display
 * value that arrives while the last prepare is Good switches to the group named for its rack type.
 * Group lookups happen once, lazily, on the first swap, and the choice is applied with
 * SelectActivity on the parent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using AssignerGroups;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class DirectoryConverterRegistryTree
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EffectSlotGroupSwapper", true);
        private static AssignerRegularity groupRegularity = AssignerRegularity.GlobalSlotOnlyAbsolute;
        private readonly string parentGroupName;
        private MenuStream parentGroup;
        private readonly string childName;
        private readonly Dictionary<EffectsRackType, string> groupNames;
        private Dictionary<EffectsRackType, MenuStream> groups;
        private readonly FunctionGroupId blankGroupId;
        private MenuStream blankGroup;
        private readonly int slot;
        /// <summary>
        /// Holds the last prepare result; display values are ignored until one arrives and while it
        /// isn't Good.
        /// </summary>
        private PrepareEventArgs lastPrepare;

        public DirectoryConverterRegistryTree(string parentGroupName, string childName, int slot, FunctionGroupId blankGroupId, Dictionary<EffectsRackType, string> groupNames)
        {
            this.parentGroupName = parentGroupName;
            this.childName = childName;
            this.slot = slot;
            this.blankGroupId = blankGroupId;
            this.groupNames = groupNames;
            var control = new EventAssignerControl(parentGroupName + ".EffectSlotGroupSwapperContentControl", groupRegularity, slot);
            control.PrepareChanged += SortForm;
            control.DisplayChanged += LoadWindow;
            Assigner.TheAssigner.AssignByName(control, "FXRackSlotContent", AssignerRegularity.GlobalSlotOnlyAbsolute, slot);
        }

        void SortForm(object sender, PrepareEventArgs e)
        {
            lastPrepare = e;
            if (e.OutputValid != OutputValidity.Good) QuoteSymbol();
        }

		private void LoadWindow(object sender, ValueEventArgs e) {
			if(lastPrepare!=null && lastPrepare.OutputValid == OutputValidity.Good) {
				EffectsRackSlotContentValueEventArgs args;
				// A value of any other type is logged and falls back to the blank group.
				if((args = e as EffectsRackSlotContentValueEventArgs) == null) {
					traceSource.TraceEvent(TraceEventType.Error, 0, "HandleSlotContentDisplay received unsupported value type {0} for slot {1}", e.GetType(), slot);
					QuoteSymbol();
				}
				else QuoteSymbol(args.EffectsRackType);
			}
		}

        /// <summary>
        /// A null rack type means blank, and a rack type with no found group also falls back to
        /// blank. Nothing is selected if the parent or the chosen group was not found.
        /// </summary>
        private void QuoteSymbol(EffectsRackType? rackType = null)
        {
            RebuildImage();
            MenuStream group;
            if (rackType == null) group = blankGroup;
            else if(!groups.TryGetValue(rackType.Value, out group))
            {
                group = blankGroup;
                traceSource.TraceEvent(TraceEventType.Error, 0, "DoSwap has no group to swap into \"{0}\" for rack type {1}", parentGroupName, rackType);
            }
            if(parentGroup != null && group != null) parentGroup.SelectActivity(childName, group);
        }

        /// <summary>
        /// Runs its lookups only while groups is null. Because groups is set even when some lookups
        /// fail, a missing parent, blank or typed group is logged once and stays missing.
        /// </summary>
        private void RebuildImage()
        {
            if(groups == null)
            {
                parentGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId(parentGroupName, groupRegularity, slot));
                if(parentGroup == null) traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find parent group \"{0}\", slot {1}.", parentGroupName, slot);
                blankGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(blankGroupId);
                if(blankGroup == null) traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find blank group {0}.", blankGroupId);
                // Only the groups that were found are kept, so QuoteSymbol's TryGetValue misses
                // for the rest.
                Dictionary<EffectsRackType, MenuStream> found = new Dictionary<EffectsRackType, MenuStream>(groupNames.Count);
                foreach(var pair in groupNames)
                {
                    var group = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId(pair.Value, groupRegularity, slot));
                    if(group == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find group for type {0}: \"{1}\", slot {2}.", pair.Key, pair.Value, slot);
                        continue;
                    }
                    found.Add(pair.Key, group);
                }
                groups = found;
            }
        }
    }
}
