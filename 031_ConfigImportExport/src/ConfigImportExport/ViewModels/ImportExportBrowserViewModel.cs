/*
 * Wraps a dual-pane file browser for the import/export screen and turns export requests into
 * assigner messages. The constructor builds the browser as the only child and hooks drive-space
 * changes from FileSystemFuncs.DiskMgr. It also creates one SaveFileValidationRule, which is the
 * sole entry of the rule list exposed for binding. Export requests and commands passed to
 * SendAssignerCommand reach EventAssignerControl.Send only while Browser.Enabled is true. Incoming
 * display messages reach the browser only when they are FileNavigatorAssignerArgs.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class ImportExportBrowserViewModel : FileBrowserAssignerViewModel
    {
        #region private fields

        private DualPaneFileBrowserViewModel _browserVm;

        private List<ValidationRule> _exportFileValidationRuleList;

        /// <summary>
        /// Same instance as the list's only entry, so setting its properties from outside changes
        /// the rule the list carries.
        /// </summary>
        private SaveFileValidationRule _exportFileValidationRule;

        #endregion

        #region public methods

        public ImportExportBrowserViewModel()
        {
            AddChildren(new ViewModel[]
                        {
                            Browser = new DualPaneFileBrowserViewModel(
                                this,
                                new FsNodeViewModelCreator(),
                                SystemFilePaths.FilePathIllegalChars,
                                null)
                        });

            FileSystemFuncs.DiskMgr.DriveSpaceChanged += DiskMgr_DriveSpaceChanged;

            ExportFileValidationRule = new SaveFileValidationRule();

            ExportFileValidationRuleList = new List<ValidationRule>
            {
                ExportFileValidationRule
            };
        }

        public DualPaneFileBrowserViewModel Browser
        {
            get { return _browserVm; }
            private set { _browserVm = value; }
        }

        public List<ValidationRule> ExportFileValidationRuleList
        {
            get { return _exportFileValidationRuleList; }
            private set { _exportFileValidationRuleList = value; }
        }

        public SaveFileValidationRule ExportFileValidationRule
        {
            get { return _exportFileValidationRule; }
            private set { _exportFileValidationRule = value; }
        }

        /// <summary>
        /// The file lands in the left pane's current directory: with that at D:\data and the name
        /// "rack Export.csv", the request path is D:\data\rack Export.csv. When the browser is
        /// disabled, the request is dropped without notice.
        /// </summary>
        public void SaveExportDataToCsv(List<PathExportData> data, string exportFileName)
        {
            var completeSavePath = Path.Combine(Browser.LeftFileBrowser.CurrentDirectoryNode.Path, exportFileName);

            var args = new ConfigExportValueEventArgs(
                ConfigExportValueEventArgs.ExportFormatType.Csv,
                completeSavePath,
                data);

            if (Browser.Enabled)
                EventAssignerControl.Send(args);
        }

        #endregion

        #region private methods

        private void DiskMgr_DriveSpaceChanged(object sender, DriveSpaceInfoValueEventArgs e)
        {
            // Both panes get the same drive-space event, so their disk displays stay in step.
            UpdateUI(
                () =>
                {
                    Browser.LeftFileBrowser.DiskBrowser.UpdateDiskSpace(e);
                    Browser.RightFileBrowser.DiskBrowser.UpdateDiskSpace(e);
                },
                false);
        }

        protected override void SendAssignerCommand(ValueEventArgs arg)
        {
            if (Browser.Enabled)
                EventAssignerControl.Send(arg);
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            UpdateUI(
                () =>
                {
                    // Other message types are ignored here.
                    if (e is FileNavigatorAssignerArgs)
                        Browser.Update(e as FileNavigatorAssignerArgs);
                },
                false);
        }

        #endregion
    }
}
