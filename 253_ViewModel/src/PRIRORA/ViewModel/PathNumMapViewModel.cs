using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The view models' face of the path number map: the display number each path shows. It hands
    /// every call on to the program's one PathNumMapViewer, which holds the maps.
    /// </summary>
    public sealed class PathNumMapViewModel
    {
        private static readonly PathNumMapViewModel s_instance = new PathNumMapViewModel();

        private PathNumMapViewModel()
        {
        }

        public static PathNumMapViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Raised with the regularity whose map changed.
        /// </summary>
        public event EventHandler<AssignerRegularityEventArgs> MapChanged
        {
            add
            {
                PathNumMapViewer.TheViewer.MapChanged += value;
            }
            remove
            {
                PathNumMapViewer.TheViewer.MapChanged -= value;
            }
        }

        /// <summary>
        /// The display number of the regular, or -1 when the path is not shown.
        /// </summary>
        public int GetDisplayNumber(AssignerRegularity regularity, int regular)
        {
            return PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
        }

        /// <summary>
        /// The map of the regularity, or null when the regularity is not mapped.
        /// </summary>
        public PathNumMapViewerControl GetMapViewerControl(AssignerRegularity regularity)
        {
            return PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
        }

        public IReadOnlyList<int> GetVisibleDisplayNumbers(AssignerRegularity regularity)
        {
            return PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);
        }
    }
}
