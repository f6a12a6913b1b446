using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using ConfiguredPathData = ConfigImportExport.ConfiguredPathData;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The stored paths of one path type: a path instance per regular (1 to Max) of its regularity, their
    /// display numbering (NumMap, the audio server's "regularityPathDisplayNumMap" function: index
    /// the regular, -1 a path not in use) and the statistics of the type. Written from its callers
    /// (ConsoleConfigBackingData, PathCollectionViewModel, ConsoleConfigurationViewModel).
    /// </summary>
    public class BackingDataPathCollectionViewModel : UIFramework.ViewModel, IExportsPathConfigurations
    {
        private EventAssignerControl numMapControl;
        private List<int> numMap;

        public BackingDataPathCollectionViewModel(PathTypeDetailsViewModel pathsType)
        {
            PathsType = pathsType;
            PathsList = new List<PathInstanceViewModel>();
            numMap = Enumerable.Repeat(-1, pathsType.Regularity.Max() + 1).ToList();
            StatisticsManager = new PathCollectionStatisticsManager(pathsType);
        }

        /// <summary>Raised as the console's numbering of the paths changes.</summary>
        public event EventHandler NumMapChanged;

        public event EventHandler FormattedPathCountChanged;

        public PathTypeDetailsViewModel PathsType { get; private set; }

        /// <summary>The paths in regular order: PathsList[i] is regular i + 1.</summary>
        public List<PathInstanceViewModel> PathsList { get; private set; }

        public List<int> NumMap
        {
            get { return numMap; }
        }

        public PathCollectionStatisticsManager StatisticsManager { get; private set; }

        /// <summary>
        /// Makes the type's path instances, which send their values with the apply's feedback, and
        /// follows the console's numbering of them.
        /// </summary>
        public void ConfigurePaths(IValueStorageSendStatusFeedback feedback)
        {
            // The paths are regulars 1 to Max, as the numbering map indexes them (its entry 0 is none).
            for (int regular = 1; regular <= PathsType.Regularity.Max(); regular++)
            {
                var path = new PathInstanceViewModel(PathsType, regular, feedback);
                path.FormatChanged += OnPathFormatChanged;
                path.DisplayNumberChanged += OnPathFormatChanged;
                PathsList.Add(path);
            }

            numMapControl = new EventAssignerControl(PathsType.Regularity + "PathCollection_NumMapControl", AssignerRegularity.PerConsole, 0, 0);
            numMapControl.DisplayChanged += OnNumMapDisplayChanged;
            Assigner.TheAssigner.AssignByName(numMapControl, PathsType.Regularity + "PathDisplayNumMap",
                AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        public void RequestUpdateNumMap(PathDisplayNumMapValueEventArgs numMapValue)
        {
            if (numMapControl != null)
            {
                numMapControl.Send(numMapValue);
            }
        }

        /// <summary>
        /// Configuration export (IExportsPathConfigurations): the formatted paths in use.
        /// </summary>
        public int GetFormattedPathCount()
        {
            return PathsList.Count(path => path.IsDisplayable && path.IsFormatted);
        }

        /// <summary>
        /// The formatted paths in use, by display number, with their names and formats.
        /// </summary>
        public List<ConfiguredPathData> GetConfiguredPathDataList()
        {
            return PathsList.Where(path => path.IsDisplayable && path.IsFormatted)
                .OrderBy(path => path.DisplayNumber)
                .Select(path => new ConfiguredPathData { Name = path.Name, FormatIdData = path.Format, DisplayIndex = path.DisplayNumber })
                .ToList();
        }

        private void OnPathFormatChanged(object sender, EventArgs e)
        {
            var handler = FormattedPathCountChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void OnNumMapDisplayChanged(object sender, ValueEventArgs e)
        {
            var numMapValue = e as PathDisplayNumMapValueEventArgs;
            if (numMapValue == null)
            {
                return;
            }
            numMap = numMapValue.DisplayNumMap.ToList();
            for (int i = 0; i < PathsList.Count && i + 1 < numMap.Count; i++)
            {
                PathsList[i].DisplayNumber = numMap[i + 1];
            }
            OnPropertyChanged("NumMap");
            var handler = NumMapChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
