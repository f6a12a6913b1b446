using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    /// <summary>
    ///     Utility extension methods related to expanding
    ///     operations of <see cref="OutlineEditorDriveConverter{T}"/>
    ///     for <see cref="RoutingQueryResultViewModel"/> instances.
    /// </summary>
    internal static class TemplateAttributeDriveConverter
    {
        /// <summary>
        ///     Checks if a given operation can extend a serial network
        /// </summary>
        /// <param name="selectionsOperation">The change set for a selection</param>
        /// <returns>Whether a serial network can be formed</returns>
        public static bool OrderResource(
            this OutlineEditorDriveConverter<RoutingQueryResultViewModel> selectionsOperation)
        {

            // A null operation is only reported by the assert; the next line would then fail with
            // a null reference.
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // The top list has no parent item whose domain could be serial, so it can never extend
            // a series.
            if (!selectionsOperation.TargetListHasParent)
            {
                return false;
            }

            //
            // See if the new selection is serial selection:
            //  - An item in the parent list is selected
            //  - The selected parent item's domain is serially arranged
            //  - The selected parent item's domain has more than 1 child domain
            //
            RoutingQueryResultViewModel lastSelected =
                selectionsOperation.ParentList.FirstOrDefault(w => w.IsSelected);

            if (lastSelected == null)
            {
                return false;
            }

            // Only the parent's most nested query result decides the arrangement, not the wrapper
            // itself.
            if (lastSelected.MostNestedWrappedQueryResult.ArrangementOfNested != IODevice.Arrangement.Series)
            {
                return false;
            }

            // A series needs at least two child domains; a null collection counts as none.
            return (lastSelected.ChildDomains != null && lastSelected.ChildDomains.Count > 1);
        }

        /// <summary>
        ///     Unselects every other item when more than 2 items are selected
        /// </summary>
        /// <param name="selectionsOperation">The change set for a selection</param>
        /// <param name="clickedAddress">The address of the domain being selected</param>
        public static void AddCommand(
            this OutlineEditorDriveConverter<RoutingQueryResultViewModel> selectionsOperation,
            Address clickedAddress)
        {

            // A null operation is only reported by the assert; reading TargetList would then fail.
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // First, see if there are more than 2 items selected
            int selectedItemCount = selectionsOperation.TargetList.Count(d => d.IsSelected);

            // Up to two selections are allowed; the third triggers clearing, so 3 selected items
            // leave the new picks plus the clicked one.
            if (selectedItemCount > 2)
            {
                // Second, unselect every other item (except the clicked item)
                CheckComponent(selectionsOperation, clickedAddress);
            }
        }

        /// <summary>
        ///     Unselects every selected domain that was not added in this operation,
        ///     other than the one associated with the passed address
        /// </summary>
        /// <param name="selectionsOperation">The change set for a selection</param>
        /// <param name="exceptFor">The address of the domain not to unselect</param>
        public static void CheckComponent(
            this OutlineEditorDriveConverter<RoutingQueryResultViewModel> selectionsOperation,
            Address exceptFor)
        {

            // A null operation is only reported by the assert; the query below would then fail.
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // Items added in this same operation are kept selected, so a multi-item addition is
            // never undone here.
            foreach (RoutingQueryResultViewModel item in selectionsOperation.TargetList.Where(
                w => w.IsSelected
                     && !selectionsOperation.RegisterToolbarAndAddCommand(w)
                     && !w.MostNestedWrappedQueryResult.Address.Equals(exceptFor)))
            {

                // Setting IsSelected can raise further selection changes while the filtered
                // sequence is still being enumerated.
                item.IsSelected = false;
            }
        }
    }
}
