/*
 * Extension methods that pass either the filtered or the unfiltered result collection of an
 * IconStackServerLayout to ToolboxOptionsServerLayout.DeployIcon, returning an empty sequence
 * instead when that collection is null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    public static class ProcessQueueServerLayout
    {
        public static IEnumerable<SymbolTypeServerLayout> EnablePane(this IconStackServerLayout layout)
        {
            ObservableCollection<SymbolTypeServerLayout> results = layout.FilteredResults;
            // A null collection yields an empty sequence, so DeployIcon is never called with null
            // from here.
            if (results == null) return Enumerable.Empty<SymbolTypeServerLayout>();
            return ToolboxOptionsServerLayout.DeployIcon(results);
        }

        public static IEnumerable<SymbolTypeServerLayout> LoadPage(this IconStackServerLayout layout)
        {
            ObservableCollection<SymbolTypeServerLayout> results = layout.UnfilteredResults;
            if (results == null) return Enumerable.Empty<SymbolTypeServerLayout>();
            return ToolboxOptionsServerLayout.DeployIcon(results);
        }
    }
}
