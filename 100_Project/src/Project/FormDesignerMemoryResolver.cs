/*
 * Restores the most recent saved data for one client. It asks RestoreInfo whether a restore is
 * possible. If so, it logs the source, sets the data directory, and loads through the base class;
 * for one source the data directory is an archive unpacked into the temp directory, and otherwise
 * it is the background path. If not, it clears the project data and the client as a fail-safe.
 * RebuildControl follows either branch, and any exception is traced and rethrown.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class FormDesignerMemoryResolver : CommandResolverMemoryResolver
    {
        private readonly ProxyClientDetails _details;
        private readonly ContextInfoMemoryResolver _vars;
        
        public FormDesignerMemoryResolver(int baseIndex, string commandPath, ProxyClient client)
            : base(baseIndex, commandPath, new List<ProxyClient> {client})
        {
            _details = client.Details;
            _vars = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        private static readonly SeverityTraceSource Source = new SeverityTraceSource("LoadClientFromLatestWorkElement", System.Diagnostics.SourceLevels.Information);

        protected override void DoTheWork()
        {
            try
            {
                ActivatorLayoutMemoryResolver loadInfo = new ActivatorLayoutMemoryResolver(Source);
                // The same loadInfo instance given to CheckPath is the one UpdateWindow later
                // reads for its source and paths.
                if (_vars.CheckPath(_details, loadInfo))
                {
                    _vars.JoinVector(_details);
                    UpdateWindow(loadInfo);
                }
                else
                {
                    CleanComponent();
                }

                // This is reached after either branch, but it is skipped when a branch throws.
                _vars.RebuildControl(_details);
            }
            catch (Exception e)
            {
                Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", e);
                // The exception is rethrown after tracing, so the caller still sees the failure.
                throw;
            }
        }

        private void CleanComponent()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();
            ClearClientsWorkElement clearTask = new ClearClientsWorkElement(this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
            clearTask.Run();
        }

        private void UpdateWindow(ActivatorLayoutMemoryResolver loadInfo)
        {
            LoadDrive(loadInfo);

            // For this source the saved data is an archive, so it is unpacked into the temp
            // directory, which then becomes the data directory. Any other source is loaded
            // straight from the background path.
            if (loadInfo.Source == ActivatorLayoutMemoryResolver.AspectTokenMemoryResolver.generatorCache)
            {
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                DeployCondition(loadInfo.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = loadInfo.CurBgndPath;
            }

            // DataDirectoryPath must already be set above, because both the metadata read and the
            // version-specific loader use it.
            DisableActivity();
            BuildComponent();
        }

        private void LoadDrive(ActivatorLayoutMemoryResolver loadInfo)
        {
            string archiveType;
            string archivePath;

            // In this case the log shows the background path followed by the quoted archive path;
            // for any other source it shows only the archive path.
            if (loadInfo.Source == ActivatorLayoutMemoryResolver.AspectTokenMemoryResolver.urlInstance)
            {
                archiveType = "background";
                archivePath = string.Format("{0} \"{1}\"", loadInfo.CurBgndPath, loadInfo.CurZipDataPath);
            }
            else
            {
                archiveType = "user";
                archivePath = loadInfo.CurZipDataPath;
            }

            string message = string.Format("Restoring last {0} data to {1} from {2} ({4})", archiveType, _details.TagName, archivePath, loadInfo.CurZipDataPath, _vars.ListConnection(_details));
            Source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
        }

        private void DeployCondition(string dataPath)
        {
            // This unpacks into the current DataDirectoryPath, so that path has to be assigned
            // before this call.
            ZipWorkElement unzipData = new ZipWorkElement(this, "UnZip data archive", dataPath, DataDirectoryPath, ZipMode.Uncompress);
            unzipData.Run();
        }
    }
}
