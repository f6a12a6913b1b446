/*
 * Wraps the tablet's all-pass and delay controls and loads both into one per-console scope with
 * regular 1, index 0 and the instance prefix. Each change event from the all-pass graph calculator
 * replaces GraphPoints with its phase plot values and raises a property change, so bound views
 * redraw.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Delay;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletAllPassAndDelayVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        private readonly string m_instancePrefix;
        /// <summary>
        /// The constructor sets this to a one-element array, so it is not null when
        /// AllPassGraphChanged first compares lengths.
        /// </summary>
        private double[] m_graphPoints;

        public AllPassSmallScreenViewModel AllPassVm { get; private set; }
        public DelayControlVm DelayGraphVm { get; private set; }

        public double[] GraphPoints
        {
            get { return m_graphPoints; }
            private set
            {
                m_graphPoints = value;
                OnPropertyChanged("GraphPoints");
            }
        }

        public TabletAllPassAndDelayVm(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;
            AllPassVm = new AllPassSmallScreenViewModel
            {
                OptionalInstancePrefix = instancePrefix
            };
            DelayGraphVm = new DelayControlVm();
            
            GraphPoints = new double[1];
            AllPassVm.AllPassControl.GraphCalc.GraphChanged += AllPassGraphChanged;

        }
        public override void Load()
        {
            base.Load();
            var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = m_instancePrefix,
            };
            AllPassVm.LoadInScope(scope);
            DelayGraphVm.LoadInScope(scope);
        }

        private void AllPassGraphChanged(object sender, EventArgs eventArgs)
        {
            // Requests the phase plot, passing false as the first argument; the array that comes
            // back becomes GraphPoints, which raises the GraphPoints notification.
            var getPlotValueArray = AllPassVm.AllPassControl.GraphCalc.GetPlotValueArray(false, EQGraphPlotType.phase);
            if (getPlotValueArray.Length != GraphPoints.Length)
            {
                GraphPoints = new double[getPlotValueArray.Length];
            }
            GraphPoints = getPlotValueArray;
        }
    }
}
