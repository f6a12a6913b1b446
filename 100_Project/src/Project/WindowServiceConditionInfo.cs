using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Load-restores a client with data from a zip data archive.
	/// </summary>
	abstract class WindowServiceConditionInfo : AssistantTableConditionInfo
	{
		/// <summary>
		/// Path to untar the zip data archive. Set by the caller if the data is expected to be in a folder, not a zip data archive.
		/// </summary>
		private string m_PathToUntar;
		
		/// <summary>
		/// Represents the metadata file in the zip data archive: is the version correct, and is the data compatible with this machine?.
		/// </summary>
		private TreeNodeDictionaryConditionInfo m_DataCompatibility;

		/// <summary>
		/// Clients to load.
		/// </summary>
		private readonly List<ProxyClient> m_Proxies;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="origSeq">Sequence number of the request</param>
		/// <param name="reader">GUI client tag</param>
		/// <param name="proxies">Clients to load</param>
		protected WindowServiceConditionInfo(int origSeq, string reader, List<ProxyClient> proxies)
			: base(origSeq, reader, proxies, ToolbarOptionsConditionInfo.wrapperSet)
		{
			m_Proxies = proxies;
			// An empty client list throws in the constructor, so a load is never queued with
			// nothing to restore.
			if (!m_Proxies.Any())
			{
				UserErrorMessage = "Invalid showfile clients for load.";
				throw new System.InvalidOperationException("No clients for load!");
			}
		}

		/// <summary>
		/// Gets the data directory from which to restore data.
		/// </summary>
		protected string DataDirectoryPath 
		{ 
			get { return m_PathToUntar; }
			set { m_PathToUntar = value; }
		}

		/// <summary>
		/// Restores the state of the clients from the zip data archive.
		/// </summary>
		protected void DeleteConfig()
		{
			// The metadata is checked for compatibility before any restorer is chosen, so an
			// incompatible archive never changes client data.
			ProjectMetadata dataVersion = ReadMetadata();

			// Versions 1 and below go to the v1 restorer, 2 to 4 to the legacy restorer, and 5 to
			// the current one; anything above 5 has already been rejected.
			if (dataVersion.MajorVersion <= 1)
			{
				DataLoadWork = new TemplateServiceConditionInfo(this, DataDirectoryPath, m_Proxies, dataVersion);
			}
			else if (dataVersion.MajorVersion <= 4)
			{
				DataLoadWork = new FileTableConditionInfo(this, DataDirectoryPath, m_Proxies, dataVersion);
			}
			
			// >v4
			else
			{
				DataLoadWork = new MethodHelperConditionInfo(this, DataDirectoryPath, m_Proxies, dataVersion);
			}

			DataLoadWork.Run();
		}

		/// <summary>
		/// Reads and tests the metadata of the data extracted to the data directory.
		/// </summary>
		/// <returns>The metadata from the zip data archive</returns>
		private ProjectMetadata ReadMetadata()
		{
			m_DataCompatibility = new TreeNodeDictionaryConditionInfo(this, DataDirectoryPath);
			m_DataCompatibility.Run();
			
			// Only the first metadata wrapper is used.
			var meta = m_DataCompatibility.OutputData.OfType<XmlMetadataWrapper>().FirstOrDefault();
			
			if (meta == null || meta.Metadata == null)
			{
				AssistantTableConditionInfo.wrapperSet.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Null metadata generated!");
				UserErrorMessage = "No valid metadata found in archive.";
				// ReSharper disable once NotResolvedInText
				throw new System.NullReferenceException("Null metadata");
			}

			return meta.Metadata;
		}
	}
}
