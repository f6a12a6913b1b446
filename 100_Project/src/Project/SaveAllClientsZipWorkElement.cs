/*
 * Saves all clients through the shared base sequence, then compresses the project temp directory
 * into an archive at the given path. Before the base runs, it adds the project notes and, on the
 * live family, sets a compatibility comment on the zip. After the base has written the data,
 * legacy panel directories are renamed with a Remote prefix so the archive holds the new names.
 * The restore info then searches the project.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class SaveAllClientsZipWorkElement : SaveAllClientsWorkElementBase
    {
        private static readonly SeverityTraceSource Ts =
            new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        public SaveAllClientsZipWorkElement(int id,
            string description,
            string archive,
            List<ProxyClient> clients)
            : base(id,
                description,
                clients)
        {
            archivePath = archive;
            zipElement = new ZipWorkElement(this,
                "Zip saved data to archive",
                archivePath,
                SystemFilePaths.ProjectTempDir,
                ZipMode.Compress);
        }

        protected override void DoTheWork()
        {
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);

            // The zip comment is set only for the live family and before the zip element runs.
            if (Options.Options.IsLiveFamily)
            {
                zipElement.ZipComment = @"This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();
            // Runs after the base save, so directories written during the save are renamed before
            // compression.
            ConvertLegacyDirectoryNames();
            zipElement.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.SearchProject();
        }

        private void ConvertLegacyDirectoryNames()
        {
            // Each name is looked for directly under the temp directory, and a match X is moved to
            // RemoteX; FrontPanel1 becomes RemoteFrontPanel1.
            string[] namespaces = {"FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2"};

            foreach (string ns in namespaces)
            {
                // Each name has its own try block, so a failed rename does not stop the remaining
                // names.
                try
                {
                    string legacyDir = Path.Combine(SystemFilePaths.ProjectTempDir, ns);
                    Ts.TraceEvent(TraceEventType.Information, 0, @"Checking for {0}", legacyDir);

                    if (Directory.Exists(legacyDir))
                    {
                        string remoteDir =
                            Path.Combine(SystemFilePaths.ProjectTempDir, @"Remote" + ns);

                        Ts.TraceEvent(TraceEventType.Information,
                            0,
                            @"Moving {0} to {1} because no matching proxy was found",
                            legacyDir,
                            remoteDir);

                        // Directory.Move throws if the target exists; the catch below logs it,
                        // the remaining renames go on and the zip still runs.
                        Directory.Move(legacyDir, remoteDir);
                    }
                }
                catch (Exception ex)
                {
                    // The error is only traced; the method does not rethrow.
                    Ts.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", ex);
                }
            }
        }
    }
}
