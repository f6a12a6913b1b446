/*
 * Lets a display browse, export and import event files with the .event extension. The outer
 * assigner function owns an EventFileBrowser: display input flows into the browser's
 * InputFromDisplay, and the browser reports back through SendBrowseData and ReportError, which
 * forward to the displays. Exporting serialises the mementos of selected events with protocol
 * buffers into uniquely named files in the left pane's directory, and importing deserialises
 * chosen files back into Event objects and hands them to the EventManager. A listener on the
 * showfile command status refreshes the listing after each user load, and EventDisplayNameCreator
 * labels files by their metadata display name rather than their file name.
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
    class ControlTableDriveConverter : AssignerFunction, IFileBrowserDisplayHandler
    {
        #region Constructors

        /// <summary>
        /// Builds a FunctionId from the name, regularity, index and regular values and leaves all
        /// setup to the FunctionId constructor.
        /// </summary>
        public ControlTableDriveConverter(string name, AssignerRegularity regularity, int index, int regular,
            DisplayAs displayType = DisplayAs.DisplayAsSwitch,ValueEventArgs controlDefaultValue = null,
            InputValidity inputValidity = InputValidity.InputValid,
            OutputValidity outputValidity = OutputValidity.OutputValid,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
            LedColourType initialLedColour = LedColourType.NotSet,
            bool needToPersist = true)
            :
            this(new FunctionId(name, regularity, index, regular),
                displayType,
                controlDefaultValue, inputValidity, outputValidity,
                displayUnits, initialLedColour, needToPersist)
        {
        }

        public ControlTableDriveConverter(FunctionId netFunId, DisplayAs displayType = DisplayAs.DisplayAsSwitch,
            ValueEventArgs controlDefaultValue = null,
            InputValidity inputValidity = InputValidity.InputValid,
            OutputValidity outputValidity = OutputValidity.OutputValid,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
            LedColourType initialLedColour = LedColourType.NotSet,
            bool needToPersist = true)
            : base(netFunId, displayType, controlDefaultValue, inputValidity,
            outputValidity, displayUnits, initialLedColour, needToPersist)
        {
            // The browser is created before the listener is registered, so m_FPB is set by the
            // time the listener's handler can call UpdateBrowser on it; the first UpdateBrowser
            // fills the listing before any user load arrives.
            m_FPB = new EventFileBrowser(this, new EventDisplayNameCreator(), true);
            m_FPB.UpdateBrowser();
            RegisterShowfileCommandListener();
        }

        #endregion

        #region AssignerFunction

        protected override void Input(ValueEventArgs e)
        {
            // Every display value, whether a file command, an export id list or an import name
            // list, goes to the browser to be sorted out.
            m_FPB.InputFromDisplay(e);
        }

        #endregion

        #region IFileBrowserDisplayHandler

        /// <summary>
        /// Called by the browser through IFileBrowserDisplayHandler to push its listing state out
        /// to the displays.
        /// </summary>
        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void ReportError(string errorStr)
        {
            // Browser errors reach every display as a long-duration status message.
            AllSendMessage(new ErrorMsgEventArgs(errorStr, PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        #endregion

        #region member functions

        /// <summary>
        /// The only extension the browser lists, and the one given to every exported file.
        /// </summary>
        private const string EventExtension = ".event";
        private readonly EventFileBrowser m_FPB;

        private void RegisterShowfileCommandListener()
        {
            // Creates a per-event control and assigns it by name to the per-console
            // ShowfileCommandDetails function on the audio server; that function's changes then
            // arrive in OnShowfileCommandDisplayChanged.
            var listener = new AutoEventAssignerControl("EventManagerShowfileCommandStatusListener", AssignerRegularity.PerEvent, 0, 0);
            listener.DisplayChanged += OnShowfileCommandDisplayChanged;
            Assigner.TheAssigner.AssignByName(listener, "ShowfileCommandDetails", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        private void OnShowfileCommandDisplayChanged(object sender, EventArgs args)
        {
            var details = args as CommandDetailsValueEventArgs;
            // Only a user load refreshes the listing; other command types, and args that are not
            // CommandDetailsValueEventArgs, are ignored.
            if (details != null && details.CmdType == CommandType.UserLoad)
            {
                m_FPB.UpdateBrowser();
            }
        }

        /// <summary>
        /// Trims names with GetNameWithoutFinalExtension and looks for system templates in the
        /// executable's directory.
        /// </summary>
        class EventMetadataReader : FileMetadataReader
        {
            public EventMetadataReader()
            {
            }

            protected override string GetNameWithoutExtensions(string s)
            {
                return FileExtensionUtilsEx.GetNameWithoutFinalExtension(s);
            }

            protected override string GetSystemTemplatesDirPath()
            {
                return ProcessUtil.ExecutableDirectory;
            }
        }

        class EventFileBrowser : FileBrowserCommandHandler
        {
            /// <summary>
            /// A separate protobuf runtime model, so the subtype registration below affects only
            /// this browser's serialisation and not the default model.
            /// </summary>
            private readonly RuntimeTypeModel m_ProtoBufTypeModel = TypeModel.Create();

            public EventFileBrowser(IFileBrowserDisplayHandler controller,
                DisplayNameCreator displayNameCreator, bool useMetaDataPanel)
                : base(controller, displayNameCreator, useMetaDataPanel)
            {
                // required because FileBrowserCommandHandler dynamically 
                // loads the mementos to populate the UIName field
                // this is necessary to sort by the UIName not the file name 
                // in this instance they are the same but may be different in future
                m_ProtoBufTypeModel[typeof(ProjectMemento)].AddSubType(100, typeof(Event.EventMemento));

                // User and system views are both rooted at the event import/export directory, and
                // both panes start on the user data drive.
                UserTopLevelDir = SystemFilePaths.EventManagerImportExportDir;
                SystemTopLevelDir = UserTopLevelDir;
                ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
                ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
                m_guiData = new FileNavigatorAssignerArgs();
                m_guiData.BrowserIsEnabled = true;
                MdReader = new EventMetadataReader();
                // Runs last, after the directories are set; a failure is only traced, so
                // construction still completes.
                CreateImportExportDirectory();
            }

            protected override List<string> GetExtensionFilterList()
            {
                return new List<string> {EventExtension};
            }

            private void CreateImportExportDirectory()
            {
                try
                {
                    // CreateDirectory does nothing when the directory already exists, so running
                    // it on every construction is fine.
                    Directory.CreateDirectory(SystemFilePaths.EventManagerImportExportDir);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error,
                        "Unable to create patching import export directory with {0}", ex);
                }
            }

            /// <summary>
            /// Returns a path for fileName.event that no file in the directory occupies, adding a
            /// bracketed number when needed. Example: with Show.event and Show (1).event present,
            /// the wildcard Show*.event finds both (count 2); i = 1 gives Show (1).event, which is
            /// taken, and i = 2 gives Show (2).event, which is returned.
            /// </summary>
            private string GetUniqueFilePath(string directory, string fileName)
            {
                string newFile = Path.Combine(directory, fileName + EventExtension);
                if (!File.Exists(newFile))
                {
                    return newFile;
                }

                // The wildcard also matches other names, such as Showtime.event; the match count
                // only limits how many numbered names are tried.
                List<string> existingEvents = Directory.GetFiles(directory, fileName + "*" + EventExtension).ToList();

                for (int i = 1; i <= existingEvents.Count; i++)
                {
                    var compareTo = String.Format("{0} ({1})", fileName, i);
                    newFile = Path.Combine(directory, compareTo + EventExtension);
                    // Exact string comparison against the full paths returned by GetFiles.
                    if (existingEvents.FirstOrDefault(f => f.Equals(newFile)) == null)
                    {
                        return newFile;
                    }
                }

                // Reached only when every numbered name from 1 to the match count is taken; it
                // uses the next number up.
                return Path.Combine(directory, String.Format("{0} ({1}){2}", fileName, existingEvents.Count + 1, EventExtension));
            }

            public override void InputFromDisplay(ValueEventArgs valEvArg)
            {
                // File commands are handled entirely by the base browser, and nothing below runs
                // for them.
                if (valEvArg is FileCmdAssignerArgs)
                {
                    base.InputFromDisplay(valEvArg);
                    return;
                }

                // An integer list means export, and each value is an event unique id.
                var intArgs = valEvArg as IntListValueEventArgs;

                if (intArgs != null)
                {
                    var directory = m_guiData.LhsBrowseDir.ItemFullPath;
                    // ToList resolves every id through the EventManager before any file is
                    // written; each file is named after the event's Name.
                    foreach (var eventId in (intArgs.IntListValue.Select(id => Singleton<EventManager>.Instance.FindEventByUniqueId(id))).ToList())
                    {
                        var newFile = GetUniqueFilePath(directory, eventId.Name);

                        var memento = eventId.CreateMemento();
                        // Truncate empties and overwrites a file already at the path; otherwise
                        // CreateNew makes a new one.
                        var fileMode = File.Exists(newFile) ? FileMode.Truncate : FileMode.CreateNew;
                        using (Stream s = new FileStream(newFile, fileMode, FileAccess.Write, FileShare.None, 16384,
                            FileOptions.None))
                        {
                            // Serialises through the private model, so the EventMemento subtype
                            // registration applies.
                            m_ProtoBufTypeModel.Serialize(s, memento);
                        }
                    }
                    // Refreshes the listing so the newly written files appear.
                    UpdateBrowser();
                }
                // A string list means import: each entry is a path relative to the left pane
                // directory, and entries that don't exist as files are skipped.
                var strArgs = valEvArg as StringListValueEventArgs;
                if (strArgs != null)
                {
                    var directory = m_guiData.LhsBrowseDir.ItemFullPath;
                    foreach (var item in strArgs.StringListValue)
                    {
                        var fullName = Path.Combine(directory, item);

                        if (File.Exists(fullName))
                        {
                            using (
                                Stream s = new FileStream(fullName, FileMode.Open, FileAccess.Read,
                                    FileShare.Read))
                            {
                                // use protocol buffers to deserialise
                                var eventMemento =
                                    (Event.EventMemento)
                                    m_ProtoBufTypeModel.Deserialize(s, null, typeof(Event.EventMemento));

                                // Finds where the bare file name starts. Max turns a not-found -1
                                // into 0, so 0 is ambiguous, and the check below tells a leading
                                // separator apart from no separator. Example: sub/Show.event gives
                                // 3, raised to 4; Show.event gives 0 and stays 0; /Show.event
                                // gives 0 and is raised to 1.
                                var firstIndex = Math.Max(Math.Max(item.LastIndexOf(Path.DirectorySeparatorChar), item.LastIndexOf(Path.AltDirectorySeparatorChar)), 0);

                                if (firstIndex > 0 || item[0] == Path.DirectorySeparatorChar ||
                                    item[0] == Path.AltDirectorySeparatorChar)
                                {
                                    firstIndex += 1;
                                }

                                // The name ends at the last dot, so for sub/Show.event (dot at 8)
                                // Substring(4, 4) gives Show, which becomes the imported event's
                                // name.
                                var end = item.LastIndexOf('.');
                                var fileFound = new Event(eventMemento, item.Substring(firstIndex, end - firstIndex), true);

                                // The event built from the file goes to the EventManager's
                                // ReduceImage.
                                Singleton<EventManager>.Instance.ReduceImage(fileFound);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Directories keep their item name, while files take the display name from their metadata,
        /// so a listed event can show a name that differs from its file name.
        /// </summary>
        class EventDisplayNameCreator : DisplayNameCreator
        {
            #region Constructors

            public EventDisplayNameCreator()
            {
            }

            #endregion

            #region DisplayNameCreator

            public override void MakeDisplayName(DirItem di)
            {
                // Splits the name and extension at the last dot before the UI name is chosen.
                base.SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                if (di.IsDirectoryType)
                {
                    di.UIName = di.ItemName;
                }
                else
                {
                    di.UIName = di.ItemMetaData.DisplayName;
                }
            }

            #endregion
        }
    }
}
