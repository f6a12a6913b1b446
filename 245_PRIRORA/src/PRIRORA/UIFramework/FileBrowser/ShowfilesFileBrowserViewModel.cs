/*
 * Specializes the dual-pane file browser for show files, adding a templates view model whose mode
 * changes restrict what the panes allow. It reacts to events: when the left pane's directory
 * contents change, it points the ".show" save validation rule at the new directory and its
 * unfiltered contents. When a template load mode is active, it disables the left disk browser and
 * new-directory action. When user templates are being managed, it enables edit mode and disables
 * the right disk browser. Both template handlers set the same edit inhibitor token whenever any
 * template mode is active.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class ShowfilesFileBrowserViewModel : DualPaneFileBrowserViewModel
    {
        private const string TemplateModeActiveEdit = "Template Mode active";
        private TemplatesViewModel templates;
        
        private readonly SaveFileValidationRule saveAsValidationRule = new SaveFileValidationRule { SaveFileSuffix = ".show" };

        public ShowfilesFileBrowserViewModel(IFileSystemCommandHandler cmdHandler, TemplatesViewModel templates,
            FsNodeViewModelCreator nodeCreator, string extraInvalidPathNameChars) :
            base(cmdHandler, nodeCreator, extraInvalidPathNameChars,
               null, true, "ShowfilesMain",  true, "ShowfilesEdit")
        {
            // Assigns the templates property and registers it as a child in one expression, so the
            // subscriptions below can use Templates.
            AddChildren(Templates = templates);
            Templates.LoadTemplatesModeActiveChanged += DimHiliteChanged;
            Templates.ManageTemplatesModeActiveChanged += EditingChanged;
            LeftFileBrowser.CurrentDirContentsChanged += SetSaveAsValidationRuleParams;
        }

        private void SetSaveAsValidationRuleParams(object sender, EventArgs e)
        {
            // The unfiltered contents are passed so that checks on a new name can see every entry
            // in the directory, including those the pane hides.
            SaveAsValidationRule.ParentDirContents = LeftFileBrowser.CurrentUnfilteredDirContents;
            SaveAsValidationRule.ParentDirectory = LeftFileBrowser.CurrentDirectoryNode;
        }

        public TemplatesViewModel Templates
        {
            get { return templates; }
            private set { templates = value; }
        }

        public SaveFileValidationRule SaveAsValidationRule
        {
            get { return saveAsValidationRule; }
        }

        private void EditingChanged(object o, EventArgs e)
        {
            // Passes true while any template mode is active, and the same token key is used in
            // DimHiliteChanged, so both handlers control one shared inhibitor.
            SetEditInhibitorToken(TemplateModeActiveEdit, !Templates.NoTemplatesModeActive);
            EditModeEnabled = Templates.ManageUserTemplatesModeActive;
            RightFileBrowser.SetDiskBrowserEnabled(!Templates.ManageUserTemplatesModeActive);
        }

        private void DimHiliteChanged(object o, EventArgs e)
        {
            SetEditInhibitorToken(TemplateModeActiveEdit, !Templates.NoTemplatesModeActive);
            // Either template load mode counts; managing templates alone leaves the left pane's
            // disk browser and the NewDirectory operation enabled.
            bool templateLoadModeActive = Templates.LoadSystemTemplatesModeActive ||
                Templates.LoadUserTemplatesModeActive;
            LeftFileBrowser.SetDiskBrowserEnabled(!templateLoadModeActive);
            LeftFileBrowser.NewDirectory.Enabled = !templateLoadModeActive;
        }

        
    }
}
