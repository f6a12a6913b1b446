using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Restores a client from a specified zip data archive.
	/// </summary>
	class ConditionScopeConditionInfo : WindowServiceConditionInfo
	{
		/// <summary>
		/// Zip data archive to restore from
		/// </summary>
		private string m_PathToZip;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="origSeq">Sequence number of the request</param>
		/// <param name="reader">GUI client tag</param>
		/// <param name="proxies">Client to load</param>
		public ConditionScopeConditionInfo(int origSeq, string reader, List<ProxyClient> proxies) : base(origSeq, reader, proxies)
		{
			// Always unzips into the project temp dir, whatever the source archive.
			DataDirectoryPath = SystemFilePaths.ProjectTempDir;
		}

		/// <summary>
		/// Gets or sets the zip data archive from which to restore.
		/// </summary>
		public string PathToZip
		{
			get { return m_PathToZip; }
			set { m_PathToZip = value; }
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			//unzip archive data...
			ZipWorkElement zipWorkElement = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
			// PathToZip must be set before Run, since the unzip step reads it here.
			zipWorkElement.Run();

			//...and load that data into the clients
			DeleteConfig();

			// Runs only after DeleteConfig has restored the data successfully.
			ConnectAssistant();
		}
	}
}
