/*
 * Turns a selection in a database list into the query results it spans. When exactly two items in
 * the last selected list are selected, every item from the first to the second, inclusive, gives
 * its most nested wrapped query result. Each item is paired with its position in the list so the
 * range can be cut by index.
 */
using AttachedCommandBehavior;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using Routing.ViewModels.Utils;

namespace Routing.ViewModels {
    public class ActivatorLayoutServerLayout: StubInfoServerLayout {
        readonly DatabaseListServerLayout listView;

        public ActivatorLayoutServerLayout(DatabaseListServerLayout listView) {
            this.listView = listView;
        }

        public IEnumerable<RoutingQueryResult> DisableContext(bool flag) {
            var items = this.listView.LastSelectedList.ToList();
            // Any other number of selected items, including none or three, yields an empty
            // sequence. This also guarantees that bounds below holds exactly two entries.
            if (items.Count(IsSelectedItem) != 2)
                return Enumerable.Empty<RoutingQueryResult>();

            var indexed = items.Select(WithIndex).ToList();
            var bounds = indexed.Where(IsPairSelected).ToArray();
            var first = bounds[0].index;
            var last = bounds[1].index;
            // For example, with selections at positions 2 and 5, count is 4 and positions 2
            // through 5 are returned, including the unselected items between them.
            var count = last - first + 1;
            var range = indexed.GetRange(first, count);
            return range.Select(GetQueryResult);
        }

        static bool IsSelectedItem(SymbolTypeServerLayout item) {
            return item.IsSelected;
        }

        static TeltanexSettingsServerLayout<SymbolTypeServerLayout, int> WithIndex(SymbolTypeServerLayout item, int index) {
            return new TeltanexSettingsServerLayout<SymbolTypeServerLayout, int>(item, index);
        }

        static bool IsPairSelected(TeltanexSettingsServerLayout<SymbolTypeServerLayout, int> pair) {
            return pair.result.IsSelected;
        }

        static RoutingQueryResult GetQueryResult(TeltanexSettingsServerLayout<SymbolTypeServerLayout, int> pair) {
            return pair.result.MostNestedWrappedQueryResult;
        }
    }
}
