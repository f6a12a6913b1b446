using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Adds the data to a proxy client, tagged with the proxy client's tag name.
	/// </summary>
	class NodeTableConditionInfo : OutlineResolverConditionInfo
	{
		/// <summary>
		/// Client WE that receives the data.
		/// </summary>
		private readonly ClientWorkElement m_ClientId;

		/// <summary>
		/// WE that selects the data items.
		/// </summary>
		private readonly DriveSettingsConditionInfo m_ClientConditionInfo;

		/// <summary>
		/// Called with the Ctor that adds data to a proxy client.
		/// </summary>
		/// <param name="parent">Owning WE</param>
        /// <param name="guiCallback">The GUI client callback method name</param>
		/// <param name="proxy">The proxy client to receive the data</param>
		/// <param name="headerCondition">WE to select the data</param>
		public NodeTableConditionInfo(WorkElement parent, string guiCallback, ProxyClient proxy, DriveSettingsConditionInfo headerCondition)
			: base(parent, guiCallback, proxy)
		{
			// The client work element is built once here and run once per DoTheWork call, after
			// all items have been queued.
			this.m_ClientId = new ClientWorkElement(this, proxy, new CheckDataVersionWorkRequest(proxy.Details.TagName));
			this.m_ClientConditionInfo = headerCondition;
		}
		
		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			// Network items are skipped, so they are never sent to the client.
			var items = ReduceCommand().Where(s => s.ItemType != ProjectItemType.Network);

			//first (and only) port in less-generalised blocks and proxy clients
			foreach (var info in items)
			{
				// Only the first matching input item per status entry is used; entries with no
				// match add nothing.
				var infoItem = m_ClientConditionInfo.ReplaceControl(InputData.OfType<BinaryProjectItemData>(), info).FirstOrDefault();
				if (infoItem != null)
				{
					// The tag is rewritten to the receiving proxy's, and only the extracted header
					// part of the data is sent.
					m_ClientId.InputData.Add(new BinaryProjectItemData { ClientTagName = m_ClientId.Proxy.Details.TagName, Data = ClientDataHeader.ExtractDataheader(infoItem.Data), ItemName = infoItem.ItemName, ItemFileName = infoItem.ItemFileName });
				}
			}

			m_ClientId.Run();
		}
	}
}
