using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using System.IO;
using System.Threading;

namespace Project
{
	/// <summary>
	/// This Work Element writes every input data item that performs file system operations
	/// into the output directory, creating the directory if it does not exist.
	/// </summary>
	internal class PaneListActivityQueue : WorkElement
	{
		private readonly string _outputDir;

		public PaneListActivityQueue(WorkElement parent,
			string outputDir,
			ThreadPriority? threadPriority = null)
			: base(parent, "Save all client data to FS", threadPriority)
		{
			_outputDir = outputDir;
		}

		protected override void DoTheWork()
		{
			// Create the specified directory.
			if (!Directory.Exists(_outputDir)) Directory.CreateDirectory(_outputDir);

			// Output goes in InputData order, which follows the order the callers added items.
			foreach (var saveData in InputData)
			{
				// Items that do not implement IPerformsFileSystemOperations are skipped without
				// notice.
				var fileSystemOperation = saveData as IPerformsFileSystemOperations;
				fileSystemOperation?.SaveToFileSystem(_outputDir);
			}
		}
	}
}
