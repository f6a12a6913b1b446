/*
 * Selection rules for routing result lists, written as extensions on a change record whose item
 * type is the result view model. AllocateTemplate asks whether the selected item in the parent
 * list is a yield arrangement with more than one child domain. CheckAction calls DetachMethod once
 * more than two items are selected, and DetachMethod deselects every selected item except those
 * just added and the one whose address equals the given path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AttachedCommandBehavior;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib;


namespace Routing.ViewModels
{

    internal static class OptionsResolverBuilderType
    {

        /// <summary>
        /// Each predicate is created on first use and cached in its field, so later calls reuse the
        /// same delegate.
        /// </summary>
        private static Func<RoutingQueryResultViewModel, bool> cParentIsSelected;
        private static Func<RoutingQueryResultViewModel, bool> cTargetIsSelected;
        private static Func<RoutingQueryResultViewModel, bool> cDetachIsSelected;

        public static bool AllocateTemplate(this VectorSettingsBuilderType<RoutingQueryResultViewModel> context)
        {
            if (!context.TargetListHasParent)
            {
                return false;
            }

            var parentList = context.ParentList;
            // Only the first selected item in the parent list is checked; a null ChildDomains
            // yields false.
            var consistent = parentList.FirstOrDefault(cParentIsSelected ?? (cParentIsSelected = i => i.IsSelected));

            if (consistent == null)
            {
                return false;
            }

            if (consistent.MostNestedWrappedQueryResult.Arrangement != PRIRORA.NetworkTypes.IODevice.Arrangement.Yield)
            {
                return false;
            }

            var domains = consistent.ChildDomains;

            return domains != null && domains.Count > 1;
        }


        public static void CheckAction(
            this VectorSettingsBuilderType<RoutingQueryResultViewModel> context,
            Address path)
        {
            IList<RoutingQueryResultViewModel> list = context.TargetList;
            // Example: three selected items exceed two and trigger a deselect pass, while two or
            // fewer leave the selection untouched.
            if (list.Count(cTargetIsSelected ?? (cTargetIsSelected = i => i.IsSelected)) > 2)
            {
                context.DetachMethod(path);
            }
        }

        public static void DetachMethod(
            this VectorSettingsBuilderType<RoutingQueryResultViewModel> context,
            Address path)
        {
            IList<RoutingQueryResultViewModel> list = context.TargetList;

            var safe = list
                .Where(cDetachIsSelected ?? (cDetachIsSelected = i => i.IsSelected))
                .Where(i => !context.ExitToolbarAndClearCommand(i))
                .Where(i => !i.MostNestedWrappedQueryResult.Address.Equals(path));
            foreach (var item in safe)
            {
                item.IsSelected = false;
            }
        }
    }
}
