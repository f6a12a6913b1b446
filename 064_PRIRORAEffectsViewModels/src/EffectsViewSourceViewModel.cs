using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// The effect source view: the slaves of the selected slot's effect with their labels, and the one the
    /// effect's controls follow, sent to the slot's "EffectSlave" function (written from its callers: 109's
    /// EffectsView, the effects containers and SummerViewModel).
    /// </summary>
    public class EffectsViewSourceViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// One slave of the effect: its regular and its label.
        /// </summary>
        public class SlaveAndLabel
        {
            public SlaveAndLabel(int slaveNum, string label)
            {
                SlaveNum = slaveNum;
                Label = label;
            }

            public int SlaveNum { get; private set; }

            public string Label { get; private set; }
        }

        private readonly IntAssignerControlViewModel slaveRegular;
        private List<SlaveAndLabel> sourceSlavesAndLabels = new List<SlaveAndLabel>();

        public EffectsViewSourceViewModel()
        {
            AddChildren(slaveRegular = new IntAssignerControlViewModel(-1));
        }

        public List<SlaveAndLabel> SourceSlavesAndLabels
        {
            get { return sourceSlavesAndLabels; }
            private set
            {
                sourceSlavesAndLabels = value;
                OnPropertyChanged("SourceSlavesAndLabels");
            }
        }

        /// <summary>
        /// Follows the selected effect's slaves and labels (FxDisplayViewModel.RackSlavesAndLabelsChanged).
        /// </summary>
        public void RackSlavesAndLabelsChanged(List<Tuple<int, string>> rackSlavesAndLabels)
        {
            SourceSlavesAndLabels = rackSlavesAndLabels == null
                    ? new List<SlaveAndLabel>()
                    : rackSlavesAndLabels.Select(slave => new SlaveAndLabel(slave.Item1, slave.Item2)).ToList();
        }

        /// <summary>
        /// Makes the effect's controls follow the given slave.
        /// </summary>
        public void SetSlaveRegular(int slaveNum)
        {
            slaveRegular.RequestSetValue(slaveNum);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(slaveRegular, "EffectSlave");
        }
    }
}
