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
    /// <summary>
    ///     Handler class for TreeNodeLoadedStateLocationChange (or derived) project item objects.
    ///     This class encapsulates storage and management for any number (zero or more) of any project item classes, which may or
    ///     may not share a common validocity API.
    /// </summary>
    /// <remarks>This is done because we want each project item (actually, each FUM) to have its own independent data set.</remarks>
    internal class TreeNodeLoaderActivityQueue
    {
        #region Instance Data

        private const char ProjectItemIndexedKeywords = '#';              //!< Character used to mark index at end of item name.
        private readonly object _itemLockObject = new object();                             //!< Lock object.
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);
        private List<FileContextActivityQueue> _projectItemMap = new List<FileContextActivityQueue>(); //!< ProjectItem -> ItemManagerEntry storage.

        #endregion
        #region Accessors / Mutators


        /// <summary>
        ///     Constructor.
        /// </summary>
        public TreeNodeLoaderActivityQueue()
        {
        }


        public void ConnectEmulator(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme, bool isDatalessItem = false)
        {
            lock (_itemLockObject)
            {
                // Names shorter than two characters are rejected, so a lone "#" can never register
                // as an indexed parent.
                if (projectItem.Name().Count() < 2)
                    throw new InvalidOperationException(projectItem.Name() + " is invalid name for IProjectItem");
                // Names must be unique across the map because lookups by name return the first
                // match.
                if (_projectItemMap.Exists(entry => entry.Item.Name() == projectItem.Name()))
                    throw new InvalidOperationException(projectItem.Name() + " already exists");

                _trace.TraceEvent(TraceEventType.Information, (int) ProjectLibTraceEventId.Default,
                    "AddProjectItem: Added {0}", projectItem.Name());

                // Names ending in the index delimiter get an entry that also holds child
                // serializers and the requests for their numbered children.
                var newEntry = PublishView(projectItem.Name())
                    ? new FormContextActivityQueue(projectItem)
                    : new FileContextActivityQueue(projectItem);

                newEntry.DefaultSerializationScheme = defaultSerializationScheme;

                if (isDatalessItem)
                    newEntry.DatalessItem = true;

                _projectItemMap.Add(newEntry);
            }
        }


        /// <summary>
        ///     Add serializer to project item storage
        /// </summary>
        public void JoinCommand(IProjectItem projectItem, IMementoSerializer Serializer,
            bool useChildSerializersIfExists)
        {
            lock (_itemLockObject)
            {
                var entry = _projectItemMap.Find(e => e.Item == projectItem);
                if (entry == null)
                    throw new InvalidOperationException(projectItem.Name() + ": is not registered.");

                List<IMementoSerializer> serializersCollectionToUse;
                // Child serializers are only chosen when the entry is an indexed parent and the
                // caller asks for them; otherwise the serializer goes to the entry's own list even
                // for a parent.
                if (entry is FormContextActivityQueue && useChildSerializersIfExists)
                    serializersCollectionToUse = (entry as FormContextActivityQueue).ChildSerializers;
                else
                    serializersCollectionToUse = entry.Serializers;

                // Does a serializer already exist?
                if (serializersCollectionToUse.Any(s => s.Scheme == Serializer.Scheme))
                    throw new InvalidOperationException(projectItem.Name() +
                                                        ": Attempt to add duplicate serializer.");

                serializersCollectionToUse.Add(Serializer);
            }
        }


        /// <summary>
        ///     Find default serializer.
        /// </summary>
        public IMementoSerializer ChangeVector(string projectItemName)
        {
            lock (_itemLockObject)
            {
                // Lookup goes through each entry's ClearView so that a numbered child name
                // resolves to its indexed parent entry.
                FileContextActivityQueue entry = _projectItemMap.Find(e => e.ClearView(projectItemName) != null);
                if (entry != null)
                {
                    IMementoSerializer serializer = null;
                    // A child name uses the parent's child serializers and child default scheme;
                    // the parent name itself uses the entry's own ones.
                    if (entry is FormContextActivityQueue && OpenFile(projectItemName))
                        serializer = (entry as FormContextActivityQueue)
                            .ChildSerializers.FirstOrDefault(s => s.Scheme == (entry as FormContextActivityQueue).ChildDefaultSerializationScheme);
                    else
                        serializer =
                            entry.Serializers.FirstOrDefault(s => s.Scheme == entry.DefaultSerializationScheme);

                    if (serializer != null)
                        return serializer;
                }

                throw new InvalidOperationException(
                    "There is no default serialization object registered for item '" + projectItemName + "'");
            }
        }


        /// <summary>
        ///     Get a reference to the calling source object's serializers.
        /// </summary>
        public IEnumerable<IMementoSerializer> DeleteStub(string projectItemName)
        {
            lock (_itemLockObject)
            {
                FileContextActivityQueue entry = _projectItemMap.Find(e => e.ClearView(projectItemName) != null);
                if (entry != null)
                {
                    IEnumerable<IMementoSerializer> serializersCollectionToUse = entry.Serializers;
                    if (entry is FormContextActivityQueue && OpenFile(projectItemName))
                        serializersCollectionToUse = (entry as FormContextActivityQueue).ChildSerializers;

                    // An empty serializer list is treated the same as an unregistered item and
                    // ends in the exception below.
                    if (serializersCollectionToUse.Any())
                        return serializersCollectionToUse.ToList();
                }
            }

            throw new InvalidOperationException("No serializers registered for item: " + projectItemName);
        }


        /// <summary>
        ///     Set default serialization scheme for the indexed parent project item.
        /// </summary>
        /// <param name="projectItem">IProjectItem to set serialization scheme for.</param>
        /// <param name="scheme">The serialization scheme to set.</param>
        public void ClosePartition(IProjectItem projectItem, MementoSerializationScheme scheme)
        {
            lock (_itemLockObject)
            {
                // Only indexed parents carry a child default scheme, so any other name is refused.
                if (PublishView(projectItem.Name()))
                {
                    FormContextActivityQueue entry =
                        _projectItemMap.Find(e => e.Item == projectItem) as FormContextActivityQueue;
                    if (entry == null)
                        throw new InvalidOperationException(projectItem.Name() +
                                                            ": is not registered or is not indexed parent");

                    entry.ChildDefaultSerializationScheme = scheme;
                }
                else throw new InvalidOperationException(
                    "Cannot set indexed item default serialization on non-indexing item " + projectItem.Name());
            }
        }


        /// <summary>
        ///     Pass a request for the given indexed project item to its indexed parent.
        /// </summary>
        /// <param name="projectItem">The indexed IProjectItem the request is for.</param>
        /// <param name="type">The request type.</param>
        public void IncreasePlugin(IProjectItem projectItem, RequestType type)
        {
            // Tracing happens before the lock, so the request is logged even when it is later
            // rejected.
            _trace.TraceEvent(TraceEventType.Information, (int) ProjectLibTraceEventId.Default,
                "CreateIndexedProjectItemRequest: {0} => {1}", projectItem.Name(), type);
            lock (_itemLockObject)
            {
                var parentItemName = "";
                int index;
                if (!InsertComponent(projectItem, out parentItemName, out index))
                    throw new InvalidOperationException("Bad indexed project item name " + projectItem.Name());

                // The parent is looked up by exact name among indexed parents only, e.g. "Test#"
                // for a request on "Test#3".
                var itemManagerEntry = (_projectItemMap.OfType<FormContextActivityQueue>().ToList()).Find(item =>
                    item.Item.Name() == parentItemName);
                if (itemManagerEntry != null)
                {
                    itemManagerEntry.CloneView(new DialogServiceActivityQueue()
                        {RequestedItem = projectItem, ItemRequestType = type});
                }
                else
                    throw new InvalidOperationException("Non-existent indexed project item parent name " +
                                                        parentItemName);
            }
        }


        /// <summary>
        ///     Returns a copy of the ProjectItem currently owned by the ProjectItemManager that has the given item name.
        /// </summary>
        /// <param name="ProjectItemName">The project item name.</param>
        /// <returns>A copy of the ProjectItemManager-owned IProjectItem with the given project item name.</returns>
        public IProjectItem ClearView(string ProjectItemName, out FileContextActivityQueue entry)
        {
            lock (_itemLockObject)
            {
                foreach (var item in _projectItemMap)
                {
                    IProjectItem ret = item.ClearView(ProjectItemName);
                    if (ret != null)
                    {
                        entry = item;
                        return ret;
                    }
                }

                entry = null;
                return null;
            }
        }

        public IProjectItem ClearView(string projectItemName)
        {
            FileContextActivityQueue item;
            return ClearView(projectItemName, out item);
        }


        /// <summary>
        ///     "Un-indexes" all the indexed item parents (and thus all their indexed children).
        /// </summary>
        public void ClearStore()
        {
            lock (_itemLockObject)
            {
                _projectItemMap.OfType<FormContextActivityQueue>().ToList()
                    .ForEach(item => item.AllocateImage());
            }
        }


        /// <summary>
        ///     Returns a list of item status data.
        /// </summary>
        /// <returns>List of ItemStatusData objects for each project item registered with the project item manager.</returns>
        public List<ItemStatusData> CloneView()
        {
            var returnList = new List<ItemStatusData>();
            lock (_itemLockObject)
            {
                // Each entry may report several status rows, one for itself and any indexed
                // children it holds.
                _projectItemMap.ForEach(item => returnList.AddRange(item.ClearStore()));
            }

            return returnList;
        }


        /// <summary>
        ///     Add serialization completion callback.
        /// </summary>
        public void AllocateImage(IProjectItem projectItem,
            SerializationSchemeDelegate serializationCompleteCallback)
        {
            lock (_itemLockObject)
            {
                FileContextActivityQueue entry = _projectItemMap.Find(item => item.Item == projectItem);
                if (entry != null)
                    entry.SerializationSchemeCallback = serializationCompleteCallback;
                else
                    throw new InvalidOperationException(
                        "Cannot find a registered project item to add serialization callback to.");
            }
        }


        /// <summary>
        ///     Get the serialization callback registered for the given item.
        /// </summary>
        public SerializationSchemeDelegate SelectQueue(IProjectItem projectItem)
        {
            lock (_itemLockObject)
            {
                // Matching uses the item's name through ClearView, so a numbered child gets the
                // callback registered on its parent.
                FileContextActivityQueue entry = _projectItemMap.Find(item => item.ClearView(projectItem.Name()) != null);
                if ((entry != null) && (entry.SerializationSchemeCallback != null))
                    return entry.SerializationSchemeCallback;
                return null;
            }
        }


        /// <summary>
        ///     Returns a list of the project item names that this project item manager is managing.
        /// </summary>
        /// <returns>A string list object containing the project item names.</returns>
        public IEnumerable<string> DeleteNetwork()
        {
            // Names come from the status list, so they include indexed children as well as
            // registered items.
            return CloneView().ConvertAll(status => status.ItemName);
        }


        /// <summary>
        ///     Sets the order in which project items are saved to project files.  The order is taken from a project load order
        ///     list.
        /// </summary>
        /// <param name="projectItemNameList">
        ///     Object from which to read project item name values, and subsequently save order
        ///     between these names.  Names will be searched for in the internal project item list.
        /// </param>
        public void AddAspect(IEnumerable<string> projectItemNameList)
        {
            lock (_itemLockObject)
            {
                List<FileContextActivityQueue> newMap = new List<FileContextActivityQueue>();
                List<string> nameListStrings;
                // The list is materialized once so the input sequence is enumerated only a single
                // time under the lock.
                foreach (var name in projectItemNameList.ToList())
                {
                    FileContextActivityQueue entry = _projectItemMap.Find(item => item.Item.Name().Equals(name));
                    if (entry != null)
                    {
                        // A name repeated in the order list keeps its first position only; later
                        // repeats are traced as errors and asserted against.
                        if (newMap.FirstOrDefault(item => item.Item.Name().Equals(name)) == null)
                        {
                            newMap.Add(entry);
                        }
                        else
                        {
                            _trace.TraceEvent(TraceEventType.Error, (int) ProjectLibTraceEventId.Default,
                                "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", name);
                            PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
                        }
                    }
                    else
                    {
                        // Names with no registered entry are traced and skipped rather than
                        // failing, so a stale load order list still applies to the items that do
                        // exist.
                        _trace.TraceEvent(TraceEventType.Error, (int) ProjectLibTraceEventId.Default,
                            "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"",
                            name);
                    }
                }

                // Registered items not named in the list keep their relative order after the listed ones.
                newMap.AddRange(_projectItemMap.Where(entry => !newMap.Contains(entry)).ToList());

                nameListStrings = newMap.ConvertAll(entry => entry.Item.Name());
                _trace.TraceEvent(TraceEventType.Information, (int) ProjectLibTraceEventId.Default,
                    "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", nameListStrings));

                _projectItemMap = newMap;
            }
        }

        #endregion

        #region Class Methods

        /// <summary>
        ///     Identify an indexed parent project item by the index delimiter at the end of its name.
        /// </summary>
        /// <remarks>An indexed parent project item name ends with the index delimiter.</remarks>
        private bool PublishView(string projectItemName)
        {
            // True only when the first '#' is the last character, e.g. "Test#" is an indexed
            // parent but "Test#3" and "A#B#" are not.
            return (projectItemName.Length > 0 &&
                    (projectItemName.Length - 1 == projectItemName.IndexOf(ProjectItemIndexedKeywords)));
        }


        /// <summary>
        ///     Identify an indexed project item, that is, an item that is not the top-level item.
        /// </summary>
        private bool OpenFile(string projectItemName)
        {
            // True when the name has no '#' at all (IndexOf returns -1) or a '#' before the last
            // character, e.g. "Test", "Test#3"; false for the parent form "Test#" and for an empty
            // name.
            return (projectItemName.Length > 0 &&
                    (projectItemName.IndexOf(ProjectItemIndexedKeywords) < projectItemName.Length - 1));
        }


        /// <summary>
        ///     From the given project item, return its parent name and the item index. Returns true on sucesss, false otherwise.
        /// </summary>
        /// <param name="projectItem">IProjectItem to search.</param>
        /// <param name="ParentName">ProjectItem's parent (no index).</param>
        /// <param name="index">Parsed index value suffixed on the item name.</param>
        /// <returns>
        ///     True if the given item name could successfully be parsed for an indexed name and index number, false
        ///     otherwise.
        /// </returns>
        private bool InsertComponent(IProjectItem projectItem, out string ParentName, out int index)
        {
            bool retVal = false;
            ParentName = "";
            index = 0;
            var PoundSignIdx = projectItem.Name().IndexOf(ProjectItemIndexedKeywords);
            // A '#' at position 0 is rejected, so a name must have at least one character before
            // the delimiter.
            if ((PoundSignIdx > 0) && (PoundSignIdx < projectItem.Name().Count()))
            {
                // The parent name keeps the trailing '#', e.g. "Test#3" gives parent "Test#" and
                // index 3, matching how parents are registered.
                ParentName = projectItem.Name().Substring(0, PoundSignIdx + 1);
                retVal = Int32.TryParse(projectItem.Name().Substring(PoundSignIdx + 1), out index);
                // A failed parse leaves index at 0, so this one check rejects both non-numeric
                // suffixes and indexes of zero or below.
                if (index < 1)
                {
                    _trace.TraceEvent(TraceEventType.Error, (int) ProjectLibTraceEventId.Default,
                        "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
                    retVal = false;
                }
            }

            return retVal;
        }

        #endregion
    }
}
