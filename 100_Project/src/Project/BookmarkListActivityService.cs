using System.IO;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
/// <summary>
/// Takes the FilePath data and client tag names from previous WorkElements and writes these to their respective directories
/// </summary>
internal class BookmarkListActivityService : WorkElement
{
	public BookmarkListActivityService(WorkElement parent, string directoryPath, ThreadPriority? pri=null)
		: base(parent, "Save all client data to FS", pri)
	{
		this.directoryPath = directoryPath;
	}

	/// <summary>
	/// Writes every input item that supports file-system operations into directoryPath; any other
	/// input item is skipped.
	/// </summary>
	protected override void DoTheWork()
	{
		if (!Directory.Exists(directoryPath))
		{
			// Created up front so the items below can write into it.
			Directory.CreateDirectory(directoryPath);
		}

		foreach (WorkElementData download in InputData)
		{
			if (download is IPerformsFileSystemOperations)
			{
				var data = download as IPerformsFileSystemOperations;
				data.SaveToFileSystem(directoryPath);
			}

		}
	}

	/// <summary>
	/// Directory to store the files for zipping in
	/// </summary>
	private readonly string directoryPath;
}
}
