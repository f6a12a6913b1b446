/*
 * Keeps an ordered registry of project items, each wrapped in ProjectInvokerEditorSerializer, or
 * in SolutionResolverEditorSerializer when the name ends with '#', which makes it the parent of
 * numbered children such as "Test#3". Public methods that read or change the registry do so under
 * one lock. Items are registered first with a default scheme. Serializers, a child default scheme
 * and a scheme callback are then attached, and name lookups pick serializers from a parent's own
 * set or its child set. Child requests go to the parent named by the part up to '#', and
 * OrderAssistant replaces the registry with a reordered subset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class VectorInvokerEditorSerializer
    {
        // List of ProjectItems, that may have indexed child ProjectItems.

        private static SeverityTraceSource tSource = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        /// <summary>
        /// A name ending in this character marks an indexing parent, such as "Test#"; a name with a
        /// number after it, such as "Test#3", names one of its indexed children.
        /// </summary>
        private const char IndexSymbol = '#';
        /// <summary>
        /// Guards mProjects, including its replacement in OrderAssistant.
        /// </summary>
        private readonly object mListLock = new object();
        /// <summary>
        /// List order decides which wrapper a Find or OrderTreeNode lookup hits first, and it sets
        /// the order of the status list.
        /// </summary>
        private List<ProjectInvokerEditorSerializer> mProjects = new List<ProjectInvokerEditorSerializer>();

        public VectorInvokerEditorSerializer() { }

        public void LoadMenu(IProjectItem parentUri, MementoSerializationScheme cancelAvailable, bool containerDisposed = false)
        {
            lock (mListLock)
            {
                // Rejects names shorter than two characters, so "#" alone cannot register and an
                // indexing name keeps at least one character before '#'.
                if (parentUri.Name().Count() < 2)
                {
                    throw new InvalidOperationException(parentUri.Name() + " is invalid name for IProjectItem");
                }

                // Names must be unique; this check compares names, while later lookups by
                // IProjectItem compare references.
                if (mProjects.Exists(item => item.Item.Name() == parentUri.Name()))
                {
                    throw new InvalidOperationException(parentUri.Name() + " already exists");
                }

                tSource.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", parentUri.Name());

                // "Test#" gets the indexing wrapper, which also holds child serializers and a
                // child default scheme; "Test#3" or "Plain" get the plain wrapper.
                ProjectInvokerEditorSerializer item = IsIndexingProjectName(parentUri.Name())
                    ? new SolutionResolverEditorSerializer(parentUri)
                    : new ProjectInvokerEditorSerializer(parentUri);
                item.DefaultSerializationScheme = cancelAvailable;

                if (containerDisposed)
                {
                    item.DatalessItem = true;
                }

                mProjects.Add(item);
            }
        }

        public void GenerateAssembly(IProjectItem parentUri, IMementoSerializer cancelAvailable, bool containerDisposed)
        {
            lock (mListLock)
            {
                // The item must be the same registered instance; a different object with an equal
                // name is not found.
                ProjectInvokerEditorSerializer p = mProjects.Find(item => item.Item == parentUri);
                if (p == null)
                {
                    throw new InvalidOperationException(parentUri.Name() + ": is not registered.");
                }

                // The child set is chosen only for an indexing parent with the flag set; on a
                // plain item the flag is ignored.
                List<IMementoSerializer> schemeSerializers = (p is SolutionResolverEditorSerializer && containerDisposed)
                    ? ((SolutionResolverEditorSerializer)p).ChildSerializers
                    : p.Serializers;

                // Schemes must be unique within one set, so one scheme may sit once in a parent's
                // own set and once in its child set.
                if (schemeSerializers.Any(s => s.Scheme == cancelAvailable.Scheme))
                {
                    throw new InvalidOperationException(parentUri.Name() + ": Attempt to add duplicate serializer.");
                }

                schemeSerializers.Add(cancelAvailable);
            }
        }

        public IMementoSerializer DisconnectPage(string parentUri)
        {
            lock (mListLock)
            {
                // Finds the first wrapper, in registry order, whose OrderTreeNode returns an item
                // for the name.
                ProjectInvokerEditorSerializer p = mProjects.Find(item => item.OrderTreeNode(parentUri) != null);
                if (p != null) // must look in indexed childs as well.
                {
                    // For a child name such as "Test#3" ('#' before the last character), the child
                    // set and ChildDefaultSerializationScheme are used; for "Test#" itself ('#' is
                    // last), the parent's own set and DefaultSerializationScheme are used.
                    IMementoSerializer serializer = (p is SolutionResolverEditorSerializer && IsIndexedItem(parentUri))
                        ? (((SolutionResolverEditorSerializer)p).ChildSerializers).FirstOrDefault(s => s.Scheme == ((SolutionResolverEditorSerializer)p).ChildDefaultSerializationScheme)
                        : p.Serializers.FirstOrDefault(s => s.Scheme == p.DefaultSerializationScheme);

                    // A registered item lacking a serializer for its default scheme ends in the
                    // same exception as an unknown name.
                    if (serializer != null)
                    {
                        return serializer;
                    }
                }

                // else:
                throw new InvalidOperationException("There is no default serialization object registered for item '" + parentUri + "'");
            }
        }

        public IEnumerable<IMementoSerializer> ViewServer(string parentUri)
        {
            lock (mListLock)
            {
                ProjectInvokerEditorSerializer p = mProjects.Find(item => item.OrderTreeNode(parentUri) != null);
                if (p != null) // must look in indexed childs as well.
                {
                    // Makes the same parent-or-child choice as DisconnectPage, but returns the
                    // whole set rather than the default scheme's serializer.
                    IEnumerable<IMementoSerializer> schemeSerializers = (p is SolutionResolverEditorSerializer && IsIndexedItem(parentUri))
                        ? ((SolutionResolverEditorSerializer)p).ChildSerializers
                        : p.Serializers;

                    if (schemeSerializers.Any())
                    {
                        // ToList returns a new list, so callers cannot change the registered set
                        // through it.
                        return schemeSerializers.ToList();
                    }
                }

                // else
                throw new InvalidOperationException("No serializers registered for item: " + parentUri);
            }
        }

        public void ConnectDatabase(IProjectItem parentUri, MementoSerializationScheme cancelAvailable)
        {
            lock (mListLock)
            {
                // Only names ending in '#' qualify; since LoadMenu gives such names the indexing
                // wrapper, a null cast result means this instance was never registered.
                if (IsIndexingProjectName(parentUri.Name()))
                {
                    SolutionResolverEditorSerializer r = mProjects.Find(item => item.Item == parentUri) as SolutionResolverEditorSerializer;
                    if (r == null)
                    {
                        throw new InvalidOperationException(parentUri.Name() + ": is not registered or is not indexed parent");
                    }

                    r.ChildDefaultSerializationScheme = cancelAvailable;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + parentUri.Name());
                }
            }
        }

        public void CloseBookmark(IProjectItem parentUri, RequestType cancelAvailable)
        {
            tSource.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}",
                                                    parentUri.Name(), cancelAvailable);
            lock (mListLock)
            {
                int c;
                string n = "";
                // "Test#3" yields parent name "Test#" and index 3; a name without a number greater
                // than zero after '#' is rejected.
                if (!GetIndexedItemNameAndIndex(parentUri, out n, out c))
                {
                    throw new InvalidOperationException("Bad indexed project item name " + parentUri.Name());
                }

                // Only indexing parents are searched, matched by the name including its trailing
                // '#'.
                SolutionResolverEditorSerializer p = mProjects.OfType<SolutionResolverEditorSerializer>().ToList().Find(item => item.Item.Name() == n);
                if (p != null)
                {
                    // The child item and request type are handed to the parent wrapper's
                    // LoadAssistant as one ToolboxSiteEditorSerializer.
                    p.LoadAssistant(new ToolboxSiteEditorSerializer { RequestedItem = parentUri, ItemRequestType = cancelAvailable });
                }
                else
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + n);
                }
            }
        }

        public IProjectItem OrderTreeNode(string parentUri, out ProjectInvokerEditorSerializer cancelAvailable)
        {
            lock (mListLock)
            {
                // The first wrapper to answer, in registry order, wins; the wrapper out-value is
                // null when none answers.
                foreach (ProjectInvokerEditorSerializer p in mProjects)
                {
                    IProjectItem proj = p.OrderTreeNode(parentUri);
                    if (proj != null)
                    {
                        cancelAvailable = p;
                        return proj;
                    }
                }

                cancelAvailable = null;
                return null;
            }
        }

        public IProjectItem OrderTreeNode(string parentUri)
        {
            ProjectInvokerEditorSerializer p;
            return OrderTreeNode(parentUri, out p);
        }

        public void AllocateEditor()
        {
            lock (mListLock)
            {
                // Calls SelectProject on each indexing parent in registry order and skips plain
                // wrappers.
                mProjects.OfType<SolutionResolverEditorSerializer>().ToList().ForEach(p => p.SelectProject());
            }
        }

        public List<ItemStatusData> LoadAssistant()
        {
            List<ItemStatusData> statusList = new List<ItemStatusData>();
            lock (mListLock)
            {
                // Statuses are gathered under the lock, wrapper by wrapper in registry order, and
                // the list is returned after the lock is released.
                mProjects.ForEach(p => statusList.AddRange(p.AllocateEditor()));
            }
            return statusList;
        }

        public void SelectProject(IProjectItem parentUri, SerializationSchemeDelegate cancelAvailable)
        {
            lock (mListLock)
            {
                // Matched by reference; a later call replaces any callback set earlier.
                ProjectInvokerEditorSerializer p = mProjects.Find(item => item.Item == parentUri);
                if (p != null)
                {
                    p.SerializationSchemeCallback = cancelAvailable;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }
            }
        }

        public SerializationSchemeDelegate QuoteTreeNode(IProjectItem parentUri)
        {
            lock (mListLock)
            {
                // Unlike SelectProject, this lookup goes by name through OrderTreeNode, so a child
                // name reaches the callback of the wrapper that answers for it. Null means there
                // is no such wrapper or no callback.
                ProjectInvokerEditorSerializer p = mProjects.Find(item => item.OrderTreeNode(parentUri.Name()) != null);
                if (p != null && p.SerializationSchemeCallback != null)
                {
                    return p.SerializationSchemeCallback;
                }

                return null;
            }
        }

        public IEnumerable<string> QuoteResource()
        {
            return LoadAssistant().ConvertAll(p => p.ItemName);
        }

        public void OrderAssistant(IEnumerable<string> parentUri)
        {
            lock (mListLock)
            {
                List<ProjectInvokerEditorSerializer> list = new List<ProjectInvokerEditorSerializer>();
                // Builds the new order from the given names. For example, registry [A, B, C] with
                // list [C, A, X, A] becomes [C, A]: X is logged and skipped, and the second A is
                // logged and asserted against.
                foreach (string p in parentUri.ToList())
                {
                    ProjectInvokerEditorSerializer proj = mProjects.Find(item => item.Item.Name().Equals(p));
                    if (proj != null)
                    {
                        if (list.FirstOrDefault(item => item.Item.Name().Equals(p)) != null)
                        {
                            tSource.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", p);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                            continue;
                        }

                        list.Add(proj);
                    }
                    else
                    {
                        tSource.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", p);
                    }
                }

                List<string> itemNames = list.ConvertAll(p => p.Item.Name());
                tSource.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", itemNames));
                // Registered items not named in the list are dropped, so later lookups and
                // statuses miss them.
                mProjects = list;
            }
        }

        private bool IsIndexingProjectName(string parentUri)
        {
            // For "Test#", the first '#' is at 4, which equals length-1, so the result is true;
            // "Test#3" is false, and so is "A#B#", whose first '#' is at 1.
            return parentUri.Length > 0 && (parentUri.Length - 1 == parentUri.IndexOf(IndexSymbol));
        }
        private bool IsIndexedItem(string parentUri)
        {
            // For "Test#3", the '#' at 4 is before the last index 5, so the result is true; for
            // "Test#", 4 is not below 4, so it is false.
            return parentUri.Length > 0 && (parentUri.IndexOf(IndexSymbol) < (parentUri.Length - 1));
        }

        private bool GetIndexedItemNameAndIndex(IProjectItem parentUri, out string itemName, out int index)
        {
            bool rV = false;
            itemName = "";
            index = 0;
            int i = parentUri.Name().IndexOf(IndexSymbol);
            if (i > 0 && i < parentUri.Name().Count())
            {
                // The parent name keeps the '#' so it matches the registered indexing name; "#3"
                // fails the check above because '#' must not come first.
                itemName = parentUri.Name().Substring(0, i + 1);
                rV = Int32.TryParse(parentUri.Name().Substring(i + 1), out index);
                // A failed parse leaves index 0, so "Test#x", "Test#0" and "Test#-2" all end here
                // with an error trace and false.
                if (index < 1)
                {
                    tSource.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    rV = false;
                }
            }

            return rV;
        }
    }
}
