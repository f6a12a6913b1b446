/*
 * Defines the serializable work requests sent to a project client. Each subclass stores its
 * parameters in data-contract fields or InputData, and its DoTheClientWork override calls one
 * IProjectClient operation; query requests also put their results in OutputData. Requests that
 * take an item name add it to InputData as WorkElementStringData in the constructor and read it
 * back as the first element when the work runs. Load and version-check requests turn an
 * InvalidDataException from the client into WorkRequestInvalidOperationException, keeping the
 * message and the original as inner exception, while other exceptions pass through. The file also
 * defines the per-item status record and a client state message.
 */
using System.Runtime.Serialization;
using System.Linq;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class ClientCheckDataVersionWorkRequest : ClientWorkRequestEventArgs
	{
		public ClientCheckDataVersionWorkRequest(string proxyTagName)
			: base(proxyTagName)
		{ }

		protected override void DoTheClientWork (IProjectClient client)
		{
			try
			{
				// OfType skips any InputData element that is not ProjectItemData, so only project
				// items are checked, with one client call each in list order.
				var items = InputData.OfType<ProjectItemData>().ToList();

				foreach	(var item in items)
				{
					client.CheckProjectItemDataVersion (item.ItemName, item.Data);
				}
			}
			catch (System.IO.InvalidDataException ex)
			{
				throw new WorkRequestInvalidOperationException (ex.Message, ex);
			}
		}
	}

	[DataContract]
	public class ClientClearWorkRequest : ClientWorkRequestEventArgs
	{
		public ClientClearWorkRequest(string itemName, string proxyTagName)
			: base(proxyTagName)
		{
			InputData.Add (new WorkElementStringData { StringData = itemName });
		}

		protected override void DoTheClientWork(IProjectClient client)
		{
			// Expects the first InputData element to be the WorkElementStringData the constructor
			// added, and passes its name to the client unchanged.
			var clearItemName = (InputData.FirstOrDefault() as WorkElementStringData).StringData;
			client.ClearProjectItem (clearItemName);
		}
	}

	[DataContract]
	public class ClientGetProjectItemsWorkRequest : ClientWorkRequestEventArgs
	{
		public ClientGetProjectItemsWorkRequest(string proxyTagName)
			: base(proxyTagName)
		{ }

		protected override void DoTheClientWork (IProjectClient client)
		{
			var projectList = new ProjectItemsNameData ();
			projectList.ProjectItemNames = client.GetPermanentProjectItemsNames ().ToList ();

			OutputData.Add (projectList);
		}

	}

	[DataContract]
	public class ClientGetItemsStatusWorkRequest : ClientWorkRequestEventArgs
	{
		/// <summary>
		/// Kept as a data member so the chosen mode survives serialization of the request.
		/// </summary>
		[DataMember]
		private ItemsGetMode m_mergeMode;

		public ClientGetItemsStatusWorkRequest(string proxyTagName, ItemsGetMode mode)
			: base(proxyTagName)
		{
			m_mergeMode = mode;
		}

		protected override void DoTheClientWork(IProjectClient client)
		{
			// Only ItemsGetMode.MergeRequests maps to true, so every other mode asks the client
			// for unmerged statuses.
			var statuses = client.GetAllProjectItemsStatus(m_mergeMode == ItemsGetMode.MergeRequests);
			statuses.ToList ().ForEach (
				el =>
				{
					// Overwrites the client-supplied name with this request's proxy tag, which is
					// why ClientName alone has a public setter.
					el.ClientName = ProxyClientTagName;
					OutputData.Add (el);
				}
			);
		}

	}

	[DataContract]
	public class ProjectItemStatusData: WorkElementData
	{
		public ProjectItemStatusData(string clientName, string itemName, ProjectItemType type, ModificationStatus status)
			: base()
		{
			ClientName = clientName;
			ItemName = itemName;
			ModStatus = status;
			ItemType = type;
		}

		[DataMember]
		public string ClientName { get;  set; }
		[DataMember]
		public string ItemName { get; private set; }
		[DataMember]
		public ProjectItemType ItemType{ get; private set; }
		[DataMember]
		public ModificationStatus ModStatus { get; private set;	}

		public override string ToString ()
		{
			return ClientName + " : " + ItemName + " => " + ModStatus;
		}
	}

	[DataContract]
	public class ClientCommandModeWorkRequest: ClientWorkRequestEventArgs
	{
		[DataMember]
		private CommandMode m_newMode;

		public ClientCommandModeWorkRequest(string proxyTagName, CommandMode newMode)
			: base(proxyTagName)
		{
			m_newMode = newMode;
		}

		protected override void DoTheClientWork(IProjectClient client)
		{
			client.NotifyCommandModeChange (m_newMode);

		}

	}

	[DataContract]
	public class ClientLoadWorkRequest: ClientWorkRequestEventArgs
	{
		public ClientLoadWorkRequest(string proxyTagName)
			: base(proxyTagName)
		{ }

		protected override void DoTheClientWork(IProjectClient client)
		{
			// The constructor adds no input, so the caller must put a ProjectItemData first in
			// InputData before the work runs.
			var item = InputData.FirstOrDefault () as ProjectItemData;
			try
			{
				client.LoadProjectItem (item.ItemName, item.Data);
			}
			catch (System.IO.InvalidDataException ex)
			{
				throw new WorkRequestInvalidOperationException (ex.Message, ex);
			}
		}

	}

	[DataContract]
	public class ClientSaveWorkRequest : ClientWorkRequestEventArgs
	{
		[DataMember]
		private readonly SaveRequestDataMode m_dataMode;

		public ClientSaveWorkRequest(string itemName, string proxyTagName, SaveRequestDataMode mode )
			: base(proxyTagName)
		{
			m_dataMode = mode;
			InputData.Add (new WorkElementStringData { StringData = itemName });
		}

		protected override void DoTheClientWork(IProjectClient client)
		{
			var itemName = (InputData.FirstOrDefault () as WorkElementStringData).StringData;
			var saveData = client.SaveProjectItem (itemName,m_dataMode);
			// A null result adds nothing, so OutputData holds no saved item for that request.
			if( saveData != null )
			{
				OutputData.Add (new ProjectItemData (ProxyClientTagName , saveData));
			}
		}
	}

	[DataContract]
	public class ClientStatusEventArgs: DirectDataEventArgs
	{
		public ClientStatusEventArgs ()
		{
		}

		[DataMember]
		public ClientState State { get; set; }
	}

	[DataContract]
	public class ClientWaitForLoadCompletionWorkrequest : ClientWorkRequestEventArgs
	{
		public ClientWaitForLoadCompletionWorkrequest(string itemName, string proxyTagName)
			: base(proxyTagName)
		{
			InputData.Add( new WorkElementStringData { StringData = itemName } );
		}


		protected override void DoTheClientWork(IProjectClient client)
		{
			var itemName = (InputData.FirstOrDefault () as WorkElementStringData).StringData;
			// The unsaved flag is cleared only after the wait returns, so it is reset for the
			// completed load and not before it.
			client.WaitForLoadCompletion (itemName);
			client.ClearUnsavedStatusFlag (itemName);
		}

	}

}
