/*
 * Outside design mode the constructor creates an EQGraphViewModel, makes it the DataContext and
 * listens for its parameter changes, forwarding each new parameter set to MultiGraphCalc under
 * Lock.
 */
using System.Windows;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.BrariTor.Views
{
    public partial class EQGraphSubPlotView
    {
        public EQGraphSubPlotView()
        {
            InitializeComponent();

            if (!ProcessUtil.IsInDesignMode)
            {
                EQGraphViewModel eqGraphViewModel = new EQGraphViewModel();
                eqGraphViewModel.EQGraphParamsChanged += EQGraphViewModel_EQGraphParamsChanged;

                this.DataContext = eqGraphViewModel;
            }
        }

        void EQGraphViewModel_EQGraphParamsChanged(object sender, System.EventArgs eventArgs)
        {
            EQGraphViewModel eqGraphViewModel = sender as EQGraphViewModel;
            if (eqGraphViewModel == null)
                return;

            EQGraphValueEventArgs eqGraphValueEventArgs = eqGraphViewModel.EQGraphParams;
            if (eqGraphValueEventArgs == null)
                return;

            // MultiGraphCalc is read into a local inside the lock so the null check and the Update
            // call see the same value; changes are dropped while it is null, and a null sender or
            // null parameters return early.
            lock (Lock)
            {
                MultiEQGraphCalc multiGraphCalc = MultiGraphCalc;

                multiGraphCalc?.Update(GraphIndex, eqGraphValueEventArgs);
            }
        }
    }
}
