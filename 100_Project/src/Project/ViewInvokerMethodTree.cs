/*
 * Captures, once at construction, the current showfile path, whether that file exists, whether it
 * sits on a drive other than C or D, and the last saved background directory. It then picks a
 * restore source from these values. Nothing is refreshed afterwards, so a new instance is needed
 * to see later changes. DisableDirectory is true whenever the chosen source is not the first enum
 * member.
 */
namespace Project
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.Severity;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// An object that contains the parameters that contain the restore parameters if any.
    /// </summary>
    internal class ViewInvokerMethodTree
    {
        private readonly SeverityTraceSource traceSource;

        private readonly DirectoryInfo backgroundDir;

        private bool zipDataExists;

        private bool backgroundExists;

        /// <summary>
        /// Stays at DateTime.MinValue when the project path is not valid, so any existing
        /// background directory counts as newer.
        /// </summary>
        private DateTime lastSavedTime;

        /// <summary>Initializes a new instance of the <see cref="ViewInvokerMethodTree"/> class.</summary>
        /// <param name="traceSource">A TraceSource to use.</param>
        public ViewInvokerMethodTree(SeverityTraceSource traceSource)
        {
            // backgroundDir must be assigned before Init runs, since Init and IsBackgroundNewer
            // read it.
            this.traceSource = traceSource;

            // Get the current background directory.
            backgroundDir = Singleton<Project>.Instance.Server.Background.GetLastSavedDir();

            // Initialize properties.
            Init();
        }

        public string CurZipDataPath { get; private set; }

        public string CurBgndPath { get; private set; }

        public bool ZipDataIsMissingDuringBoot { get; private set; }

        public bool ZipDataOnUsb { get; private set; }

        public RegistryEditorMethodTree Source { get; private set; }

        public bool DisableDirectory => Source != RegistryEditorMethodTree.outputCollection;

        private void Init()
        {
            try
            {
                CurZipDataPath = Singleton<Project>.Instance.Server.State.ProjectPath;
                lastSavedTime = Singleton<Project>.Instance.Server.State.ProjectPathValid ? Singleton<Project>.Instance.Server.State.Metadata.LastSavedTime : DateTime.MinValue;
                // These steps depend on their order: IsZipDataMissing reads ZipDataOnUsb and
                // zipDataExists, and DetermineSource reads all of them.
                zipDataExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot = IsZipDataMissing();
                if ((backgroundDir != null) && backgroundDir.Exists)
                {
                    // When the directory is null or absent, CurBgndPath stays null and
                    // backgroundExists stays false.
                    CurBgndPath = backgroundDir.FullName;
                    backgroundExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                Source = DetermineSource();
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so construction fails instead of leaving
                // partly set state.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", e);
                throw;
            }
        }

        private RegistryEditorMethodTree DetermineSource()
        {
            // Data missing during boot takes precedence even over a newer background; otherwise a
            // background newer than the last save is chosen before the zip file.
            if (ZipDataIsMissingDuringBoot)
            {
                return RegistryEditorMethodTree.outputCollection;
            }

            if (IsBackgroundNewer())
            {
                return RegistryEditorMethodTree.childWrapper;
            }

            return zipDataExists ? RegistryEditorMethodTree.previousLine : RegistryEditorMethodTree.outputCollection;
        }

        private bool IsZipDataOnUsb()
        {
            // An empty path counts as drive c; for example E:\show.zip gives e and is reported as
            // on USB, while D:\show.zip is not.
            var drive = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            return !(drive == "c") && !(drive == "d");
        }

        private bool IsBackgroundNewer()
        {
            return backgroundExists && backgroundDir.LastWriteTime > lastSavedTime;
        }

        private bool IsZipDataMissing()
        {
            var clientsAbsent = !Singleton<Project>.Instance.Server.Clients.CloneOutline();
            // All three conditions must hold, so data on drive C or D is never reported missing.
            return ZipDataOnUsb && !zipDataExists && clientsAbsent;
        }

        public enum RegistryEditorMethodTree
        {
            outputCollection,
            childWrapper,
            previousLine
        }
    }
}
