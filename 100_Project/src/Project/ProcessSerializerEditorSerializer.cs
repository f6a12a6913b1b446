/*
 * Works out once, at construction, where a client's data would be restored from. It reads the
 * project's current zip data path, its last saved time and the server's last saved background
 * directory. Source is one of three values: no restore, restore from the background directory, or
 * restore from the zip data. OrderTreeNode is true unless Source is no restore. All setters are
 * private, so the result is fixed for the object's life.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project {

    internal class ProcessSerializerEditorSerializer {
        /// <summary>
        /// In order, the values mean: no restore, the background directory is newer than the last
        /// save, and the zip data file exists.
        /// </summary>
        public enum BitmapLoaderEditorSerializer {
            parentUri,
            cancelAvailable,
            containerDisposed
        }

        private readonly SeverityTraceSource trace;

        private readonly DirectoryInfo lastSavedDir;
        private bool zipDataExists;
        private bool bgndDirValid;
        private DateTime lastSavedTime;
        private string curZipDataPath;
        private string curBgndPath;
        private bool zipDataIsMissingDuringBoot;
        private bool zipDataOnUsb;
        private BitmapLoaderEditorSerializer source;

        public ProcessSerializerEditorSerializer(SeverityTraceSource trace)
        {
            this.trace = trace;

            // This is read before Init so that BackgroundIsNewer and CurBgndPath can use it. It
            // may be null, which leaves CurBgndPath unset.
            lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();

            Init();
        }

        public string CurZipDataPath {
            get {
                return curZipDataPath;
            }
            private set {
                curZipDataPath = value;
            }
        }

        public string CurBgndPath {
            get {
                return curBgndPath;
            }
            private set {
                curBgndPath = value;
            }
        }

        public bool ZipDataIsMissingDuringBoot {
            get {
                return zipDataIsMissingDuringBoot;
            }
            private set {
                zipDataIsMissingDuringBoot = value;
            }
        }

        public bool ZipDataOnUsb {
            get {
                return zipDataOnUsb;
            }
            private set {
                zipDataOnUsb = value;
            }
        }

        public BitmapLoaderEditorSerializer Source {
            get {
                return source;
            }
            private set {
                source = value;
            }
        }

        public bool OrderTreeNode {
            get {
                return Source != BitmapLoaderEditorSerializer.parentUri;
            }
        }

        private void Init() {
            try {
                CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
                // When the project path is not valid, the saved time falls to DateTime.MinValue,
                // so any existing background directory then counts as newer.
                lastSavedTime = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid
                  ? Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.LastSavedTime
                  : DateTime.MinValue;

                // Order matters: zipDataExists and ZipDataOnUsb are set before
                // IsZipDataMissingDuringBoot, which reads both.
                zipDataExists = File.Exists( CurZipDataPath );
                ZipDataOnUsb = IsZipDataOnRemovableDrive();
                ZipDataIsMissingDuringBoot = IsZipDataMissingDuringBoot();
                if (lastSavedDir != null && lastSavedDir.Exists ) {
                    CurBgndPath = lastSavedDir.FullName;
                    // bgndDirValid stays false when the directory is missing, so BackgroundIsNewer
                    // never touches lastSavedDir in that case.
                    bgndDirValid = !string.IsNullOrWhiteSpace( CurBgndPath );
                }

                Source = DetermineSource();
            }
            catch ( Exception e ) {
                trace.TraceEvent( TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", e );
                // The exception is rethrown after logging, so the constructor fails rather than
                // returning a half-set object.
                throw;
            }
        }

        private BitmapLoaderEditorSerializer DetermineSource() {
            // Precedence: missing USB data beats a newer background, which beats existing zip
            // data; with none of these, there is no restore.
            if ( ZipDataIsMissingDuringBoot ) return BitmapLoaderEditorSerializer.parentUri; //don't restore at all
            if ( BackgroundIsNewer() ) return BitmapLoaderEditorSerializer.cancelAvailable;

            return zipDataExists ? BitmapLoaderEditorSerializer.containerDisposed : BitmapLoaderEditorSerializer.parentUri;
        }

        private bool IsZipDataOnRemovableDrive() {
            // Takes the lower-cased first character of the path root, treating a blank path as
            // drive c. For example, E:\Shows\a.zip gives e and counts as removable, while anything
            // on c or d does not.
            string drive = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();
            return (drive != "c" && drive != "d");
        }

        private bool BackgroundIsNewer() {
            // The comparison is strict, so a directory written at exactly the last saved time does
            // not count as newer.
            return (bgndDirValid && lastSavedDir.LastWriteTime > lastSavedTime);
        }

        private bool IsZipDataMissingDuringBoot() {
            // The server counts as booting whenever Server.Clients.QuoteTreeNode returns false.
            bool booting = !Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.QuoteTreeNode();
            // Zip data counts as missing only if it is on a removable drive and absent while
            // booting.
            return ZipDataOnUsb && !zipDataExists && booting;
        }
    }
}
