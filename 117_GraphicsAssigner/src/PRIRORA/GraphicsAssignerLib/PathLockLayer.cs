using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// A layer of one bay's controls seen through the path locks: where the PathLockManager has
    /// locked the strip of an element to a path, the element is that path (flagged Locked), else it
    /// is the element of the lower layer. Changes of the lower layer are passed on, and the layer
    /// manager of the path locks calls LayerChanged when a lock on the bay changes.
    /// </summary>
    public class PathLockLayer : IAssignerLayer
    {
        private IAssignerLayer m_lowerLayer;

        public PathLockLayer(IAssignerLayer lowerLayer, int bayRegular)
        {
            UpdateLayer(lowerLayer, bayRegular);
        }

        /// <summary>
        /// The bay whose strip locks apply to this layer.
        /// </summary>
        public int BayRegular { get; private set; }

        public event LayerChangeDelegate OnLayerChanged;

        public event ResetStartIndexDelegate OnResetStartIndex;

        public event SetStartIndexDelegate OnSetStartIndex;

        /// <summary>
        /// Shows another lower layer (or the same one for another bay); the whole layer changes.
        /// </summary>
        public void UpdateLayer(IAssignerLayer lowerLayer, int bayRegular)
        {
            if (m_lowerLayer != null)
            {
                m_lowerLayer.OnLayerChanged -= LowerLayerChanged;
                m_lowerLayer.OnResetStartIndex -= LowerLayerResetStartIndex;
                m_lowerLayer.OnSetStartIndex -= LowerLayerSetStartIndex;
            }

            m_lowerLayer = lowerLayer;
            BayRegular = bayRegular;

            if (m_lowerLayer != null)
            {
                m_lowerLayer.OnLayerChanged += LowerLayerChanged;
                m_lowerLayer.OnResetStartIndex += LowerLayerResetStartIndex;
                m_lowerLayer.OnSetStartIndex += LowerLayerSetStartIndex;
            }

            LayerChanged();
        }

        /// <summary>
        /// A lock of the bay changed: every element may show another path.
        /// </summary>
        public void LayerChanged()
        {
            OnLayerChanged?.Invoke(0, -1);
        }

        public bool GetRegular(int index, out int regular, out AssignerRegularity regularity)
        {
            LayerElementFlagEnum elementFlag;
            return GetElementAt(index, out regular, out regularity, out elementFlag);
        }

        public bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag)
        {
            if (m_lowerLayer == null)
            {
                regular = 0;
                regularity = AssignerRegularity.NotSet;
                elementFlag = LayerElementFlagEnum.None;
                return false;
            }

            bool found = m_lowerLayer.GetElementAt(index, out regular, out regularity, out elementFlag);
            if (found && Singleton<PathLockManager>.Instance.GetLockedPath(index, BayRegular, out AssignerRegularity lockedRegularity, out int lockedRegular))
            {
                regular = lockedRegular;
                regularity = lockedRegularity;
                elementFlag = elementFlag.SetFlag(LayerElementFlagEnum.Locked);
            }

            return found;
        }

        public int GetNumberOfRegulars()
        {
            return m_lowerLayer?.GetNumberOfRegulars() ?? 0;
        }

        public bool GetLastRegular(out int regular, out AssignerRegularity regularity)
        {
            return GetRegular(GetNumberOfRegulars() - 1, out regular, out regularity);
        }

        public int IndexOfRegular(int index, int regular, AssignerRegularity regularity)
        {
            for (int i = index < 0 ? 0 : index; i < GetNumberOfRegulars(); i++)
            {
                if (GetRegular(i, out int elementRegular, out AssignerRegularity elementRegularity)
                    && elementRegular == regular && elementRegularity == regularity)
                {
                    return i;
                }
            }

            return -1;
        }

        public int GetNumberOfFunctionIndexes()
        {
            return m_lowerLayer?.GetNumberOfFunctionIndexes() ?? -1;
        }

        private void LowerLayerChanged(int index1, int index2)
        {
            OnLayerChanged?.Invoke(index1, index2);
        }

        private void LowerLayerResetStartIndex()
        {
            OnResetStartIndex?.Invoke();
        }

        private void LowerLayerSetStartIndex(int index, int pageSize)
        {
            OnSetStartIndex?.Invoke(index, pageSize);
        }
    }
}
