/*
 * Presents a phase scope meter's settings as five child view models and tracks the DSP peak
 * sources the meter shows. The constructor creates and registers the children. LoadInScope then
 * binds each child by parameter name within the given assigner scope, so it has to run after
 * construction. HandlePrepare takes meter prepare events and passes their source list to
 * SourceInfoList, which raises a change notification only when the contents differ.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel
{
    public class PhaseScopeMeterViewModel : AssignerControlViewModel, ILoadsInAssignerScope
    {

        public PhaseScopeMeterViewModel()
            : base()
        {
            // Each assignment inside the array both sets the public property and hands the same
            // instance to AddChildren.
            this.AddChildren(new PRIRORA.UIFramework.ViewModel[] {
                this.AttackVm = new RealAssignerControlViewModel(),
                this.ReleaseVm = new RealAssignerControlViewModel(),
                this.ReferenceVm = new RealAssignerControlViewModel(),
                this.MeterTypeVm = new InputViewModel(),
                this.PeakHoldTimeVm = new InputViewModel()
            });
        }

        public RealAssignerControlViewModel AttackVm { get; private set; }

        public RealAssignerControlViewModel ReleaseVm { get; private set; }

        public RealAssignerControlViewModel ReferenceVm { get; private set; }

        public InputViewModel MeterTypeVm { get; private set; }

        public InputViewModel PeakHoldTimeVm { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            AttackVm.BuildAssignerControl(assignerScope, "Attack");
            ReleaseVm.BuildAssignerControl(assignerScope, "Release");
            ReferenceVm.BuildAssignerControl(assignerScope, "Reference");
            MeterTypeVm.BuildAssignerControl(assignerScope, "Type");
            PeakHoldTimeVm.BuildAssignerControl(assignerScope, "PeakHoldTime");
        }

        #region Private members

        private List<MeterPrepareEventArgs.DspPeakSourceInfo> sourceInfoList;
        public List<MeterPrepareEventArgs.DspPeakSourceInfo> SourceInfoList
        {
            get
            {
                return sourceInfoList;
            }
            set
            {
                // A list that has never been set is always replaced. After that, SequenceEqual
                // compares the items in order using their default equality, so a rebuilt list with
                // the same items fires no notification.
                if (sourceInfoList == null || !sourceInfoList.SequenceEqual(value))
                {
                    sourceInfoList = value;
                    OnPropertyChanged("SourceInfoList");
                }
            }
        }

        #endregion

        protected override void HandlePrepare(PrepareEventArgs e)
        {
            var dspEvArgs = e as MeterPrepareEventArgs;
            // Prepare events of any other type are ignored and leave SourceInfoList unchanged.
            if (dspEvArgs == null)
            {
                return;
            }
            var sourceInfos = dspEvArgs.SourceInfoList;
            // The `as` cast turns an element of another type into null instead of throwing, so the
            // list keeps its length. ToList builds a new list each time, which leaves the setter's
            // content check to decide whether anything changed.
            SourceInfoList = sourceInfos.Select(sourceInfo => sourceInfo as MeterPrepareEventArgs.DspPeakSourceInfo).ToList();
        }
    }
}
