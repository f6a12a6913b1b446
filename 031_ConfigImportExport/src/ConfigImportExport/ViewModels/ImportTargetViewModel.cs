/*
 * Decides how imported paths are applied at one regularity level, set to PerConsole, and tracks
 * how many DSP paths an import may use. It caches DspStats from the import configurator and
 * recomputes FreeDspPaths when those counts change or when the user switches between append and
 * overwrite. FreeDspPathsChanged lets the owner follow that number. ImportPathData turns path
 * names into PathData, optionally through MultiLegPathSearcher, and checks the summed component
 * count against the available paths. It then passes the list to the configurator with the
 * overwrite flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using AttachedCommandBehavior;

using PRIRORA.ConfigImportExport;
using ConfigImportExport;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using FormatName = PRIRORA.DisplayUtils.ChannelModes;
using FormatNameExtensions = PRIRORA.DisplayUtils.ChannelModesUtilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Handles selection and display of the import target.
    /// </summary>
    public class ImportTargetViewModel : ViewModel
    {
        #region private fields

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("ImportTargetViewModel", SourceLevels.Warning);

        private readonly IManagesPathConfigurations _configurator;

        private readonly MultiLegPathSearcher _multiLegPathSearcher = new MultiLegPathSearcher();

        /// <summary>
        /// Paths usable by an import: only the free ones in append mode, free plus used in
        /// overwrite mode.
        /// </summary>
        private int _freeDspPaths;

        private bool _parsePathNameFormatInfo;

        /// <summary>
        /// Single source for both mode properties; false, the default, means overwrite.
        /// </summary>
        private bool _appendPaths;

        private DspStats _dspStats;

        private AssignerRegularity _regularityToImport;

        private ICommand _setOverwriteCmd;

        private ICommand _setAppendCmd;

        private ICommand _parsePathNameFormatInfoCmd;

        #endregion

        #region public methods

        public ImportTargetViewModel(IManagesPathConfigurations configurator)
        {
            _configurator = configurator;
            // Empty stats give OnDspUsageChanged something to compare against on its first call.
            _dspStats = new DspStats();
            // Set before registering, because the registration and every later configurator lookup
            // use this value.
            RegularityToImport = AssignerRegularity.PerConsole;

            _configurator.AddDspUsageChangedEventHandler(RegularityToImport, OnDspUsageChanged);
            // Initial sync, so FreeDspPaths starts from the configurator's current counts rather
            // than zero.
            OnDspUsageChanged(this, EventArgs.Empty);

            CreateCommands();
        }

        public AssignerRegularity RegularityToImport
        {
            get { return _regularityToImport; }
            private set { _regularityToImport = value; }
        }

        public bool OverwritePathsOnImport
        {
            get { return !_appendPaths; }
        }

        public bool AppendPathsOnImport
        {
            get { return _appendPaths; }
        }

        public int FreeDspPaths
        {
            get { return _freeDspPaths; }
            set
            {
                // FreeDspPathsChanged fires only on a real change, so a recomputation that yields
                // the same number stays silent.
                if (value != _freeDspPaths)
                {
                    _freeDspPaths = value;
                    OnPropertyChanged("FreeDspPaths");

                    if (FreeDspPathsChanged != null)
                        FreeDspPathsChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool ParsePathNameFormatInfo
        {
            get { return _parsePathNameFormatInfo; }
            set
            {
                if (value != _parsePathNameFormatInfo)
                {
                    _parsePathNameFormatInfo = value;
                    OnPropertyChanged("ParsePathNameFormatInfo");
                }
            }
        }

        public ICommand SetOverwriteCmd
        {
            get { return _setOverwriteCmd; }
            private set { _setOverwriteCmd = value; }
        }

        public ICommand SetAppendCmd
        {
            get { return _setAppendCmd; }
            private set { _setAppendCmd = value; }
        }

        public ICommand ParsePathNameFormatInfoCmd
        {
            get { return _parsePathNameFormatInfoCmd; }
            private set { _parsePathNameFormatInfoCmd = value; }
        }

        public event EventHandler FreeDspPathsChanged;

        /// <summary>
        /// Returns false for a null list or any exception, and true once the configurator has been
        /// called. A shortfall of DSP paths only logs a warning and posts a long status-bar
        /// message; the import still goes ahead. Example: three entries whose NumComponents are 1,
        /// 2 and 1 require 4 paths.
        /// </summary>
        public bool ImportPathData(List<string> changeList)
        {
            if (changeList == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ImportPathData: null path import data.");
                return false;
            }

            try
            {
                var pathDataList = GetImportPathDataList(changeList);
                var componentCount = pathDataList.Sum(pathData => pathData.FormatIdData.NumComponents);

                if (!HasEnoughDspPaths(componentCount))
                {
                    Log.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "ImportPathData: not enough DSP paths available {0} for import of {1}",
                        _freeDspPaths,
                        componentCount);

                    StatusBar.SendMessage(
                        new WarningMsgEventArgs(
                            string.Format("Insufficient free DSP when trying to import {0} paths", componentCount),
                            MsgAssignerArgs.StatusMessageDuration.Long,
                            default(Guid)));
                }

                // If the configurator lookup yields null, this call throws and the catch returns
                // false.
                GetImportConfigurator().ImportPathConfigurations(pathDataList, OverwritePathsOnImport);
                return true;
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ImportPathData threw {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// With ParsePathNameFormatInfo on, MultiLegPathSearcher builds the entries from the names.
        /// Otherwise each name becomes its own PathData with the Mono format id, so N names give N
        /// entries.
        /// </summary>
        public List<PathData> GetImportPathDataList(List<string> pathNamesList)
        {
            if (ParsePathNameFormatInfo)
                return _multiLegPathSearcher.FindMultiLegPaths(pathNamesList);

            return pathNamesList
                .Select(name => new PathData
                {
                    FormatIdData = FormatNameExtensions.GetFormatId(FormatName.Mono),
                    Name = name
                })
                .ToList();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Example with 10 free and 6 used: overwrite accepts up to 16 components and append up to
        /// 10. A missing configurator counts as not enough.
        /// </summary>
        private bool HasEnoughDspPaths(int requiredCount)
        {
            var importer = GetImportConfigurator();
            if (importer == null)
                return false;

            if (OverwritePathsOnImport)
                return requiredCount <= importer.GetFreeDspPathCount() + importer.GetUsedDspPathCount();

            return requiredCount <= importer.GetFreeDspPathCount();
        }

        private void OnDspUsageChanged(object sender, EventArgs e)
        {
            var importer = GetImportConfigurator();
            if (importer == null)
                return;

            var dspCounts = importer.GetDspCounts();
            // Recomputes only when the fetched counts differ from the cached ones; a null
            // configurator leaves the previous values in place.
            if (!_dspStats.Equals(dspCounts))
            {
                _dspStats = dspCounts;
                UpdateFreeDspPaths();
            }
        }

        private IImportsPathConfigurations GetImportConfigurator()
        {
            return _configurator.GetImportConfiguratorForRegularity(RegularityToImport);
        }

        private void CreateCommands()
        {
            SetOverwriteCmd = new SimpleCommand
            {
                ExecuteDelegate = OnSetOverwrite
            };

            SetAppendCmd = new SimpleCommand
            {
                ExecuteDelegate = OnSetAppend
            };

            ParsePathNameFormatInfoCmd = new SimpleCommand
            {
                ExecuteDelegate = OnToggleParsePathNameFormatInfo
            };
        }

        /// <summary>
        /// Both mode properties derive from _appendPaths, so both are announced. The free count is
        /// then recomputed for the new mode, which can raise FreeDspPathsChanged.
        /// </summary>
        private void SetAppendMode(bool append)
        {
            _appendPaths = append;
            OnPropertyChanged("OverwritePathsOnImport");
            OnPropertyChanged("AppendPathsOnImport");
            UpdateFreeDspPaths();
        }

        private void UpdateFreeDspPaths()
        {
            Log.TraceEvent(
                TraceEventType.Information,
                0,
                "UpdateFreeDspPaths called for {0} with [{1}]",
                RegularityToImport,
                _dspStats);

            // Example: 10 free and 6 used give 10 in append mode and 16 in overwrite mode,
            // matching the limits HasEnoughDspPaths applies.
            if (AppendPathsOnImport)
            {
                FreeDspPaths = _dspStats.FreeDspCount;
                return;
            }

            FreeDspPaths = _dspStats.FreeDspCount + _dspStats.UsedDspCount;
        }

        private void OnSetOverwrite(object parameter)
        {
            SetAppendMode(false);
        }

        private void OnSetAppend(object parameter)
        {
            SetAppendMode(true);
        }

        private void OnToggleParsePathNameFormatInfo(object parameter)
        {
            ParsePathNameFormatInfo = !ParsePathNameFormatInfo;
        }

        #endregion
    }
}
