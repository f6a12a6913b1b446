/*
 * Makes sure the target directory exists, then asks each input item that implements
 * IPerformsFileSystemOperations to save itself there; any other input items are ignored.
 */
using PRIRORA.ProjectLib;
using System.IO;
using System.Threading;

namespace Project
{
	internal class TextFileTypeMemoryResolver : WorkElement
	{
		private readonly string targetDirectory;

		public TextFileTypeMemoryResolver(WorkElement parent, string directory, ThreadPriority? priority = null)
			: base(parent, "Save all client data to FS", priority)
		{
			targetDirectory = directory;
		}

		protected override void DoTheWork()
		{
			// CreateDirectory also creates any missing parent folders.
			if (!Directory.Exists(targetDirectory))
			{
				Directory.CreateDirectory(targetDirectory);
			}
			foreach (WorkElementData item in base.InputData)
			{
				(item as IPerformsFileSystemOperations)?.SaveToFileSystem(targetDirectory);
			}
		}
	}
}
