/*
 * Saves the given proxy clients through the base save sequence and then compresses the project
 * temp directory into a zip archive at the given path. Before the base work runs, the server's
 * project notes are queued as archive notes, and for the Live family a compatibility comment is
 * set on the zip. After the save, legacy panel folders are renamed and the zip is built. The
 * restore-info registry of the server clients is disabled last.
 */
using Options;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Project
{
	internal class FunctionSiteMemoryResolver : TeltanexLayoutMemoryResolver
	{
		private readonly ZipWorkElement zipElement;

		private readonly string archivePath;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

		public FunctionSiteMemoryResolver(int elementId, string text, string archiveFilePath, List<ProxyClient> clients)
			: base(elementId, text, clients)
		{
			archivePath = archiveFilePath;
			// The zip element is created once per resolver and takes the whole ProjectTempDir, the
			// same directory the base class writes client data into.
			zipElement = new ZipWorkElement(this, "Zip saved data to archive", archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
		}

		protected override void DoTheWork()
		{
			// Notes must be queued before base.DoTheWork, because the base runs the file-system
			// save element that consumes this input.
			AddArchiveNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
			if (Options.Options.IsLiveFamily)
			{
				zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
			}
			base.DoTheWork();
			// Renaming runs after the save has written the temp directory and before zipping, so
			// the zip sees the renamed folders.
			ConvertLegacyDirectoryNames();
			zipElement.Run();
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.DisableRegistry();
		}

		/// <summary>
		/// Any old-style folder still present is renamed with a "Remote" prefix, for example
		/// FrontPanel1 to RemoteFrontPanel1. An exception skips only that folder's rename and is
		/// logged, but it does not fail the save.
		/// </summary>
		private void ConvertLegacyDirectoryNames()
		{
			string[] array = new string[4] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
			string[] array2 = array;
			foreach (string text in array2)
			{
				try
				{
					string text2 = Path.Combine(SystemFilePaths.ProjectTempDir, text);
					trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Checking for {0}", text2);
					if (!Directory.Exists(text2))
					{
						continue;
					}
					string text3 = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + text);
					trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", text2, text3);
					Directory.Move(text2, text3);
				}
				catch (Exception ex)
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", ex);
				}
			}
		}
	}
}
