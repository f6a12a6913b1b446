using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace Project
{
    /// <summary>
    /// Processes the parameters for ClientRestoreManager
    /// </summary>
    internal class TextFileInfoRegistryTree
    {
        /// <summary>
        /// The different types of backup source available.
        /// </summary>
        public enum XmlFileProviderRegistryTree
        {
            /// <summary>
            /// No source, or source invalid, so no restore possible
            /// </summary>
            urlList,
            /// <summary>
            /// Backup source is showfile
            /// </summary>
            cancelInitialized,
            /// <summary>
            /// Backup source is zip file
            /// </summary>
            parentVersion
        }

        /// <summary>
        /// Create and initialize restore parameters in case of boot problems.
        /// </summary>
        public TextFileInfoRegistryTree(SeverityTraceSource traceSource)
        {
            this.traceSource = traceSource;
            // The content directory is fetched before Initialize because DetermineSource and
            // IsContentNewerThanZip read it.
            contentDirectory = Singleton<NodeRegistryTree>.Instance.Server.Background.QuoteSymbol();

            Initialize();
        }

        /// <summary>
        /// The zip showfile location to restore from.
        /// </summary>
        public string CurZipDataPath
        {
            get { return zipDataPath; }
            private set { zipDataPath = value; }
        }

        /// <summary>
        /// The content directory to restore from.
        /// </summary>
        public string CurBgndPath
        {
            get { return bgndPath; }
            private set { bgndPath = value; }
        }

        /// <summary>
        /// True if we need to restore and detect missing usb drives.
        /// </summary>
        public bool ZipDataIsMissingDuringBoot
        {
            get { return zipDataIsMissingDuringBoot; }
            private set { zipDataIsMissingDuringBoot = value; }
        }

        /// <summary>
        /// True if the zip is on a usb drive.
        /// </summary>
        public bool ZipDataOnUsb
        {
            get { return zipDataOnUsb; }
            private set { zipDataOnUsb = value; }
        }

        /// <summary>
        /// Whether to try to restore from content directory or the zip file.
        /// </summary>
        public XmlFileProviderRegistryTree Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// If any restore source is valid.
        /// </summary>
        public bool SplitStore
        {
            get
            {
                // Any source other than urlList counts as restorable.
                return !(Source == XmlFileProviderRegistryTree.urlList);
            }
        }

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private readonly SeverityTraceSource traceSource;

        /// <summary>
        /// The directory to restore from.
        /// </summary>
        private readonly DirectoryInfo contentDirectory;

        /// <summary>
        /// If the zip file to restore from exists.
        /// </summary>
        private bool zipExists;

        /// <summary>
        /// If the content folder to restore from exists.
        /// </summary>
        private bool contentExists;

        /// <summary>
        /// The path to the zip file to restore from.
        /// </summary>
        private string zipDataPath;

        /// <summary>
        /// The path to the content folder to restore from.
        /// </summary>
        private string bgndPath;

        /// <summary>
        /// Flag for whether a restore is needed and the zip file is on the missing drive.
        /// </summary>
        private bool zipDataIsMissingDuringBoot;

        /// <summary>
        /// Flag for whether the zip file is on a usb drive.
        /// </summary>
        private bool zipDataOnUsb;

        /// <summary>
        /// The type of backup source available.
        /// </summary>
        private XmlFileProviderRegistryTree source;

        /// <summary>
        /// Initialize restore parameters in case of boot problems.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Fetch information on the zip and content locations
                CurZipDataPath = Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol;
                // zipExists must be set before IsZipOnUsb and IsUsbMissingDuringBoot, and before
                // DetermineSource reads it.
                zipExists = File.Exists(CurZipDataPath);
                ZipDataOnUsb = IsZipOnUsb();

                // This depends on ZipDataOnUsb having been set on the line above.
                ZipDataIsMissingDuringBoot = IsUsbMissingDuringBoot();
                if (contentDirectory != null && contentDirectory.Exists)
                {
                    CurBgndPath = contentDirectory.FullName;
                    // contentExists stays false when the directory is null or missing, so the
                    // content source is never chosen then.
                    contentExists = !string.IsNullOrWhiteSpace(CurBgndPath);
                }

                // Which source to backup from?
                Source = DetermineSource();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ClientRestoreParameters.Init: encountered exception: {0}", ex);
                // The exception is rethrown after logging, so the constructor fails and no
                // half-built parameters remain.
                throw;
            }            
        }

        /// <summary>
        /// Determines where to restore from.
        /// </summary>
        /// <returns>Enum value indicating type of restore location detected.</returns>
        private XmlFileProviderRegistryTree DetermineSource()
        {
            // A zip on a missing USB drive blocks both sources, even newer content, so no restore
            // happens from the wrong data.
            if (ZipDataIsMissingDuringBoot)
            {
                return XmlFileProviderRegistryTree.urlList;
            }
            // Content is preferred only when it is newer than the zip; with no zip, any existing
            // content wins because the zip time is MinValue.
            if (contentExists && IsContentNewerThanZip())
            {
                return XmlFileProviderRegistryTree.cancelInitialized;
            }
            if (zipExists)
            {
                return XmlFileProviderRegistryTree.parentVersion;
            }

            return XmlFileProviderRegistryTree.urlList;
        }

        /// <summary>
        /// Simple helper method to check whether the Zip is/will be on the usb drive.
        /// </summary>
        /// <returns>True if the zip is on a usb drive.</returns>
        private bool IsZipOnUsb()
        {
            // If no zip file location is set, treat it as drive 'c' -> no worry
            string deviceID = string.IsNullOrWhiteSpace(CurZipDataPath) ? "c" : Path.GetPathRoot(CurZipDataPath)[0].ToString().ToLower();

            // Any drive letter except c or d counts as removable. A UNC path root such as
            // "\\server\share" gives "\", which also counts as USB.
            return deviceID != "c" && deviceID != "d";
        }

        /// <summary>
        /// Determines if the presently existing folder (content) is newer than the same Zip File.
        /// </summary>
        /// <returns>True if the content is newer than the zip.</returns>
        private bool IsContentNewerThanZip()
        {
            // If a zip exists, get its last write time
            DateTime zipFileTime = zipExists ? File.GetLastWriteTime(CurZipDataPath) : DateTime.MinValue;

            // Equal timestamps favour the zip.
            return contentExists && contentDirectory.LastWriteTime > zipFileTime;
        }

        /// <summary>
        /// Checks whether a restore is required and whether the drives are present.
        /// </summary>
        /// <returns>Whether the missing usb drive just delayed the normal startup restore check.</returns>
        private bool IsUsbMissingDuringBoot()
        {
            // If the USB has not been detected at this point
            var usbMissing = !Singleton<NodeRegistryTree>.Instance.Server.Clients.ProcessNetwork();

            // The missing-drive state is reported only when the zip is expected on USB and cannot
            // be found; otherwise the drive check result is ignored.
            if (ZipDataOnUsb && !zipExists)
            {
                return usbMissing;
            }
            return false;
        }
    }
}
