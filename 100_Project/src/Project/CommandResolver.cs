/*
 * Keeps the ordered list of root-level project item stubs behind one lock and answers name
 * lookups, status queries and reordering over it. A root item whose name's only '#' is its last
 * character is wrapped as an indexed parent (DatabaseStack). Items named "parent#N" are not stored
 * here directly; they are queued as add or remove requests on that parent and stay pending until
 * DisableNode commits every parent's queue. Lookups and status lists walk the stubs in list order,
 * so the order set by CleanTextFile decides both the display order and which match is found first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    internal class CommandResolver
    {
        private const char IndexSeparator = '#'; //used to identify indexed child item
        /// <summary>
        /// Guards itemStubs and the stubs reached through it; each public member takes it,
        /// FindDockingPane doing so through ChangeMethod.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Root stubs in display order; CleanTextFile swaps in a new list rather than editing this
        /// one.
        /// </summary>
        private List<StubEventArgs> itemStubs = new List<StubEventArgs>();

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProjectItemManager", true);

        /* Methods */

        /// <summary>
        /// Add a new root level project item to those which may need display
        /// </summary>
        /// <exception cref="InvalidOperationException">if supplied item already exists in list of project items, or its name is shorter than two characters</exception>
        public void DisconnectServer(IProjectItem item)
        {
            lock (syncRoot)
            {
                // Count() is the LINQ character count, so names of zero or one character are
                // rejected here, before the parent test, which would treat an empty name as an
                // indexed parent (-1 == -1).
                if (item.Name().Count() < 2)
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                // Uniqueness is checked against root item names only; children held by parents are
                // not compared.
                if (itemStubs.Exists(d => d.Item.Name() == item.Name())) 
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }

                Log.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());
                // Example: "Log#" becomes a DatabaseStack that can own "Log#1" and "Log#2", while
                // "Log", "#Log" or "a#b#" become plain stubs.
                itemStubs.Add(IsIndexedParent(item) ? new DatabaseStack(item) : new StubEventArgs(item));
            }
        }

        // request adding or removing an indexed child item
        public void AttachContext(IProjectItem item, FunctionScope requestType)
        {
            lock (syncRoot)
            {
                int childIndex;
                string parentName = "";

                // Names must be "<parent>#<positive int>", and the parent name keeps the '#', so
                // "Log#3" looks up the root stub "Log#".
                if (!TryGetIndexedItemNameAndIndex(item, out parentName, out childIndex))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());
                }

                // Only indexed parents are searched, so a plain stub with the same name does not
                // qualify, and a missing parent throws rather than logging.
                var parent = itemStubs.OfType<DatabaseStack>().ToList().Find(d => d.Item.Name() == parentName);

                if (parent != null)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);
                    // The parent can still refuse the request: a differing data major version
                    // throws, while invalid add/remove combinations are only logged there.
                    parent.AttachContext(new ActivityTree { RequestedItem = item, ItemRequestType = requestType });
                }
                else
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
                }
            }
        }

        /// <summary>
        /// Find a project item, indexed child or pending indexed child by name.
        /// </summary>
        public IProjectItem CloseConfig(string name)
        {
            lock (syncRoot)
            {
                // Stubs are asked in list order and the first non-null answer is returned; a
                // parent also answers for its committed children and pending requests, so a child
                // queued for adding is found before DisableNode commits it.
                foreach (var childItem in itemStubs)
                {
                    var found = childItem.RebuildStore(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Signal that indexed children for all parents are saved.
        /// </summary>        
        public void DisableNode()
        {
            lock (syncRoot)
            {
                // Each parent applies its queued requests and re-sorts its children, even when
                // nothing is pending.
                itemStubs.OfType<DatabaseStack>().ToList().ForEach(CommitIndexedChildren);
            }
        }

        public List<ProjectItemStatusData> ChangeMethod()
        {
            // The list is created per call and filled under the lock, so callers can keep or
            // change it without holding syncRoot.
            var statusList = new List<ProjectItemStatusData>();
            lock (syncRoot)
            {                
                // A plain stub adds one entry; a parent adds itself, its committed children and
                // its pending requests.
                itemStubs.ForEach(itemStub => statusList.AddRange(itemStub.AttachAssistant()));
            }

            return statusList;
        }

        public IEnumerable<string> FindDockingPane()
        {
            var statusItems = ChangeMethod();
            // Pending children are included, so a name can appear here before it is committed.
            return statusItems.ConvertAll(GetStatusItemName);
        }

        // reorder the project items to follow the supplied list of names
        public void CleanTextFile(IEnumerable<string> itemNames)
        {
            lock (syncRoot)
            {
                var ordered = new List<StubEventArgs>();

                foreach (var order in itemNames)
                {
                    // Names that match no root stub are logged and skipped; a name listed twice
                    // adds the stub once.
                    var item = itemStubs.Find(d => d.Item.Name() == order);
                    if (item != null)
                    {
                        if (!ordered.Contains(item))
                            ordered.Add(item);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: could not find ProjectItem {0}", order);
                    }
                }

                // Except compares stub references and keeps leftovers in their old relative order;
                // e.g. stubs [A,B,C] with names [C,X,A,C] give [C,A], log X, then append B for
                // [C,A,B].
                var excess = itemStubs.Except(ordered);

                if (excess.Any()) { // extra items not mentioned in ordered list
                    Log.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: Adding following project items to end of list as supplied order did not include them: ");
                    foreach (var strayItem in excess)
                    {
                        Log.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: item: {0}", strayItem.Item.Name());
                        ordered.Add(strayItem);
                    }
                }

                var orderedNames = ordered.ConvertAll(GetStubItemName);
                Log.TraceEvent(TraceEventType.Information, 0, "ReOrderProjectItemList: order list is now: {0}", String.Join(",", orderedNames));

                // Every stub is still present exactly once, so a short or wrong name list reorders
                // but drops nothing.
                itemStubs = ordered;
            }
        }

        /* Helper methods */
        private bool IsIndexedParent(IProjectItem item)
        {
            // True only when the first '#' is the final character, i.e. the name ends with its
            // single '#'; "Log#" gives 3 == 3.
            return (item.Name().Count() - 1) == item.Name().IndexOf(IndexSeparator);
        }

        private bool TryGetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
        {
            var success = false;
            parentName = "";
            index = 0;

            var sepPos = item.Name().IndexOf(IndexSeparator);
            // No '#' (-1) or a '#' at position 0 fails without any log entry; the upper bound
            // holds whenever a '#' is found.
            if ((sepPos > 0) && (sepPos < item.Name().Count()))
            {
                // The parent part includes the separator so it matches the names DisconnectServer
                // gives indexed parents.
                parentName = item.Name().Substring(0, sepPos + 1);
                var indexString = item.Name().Substring(sepPos + 1);
                // TryParse leaves index at 0 on failure, so the check below also catches "Log#"
                // and "Log#x"; "Log#0" and "Log#-2" parse but are rejected, each with the same
                // error log.
                success = Int32.TryParse(indexString, out index);

                if (index < 1)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    success = false;
                }
            }

            return success;
        }

        private static void CommitIndexedChildren(DatabaseStack parent)
        {
            // Applies that parent's queued adds and removes, then re-sorts its children.
            parent.CloseConfig();
        }

        private static string GetStatusItemName(ProjectItemStatusData status)
        {
            return status.ItemName;
        }

        private static string GetStubItemName(StubEventArgs stub)
        {
            return stub.Item.Name();
        }
    }
}
