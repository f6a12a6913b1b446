using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace

namespace Project
{
	/// <summary>
	/// Cleans up the working dir after a save.
	/// </summary>
	class AspectTypeConditionInfo : WorkElement
	{
		/// <summary>
		/// Client whose working directory is cleaned up.
		/// </summary>
		private readonly ProxyClient m_Custodian;

		/// <summary>
		/// Cleans up the working directory used to generate the zip data archive.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="guiCallback">GUI client tag for logging</param>
		/// <param name="client">Client that no longer needs its working directory</param>
        public AspectTypeConditionInfo(WorkElement parent, string guiCallback, ProxyClient client)
			: base(parent, guiCallback)
		{
			m_Custodian = client;
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{
			// Only this client's subfolder of the project temp dir is removed; other clients' temp
			// data stays.
			var tempClidPath = Path.Combine(SystemFilePaths.ProjectTempDir, m_Custodian.Details.TagName);
			// A missing folder is not an error, so cleanup can run more than once.
			if (Directory.Exists(tempClidPath))
			{
				Directory.Delete(tempClidPath, recursive: true);
			}
		}
	}
}
