/*
 * An assigner function that shows a file browser for exporting events to ".event" files and
 * importing them back. The constructor builds a nested FileBrowserCommandHandler, refreshes it and
 * subscribes to showfile command details, so that a Load command refreshes the browser again. All
 * display input goes to that handler. File commands go to its base class. Lists of event unique
 * ids are serialized with a protobuf RuntimeTypeModel into the left pane's directory. Lists of
 * file names are deserialized into new Events and passed to EventManager.ShowPath. The outer class
 * gives the handler its display side through the IFileBrowserDisplayHandler members SendBrowseData
 * and ReportError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ProtoBuf.Meta;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class DiskTableActivityQueue : AssignerFunction, IFileBrowserDisplayHandler
    {
        /// <summary>
        /// File extension used by the browser's filter list and by AllocateQueue; AllocateQueue
        /// also writes ".event" and "*.event" as literals, so those must change together with this
        /// constant.
        /// </summary>
        private const string sessionLengthAndcurrentKeywords = ".event";

        private readonly EditorSetActivityQueue optionsEnabledAndcurrentKeywords;

        /// <summary>
        /// Convenience overload that builds the FunctionId from a name, a regularity and two ints,
        /// then chains to the main constructor with the same defaults.
        /// </summary>
        public DiskTableActivityQueue(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DisplayAs nodeLength = DisplayAs.FileBrowser, ValueEventArgs nextReason = null,
            InputValidity parentQuery = InputValidity.Change, OutputValidity previousOutput = OutputValidity.Constant, DisplayUnits namesSet = DisplayUnits.Transition, LedColourType outputID = LedColourType.Clear, bool childNode = true)
            : this(new FunctionId(queryHeader, currentKeywords, firstUserData, timerMap), nodeLength, nextReason, parentQuery, previousOutput, namesSet, outputID, childNode) { }

        public DiskTableActivityQueue(FunctionId queryHeader, DisplayAs currentKeywords = DisplayAs.FileBrowser, ValueEventArgs firstUserData = null, InputValidity timerMap = InputValidity.Change,
            OutputValidity nodeLength = OutputValidity.Constant, DisplayUnits nextReason = DisplayUnits.Transition, LedColourType parentQuery = LedColourType.Clear, bool previousOutput = true)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason, parentQuery, previousOutput)
        {
            // The handler gets this object as its display handler, a SymbolTypeActivityQueue for
            // naming items, and a true flag for its base class.
            optionsEnabledAndcurrentKeywords = new EditorSetActivityQueue(this, new SymbolTypeActivityQueue(), true);
            optionsEnabledAndcurrentKeywords.UpdateBrowser();
            // Runs after the handler is assigned, because FindServer calls UpdateBrowser on it.
            LoadTemplate();
        }

        protected override void Input(ValueEventArgs e) => optionsEnabledAndcurrentKeywords.InputFromDisplay(e);

        public void SendBrowseData(ValueEventArgs guiData) => SendToDisplays(guiData);

        public void ReportError(string errorStr) => AllSendMessage(new ErrorMsgEventArgs(errorStr, MsgAssignerArgs.StatusMessageDuration.Long));

        private void LoadTemplate()
        {
            // The listener control is assigned by name to the global "ShowfileCommandDetails"
            // function, so its DisplayChanged event reports that function's command details to
            // FindServer.
            AutoEventAssignerControl e = new AutoEventAssignerControl("EventManagerShowfileCommandStatusListener", AssignerRegularity.ControlList, 0, 0);
            e.DisplayChanged += FindServer;
            Assigner.TheAssigner.AssignByName(e, "ShowfileCommandDetails", AssignerRegularity.NameList, 0, 0, AssignerFunctionLocation.Global);
        }

        private void FindServer(object queryHeader, System.EventArgs currentKeywords)
        {
            // Only Load commands refresh the browser, so the listing matches the disk after a
            // showfile load; other command types and other event args are ignored.
            if (currentKeywords is CommandDetailsValueEventArgs e && e.CmdType == CommandType.Load)
            {
                optionsEnabledAndcurrentKeywords.UpdateBrowser();
            }
        }

        /// <summary>
        /// Metadata reader that trims only the final extension from item names and uses the
        /// executable's directory as the system templates directory.
        /// </summary>
        private class SelectionFactoryActivityQueue : FileMetadataReader
        {
            public SelectionFactoryActivityQueue() { }

            protected override string GetNameWithoutExtensions(string itemName) => PRIRORA.TalbeVik.Platform.FileSystem.FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);

            protected override string GetSystemTemplatesDirPath() => ProcessUtil.ExecutableDirectory;
        }

        private class EditorSetActivityQueue : FileBrowserCommandHandler
        {
            /// <summary>
            /// Each handler owns a private type model, so the subtype registration below affects
            /// only this import and export path.
            /// </summary>
            private readonly RuntimeTypeModel outputTokenAndcurrentKeywords = TypeModel.Create();

            public EditorSetActivityQueue(IFileBrowserDisplayHandler queryHeader, DisplayNameCreator currentKeywords, bool firstUserData)
                : base(queryHeader, currentKeywords, firstUserData)
            {
                // Registers EventMemento as subtype 100 of ProjectMemento in this model; the
                // number is written into every exported file, so changing it would stop existing
                // files from deserializing.
                outputTokenAndcurrentKeywords[typeof(ProjectMemento)].AddSubType(100, typeof(Event.EventMemento));

                // User and system top-level directories are both the event import/export
                // directory.
                UserTopLevelDir = SystemFilePaths.EventManagerImportExportDir;
                SystemTopLevelDir = UserTopLevelDir;

                ChangeDisk(BrowserPaneType.Lhs, FileSystemFuncs.DiskMgr.UserDataDriveName);
                ChangeDisk(BrowserPaneType.Rhs, FileSystemFuncs.DiskMgr.UserDataDriveName);

                m_guiData = new FileNavigatorAssignerArgs
                {
                    BrowserIsEnabled = true
                };

                MdReader = new SelectionFactoryActivityQueue();

                // Creates the import/export directory if needed; a failure is only traced, and
                // construction continues.
                TogglePartition();
            }

            protected override List<string> GetExtensionFilterList() =>
                new List<string>
                {
                    sessionLengthAndcurrentKeywords
                };

            private void TogglePartition()
            {
                try
                {
                    Directory.CreateDirectory(SystemFilePaths.EventManagerImportExportDir);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, "Unable to create patching import export directory with {0}",
                        ex);
                }
            }

            /// <summary>
            /// Picks a free path for the name in the directory. If "name.event" is taken, it tries
            /// "name (1).event", "name (2).event" and so on, up to the number of files matching
            /// "name*.event", with a final fallback of count+1. Example: with "Show.event" and
            /// "Show (1).event" present, the count is 2, i=1 is taken and "Show (2).event" is
            /// returned.
            /// </summary>
            private string AllocateQueue(string queryHeader, string currentKeywords)
            {
                string text = Path.Combine(queryHeader, currentKeywords + sessionLengthAndcurrentKeywords);
                if (!File.Exists(text))
                {
                    return text;
                }

                var list = Directory.GetFiles(queryHeader, currentKeywords + "*.event").ToList();
                for (var i = 1; i <= list.Count; i++)
                {
                    var nodeLength = new { queryHeader = string.Format("{0} ({1})", currentKeywords, i) };
                    nodeLength = new
                    {
                        queryHeader = Path.Combine(queryHeader, nodeLength.queryHeader + ".event")
                    };
                    if (list.FirstOrDefault(x => x.Equals(nodeLength.queryHeader)) == null)
                    {
                        return nodeLength.queryHeader;
                    }
                }

                return Path.Combine(queryHeader, $"{currentKeywords} ({list.Count + 1}).event");
            }

            /// <summary>
            /// Routes display input. File commands go to the base handler and stop there. Int lists
            /// export events. String lists import files.
            /// </summary>
            public override void InputFromDisplay(ValueEventArgs valEvArg)
            {
                if (valEvArg is FileCmdAssignerArgs)
                {
                    base.InputFromDisplay(valEvArg);
                    return;
                }

                if (valEvArg is IntListValueEventArgs e)
                {
                    // Exports are written into the left pane's current directory.
                    var value = m_guiData.LhsBrowseDir.ItemFullPath;
                    foreach (var item in e.IntListValue.Select(x => Singleton<EventManager>.Instance.FindEventByUniqueId(x)).ToList())
                    {
                        var text = AllocateQueue(value, item.Name);
                        var memento = item.CreateMemento();
                        // Truncate overwrites a file that already exists; AllocateQueue normally
                        // returns an unused path, so Create is the usual mode.
                        var fileMode = File.Exists(text) ? FileMode.Truncate : FileMode.Create;
                        using (var stream = new FileStream(text, fileMode, FileAccess.Write, FileShare.None, 16384, FileOptions.None))
                        {
                            outputTokenAndcurrentKeywords.Serialize(stream, (Event.EventMemento)memento);
                        }
                    }

                    // Refreshes once after every file is written, so the new files appear in the
                    // listing.
                    UpdateBrowser();
                }

                if (valEvArg is StringListValueEventArgs i)
                {
                    // Import names are read relative to the left pane's current directory.
                    var text2 = m_guiData.LhsBrowseDir.ItemFullPath;
                    foreach (var item2 in i.StringListValue)
                    {
                        var path = Path.Combine(text2, item2);
                        if (File.Exists(path))
                        {
                            using (var stream2 = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var memento2 = (Event.EventMemento)outputTokenAndcurrentKeywords.Deserialize(stream2, null, typeof(Event.EventMemento));
                                // Finds where the bare file name starts: after the last separator
                                // of either style, or 0 if there is none. Because of the clamp to
                                // 0, a separator at index 0 looks the same as no separator, which
                                // is why item2[0] is checked. Examples: "sub/Show.event" gives 4,
                                // "/Show.event" gives 1 and "Show.event" gives 0.
                                var num = Math.Max(Math.Max(item2.LastIndexOf(Path.DirectorySeparatorChar), item2.LastIndexOf(Path.AltDirectorySeparatorChar)), 0);
                                if (num > 0 || item2[0] == Path.DirectorySeparatorChar || item2[0] == Path.AltDirectorySeparatorChar)
                                {
                                    num++;
                                }

                                var num2 = item2.LastIndexOf('.');
                                // The event name is the text between the name start and the last
                                // dot, e.g. "Show" from "sub/Show.event"; the memento and that
                                // name build a new Event, which is handed to the event manager.
                                var path2 = new Event(memento2, item2.Substring(num, num2 - num), true);
                                Singleton<EventManager>.Instance.ShowPath(path2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits each item name at its last dot. Directories show their raw name; files show the
        /// display name from their metadata.
        /// </summary>
        private class SymbolTypeActivityQueue : DisplayNameCreator
        {
            public SymbolTypeActivityQueue() { }

            public override void MakeDisplayName(DirItem di)
            {
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
