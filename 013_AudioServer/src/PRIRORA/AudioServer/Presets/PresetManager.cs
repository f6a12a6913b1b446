/*
 * Singleton that owns the preset navigators and sends each preset save or load to a handler chosen
 * by the preset's data type. The constructor registers three handlers: ToolboxLoader for path
 * elements, NetworkCollection for FX slots and ProcessList for FX racks. It also adds two
 * DynamicsTransformer instances to the path loader. Init then registers the two preset directories
 * and builds the four navigators and the path filter function. SavePreset and LoadPreset share one
 * lock and always close the progress popup afterwards, and directory and project path events go
 * out to every navigator's command handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AudioServer;
using PRIRORA.AudioServer.Presets.Transformers;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using ToolboxLoader = AudioServer.ToolboxLoader;
using NetworkCollection = AudioServer.NetworkCollection;

namespace PRIRORA.AudioServer.Presets
{
    public class PresetManager : Singleton<PresetManager>, FormConverter
    {
        private static readonly SeverityTraceSource s_Trace = new SeverityTraceSource("PresetManager", SourceLevels.Information);

        /// <summary>
        /// Every navigator built in BindPresetNavigators; used to send out refreshes, banned paths
        /// and directory changes.
        /// </summary>
        private readonly List<PresetNavigatorAssignerFunction> _browserList = new List<PresetNavigatorAssignerFunction>();
        /// <summary>
        /// The channel details navigator, which is also in _browserList; its UI is disabled while a
        /// directory change from a preset browser is registered.
        /// </summary>
        private PresetNavigatorAssignerFunction _chanDetailsBrowser;
        /// <summary>
        /// Maps each data type to the object whose ShowBitmap saves and whose RemoveResource loads
        /// that type; a type missing here is only logged.
        /// </summary>
        private readonly Dictionary<PresetDataType, PageInvoker> _presetHandlers = new Dictionary<PresetDataType, PageInvoker>();
        /// <summary>
        /// Guid.Empty means no progress dialog is open.
        /// </summary>
        private Guid ModalProgressGuid { get; set; }

        /// <summary>
        /// The same instance as the PathElem handler; it also receives the transformers and the
        /// initial path filter value.
        /// </summary>
        private readonly ToolboxLoader _presetLoader;
        /// <summary>
        /// Shared by SavePreset and LoadPreset, so a save and a load never run at the same time.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ProjectCollection _presetDirectories = new ProjectCollection();

        public void Init()
        {
            // The directories are registered before the navigators are built and refreshed.
            CreateDirectories();
            BindPresetNavigators();
        }

        public PresetManager()
        {
            #region Constructor
            try
            {
                // A failure here is logged but does not stop construction.
                Directory.CreateDirectory(XmlFileLayout.CloneNode);
            }
            catch (Exception e)
            {
                s_Trace.TraceEvent(TraceEventType.Error, "Unable to create user presets directory with {0}", e);
            }

            // The instance is not stored anywhere.
            new PresetManagerDiags(SystemFilePaths.ProductPerUserHiddenDataDir);

            // The assignment inside Add keeps the path loader in _presetLoader for the later
            // transformer and filter calls.
            _presetHandlers.Add(PresetDataType.PathElem, _presetLoader = new ToolboxLoader());
            _presetHandlers.Add(PresetDataType.FXSlot, new NetworkCollection());
            _presetHandlers.Add(PresetDataType.FXRack, new ProcessList(this));

            // add transformers
            _presetLoader.ExitGroup(new DynamicsTransformer(
                PresetUISection.Dynamics1,
                PresetUISection.Dynamics2,
                AutoSection.Dynamics1,
                AutoSection.Dynamics2,
                "Dynamics1",
                "Dynamics2"));

            // Mirrors the first transformer, with each pair of sections, auto sections and names
            // swapped.
            _presetLoader.ExitGroup(new DynamicsTransformer(
                PresetUISection.Dynamics2,
                PresetUISection.Dynamics1,
                AutoSection.Dynamics2,
                AutoSection.Dynamics1,
                "Dynamics2",
                "Dynamics1"));

            #endregion
        }

        public void SavePreset(string presetFile, PresetCommandArg commandData, string notes, string machineOriginStr)
        {
            // The lock is held for the whole handler call, so concurrent requests from the
            // browsers wait for each other.
            lock (_lock)
            {
                #region ExecuteSavePreset
                s_Trace.TraceEvent(TraceEventType.Information, 0, 
                    $"SavePreset: called with file '{presetFile}' type '{commandData.DataType}', regularity '{commandData.PresetRegularity}' origin '{machineOriginStr}'");

                try
                {
                    // An unknown data type is only logged, so the caller sees no exception and
                    // goes on to refresh its listings.
                    if (_presetHandlers.TryGetValue(commandData.DataType, out var loader))
                    {
                        loader.ShowBitmap(presetFile, commandData, notes);
                    }
                    else
                    {
                        s_Trace.TraceEvent(TraceEventType.Error, 0, $"SavePreset: unknown PresetDataType {commandData.DataType}");
                    }

                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(TraceEventType.Error, 0, $"SavePreset: exception {e}");
                    // Rethrown so PresetBrowserCommandHandler can report it; the finally block
                    // still runs first.
                    throw;
                }
                finally
                {
                    // Closes any progress popup still open, whether the save succeeded or failed.
                    CloseProgressPopup();
                }
                #endregion
            }
        }

        public void LoadPreset(string presetFile, PresetCommandArg commandData, int? surfaceOriginId, string machineOriginStr)
        {
            lock (_lock)
            {
                #region ExecuteLoadPreset
                s_Trace.TraceEvent(TraceEventType.Information, 0,
                    $"LoadPreset: called with file '{presetFile}' type '{commandData.DataType}', regularity '{commandData.PresetRegularity}' origin '{machineOriginStr}'");

                try
                {
                    if (_presetHandlers.TryGetValue(commandData.DataType, out var loader))
                    {
                        // surfaceOriginId is passed on unchanged; PresetBrowserCommandHandler
                        // always supplies a value.
                        loader.RemoveResource(presetFile, commandData, surfaceOriginId);
                    }
                    else
                    {
                        s_Trace.TraceEvent(TraceEventType.Error, 0, $"LoadPreset: unknown PresetDataType {commandData.DataType}");
                    }
                }
                catch (Exception e)
                {
                    s_Trace.TraceEvent(TraceEventType.Error, 0, $"LoadPreset: exception {e}");
                    throw;
                }
                finally
                {
                    // Closes any progress popup still open, whether the load succeeded or failed.
                    CloseProgressPopup();
                }
                #endregion
            }
        }

        private void BindPresetNavigators()
        {
            #region BindPresetNavigators
            // Only this navigator is also kept in _chanDetailsBrowser, and it lists only .preset
            // files.
            _browserList.Add(_chanDetailsBrowser = new PresetNavigatorAssignerFunction(
                "Chan Details Presets Navigator",
                AssignerRegularity.PerConsole,
                syncObjectLength: 0,
                activeKeywords: 0,
                nameCreator: new ShortDisplayNameCreator(),
                includeDirPicker: false,
                fileExtensionsFilter: new List<string>() {".preset"}));

            // The effects page navigator and the channel insert navigator below use the same two
            // FX extensions.
            _browserList.Add(new PresetNavigatorAssignerFunction(
                "Effects Page Presets Navigator",
                AssignerRegularity.PerConsole,
                syncObjectLength: 0,
                activeKeywords: 0,
                nameCreator: new ShortDisplayNameCreator(),
                includeDirPicker: false,
                fileExtensionsFilter: new List<string>() { ".fxpre", ".fxrackpre" }));

            _browserList.Add(new PresetNavigatorAssignerFunction(
                "Chan Insert Effects Presets Navigator",
                AssignerRegularity.PerConsole,
                syncObjectLength: 0,
                activeKeywords: 0,
                nameCreator: new ShortDisplayNameCreator(),
                includeDirPicker: false,
                fileExtensionsFilter: new List<string>() { ".fxpre", ".fxrackpre" }));

            // Only this navigator uses full display names, has a directory picker and lists all
            // three extensions.
            _browserList.Add(new PresetNavigatorAssignerFunction(
                "Setup Menu Presets Navigator",
                AssignerRegularity.PerConsole,
                syncObjectLength: 0,
                activeKeywords: 0,
                nameCreator: new FullDisplayNameCreator(),
                includeDirPicker: true,
                fileExtensionsFilter: new List<string>() { ".preset", ".fxpre", ".fxrackpre" }));

            // we need to initialize the filter events
            var presetUiFalses = new Dictionary<PresetUISection, bool>();
            // Both maps get the same entries: Dynamics2 and Labels map to false, the long list of
            // sections maps to true, and the combined sections are left out.
            var presetUiTrues = new Dictionary<PresetUISection, bool>();
            foreach (PresetUISection section in PresetUISectionEx.GetValidPresetUISections())
            {
                switch (section)
                {
                    case PresetUISection.Dynamics2:
                    case PresetUISection.Labels:
                        presetUiFalses.Add(section, false);
                        presetUiTrues.Add(section, false);
                        break;
                    case PresetUISection.Input:
                    case PresetUISection.Flow:
                    case PresetUISection.Compressor:
                    case PresetUISection.DelayTime:
                    case PresetUISection.Dynamics1:
                    case PresetUISection.EqualiserFilters:
                    case PresetUISection.Gate:
                    case PresetUISection.EqualiserBands:
                    case PresetUISection.Inserts:
                    case PresetUISection.Fader:
                    case PresetUISection.DelayFilter:
                    case PresetUISection.Panner:
                    case PresetUISection.VcaGrouping:
                        presetUiFalses.Add(section, true);
                        presetUiTrues.Add(section, true);
                        break;
                    case PresetUISection.None:
                    case PresetUISection.Equaliser:
                    case PresetUISection.WholePath:
                    case PresetUISection.Dynamics:
                    case PresetUISection.Path:
                    case PresetUISection.MuteGroupVca:
                        //do nothing
                        break;
                    // A valid section not listed above is logged and left out of both maps.
                    default:
                        s_Trace.TraceEvent(TraceEventType.Error, 0, $"Unknown Preset section {section}");
                        break;
                }
            }

            // factory initialization first
            var presetFilters = new PresetPathFiltersValueEventArgs(presetUiFalses, presetUiTrues);
            // Hands the initial filters straight to the loader through ToggleDirectory, the same
            // call that PathPresetFilterFunction.UpdateHardware makes with its current value.
            _presetLoader.ToggleDirectory(presetFilters);

            // and THEN add the functions
            new PathPresetFilterFunction(
                "PathPresetFilters",
                AssignerRegularity.PerConsole,
                minValue: 0,
                maxValue: 0,
                initialValue: presetFilters,
                filterTarget: _presetLoader);

            // Every later project path change goes through ProjectPathChanged to all navigators.
            Singleton<Project>.Instance.Server.State.CurrentProjectPathChanged += ProjectPathChanged;

            _browserList.ForEach(browser =>
            {
                browser.BrowserCommandHandler.UpdateBrowser();
                // The current project path is banned right away, because the event handler covers
                // only changes made after subscription.
                browser.BrowserCommandHandler.UpdateBannedPaths(Singleton<Project>.Instance.Server.State.ProjectPath);
                // DirectoryContentsChanged passes each handler's DirUpdated on to all handlers,
                // the sender included.
                browser.BrowserCommandHandler.DirUpdated += DirectoryContentsChanged;
            });
            #endregion
        }

        private void CreateDirectories()
        {
            // Both fixed preset directories pass true here, while directory-change updates pass
            // false.
            _presetDirectories.IncreaseProject(XmlFileLayout.CloneNode, true);
            _presetDirectories.IncreaseProject(XmlFileLayout.OrderProject, true);
        }

        private void ProjectPathChanged(object sender, TextValueEventArgs e)
        {
            #region ProjectPath
            _browserList.ForEach(b =>
            {
                b.BrowserCommandHandler.UpdateBannedPaths(e.TxtValue);
            });
            #endregion
        }

        private void DirectoryContentsChanged(object sender, string path)
        {
            #region DirectoryContentsChanged
            switch (sender)
            {
                case PresetBrowserCommandHandler _:
                    // Only changes raised by a PresetBrowserCommandHandler register the path, and
                    // the channel details browser is disabled around that call.
                    _chanDetailsBrowser.BrowserCommandHandler.SetBrowserUiEnabled(false);

                    _presetDirectories.IncreaseProject(path, false);

                    _chanDetailsBrowser.BrowserCommandHandler.SetBrowserUiEnabled(true);
                    break;
            }
            // Every navigator, including the one that raised the event, is told of the change.
            _browserList.ForEach(b => { b.BrowserCommandHandler.DirectoryContentsChanged(sender, path); });
            #endregion
        }

        public void OpenProgressPopup(string title)
        {
            // Only one progress dialog is tracked, so any open one is closed before a new one is
            // shown.
            CloseProgressPopup();
            ModalProgressGuid = Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(new RequestData(DialogType.Progress, title, string.Empty));
        }

        public void UpdateProgressPopup(string message, float progress)
        {
            // With no dialog open, updates are dropped.
            if (ModalProgressGuid != Guid.Empty)
            {
                Singleton<ModalDialog>.Instance.DialogManager.UpdateDialog(ModalProgressGuid, progress, message);
            }
        }

        public void CloseProgressPopup()
        {
            if (ModalProgressGuid != Guid.Empty)
            {
                Singleton<ModalDialog>.Instance.DialogManager.HideDialog(ModalProgressGuid);
                // Reset, so a second close or a later update does nothing.
                ModalProgressGuid = Guid.Empty;
            }
        }
    }
}
