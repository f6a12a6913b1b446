using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Copies the latest data of one proxy client to another.
	/// </summary>
	class GroupTableConditionInfo : AssistantTableConditionInfo
	{
		/// <summary>
		/// Work element that receives the copied data and the file metadata in the temp dir.
		/// </summary>
		private readonly WorkElement m_Copier;

		/// <summary>
		/// Work element that copies the data to the background dir.
		/// </summary>
		private readonly TemplateListConditionInfo m_Archiver;

		/// <summary>
		/// Work element that creates the file metadata.
		/// </summary>
		private readonly WorkElement m_Mover;

		/// <summary>
		/// Details of the target client; its tag name replaces the source's on every copied item.
		/// </summary>
		private readonly ProxyClientDetails m_ClientDetail;

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="origSeq">Sequence number of the request</param>
		/// <param name="reader">GUI client tag</param>
		/// <param name="sourceIndicator">Client to copy the data from</param>
		/// <param name="pathToDelete">Client to copy the data to</param>
		public GroupTableConditionInfo(int origSeq, string reader, ProxyClient sourceIndicator, ProxyClient pathToDelete)
			: base(origSeq, reader, new System.Collections.Generic.List<ProxyClient> { pathToDelete }, ToolbarOptionsConditionInfo.activeManager)
		{
			m_ClientDetail = pathToDelete.Details;

			DataLoadWork = new ResourceDesignerConditionInfo(this, "Copy proxy client " + sourceIndicator.Details, sourceIndicator, SaveRequestDataMode.AllClientDataFromLatest);
			m_Copier = new ResourceContextConditionInfo(this, SystemFilePaths.ProjectTempDir);
			m_Mover = new TreeNodeSetConditionInfo(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { m_ClientDetail });
			m_Archiver = new TemplateListConditionInfo(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			// Must run first: its output is retagged and copied below.
			DataLoadWork.Run();

			//frig the tag name to look like this uText client
			foreach (BinaryProjectItemData item in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
			{
				// After this change the items look as if they came from the target client, so they
				// are saved under its tag.
				item.ClientTagName = m_ClientDetail.TagName;
			}

			m_Copier.InputData.AddRange(DataLoadWork.OutputData); 
			// m_Mover creates the file metadata, which is then handed to the copier.
			m_Mover.Run();
			m_Copier.InputData.AddRange(m_Mover.OutputData);

			ConnectAssistant();
			// The copy into the temp dir runs before the archive step that reads from that same
			// dir.
			m_Copier.Run();
			m_Archiver.Run();
		}
	}
}
