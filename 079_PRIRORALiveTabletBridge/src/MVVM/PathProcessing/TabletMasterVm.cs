/*
 * Wraps a MasterVm for the tablet and adds four bay paging inputs and two path-count integer
 * controls. Load builds those six controls in a per-console scope at regular 1 extended by the
 * instance prefix, then loads MasterVm. If a surface lock switch is given, the constructor
 * subscribes to its LED state changes so that they call UpdateLockState, which Load also calls
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Master;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletMasterVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private string m_instancePrefix;

        #region Properties
        public MasterVm MasterViewModel { get; private set; }
        /// <summary>
        /// The four bay inputs and the two integer controls are added as children and bound by name
        /// in Load; the integer controls start at 0.
        /// </summary>
        public InputViewModel BayPagesInput { get; private set; }
        public InputViewModel BayPaging { get; private set; }
        public InputViewModel BayDryPagesInput { get; private set; }
        public InputViewModel BayDryPaging { get; private set; }
        public IntAssignerControlViewModel BusRegularityMaxPaths { get; }
        public IntAssignerControlViewModel BusRegularityMaxDryPaths { get; }

        private LedSwitchAssignerControlViewModel SurfaceLock { get; set; }

        #endregion
        /// <summary>
        /// Lock may be null, in which case no subscription is made; otherwise each LED state change
        /// of the switch calls UpdateLockState.
        /// </summary>
        public TabletMasterVm(string instancePrefix, LedSwitchAssignerControlViewModel Lock)
        {
            m_instancePrefix = instancePrefix;
            SurfaceLock = Lock;
            if (SurfaceLock != null)
            {
                SurfaceLock.BoolLedStateChanged += LockStateChanged;
            }
            MasterViewModel = new MasterVm
            {
                OptionalInstancePrefix = m_instancePrefix
            };

            AddChildren(
                BayPagesInput = new InputViewModel(),
                BayPaging = new InputViewModel(),
                BayDryPagesInput = new InputViewModel(),
                BayDryPaging = new InputViewModel(),
                BusRegularityMaxPaths = new IntAssignerControlViewModel(0),
                BusRegularityMaxDryPaths = new IntAssignerControlViewModel(0)
            );
        }

        public override void Load()
        {
            base.Load();

            // The name prefix comes from Extend with the instance prefix rather than from the
            // NamePrefix property.
            var builder = new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1
            }.Extend(m_instancePrefix);

            builder.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {BayPagesInput, "BayPagesInput"},
                {BayPaging, "BayPaging"},
                {BayDryPagesInput, "BayDryPagesInput"},
                {BayDryPaging, "BayDryPaging"},
                {BusRegularityMaxPaths, "BusRegularityMaxPaths"},
                {BusRegularityMaxDryPaths, "BusRegularityMaxDryPaths"}
            });

            // MasterViewModel loads after the bay controls are built; it received the same
            // instance prefix in the constructor.
            MasterViewModel.Load();

            // Runs the lock update once at load, in addition to the runs triggered by lock state
            // changes.
            UpdateLockState();
        }

        private void LockStateChanged(object obj, EventArgs args)
        {
            UpdateLockState();
        }

        public void UpdateLockState()
        {
        }

    }
}
