using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A layer of every visible path of a list of regularities, one regularity after another, each
    /// sorted by the number shown to the user. Padded, each regularity's paths are filled up to whole
    /// rows of 12 with empty entries. The lists follow the path number map: a change of the map
    /// rebuilds the regularity's list and raises OnLayerChanged from its first position.
    /// </summary>
    public abstract class BaseOverviewLayer : IAssignerLayer
    {
        private const int RowLength = 12;

        private readonly bool m_padded;

        private readonly object m_lock = new object();

        /// <summary>
        /// One list per regularity of GetRegularities, in its order; null until first used, as the
        /// derived classes set their regularities in their own constructors.
        /// </summary>
        private List<RegularAndRegularity>[] m_lists;

        protected BaseOverviewLayer(bool padded = true)
        {
            m_padded = padded;
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        /// <summary>
        /// The regularities the layer lists, in order.
        /// </summary>
        protected abstract AssignerRegularity[] GetRegularities();

        public event LayerChangeDelegate OnLayerChanged;

        public event ResetStartIndexDelegate OnResetStartIndex;

        public event SetStartIndexDelegate OnSetStartIndex;

        /// <summary>
        /// True when every regularity of the layer has a visible path.
        /// </summary>
        public bool IsPopulated
        {
            get { return Lists().All(list => list.Count > 0); }
        }

        /// <summary>
        /// Copies of the listed paths of a regularity (padding included); empty for a regularity the
        /// layer does not list.
        /// </summary>
        public List<RegularAndRegularity> GetPathsOfRegularity(AssignerRegularity regularity)
        {
            int index = Array.IndexOf(GetRegularities(), regularity);
            List<RegularAndRegularity>[] lists = Lists();
            return index >= 0 && index < lists.Length
                ? lists[index].Select(path => new RegularAndRegularity(path.Regularity, path.Regular)).ToList()
                : new List<RegularAndRegularity>();
        }

        public bool GetRegular(int index, out int regular, out AssignerRegularity regularity)
        {
            LayerElementFlagEnum elementFlag;
            return GetElementAt(index, out regular, out regularity, out elementFlag);
        }

        public virtual bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
        {
            regular = 0;
            regularity = AssignerRegularity.NotSet;
            elementFlag = LayerElementFlagEnum.None;
            if (index < 0)
            {
                return false;
            }

            int start = 0;
            foreach (List<RegularAndRegularity> list in Lists())
            {
                if (index < start + list.Count)
                {
                    regular = list[index - start].Regular;
                    regularity = list[index - start].Regularity;
                    return true;
                }
                start += list.Count;
            }

            return false;
        }

        public int GetNumberOfRegulars()
        {
            return Lists().Sum(list => list.Count);
        }

        public bool GetLastRegular(out int regular, out AssignerRegularity regularity)
        {
            regular = 0;
            regularity = AssignerRegularity.NotSet;
            RegularAndRegularity last = Lists().Where(list => list.Count > 0).Select(list => list[list.Count - 1]).LastOrDefault();
            if (last == null)
            {
                return false;
            }

            regular = last.Regular;
            regularity = last.Regularity;
            return true;
        }

        public int IndexOfRegular(int index, int regular, AssignerRegularity regularity)
        {
            int start = 0;
            foreach (List<RegularAndRegularity> list in Lists())
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (start + i >= index && list[i].Regular == regular && list[i].Regularity == regularity)
                    {
                        return start + i;
                    }
                }
                start += list.Count;
            }

            return -1;
        }

        public int GetNumberOfFunctionIndexes()
        {
            return -1;
        }

        private List<RegularAndRegularity>[] Lists()
        {
            lock (m_lock)
            {
                if (m_lists == null)
                {
                    m_lists = GetRegularities().Select(BuildList).ToArray();
                }
                return m_lists;
            }
        }

        private List<RegularAndRegularity> BuildList(AssignerRegularity regularity)
        {
            List<RegularAndRegularity> list = PathNumMapViewer.TheViewer.GetVisibleRegulars(regularity)
                .Select(regular => new RegularAndRegularity(regularity, regular))
                .OrderBy(path => PathNumMapViewer.TheViewer.GetDisplayNumber(path.Regularity, path.Regular))
                .ToList();

            if (m_padded && list.Count % RowLength != 0)
            {
                list.AddRange(Enumerable.Range(0, RowLength - list.Count % RowLength).Select(_ => RegularAndRegularity.Empty));
            }

            return list;
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            int index = Array.IndexOf(GetRegularities(), e.Regularity);
            if (index < 0)
            {
                return;
            }

            int firstChanged;
            lock (m_lock)
            {
                List<RegularAndRegularity>[] lists = Lists();
                lists[index] = BuildList(e.Regularity);
                firstChanged = lists.Take(index).Sum(list => list.Count);
            }

            OnLayerChanged?.Invoke(firstChanged, -1);
        }
    }
}
