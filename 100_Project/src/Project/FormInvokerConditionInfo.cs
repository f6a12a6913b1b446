namespace Project
{
    using System;

    using System.Collections.Generic;

    using System.Diagnostics;

    using System.IO;

    using Options;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;

    using PRIRORA.ProjectLib;

    #region FormInvokerConditionInfo

    /// <summary>
    /// Saves all of the data in each client and zips it into
    /// the specified archive.
    /// </summary>

    internal class FormInvokerConditionInfo : MethodLoaderConditionInfo
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        public FormInvokerConditionInfo(int id,
                                                       string description,
                                                       string archivePath,
                                                       List<ProxyClient> clients)
            : base(id, description, clients)
        {
            this.archivePath = archivePath;
            zipElement = new ZipWorkElement(this, "Zip saved data to archive", this.archivePath, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        private readonly string archivePath;
        private readonly ZipWorkElement zipElement;

        /// <summary>
        /// Notes go in first so they reach the writer, and the archive is zipped only after the
        /// temp folder is complete and legacy folders are renamed.
        /// </summary>
        protected override void DoTheWork()
        {
            // Add the project notes to the data to save
            DeployBuilder(Singleton<Project>.Instance.Server.State.ProjectNotes);

            // Options.IsLiveFamily is a nullable flag here, so a null value leaves the comment
            // unset.
            if (Options.IsLiveFamily == true)
            {
                zipElement.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            try
            {
                base.DoTheWork();

                // Rename the legacy directories
                ConvertLegacyDirectoryNames();
                // Zipping reads straight from the temp directory, so any directory renamed above goes
                // into the archive under its new name.
                zipElement.Run();
            }
            finally
            {
                // Release the exclusive lock on the restore file
                Singleton<Project>.Instance.Server.Clients.RestoreInfo.CloseAspect();
            }
        }

        private void ConvertLegacyDirectoryNames()
        {
            // These fixed tag names are moved to a "Remote" prefix whenever a folder with that
            // name is still present after the save; for example FrontPanel1 becomes
            // RemoteFrontPanel1.
            var tagNames = new[]
                               {
                                   "FrontPanel1",
                                   "FrontPanel2",
                                   "SmallScreen1",
                                   "SmallScreen2"
                               };

            // Each move has its own try, so a failed move does not stop the remaining renames; the
            // error is only traced, and zipping still goes ahead.
            foreach (var tagName in tagNames)
            {
                try
                {
                    // Move each legacy directory in Temp to its remote name
                    var legacyPath = Path.Combine(SystemFilePaths.ProjectTempDir, tagName);
                    trace.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", legacyPath);
                    if (Directory.Exists(legacyPath))
                    {
                        var newPath = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + tagName);
                        trace.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", legacyPath, newPath);
                        // Directory.Move throws if the target already exists, for example when
                        // RemoteFrontPanel1 is left from an earlier run.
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
    #endregion
}
