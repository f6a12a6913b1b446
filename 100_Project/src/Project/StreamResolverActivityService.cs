using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
/// <summary>
/// Saves all clients into the temp directory, renames legacy directories and compresses the
/// directory into the archive at lastVersion.
/// </summary>
internal class StreamResolverActivityService : ConfigTypeActivityService
{
	public StreamResolverActivityService(int myID, string desc, string lastVersion, System.Collections.Generic.List<ProxyClient> saveClients)
		: base(myID, desc, saveClients)
	{
		this.lastVersion = lastVersion;

		versionMap = new ZipWorkElement(this, "Zip saved data to archive", lastVersion,
			SystemFilePaths.ProjectTempDir, ZipMode.Compress);
	}


    new static readonly SeverityTraceSource severity = new SeverityTraceSource("SaveAllClientsZipWorkElement", System.Diagnostics.SourceLevels.Error);
    protected override void DoTheWork()
	{
		// Save project notes into zip file
		DeployLine(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

		// Set a comment if project belongs to a Live system
		if (Options.Options.IsLiveFamily)
		{
			// Set before the zip element runs so the comment ends up in the archive.
			versionMap.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
		}

		// Get client data and save it into local dir
		base.DoTheWork();

		// Rename legacy directories. This must happen after the above
		// because that step initializes the directory
		SelectProject();

		// finally, create a zip file from the local dir.
		versionMap.Run();

        
        // Runs only after the zip element has returned.
        Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.EnableTeltanex();
	}

	private void SelectProject()
	{
        // A directory with one of these names that is still present after the save is moved to the
        // same name prefixed with "Remote", e.g. FrontPanel1 becomes RemoteFrontPanel1.
        List<string> legacyDirNames = new List<string> { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2"};
        foreach (var legacyDirName in legacyDirNames)
        {
            try
            {
                var legacyDirPath = Path.Combine(SystemFilePaths.ProjectTempDir, legacyDirName);

                severity.TraceEvent(System.Diagnostics.TraceEventType.Information , 0 , $"Checking for {legacyDirPath}");
                if (Directory.Exists(legacyDirPath))
                {
                    var updatedLegacyDirPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + legacyDirName);
                    severity.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Moving {legacyDirPath} to {updatedLegacyDirPath} because no matching proxy was found");
                    Directory.Move(legacyDirPath, updatedLegacyDirPath);
                }
            }
            catch (Exception e)
            {
                // A failure does not stop the remaining renames and is only logged, so the zip step
                // still runs.
                severity.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"ConvertLegacyDirectoryNames threw {e}");
            }
        }
    }

    /// <summary>
    /// Path of the archive passed to the zip element
    /// </summary>
    private readonly string lastVersion;


	/// <summary>
	/// Creates a zip of the data in the local pj directory.
	/// </summary>
	private readonly ZipWorkElement versionMap;
}
}
