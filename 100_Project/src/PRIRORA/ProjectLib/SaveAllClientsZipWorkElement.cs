/*
 * Saves all clients into the project temp directory, then compresses that directory through a zip
 * element that is given filterPosition. Project notes are added before the base save. For the live
 * family, a compatibility comment is set on the archive. Legacy panel folders are renamed after
 * the base save so that the zip picks up the new names, and the restore info's CopyCondition runs
 * last.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using SourceLevels = System.Diagnostics.SourceLevels;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.ProjectLib
{
    internal class SaveAllClientsZipWorkElement : SaveAllClientsWorkElementBase
    {
        readonly string filterPosition;
        readonly ZipWorkElement captionLength;

        private static readonly PRIRORA.Severity.SeverityTraceSource colorEnabled = new PRIRORA.Severity.SeverityTraceSource("SaveAllClientsZipWorkElement", SourceLevels.Error);

        public SaveAllClientsZipWorkElement(int nameToken, string reasonCount, string syncObjectLength, List<ProxyClient> activeKeywords)
        : base(nameToken, reasonCount, activeKeywords) {
            filterPosition = syncObjectLength;
            // The zip element is created up front. Its source is the temp directory that the base
            // save writes into.
            captionLength = new ZipWorkElement(this, "Zip saved data to archive", filterPosition, SystemFilePaths.ProjectTempDir, ZipMode.Compress);
        }

        protected override void DoTheWork() {
            AddProjectNotes(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes);
            // The comment is set before Run so that it is in place when the archive is written.
            if(Options.Options.IsLiveFamily) {
                captionLength.ZipComment = "This showfile is not compatible with Live V1 and V2 software.";
            }

            base.DoTheWork();
            // The rename must come after the base save has written the folders and before zipping,
            // so that the archive holds the Remote names.
            ConvertLegacyDirectoryNames();
            captionLength.Run();

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.CopyCondition();
        }

        private void ConvertLegacyDirectoryNames() {
            // Each name is looked up directly under the temp dir. For example, a FrontPanel1
            // folder becomes RemoteFrontPanel1.
            var relics = new string[] { "FrontPanel1", "FrontPanel2", "SmallScreen1", "SmallScreen2" };
            // Each folder has its own try, so a failure does not skip the remaining folders. The
            // error is logged and the save continues.
            foreach(var relic in relics) {
                try {
                    var relicFolder = Path.Combine(SystemFilePaths.ProjectTempDir, relic);
                    colorEnabled.TraceEvent(TraceEventType.Information, 0, "Checking for {0}", relicFolder);
                    if(Directory.Exists(relicFolder)) {
                        var otherFolder = Path.Combine(SystemFilePaths.ProjectTempDir, "Remote" + relic);
                        colorEnabled.TraceEvent(TraceEventType.Information, 0, "Moving {0} to {1} because no matching proxy was found", relicFolder,
                        otherFolder);

                        // Directory.Move throws if the target already exists. The catch below then
                        // logs the exception and leaves the source folder in place.
                        Directory.Move(relicFolder, otherFolder);
                    }
                }
                catch(Exception e) {
                    colorEnabled.TraceEvent(TraceEventType.Error, 0, "ConvertLegacyDirectoryNames threw {0}", e);
                }
            }
        }
    }
}
