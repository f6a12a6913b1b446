/*
 * Keeps two snapshot directories, dataA and dataB, under a user data folder and copies the
 * top-level entries of a given directory into whichever one is the current target, swapping
 * targets after each copy. QuoteSymbol later returns the usable snapshot with the newest write
 * time. A snapshot is usable when it exists, holds at least one subdirectory and has no file named
 * Saving in it. SortForm and LoadWindow share one lock, and the constructor fails if it cannot
 * create both directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;


namespace Project
{
    public class CommandStackRegistryTree
    {
        /// <summary>
        /// Name of the marker file tested by CheckMenuItem; parameters named urlList shadow this
        /// constant, so it is written as CommandStackRegistryTree.urlList.
        /// </summary>
        private const string urlList = "Saving";
        private const string cancelInitialized = "Loading";

        private static readonly SeverityTraceSource parentVersion = new SeverityTraceSource("ProjectBackground", System.Diagnostics.SourceLevels.Warning, true, false);

        /// <summary>
        /// Held by SortForm and LoadWindow so a copy and a clear of the snapshot directories never
        /// overlap.
        /// </summary>
        private readonly object childUrl = new object();

        private DirectoryInfo userDataID;

        private DirectoryInfo categoryID;

        private DirectoryInfo keywordsCount;

        /// <summary>
        /// Directory the next SortForm copies into; it always points at categoryID or
        /// keywordsCount.
        /// </summary>
        private DirectoryInfo queryCache;

        /// <summary>
        /// Starts at the enum's default first member, so the first SortForm moves the target to
        /// keywordsCount.
        /// </summary>
        private DatabaseStreamRegistryTree containerCollection;

        private ActivityFactoryRegistryTree categoryEnabled;

        public CommandStackRegistryTree()
        {
            RebuildImage();
        }

        /// <summary>
        /// Copies into the current target, overwriting same-named files, then swaps the target.
        /// From a fresh instance, copy 1 goes to dataA, copy 2 to dataB and copy 3 to dataA again.
        /// If the copy throws, the exception is logged and rethrown and the target is not swapped.
        /// </summary>
        public void SortForm(string urlList)
        {
            try
            {
                lock (childUrl)
                {
                    // Only the top level is enumerated, lazily; ToList in the copy call turns it
                    // into a list of full paths.
                    DirectoryInfo directoryInfo = new DirectoryInfo(urlList);
                    IEnumerable<FileSystemInfo> infos = directoryInfo.EnumerateFileSystemInfos();
                    // Receives the Saving marker path inside the target before any file is
                    // written, and UnregisterEditor receives the same path after the copy.
                    categoryEnabled.JoinAspect(Path.Combine(queryCache.FullName, CommandStackRegistryTree.urlList));
                    FileSystemFuncs.CopyFiles(infos.Select(HideMethod).ToList(), queryCache.FullName, WriteMode.Overwrite);
                    categoryEnabled.UnregisterEditor(Path.Combine(queryCache.FullName, CommandStackRegistryTree.urlList));
                    if (containerCollection == DatabaseStreamRegistryTree.urlList)
                    {
                        queryCache = keywordsCount;
                        containerCollection = DatabaseStreamRegistryTree.cancelInitialized;
                    }
                    else
                    {
                        queryCache = categoryID;
                        containerCollection = DatabaseStreamRegistryTree.urlList;
                    }
                }
            }
            catch (Exception ex)
            {
                parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CopyToBackground failed with exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Empties both snapshots: an existing one is deleted and recreated by AllocateCommand, and
        /// Create makes any that was missing. Errors are logged and swallowed, and the copy target
        /// is left as it was.
        /// </summary>
        public void LoadWindow()
        {
            lock (childUrl)
            {
                try
                {
                    // Refresh is needed because DirectoryInfo caches Exists and LastWriteTime.
                    categoryID.Refresh();
                    keywordsCount.Refresh();
                    if (categoryID.Exists)
                    {
                        DockingPaneTokenRegistryTree.AllocateCommand(categoryID.FullName);
                    }
                    if (keywordsCount.Exists)
                    {
                        DockingPaneTokenRegistryTree.AllocateCommand(keywordsCount.FullName);
                    }
                    categoryID.Create();
                    keywordsCount.Create();
                }
                catch (Exception ex)
                {
                    parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ClearBackgroundData failed with {0}", ex);
                }
            }
        }

        /// <summary>
        /// Returns null when neither snapshot is usable or on any exception. Example: dataA at
        /// 10:00 and dataB at 10:05 gives dataB. Equal times give dataA because the test is
        /// strictly greater. An unusable dataA leaves minValue at DateTime.MinValue, so any usable
        /// dataB wins.
        /// </summary>
        public DirectoryInfo QuoteSymbol()
        {
            DirectoryInfo result;
            try
            {
                DateTime minValue = DateTime.MinValue;
                categoryID.Refresh();
                keywordsCount.Refresh();
                if (ResolveDockingPane(categoryID.FullName))
                {
                    minValue = categoryID.LastWriteTime;
                    result = categoryID;
                }
                else
                {
                    result = null;
                }
                if (ResolveDockingPane(keywordsCount.FullName) && keywordsCount.LastWriteTime > minValue)
                {
                    result = keywordsCount;
                }
            }
            catch (Exception ex)
            {
                parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetLastSavedDir failed with {0}", ex);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Create does nothing for an existing directory, so earlier snapshots survive
        /// construction; dataA is the first target.
        /// </summary>
        private void RebuildImage()
        {
            try
            {
                userDataID = PaneTokenStubLoader.ToggleConfig(PaneTokenStubLoader.DeleteSolution);
                categoryID = new DirectoryInfo(Path.Combine(userDataID.FullName, "dataA"));
                categoryID.Create();
                keywordsCount = new DirectoryInfo(Path.Combine(userDataID.FullName, "dataB"));
                keywordsCount.Create();
                queryCache = categoryID;
                categoryEnabled = new ActivityFactoryRegistryTree();
            }
            catch (Exception ex)
            {
                parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Cannot create background directories. exception: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Files alone at the top level do not make a directory usable; a subdirectory is required,
        /// and any exception counts as unusable.
        /// </summary>
        private bool ResolveDockingPane(string urlList)
        {
            bool result;
            try
            {
                if (!Directory.Exists(urlList))
                {
                    parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ValidBackgroundData cannot find '{0}'", urlList);
                    result = false;
                }
                else
                {
                    result = (Directory.GetDirectories(urlList).Length > 0 && CheckMenuItem(urlList));
                }
            }
            catch (Exception ex)
            {
                parentVersion.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ValidBackgroundData exception {0}", ex);
                result = false;
            }
            return result;
        }

        private bool CheckMenuItem(string urlList)
        {
            return !File.Exists(Path.Combine(urlList, CommandStackRegistryTree.urlList));
        }

        private static string HideMethod(FileSystemInfo urlList)
        {
            return urlList.FullName;
        }

        private enum DatabaseStreamRegistryTree
        {
            urlList,
            cancelInitialized
        }
    }
}
