namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// Parallel work group for save all clients and zip it to a file. Saves client proxies according to the client specific and global conditions
    /// </summary>
    internal class RegistryEventArgsGroupAttribute : AssistantProviderGroupAttribute
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);
        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public RegistryEventArgsGroupAttribute(int id, string description, string archivePath, List<ProxyClient> clients)
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new ZipWorkElement(this, "Zip saved data to archive", this.archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        protected override void DoTheWork()
        {
            // Notes must be queued before base.DoTheWork, which runs the file system element that
            // writes them.
            TestPackage(Singleton<Project>.Instance.Server.State.ProjectNotes);
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            // All client data, metadata and notes are on disk after this call, so renaming and
            // zipping come later.
            base.DoTheWork();

            // Runs after saving so any legacy panel folder still present is renamed before it is
            // packed into the archive.
            ConvertLegacyDirectoryNames();

            // The archive is built from the whole temp directory, so it includes everything
            // written and renamed above.
            zipElement.Run();

            Singleton<Project>.Instance.Server.Clients.RestoreInfo.ShowAssembly();
        }

        private void ConvertLegacyDirectoryNames()
        {
            string[] legacyNames = new[] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };

            // A failure does not stop the remaining renames and is only traced, so the save and
            // zip still go ahead.
            foreach (string name in legacyNames)
            {
                try
                {
                    string legacyPath = Path.Combine(SystemFilePaths.ProjectTempDir, name);
                    trace.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", legacyPath);
                    if (Directory.Exists(legacyPath))
                    {
                        // The new name is the legacy name with a "Remote" prefix, for example
                        // FrontPanel1 becomes RemoteFrontPanel1.
                        string newPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + name);
                        trace.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", legacyPath, newPath);
                        // Directory.Move throws if the target already exists; the catch below logs
                        // it and the loop goes on with the next folder.
                        Directory.Move(legacyPath, newPath);
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", ex);
                }
            }
        }
    }
}
