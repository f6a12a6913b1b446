/*
 * Owns the live console configuration and its import/export view model, and tracks whether any DSP
 * dry paths remain available. Apply-sync progress reports drive a blocking "CONFIGURING CONSOLE"
 * dialog. When a complete report arrives, the dialog is hidden and ConsoleConfigUpdateCompleted is
 * raised. The first instance constructed registers itself as Instance. Load loads its scoped
 * children in a per-console assigner scope.
 */
using System;
using System.Linq;
using PRIRORA.ConfigImportExport.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class LiveConsoleConfigViewModel : ContainerViewModel
    {
        #region [Fields]

        /// <summary>
        /// Id of the blocking dialog currently shown; null means no dialog is open. It also decides
        /// which branch OnApplySyncProgress takes.
        /// </summary>
        private Guid? blockingDialogId;

        private readonly PathPoolViewModel dspPathPool;

        /// <summary>
        /// Set by the first constructor call that runs to completion.
        /// </summary>
        private static LiveConsoleConfigViewModel s_instance;

        private ConsoleConfigurationViewModel consoleConfig;

        private int maxAvailableDryPaths;

        private ImportExportViewModel importExport;

        #endregion

        #region [Ctor]

        public LiveConsoleConfigViewModel()
        {
            // A later instance returns here without children, subscriptions or registration, so
            // its ConsoleConfig, ImportExport and dspPathPool stay null.
            if (null != s_instance)
            {
                return;
            }

            AddChildren(new UIFramework.ViewModel[]
            {
                ConsoleConfig = new ConsoleConfigurationViewModel(null),
                ImportExport = new ImportExportViewModel(ConsoleConfig)
            });

            // ConsoleConfig has to exist before this subscription and before the DSP pool lookup,
            // which reads ConsoleConfig.AllPathPools.
            ConsoleConfig.ApplySyncProgress.MeasureProgress += OnApplySyncProgress;
            dspPathPool = GetDspPathsPool();
            // Without a DSP pool, MaxAvailableDryPaths stays at 0, so NoDryPathsAvailable reports
            // true.
            if (null != dspPathPool)
            {
                dspPathPool.PathsUsageStatisticsViewModel.MaxAvailableDspPathsChanged += OnMaxAvailableDspPathsChanged;
            }

            s_instance = this;
        }

        #endregion

        #region [Properties]

        public static LiveConsoleConfigViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        public ConsoleConfigurationViewModel ConsoleConfig
        {
            get
            {
                return consoleConfig;
            }

            private set
            {
                consoleConfig = value;
            }
        }

        /// <summary>
        /// The setter raises NoDryPathsAvailable because that public value is derived from this
        /// one. For example, a change from 4 to 0 flips it to true.
        /// </summary>
        private int MaxAvailableDryPaths
        {
            get
            {
                return maxAvailableDryPaths;
            }

            set
            {
                maxAvailableDryPaths = value;
                OnPropertyChanged("NoDryPathsAvailable");
            }
        }

        public bool NoDryPathsAvailable
        {
            get
            {
                return MaxAvailableDryPaths == 0;
            }
        }

        public ImportExportViewModel ImportExport
        {
            get
            {
                return importExport;
            }

            private set
            {
                importExport = value;
            }
        }

        #endregion

        #region [Methods]

        public override void Load()
        {
            base.Load();

            // The using block disposes the scope as soon as the children have loaded.
            using (AssignerScope liveConsoleConfigAssignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole)
            })
            {
                LoadAllScopedChildren(liveConsoleConfigAssignerScope);
            }
        }

        private PathPoolViewModel GetDspPathsPool()
        {
            // Returns the first pool named as the DSP pool, or null if there is none.
            return ConsoleConfig.AllPathPools.FirstOrDefault(x => x.Name == ConsoleConfigurationUtils.PathPoolName.DSP);
        }

        private void OnMaxAvailableDspPathsChanged(object sender, EventArgs e)
        {
            // Reached only when dspPathPool was found, because the subscription is made only in
            // that case.
            MaxAvailableDryPaths = dspPathPool.PathsUsageStatisticsViewModel.MaxAvailableDspPaths;
        }

        private void OnApplySyncProgress(object sender, ApplyProgressEventArgs e)
        {
            // While a dialog is open, reports that are not complete are ignored. A complete report
            // hides the dialog, clears the id and raises ConsoleConfigUpdateCompleted.
            if (blockingDialogId != null)
            {
                if (!e.Complete)
                {
                    return;
                }

                Singleton<ModalDialogLib.ModalDialog>.Instance.DialogManager.HideDialog(blockingDialogId.Value);

                blockingDialogId = null;
                InvokeConsoleConfigUpdateCompleted();
                return;
            }

            // A report that arrives with no dialog open shows one, even if that report is already
            // complete. The dialog then closes only on a later complete report.
            blockingDialogId = Singleton<ModalDialogLib.ModalDialog>.Instance.DialogManager.ShowDialog(new ModalDialogLib.RequestData(ModalDialogLib.DialogType.BlockingOperation, "CONFIGURING CONSOLE", "Please Wait", ModalDialogLib.NetworkDisplayScope.LocalMachine, ModalDialogLib.RequestData.AllAppComponents()));
        }

        #endregion

        #region [Events]

        /// <summary>
        /// Event fired when applying console configuration to console is complete
        /// </summary>
        public event EventHandler ConsoleConfigUpdateCompleted;

        private void InvokeConsoleConfigUpdateCompleted()
        {
            // take a copy to attempt to fix race
            EventHandler handler = ConsoleConfigUpdateCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
