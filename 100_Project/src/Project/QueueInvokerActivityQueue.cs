/*
 * Works out, once at construction, whether data can be restored to a client and from where. The
 * constructor takes the last saved background directory and calls Init, which reads the server's
 * project path and last save time, checks whether the project file exists and whether it sits on a
 * removable drive, and then picks a Source. Callers read Source, ClearView and the two flags
 * afterwards; all setters are private, so the result is fixed for the object's lifetime.
 */
namespace Project
{
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.IO;

    /// <summary>
    /// Holds all the parameters we'll need to complete a restore for a single client.
    /// </summary>
    internal class QueueInvokerActivityQueue
    {
        #region Pertinent info

        /// <summary>Stored so caller can check for common errors.</summary>
        public Boolean ZipDataIsMissingDuringBoot
        {
            get => zipDataIsMissingDuringBoot;
            private set => zipDataIsMissingDuringBoot = value;
        }

        public Boolean ZipDataOnUsb
        {
            get => zipDataOnUsb;
            private set => zipDataOnUsb = value;
        }

        /// <summary>This is the sole result...</summary>
        public PageQueueActivityQueue Source
        {
            get => source;
            private set => source = value;
        }
        public Boolean ClearView
        {
            // True for either restorable source; false only when Source is queryHeader.
            get => Source != PageQueueActivityQueue.queryHeader;
        }
        #endregion // Pertinent info

        #region Private members

        private void Init()
        {
            try
            {
                // Each step depends on the ones before it: the USB check reads CurZipDataPath, the
                // boot check reads ZipDataOnUsb and zipDataExists, and DetermineSource reads every
                // flag, so reordering these assignments changes the result.
                CurZipDataPath   = Singleton<Project>.Instance.Server.State.ProjectPath;
                // Without a valid project path the last save time is DateTime.MinValue, so any
                // existing background directory counts as newer.
                lastSavedTime = Singleton<Project>.Instance.Server.State.ProjectPathValid
                           ? Singleton<Project>.Instance.Server.State.Metadata.LastSavedTime
                           : DateTime.MinValue;
                zipDataExists  = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipDataOnUsb();
                ZipDataIsMissingDuringBoot  = IsZipDataMissingDuringBoot();

                if ( lastSavedDir != null && lastSavedDir.Exists )
                {
                    // bgndDataValid is true only when the directory exists and has a non-blank
                    // full name, which IsBackgroundDataNewer relies on before touching
                    // lastSavedDir.
                    bgndDataValid = !String.IsNullOrWhiteSpace(CurBgndPath = lastSavedDir.FullName);
                }

                Source = DetermineSource();
            }
            catch (Exception x)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "ClientRestoreParameters.Init: encountered exception: {0}", x);
                // Logged and rethrown, so a failure here propagates out of the constructor.
                throw;
            }
        }

        private PageQueueActivityQueue DetermineSource()
        {
            // Checks run in priority order: a project file missing from a USB drive blocks any
            // restore even when newer background data exists, then newer background data wins over
            // the project file. For example, background written after the last save gives
            // currentKeywords; older background with the project file present gives firstUserData.
            if ( ZipDataIsMissingDuringBoot )
            {
                return PageQueueActivityQueue.queryHeader;
            }

            if ( IsBackgroundDataNewer() )
            {
                return PageQueueActivityQueue.currentKeywords;
            }

            if ( zipDataExists )
            {
                return PageQueueActivityQueue.firstUserData;
            }

            return PageQueueActivityQueue.queryHeader;
        }

        private Boolean IsZipDataOnUsb()
        {
            // A blank path counts as drive c; otherwise the first character of the path root is
            // taken, so "E:\shows\a.zip" gives "e" and counts as USB, while c and d never do.
            var driveLetter = String.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            return driveLetter != "c" && driveLetter != "d";
        }

        private Boolean IsBackgroundDataNewer()
        {
            // The bgndDataValid check comes first so lastSavedDir is only dereferenced when it was
            // found to exist.
            return   bgndDataValid &&  lastSavedDir.LastWriteTime > lastSavedTime;
        }

        private Boolean IsZipDataMissingDuringBoot()
        {
            // The file counts as missing during boot only when it should be on a USB drive, is
            // absent, and this DeleteNetwork call returns false.
            var pathValid =  !Singleton<Project>.Instance.Server.Clients.DeleteNetwork();
            return ZipDataOnUsb && !zipDataExists && pathValid;
        }
        #endregion // Private members

        #region Private data

        private readonly SeverityTraceSource trace;
        private readonly DirectoryInfo lastSavedDir;
        private Boolean zipDataExists;
        private Boolean bgndDataValid;
        private DateTime lastSavedTime;
        private String curZipDataPath;
        private String curBgndPath;
        private Boolean zipDataIsMissingDuringBoot;
        private Boolean zipDataOnUsb;
        private PageQueueActivityQueue source;
        #endregion // Private data

        public QueueInvokerActivityQueue(SeverityTraceSource trace)
        {
            this.trace = trace;
            lastSavedDir = Singleton<Project>.Instance.Server.Background.GetLastSavedDir();
            Init();
        }

        #region Enumerations

        public enum PageQueueActivityQueue
        {
            /// <summary>Not possible to carry out the restore</summary>
            queryHeader,
            /// <summary>Will do a restore from current project</summary>
            currentKeywords,
            /// <summary>Will do a restore from the showfile on disk</summary>
            firstUserData
        }
        #endregion // Enumerations

        #region Properties

        /// <summary>Check to see if it's valid</summary>
        public String CurZipDataPath
        {
            get => curZipDataPath;
            private set => curZipDataPath = value;
        }

        /// <summary>Validity determined by <see cref="bgndDataValid"/>.</summary>
        public String? CurBgndPath
        {
            get => curBgndPath;
            private set => curBgndPath = value;
        }
        #endregion // Properties
    }
}
