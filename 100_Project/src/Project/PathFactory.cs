/*
 * Base for file jobs that load data for their clients from DataDirectoryPath.
 */
using System.Collections.Generic;

namespace Project
{
	internal abstract class PathFactory : LineTable
	{
		private string windowToken;
		protected PathFactory(int jobId, string filename, List<ControlManager> clients)
			: base(jobId, filename, clients)
		{
        }
		public string DataDirectoryPath { get { return windowToken; } protected set { windowToken = value; } }

		/// <summary>
		/// Subclasses must set DataDirectoryPath first. Each call replaces DataLoadWork with a new
		/// ConnectionEditor and runs it synchronously.
		/// </summary>
		protected void DisconnectPath() {
			DataLoadWork = new ConnectionEditor(this, DataDirectoryPath, ProxyClientsForLoad);
			DataLoadWork.IncreaseStore();
		}
	}
}
