using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// A class to keep track of registered serializers (<see cref="IMementoSerializer"/> implemntation 
    /// instances) and keep them in the right order according to the program's or client's needs.
    /// </summary>
    internal class DeploymentLoaderActivityService
    {
        /// <summary>
        /// Identifier that indicates the index of an indexed item, of any type. The '#' should 
        /// follow all the alpha characters of the identifier and then be followed by an integer
        /// reresenting the item's index.
        /// </summary>
        private const char IndexSeparator = '#';

        /// <summary>
        /// Object for lock and keeping local counts of registered, indexed serializers per item. 
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// The container of serializers managed by this instance. Before being used in any kind of programmed 
        /// loop, this collection should be checked for null references that might have occurred as the result of
        /// other, sync-unprotected code elsewhere.
        /// </summary>
        private List<PathCollectionActivityService> serializationGroups = new List<PathCollectionActivityService>();

        public DeploymentLoaderActivityService()
        {
            
        }

        /// <summary>
        /// Severity Logging instance for use by this class.
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

        /// <summary>Implementation of <see cref="IProjectLib.AddProjectItem"/> on our behalf. </summary>        
        public void IncreaseAction(IProjectItem item, MementoSerializationScheme defaultScheme, bool datalessItem = false)
        {
            lock (syncLock)
            {
                // The name must have at least two characters; with no '#' anywhere it is a plain
                // item, with '#' as its last character it becomes an indexed parent.
                if (item.Name().Count() < 2) // all valid items must be at least 2 chars in length
                {
                    throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
                }

                // Names are compared exactly, so "Test#" and "Test" may both be registered as
                // separate items.
                if (serializationGroups.Exists(c => c.Item.Name() == item.Name()))
                {
                    throw new InvalidOperationException(item.Name() + " already exists");
                }
   
                log.TraceEvent(TraceEventType.Information, 0, 
                    "AddProjectItem: Added {0}", item.Name());

                // Only names whose single '#' is the last character get a
                // PartitionActivityService; a name such as "A#1" registered here becomes a plain
                // group.
                PathCollectionActivityService newSerializationGroup = IsIndexedParentName(item.Name()) ?
                    (PathCollectionActivityService)new PartitionActivityService(item) : 
                    new PathCollectionActivityService(item);

                newSerializationGroup.DefaultSerializationScheme = defaultScheme;

                // Establish if this is a serializable-without-data item:
                if (datalessItem)
                {
                    newSerializationGroup.DatalessItem = true;
                } 

                // at this point, all is OK to add the object:
                serializationGroups.Add(newSerializationGroup);
            }
        }

        /// <summary>
        /// Register a named <paramref name="item"/>'s serialization-deserialization scheme instance. 
        /// If the named item is a <b>indexed type item</b>, this scheme will be the one used for all items of this type.
        /// </summary>
        /// <param name="item">The named <see cref="IProjectItem"/> to register a serializer for, or get
        /// one from.</param>
        /// <param name="serializer">The <see cref="IMementoSerializer"/> instance to register.</param>
        /// <param name="forIndexedChildren">Indicator of whether to register this serializer against the full item name or, 
        /// if item is a indexed item type, the root name including the index separator character.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// If the item has not been registered, or if an equivalent serializer has already been registered for it.
        /// </exception>
        public void CloseStub(IProjectItem item, IMementoSerializer serializer, bool forIndexedChildren)
        {
            lock (syncLock)
            {
                // Lookup is by reference, not by name, so a different instance carrying a
                // registered name is rejected.
                PathCollectionActivityService projectItem = serializationGroups.Find(i => i.Item == item);

                if (projectItem == null)
                {
                    throw new InvalidOperationException(item.Name() + ": is not registered.");
                }

                // if this item was registered for data indexing reserialization-deserialization, set that scheme:
                List<IMementoSerializer> schemesOfInterest = projectItem is PartitionActivityService && forIndexedChildren ? ((PartitionActivityService)projectItem).ChildSerializers :
                    projectItem.Serializers;

                // make sure we dont add multiple instances of the same serializer:
                if (schemesOfInterest.Any(s => s.Scheme == serializer.Scheme))
                {
                    throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
                }

                schemesOfInterest.Add(serializer);
            }
        }

        /// <summary>
        /// Get the registered serializer for this project item name. If this is an indexed project item,
        /// the serializer returned will hold default serialization for all items of this type. The 
        /// <paramref name="itemName"/> need not be an exact match, but it must match starting with the 
        /// first character of the item's name, so be careful.
        /// </summary>
        /// <param name="itemName">Name of the item. Adjectives are accepted.</param>
        /// <exception cref="InvalidOperationException">If <paramref name="itemName"/> does not match <b>the 
        /// start</b> of an already registered serializer.</exception>
        /// <returns>An <see cref="IMementoSerializer"/> instance for the specified <paramref name="itemName"/>.
        /// </returns>        
        public IMementoSerializer QuoteOptions(string itemName)
        {
            lock (syncLock)
            {
                // The first group in list order whose EnableTeltanex match is not null wins, so the
                // registration or ShowTemplate order decides between overlapping names.
                PathCollectionActivityService projectItem = serializationGroups.Find(i => i.EnableTeltanex(itemName) != null);

                if (projectItem != null)
                {
                    // A name with text after '#', or with no '#' at all, counts as a child name
                    // here; only a partition group switches to its child list and child default
                    // scheme.
                    IMementoSerializer result = projectItem is PartitionActivityService && IsIndexedChildName(itemName) ?
                        ((PartitionActivityService)projectItem).ChildSerializers.FirstOrDefault(
                        s => s.Scheme == ((PartitionActivityService)projectItem).ChildDefaultSerializationScheme) :
                        projectItem.Serializers.FirstOrDefault(s => s.Scheme == projectItem.DefaultSerializationScheme);

                    // A group that matches but has no serializer for its default scheme still ends
                    // in the exception below.
                    if (result != null)
                    {
                        return result;
                    }
                }
                throw new InvalidOperationException(
                    "There is no default serialization object registered for item '" + itemName + "'");
            }
        }

        /// <summary>
        /// Returns an enumeration of registered serializers which are capable of reading an IProjectItem
        /// whos name is passed to <paramref name="itemName"/>. This is generally used by UI code for
        /// loading a file and Model code wanting to read an item from a file. The returned serializers should 
        /// be scanned until one tells you that its serialization schemeule matches. Unfortunately,
        /// it is currently not possible to pass a string representing a file path and name, so <paramref name="itemName"/>
        /// MUST be a name for an actual project item.</summary>
        /// <param name="itemName">The item name to search for serializers which can handle its content.</param>
        /// <exception cref="InvalidOperationException">If <paramref name="itemName"/> does not match <b>the 
        /// start</b> of an already registered serializer.</exception>
        /// <returns>
        /// The <see cref="IMementoSerializer"/> instances for the <paramref name="itemName"/>.
        /// </returns>        
        public IEnumerable<IMementoSerializer> DeployDockingPane(string itemName)
        {
            lock (syncLock)
            {
                PathCollectionActivityService projectItem = serializationGroups.Find(i => i.EnableTeltanex(itemName) != null);

                if (projectItem != null)
                {
                    // The returned list is a copy taken under the lock, so later
                    // registrations do not show through it after the lock is released.
                    IEnumerable<IMementoSerializer> result = (projectItem is PartitionActivityService && IsIndexedChildName(itemName) ?
                        ((PartitionActivityService)projectItem).ChildSerializers : projectItem.Serializers).ToList();

                    if (result.Any())
                    {
                        return result;
                    }
                }
                throw new InvalidOperationException("No serializers registered for item: " + itemName);
            }
        }

        /// <summary>
        /// Set the serialization scheme used by default for the indexed children of an indexed parent item.
        /// </summary>
        /// <param name="item">The proejct item which is and already registered as an indexed parent item. 
        /// Its name ends with the <see cref="DeploymentLoaderActivityService.IndexSeparator"/> 
        /// character. For non-indexed items it is not possible to use this method.</param>
        /// <param name="scheme">The serialization scheme that will be used by default for the children of this item.
        /// Note that there are no internal consistency checks performed on the scheme that you pass, so if you 
        /// set this to a nonsensical value things will break.
        /// </param>
        public void IncreaseWindow(IProjectItem item, MementoSerializationScheme scheme)
        {
            lock (syncLock)
            {
                // The name check comes first, so a non-indexed name fails with the second message
                // even if it is registered.
                if (IsIndexedParentName(item.Name()))
                {
                    // The cast gives null for a plain group, so an unregistered item and a wrongly
                    // typed group share one error.
                    PartitionActivityService projectItem = serializationGroups.Find(i => i.Item == item) as PartitionActivityService;

                    if (projectItem == null)
                    {
                        throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
                    }

                    projectItem.ChildDefaultSerializationScheme = scheme;
                }
                else
                {
                    throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
                }
                return;
            }
        }

        /// <summary>
        /// Create a indexed instance of a known project item. A named <see cref="IProjectItem"/> must have been 
        /// registered with the <see cref="DeploymentLoaderActivityService"/> instance at this point, have registered serializers,
        /// be indexed, and <paramref name="item"/> must contain, after two valid name chracters, the 
        /// "#" character followed by an integer.
        /// </summary>
        /// <param name="item">A named indexed type project item whose parent must have been registered previously.
        /// The name must contain the "#" character which is to preceed the integer index number..</param>
        /// <param name="requestType">The request type to build upon the specified item.</param>
        /// <exception cref="InvalidOperationException">If the indexed item name was malformed, or does not
        /// contain a valid index number after the index character, or if the parent item is not registered
        /// as an indexed type item.</exception>
        /// <remarks>
        /// The specified indexed item is not constructed here; only a request is placed to construct one. 
        /// The requests are processed through the <see cref="DeploymentLoaderActivityService.FormatXmlFile"/> method.
        /// </remarks>
        public void InsertTeltanex (IProjectItem item, RequestType requestType)
        {
            log.TraceEvent(TraceEventType.Information, 0, 
                "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);

            lock (syncLock)
            {
                // validate and decompose the item we were passed:
                int itemIndex = 0;
                string rootName = "";

                string parsedRootName;
                
                // The parsed root keeps its trailing '#': "Test#3" gives root "Test#" and index 3,
                // which matches the parent's registered name exactly.
                if (GetIndexedItemNameAndIndex(item, out parsedRootName, out itemIndex) == false)
                {
                    throw new InvalidOperationException("Bad indexed project item name " + item.Name());                    
                }                
                rootName = parsedRootName;
 
                // look for a serialization group that has a parent property-change 
                // notification target for an indexed item with root of the passed item:
                PartitionActivityService parent = serializationGroups.OfType<PartitionActivityService>().ToList().Find(p => p.Item.Name() == rootName);
            
                if (parent != null)
                {
                    // This only queues a request on the parent; the child is built later when
                    // FormatXmlFile runs.
                    parent.BuildBitmap(new BitmapTreeActivityService() { RequestedItem = item, ItemRequestType = requestType });
                }
                else
                {
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + rootName);
                }
            }
        }  // InsertTeltanex()

        /// <summary>
        /// Returns the first match in list order, and sets serializationGroup to null when nothing
        /// matches, so callers must check it.
        /// </summary>
        public IProjectItem EnableTeltanex(string itemName, out PathCollectionActivityService serializationGroup)
        {
            lock(syncLock)
            {
                // search all groups:
                foreach (PathCollectionActivityService serGroup in serializationGroups)
                {
                    IProjectItem found = serGroup.EnableTeltanex(itemName);
                    if (found != null)
                    {
                        serializationGroup = serGroup;
                        return found;
                    }
                }
                serializationGroup = null;
                return null;
            }

        }

        public IProjectItem EnableTeltanex(string itemName)
        {
            PathCollectionActivityService junkServiceGroup;
            return EnableTeltanex(itemName, out junkServiceGroup);
        }

        /// <summary>
        /// Give all indexed items that are indexed parents a chance to build their indexed children. This
        /// method has no effect if there are no indexed items..
        /// </summary>
        public void FormatXmlFile()
        {
            lock (syncLock)
            {
                // ToList takes a snapshot so the loop does not iterate the filtered query over the
                // live list.
                serializationGroups.OfType<PartitionActivityService>().ToList().ForEach(i => i.CloneWindow());                
            }
        }

        public List<ItemStatusData> BuildBitmap()
        {
            List<ItemStatusData> result = new List<ItemStatusData>();


            lock (syncLock)
            {
                // Results keep group order, which is what PublishDialog and ShowTemplate rely on
                // to reproduce the same ordering.
                serializationGroups.ForEach(i => result.AddRange(i.FormatXmlFile()));
            }
            return result;
        }

        /// <summary>
        /// Register a callback method to be called after the deserialization scheme has deserialized an item. 
        /// Values returned by the delegate will not be honored; only exceptions that are thrown within the 
        /// method will have any effect.
        /// </summary>
        /// <param name="item">The registered item to monitor de-serialization call returns on, for failure
        /// detection.</param>
        /// <param name="callback">The delegate method to call.</param>
        /// <exception cref="InvalidOperationException">
        /// If you pass an <paramref name="item"/> which has not been registered.
        /// </exception>
        public void CloneWindow(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (syncLock)
            {
                PathCollectionActivityService projectItem = serializationGroups.Find(i => i.Item == item);

                if (projectItem != null)
                {
                    projectItem.SerializationSchemeCallback = callback;
                }
                else
                {
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
                }
            }
        }

        /// <summary>
        /// Fetch the instance of  the callback that serialization schemes should call after deserialization completes.
        /// </summary>
        /// <param name="item">The item to fetch the callback instance for. If this item does not have a callback set,
        /// null is returned.</param>
        /// <returns>A delegate method to be called after de-serialization for the item having name
        /// of <paramref name="item"/>. Can be null: If a callback delegate method has not been registered for 
        /// this item.</returns>
        public SerializationSchemeDelegate FreeMenu(IProjectItem item)
        {
            lock (syncLock)
            {
                // Unlike CloneWindow, this matches by name through EnableTeltanex, so an indexed
                // child name can return its parent's callback.
                PathCollectionActivityService projectItem = serializationGroups.Find(i => i.EnableTeltanex(item.Name()) != null);

                if (projectItem != null && projectItem.SerializationSchemeCallback != null)
                {
                    return projectItem.SerializationSchemeCallback;
                }
                return null;
            }
        }

        /// <summary>
        /// Get a list of item names which, when added to this manager instance using <see cref="DeploymentLoaderActivityService.ShowTemplate"/> 
        /// will result in identical ordering of those items.
        /// </summary>
        /// <remarks>
        /// Many times, a project file represents a set of items which have meanings or usage that is interdependent.
        /// Some care must be taken when writing serialization schemes so that dependencies are kept to a minimum, or 
        /// so that failed de-serialization won't result in a corrupted media directory.
        /// </remarks>
        /// <returns>An enumeration of item names which should be saved to a project file, perhaps, in the same order as presented.
        /// </returns>
        public IEnumerable<string> PublishDialog()
        {
            return BuildBitmap().ConvertAll(s => s.ItemName);
        }

        /// <summary>
        /// Attepmt to re-order the list of project items in a project. You need to have already added
        /// items to the project manager by calling <see cref="DeploymentLoaderActivityService.IncreaseAction"/> before calling this method
        /// because the input parameter is just a list of names, so internally the item that corres-
        /// ponds to each name does need to be resovled for ordering to take place. You should pass
        /// a list of all names you want kept; items whose names are left out of the list are dropped.
        /// </summary>
        /// <remarks>
        /// The returned values from <see cref="DeploymentLoaderActivityService.PublishDialog"/> can be used as the <paramref name="itemNames"/> input.
        /// </remarks>
        /// <param name="itemNames">List of item names in the order in which the subsequent method 
        /// <see cref="DeploymentLoaderActivityService.PublishDialog"/> returns items
        /// for serialization, de-serialization and <see cref="IProjectItem"/> object lifetime management.
        /// </param>
        public void ShowTemplate(IEnumerable<string> itemNames)
        {
            lock (syncLock)
            {
                List<PathCollectionActivityService> newOrder = new List<PathCollectionActivityService>();
            
            
                // find all the items corresponding to hte passed names:
                foreach (string name in itemNames)
                {
                    // A name that appears twice is added twice, because each lookup finds the same
                    // group again.
                    PathCollectionActivityService item = serializationGroups.Find(d => d.Item.Name() == name);

                    if (item != null)
                    {
                        newOrder.Add(item);
                    }
                    else
                    {
                        // Unknown names are logged and skipped rather than thrown, so a stale name
                        // list still applies.
                        log.TraceEvent(
                            TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"",
                            name);
                    }
                }

                List<string> newOrderDebug = newOrder.ConvertAll(i => i.Item.Name());

                log.TraceEvent(TraceEventType.Information, 0, 
                    "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", newOrderDebug ));
            
                // Groups whose names were not passed are dropped here, together with their
                // serializers and callbacks.
                serializationGroups = newOrder;
            }
        }

        /// <summary>
        /// Check whether an item name is an indexed parent item name.
        /// </summary>
        /// <param name="itemName">The item name to check.</param>
        /// <returns><b>True</b> if the name ends with the '#' character (<see cref="IndexSeparator"/>).
        /// <b>False</b> otherwise, in which case this is a non-indexed item.</returns>
        private bool IsIndexedParentName(string itemName)
        {
            // True only when the first '#' is the last character: "Ab#" is true, "A#b#" is false,
            // and a name without '#' gives -1, which never equals the last index.
            return itemName.Any() && itemName.Count() -1 == itemName.IndexOf(IndexSeparator);
        }

        /// <summary>
        /// Check whether an item name may be an indexed child item name. Sibling to <see cref="DeploymentLoaderActivityService.IsIndexedParentName"/> but less 
        /// stringent.
        /// </summary>
        /// <param name="itemName">The item name to check.</param>
        /// <returns><b>True</b> if the name is not empty and its first '#' character, if any, has at least one character following it.
        /// <b>False</b> if the name is empty or the '#' character is the last character.</returns>
        private bool IsIndexedChildName(string itemName)
        {
            // With no '#', IndexOf is -1, so any non-empty plain name also counts as a child name;
            // "Ab#" is false because its '#' is last.
            return itemName.Any() && itemName.IndexOf(IndexSeparator) < itemName.Count() - 1; 
        }

        private bool GetIndexedItemNameAndIndex(IProjectItem item, out string rootName, out int index)
        {
            bool result = false;
            rootName = "";
            index = 0;
            int separatorIndex = item.Name().IndexOf(DeploymentLoaderActivityService.IndexSeparator);

            // now that we're sure we're an indexed item complaint with this managere, decompose the name and index to the
            // actual root item name so we can create a indexed item for it:
            if (separatorIndex > 0 && separatorIndex < item.Name().Count())
            {
                rootName = item.Name().Substring(0, separatorIndex + 1);

                result = Int32.TryParse(item.Name().Substring(separatorIndex + 1), out index);

                // Zero, negative numbers and text that fails to parse (which leaves index at 0)
                // all fail; "Test#0" and "Test#x" are both refused.
                if (index < 1)
                {
                    log.TraceEvent(TraceEventType.Error, 0, 
                        "GetIndexedItemNameAndIndex: item name must contain a valid number string after '{0}' character, "
                        + "or resulting parsed index must be greater that zero.", DeploymentLoaderActivityService.IndexSeparator);
                    result = false;
                }
            }
            return result;
        }
    }//end DeploymentLoaderActivityService
}
