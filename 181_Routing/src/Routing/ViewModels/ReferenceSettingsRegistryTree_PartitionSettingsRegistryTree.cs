/*
 * The view model's contract with its provider. It supplies all results, the selected results, and,
 * through TestStream, the routing query results sent by the make commands; the commands' push flag
 * arrives as fill.
 */
namespace Routing.ViewModels
{
    using System.Collections.Generic;
    using PRIRORA.Routing.Remote.Querying;

    public partial class ReferenceSettingsRegistryTree
    {
        public interface PartitionSettingsRegistryTree
        {
            /// <summary>
            /// Gets all query results.
            /// </summary>
            IEnumerable<ToolboxDictionaryRegistryTree> AllQueryResults
            {
                get;
            }

            IEnumerable<ToolboxDictionaryRegistryTree> SelectedQueryResults
            {
                get;
            }

            IEnumerable<RoutingQueryResult> TestStream(bool fill);
        }
    }
}
