using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;

namespace AudioServer
{
    /// <summary>
    /// Encapsulation of a Path display num map.
    /// </summary>
    class ConditionFactory
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("PathDisplayNumMap");
        public static SeverityTraceSource Trace { get { return TraceSource; }}

        public event EventHandler Changed;
        
        private readonly ToolbarEventArgs _mapFunction;
        private readonly AssignerRegularity _pathRegularity;
        private readonly PathDisplayNumMapConstants.MapMode _mapMode;
        private readonly int _remapStartNum;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pathRegularity">Regularity of path.</param>
        /// <param name="mapMode">Map mode viz Dynamic or Static.</param>
        /// <param name="remapStartNum">For static maps, the starting number for numbering for this path class (rack + regular index).</param>
        public ConditionFactory(AssignerRegularity pathRegularity, PathDisplayNumMapConstants.MapMode mapMode, int? remapStartNum)
        {
            _pathRegularity = pathRegularity;
            _mapMode = mapMode;

            var initialMap = ClearView();

            if (remapStartNum.HasValue)
            {
                for (int i = 1; i <= remapStartNum; i++)
                {
                    initialMap[i] = i;
                }
            }
            else if (_mapMode == PathDisplayNumMapConstants.MapMode.System)
            {
                foreach (var regular in pathRegularity.AllRegulars())
                {
                    initialMap[regular] = regular;
                }
            }

            _remapStartNum = remapStartNum.HasValue ? remapStartNum.Value + 1 : initialMap.Count;

            var name = pathRegularity + "PathDisplayNumMap";
            _mapFunction = new ToolbarEventArgs(name, AssignerRegularity.PerConsole, 0, 0,
                                                 new PathDisplayNumMapValueEventArgs(initialMap),
                                                 this, _mapMode);            
        }

        /// <summary>
        /// First unused display number index (after a static initial remap if supplied).
        /// </summary>
        public int FirstUnused { get { return _remapStartNum; } }

        /// <summary>
        /// Raw map.
        /// </summary>
        public IReadOnlyList<int> Map { get { return _mapFunction.SearchResource.DisplayNumMap; } }

        /// <summary>
        /// Permits classes in this namespace to signal that the map has changed.
        /// </summary>
        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public void IncreasePlugin(List<int> map)
        {
            if (PathDisplayNumMapValueEventArgs.MapContainsDuplicates(map))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetMap called but requested map contains duplicate display numbers, so ignoring request.");
                return;                
            }
            _mapFunction.SetValue(new PathDisplayNumMapValueEventArgs(map), false);
        }

        public List<int> ClearView()
        {
            return new List<int>(
                Enumerable.Repeat(-1, _pathRegularity.Max() + 1));
        }

        public void ClearStore()
        {
            OnChanged();
        }
    }
}
