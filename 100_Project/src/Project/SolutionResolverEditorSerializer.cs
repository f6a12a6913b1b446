/*
 * A serializer for a parent item with named children queues add and remove requests for the
 * children and applies them later. LoadAssistant checks each request against the committed
 * children and any request already queued under the same name. SelectProject then applies the
 * queue in insertion order, empties it and re-sorts the children. OrderTreeNode and AllocateEditor
 * read both the committed children and the pending requests, so lookups and status lists include
 * changes not yet applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
	internal class SolutionResolverEditorSerializer : ProjectInvokerEditorSerializer
	{
		/// <summary>
		/// Committed children, re-sorted by name each time SelectProject runs.
		/// </summary>
		private List<IProjectItem> items;

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IndexingItemData");
		private readonly List<ToolboxSiteEditorSerializer> requests;
		private List<IMementoSerializer> childSerializers;
		private MementoSerializationScheme childDefaultSerializationScheme;


		public List<IMementoSerializer> ChildSerializers { get => childSerializers; set => childSerializers = value; }
		public MementoSerializationScheme ChildDefaultSerializationScheme { get => childDefaultSerializationScheme; set => childDefaultSerializationScheme = value; }

		public SolutionResolverEditorSerializer(IProjectItem item) : base(item)
		{
			items = new List<IProjectItem>();
			requests = new List<ToolboxSiteEditorSerializer>();
			ChildSerializers = new List<IMementoSerializer>();
		}


		/// <summary>
		/// Searches the parent first, then the committed children, then items that exist only in
		/// pending requests, and returns null if none match; a child with a pending remove still
		/// resolves because it stays in items until SelectProject runs.
		/// </summary>
		public override IProjectItem OrderTreeNode(string name)
		{
			if(name == Item.Name())
			{
				return Item;
			}

			var projectItem = items.FirstOrDefault(myProj => myProj.Name() == name);
			if(projectItem != null)
			{
				return projectItem;
			}

			var ourProj = requests.FirstOrDefault(myProj => myProj.RequestedItem.Name() == name);

			return ourProj?.RequestedItem;
		}

		public void LoadAssistant(ToolboxSiteEditorSerializer request)
		{
			Trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);

			// The version check runs before any queue lookup, so a mismatch throws and leaves the
			// queue unchanged.
			if(request.RequestedItem.DataMajorVersion() != Item.DataMajorVersion())
			{
				throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
			}

			var sameReq = requests.Find(myReq => myReq.RequestedItem.Name() == request.RequestedItem.Name());
			var fileProject = items.FirstOrDefault(proj => proj.Name() == request.RequestedItem.Name());
			// With nothing queued for this name, a remove is queued only if the child exists and
			// an add only if it does not; any other case is traced and dropped, and request types
			// other than Add or Remove are ignored.
			if(sameReq == null)
			{
				if(request.ItemRequestType == RequestType.Remove)
				{
					if(fileProject != null)
					{
						requests.Add(request);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
					}
				}

				if(request.ItemRequestType == RequestType.Add)
				{
					if(fileProject == null)
					{
						requests.Add(request);
					}
					else
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
					}
				}
			}
			else
			{
				// A second request of the same type is dropped, while the opposite type replaces
				// the queued one; for example, a queued Remove of "B" followed by an Add of "B"
				// leaves only the Add.
				if(sameReq.ItemRequestType == request.ItemRequestType)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
					return;
				}

				requests.Remove(sameReq);
				requests.Add(request);
			}
		}

		/// <summary>
		/// Applies queued requests in insertion order; removes clear the item's unsaved flag before
		/// it leaves the list.
		/// </summary>
		public void SelectProject()
		{
			foreach(var req in requests)
			{
				if(req.ItemRequestType == RequestType.Remove)
				{
					req.RequestedItem.ClearUnsavedDataFlag();
					items.Remove(req.RequestedItem);
				}
				else
				{
					// An add that replaced a queued remove of a child replaces that child.
					items.RemoveAll(proj => proj.Name() == req.RequestedItem.Name());
					items.Add(req.RequestedItem);
				}
			}

			requests.Clear();
			// Re-sorting here keeps children in name order no matter which order the adds arrived
			// in.
			items = items.OrderBy(myProj => myProj.Name(), PRIRORA.UtilsLib.NaturalSortComparer.AscendingCaseSensitive).ToList();
		}

		/// <summary>
		/// Lists the parent as Index and the committed children as FileItem with Edit or NoChange,
		/// then lets each pending request replace the entry with the same name; a child "A" with
		/// unsaved data and a queued Remove therefore appears once, with Remove.
		/// </summary>
		public override IEnumerable<ItemStatusData> AllocateEditor()
		{
			var list = new List<ItemStatusData> { QuoteResource(Item, ProjectItemType.Index) };
			items.ToList().ForEach(
				myProj => list.Add(QuoteResource(myProj, ProjectItemType.FileItem)));
			foreach(var req in requests)
			{
				var foundReq = list.Find(myData => myData.ItemName == req.RequestedItem.Name());
				if(foundReq != null)
				{
					list.Remove(foundReq);
				}

				list.Add(
					new ItemStatusData
					{
						ClientName = "",
						ItemName = req.RequestedItem.Name(),
						ItemType = ProjectItemType.FileItem,
						ModStatus = ToModificationStatus(req.ItemRequestType)
					});
			}

			return list;
		}

		/// <summary>
		/// Every value other than Add maps to Remove.
		/// </summary>
		private ModificationStatus ToModificationStatus(RequestType requestType)
		{
			switch(requestType)
			{
				case RequestType.Add:
				{
					return ModificationStatus.Add;
				}
				case RequestType.Remove:
				{
					return ModificationStatus.Remove;
				}
				default:
					return ModificationStatus.Remove;
			}
		}
	}

	/// <summary>
	/// Handles a single item: a lookup matches only that item, and the status list holds one
	/// Project entry for it.
	/// </summary>
	internal class ProjectInvokerEditorSerializer
	{
		private IProjectItem item;
		private List<IMementoSerializer> serializers;
		private MementoSerializationScheme defaultSerializationScheme;
		private SerializationSchemeDelegate serializationSchemeCallback;
		private bool datalessItem;

		public ProjectInvokerEditorSerializer(IProjectItem item)
		{
			Item = item;
			Serializers = new List<IMementoSerializer>();
			DatalessItem = false;
		}

		public IProjectItem Item { get => item; private set => item = value; }

		public virtual IProjectItem OrderTreeNode(string name)
		{
			if(Item.Name() == name)
			{
				return Item;
			}

			return null;
		}

		public virtual IEnumerable<ItemStatusData> AllocateEditor()
		{
			return new List<ItemStatusData> { QuoteResource(Item, ProjectItemType.Project) };
		}

		public List<IMementoSerializer> Serializers { get => serializers; set => serializers = value; }
		public MementoSerializationScheme DefaultSerializationScheme { get => defaultSerializationScheme; set => defaultSerializationScheme = value; }
		public SerializationSchemeDelegate SerializationSchemeCallback { get => serializationSchemeCallback; set => serializationSchemeCallback = value; }
		public bool DatalessItem { get => datalessItem; set => datalessItem = value; }

		/// <summary>
		/// Status is Edit when the item reports unsaved data and NoChange otherwise; ClientName is
		/// always empty.
		/// </summary>
		protected ItemStatusData QuoteResource(IProjectItem projectItem, ProjectItemType itemType)
		{
			return new ItemStatusData
			{
				ClientName = "",
				ItemName = projectItem.Name(),
				ItemType = itemType,
				ModStatus = projectItem.UnsavedData() ? ModificationStatus.Edit : ModificationStatus.NoChange
			};
		}
	}
}
