/*
 * Builds a save archive by adding the project notes and letting the base class write client data
 * and metadata into the project temp directory. It then renames certain panel directories there
 * and compresses the directory into the given zip path. Each step needs the files written by the
 * step before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using Options;

namespace Project
{
	/// <summary>
	/// This Work Element creates the zip file of all the saved data on disk
	/// and the show that was loaded by the project.
	/// </summary>
	internal class BuilderSetActivityQueue : PartitionAttributeActivityQueue
	{
		private readonly string _fullyQualifiedZipPath;
		private readonly ZipWorkElement _zipWorkElement;
		private static readonly SeverityTraceSource

			Source = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

		/// <summary>
		/// Create a <see cref="BuilderSetActivityQueue"/>.
		/// </summary>
		public BuilderSetActivityQueue(int id, string comment, string fullyQualifiedZipPath, List<ProxyClient> clients)
			: base(id, comment, clients)
		{
			_fullyQualifiedZipPath = fullyQualifiedZipPath;
			// The zip step is built once here but runs only at the end of DoTheWork, after the
			// temp directory has been filled.
			_zipWorkElement =
				new ZipWorkElement(parent: this,
					comment: "Zip saved data to archive",
					fullyQualifiedZipPath: _fullyQualifiedZipPath,
					dirToZip: SystemFilePaths.ProjectTempDir,
					zipMode: ZipMode.Compress);
		}

		protected override void DoTheWork()
		{
			// Notes must be added before base.DoTheWork, because that call runs the step that
			// writes its input to the temp directory.
			AddNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
			if (Options.Options.IsLiveFamily)
			{
				_zipWorkElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
			}
			base.DoTheWork();
			// Renaming runs after the data is written and before zipping, so the archive holds the
			// new names.
			MangleDirectoryNames();
			_zipWorkElement.Run();
			Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.AllocateImage();
		}

		private void MangleDirectoryNames()
		{
			var namesToChange = new[] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
			foreach (var name in namesToChange)
			{
				try
				{
					var dirPath = Path.Combine(SystemFilePaths.ProjectTempDir, name);
					Source.TraceEvent(TraceEventType.Information, 0,
						"Checking for {0}", dirPath);
					if (Directory.Exists(dirPath))
					{
						// Both branches prefix the name with Remote: FrontPanel2 becomes
						// RemoteFrontPanel2 and SmallScreen1 becomes RemoteSmallScreen1.
						var newName = name.Contains("FrontPanel")
							? "RemoteFrontPanel" + name[name.Length - 1]
							: "Remote" + name;
						var newDirPath = Path.Combine(SystemFilePaths.ProjectTempDir, newName);
						Source.TraceEvent(TraceEventType.Information, 0,
							"Moving {0} to {1} because no matching proxy was found", dirPath, newDirPath);
						Directory.Move(dirPath, newDirPath);
					}
				}
				catch (Exception e)
				{
					// A failure is only traced and the loop goes on with the next name, so one
					// directory that cannot be moved does not stop the save.
					Source.TraceEvent(TraceEventType.Error, 0,
						"ConvertLegacyDirectoryNames threw {0}", e);

				}
			}
		}
	}
}
