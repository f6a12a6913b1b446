/*
 * Holds the enabled state of the Load, Save and Save As buttons and exposes the commands the owner
 * supplies for them. Every input that affects button state goes through SetEnabled, which
 * recomputes all three Enabled flags from the permission flags, the current load and save target
 * nodes and the two inhibit flags. The permission setters are private, so callers change them
 * through the SetXxxAllowed methods, which recompute afterwards. The view model also carries the
 * Save As keyboard window title, the default file name and a list of validation rules, none of
 * which affect the enabled state.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.UtilsLib;
using AttachedCommandBehavior;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class LoadSaveButtonsViewModel : ViewModel
    {
        private string saveAsStr;
        private bool loadEnabled;
        private bool saveEnabled;
        private bool saveAsEnabled;
        private bool loadInhibited;
        private bool saveInhibited;
        private FileSystemNodeViewModel currentLoadTargetNode;
        private FileSystemNodeViewModel currentSaveTargetNode;
        private string saveAsKeyboardTitle;
        private string DefaultSaveAsFilename;
        private bool loadWithoutExternalRoutesAllowed;
        /// <summary>
        /// Either of the two optional load commands may be null when the caller does not supply it.
        /// </summary>
        private readonly ICommand loadWithoutExternalRoutesCommand;
        private bool loadWithOwnershipOverrideAllowed;
        private readonly ICommand loadWithOwnershipOverrideCommand;
        private readonly ICommand loadCommand;
        private bool anyCommandsAllowed;
        private readonly ICommand saveAsCommand;
        private readonly ICommand saveCommand;
        private bool saveCommandsAllowed;
        private bool onlySaveAsCommandAllowed;

        /// <summary>
        /// Assigned from outside and never filled or read by this class itself.
        /// </summary>
        private List<ValidationRule> saveAsValidationRules;

        /// <summary>
        /// After construction both targets are null, so Load and Save start disabled and Save As
        /// starts enabled.
        /// </summary>
        public LoadSaveButtonsViewModel(ICommand load, ICommand save, ICommand saveas,
            ICommand loadWithoutExternalRoutes = null,
            ICommand loadWithOwnershipOverride = null)
        {
            loadCommand = load;
            saveCommand = save;
            saveAsCommand = saveas;
            loadWithoutExternalRoutesCommand = loadWithoutExternalRoutes;
            loadWithOwnershipOverrideCommand = loadWithOwnershipOverride;
            SaveCommandsAllowed = true;
            AnyCommandsAllowed = true;
            OnlySaveAsCommandAllowed = false;
            // The private permission setters do not recompute the Enabled flags, so SetEnabled has
            // to run explicitly once the defaults are in place.
            SetEnabled();
        }

        public string SaveAsStr
        {
            get { return saveAsStr; }
            set
            {
                if (saveAsStr == value) return;
                saveAsStr = value;
                OnPropertyChanged("SaveAsStr");
            }
        }

        public string SaveAsKeyboardTitle
        {
            get
            {
                return saveAsKeyboardTitle;
            }
            private set
            {
                if (saveAsKeyboardTitle == value) return;
                saveAsKeyboardTitle = value;
                OnPropertyChanged("SaveAsKeyboardTitle");
            }
        }

        /// <summary>
        /// Virtual, so a derived class can supply a different default name; the private setter is
        /// only reached through SetSaveAsKeyboardWindowNames.
        /// </summary>
        public virtual string DefaultSaveAsFileName
        {
            get
            {
                return DefaultSaveAsFilename;
            }
            private set
            {
                if (DefaultSaveAsFilename == value) return;
                DefaultSaveAsFilename = value;
                OnPropertyChanged("DefaultSaveAsFileName");
            }
        }

        public bool LoadWithoutExternalRoutesAllowed
        {
            get { return loadWithoutExternalRoutesAllowed; }
            set 
            { 
                if(loadWithoutExternalRoutesAllowed == value) return;
                loadWithoutExternalRoutesAllowed = value;
                OnPropertyChanged("LoadWithoutExternalRoutesAllowed");
            }
        }

        public bool LoadWithOwnershipOverrideAllowed
        {
            get { return loadWithOwnershipOverrideAllowed; }
            set
            {
                if (loadWithOwnershipOverrideAllowed == value) return;
                loadWithOwnershipOverrideAllowed = value;
                OnPropertyChanged("LoadWithOwnershipOverrideAllowed");
            }
        }

        public void SetSaveAsKeyboardWindowNames(string title, string fileName)
        {
            SaveAsKeyboardTitle = title;
            DefaultSaveAsFileName = fileName;
        }

        /// <summary>
        /// AnyCommandsAllowed, SaveCommandsAllowed and OnlySaveAsCommandAllowed raise no change
        /// notification; the UI sees their effect only through LoadEnabled, SaveEnabled and
        /// SaveAsEnabled.
        /// </summary>
        public bool AnyCommandsAllowed
        {
            get { return anyCommandsAllowed; }
            private set { anyCommandsAllowed = value; }
        }

        public bool SaveCommandsAllowed
        {
            get { return saveCommandsAllowed; }
            private set { saveCommandsAllowed = value; }
        }

        public bool OnlySaveAsCommandAllowed
        {
            get { return onlySaveAsCommandAllowed; }
            private set { onlySaveAsCommandAllowed = value; }
        }

        public bool LoadEnabled
        {
            get { return loadEnabled; }
            private set
            {
                if (loadEnabled == value) return;
                loadEnabled = value;
                OnPropertyChanged("LoadEnabled");
            }
        }

        public bool SaveEnabled
        {
            get { return saveEnabled; }
            private set
            {
                if (saveEnabled == value) return;
                saveEnabled = value;
                OnPropertyChanged("SaveEnabled");
            }
        }

        public bool SaveAsEnabled
        {
            get { return saveAsEnabled; }
            // The setter is public, but SetEnabled overwrites the value each time it runs.
            set
            {
                if (saveAsEnabled == value) return;
                saveAsEnabled = value;
                OnPropertyChanged("SaveAsEnabled");
            }
        }

        public bool LoadInhibited
        {
            get { return loadInhibited; }
            // Assigning always recomputes the Enabled flags, even when the value is unchanged, and
            // raises no notification for LoadInhibited itself.
            set
            {
                loadInhibited = value;
                SetEnabled();
            }
        }

        public bool SaveInhibited
        {
            get { return saveInhibited; }
            set
            {
                saveInhibited = value;
                SetEnabled();
            }
        }

        public FileSystemNodeViewModel CurrentLoadTargetNode
        {
            get { return currentLoadTargetNode; }
            // Recomputes before notifying, so listeners to CurrentLoadTargetNode already see the
            // updated LoadEnabled.
            set
            {
                currentLoadTargetNode = value;
                SetEnabled();
                OnPropertyChanged("CurrentLoadTargetNode");
            }
        }

        public FileSystemNodeViewModel CurrentSaveTargetNode
        {
            get { return currentSaveTargetNode; }
            set
            {
                currentSaveTargetNode = value;
                SetEnabled();
                OnPropertyChanged("CurrentSaveTargetNode");
            }
        }

        public List<ValidationRule> SaveAsValidationRules
        {
            get { return saveAsValidationRules; }
            set { saveAsValidationRules = value; }
        }
        
        public void SetAnyCommandsAllowed(bool active)
        {
            AnyCommandsAllowed = active;
            SetEnabled();
        }

        public void SetSaveCommandsAllowed(bool saveAllowed)
        {
            SaveCommandsAllowed = saveAllowed;
            SetEnabled();
        }

        public void SetOnlySaveAsCommandAllowed(bool saveAsOnlyAllowed)
        {
            OnlySaveAsCommandAllowed = saveAsOnlyAllowed;
            SetEnabled();
        }

        /// <summary>
        /// Load needs a file target that is not inhibited. Save also needs save permission, the
        /// target to be writable and the save-as-only mode to be off. Save As needs only a
        /// permission. For example, with AnyCommandsAllowed and SaveCommandsAllowed true and
        /// OnlySaveAsCommandAllowed true, SaveEnabled is false and SaveAsEnabled is true whatever
        /// the target is. With AnyCommandsAllowed false, all three are false.
        /// </summary>
        private void SetEnabled()
        {
            LoadEnabled = AnyCommandsAllowed && currentLoadTargetNode != null && currentLoadTargetNode.IsFile && !LoadInhibited;
            SaveEnabled = AnyCommandsAllowed && SaveCommandsAllowed && !OnlySaveAsCommandAllowed &&
                currentSaveTargetNode != null && currentSaveTargetNode.IsFile && !currentSaveTargetNode.IsReadOnly && !SaveInhibited;
            // Save As ignores both target nodes and both inhibit flags, because it names a new
            // file rather than an existing one.
            SaveAsEnabled = AnyCommandsAllowed && (SaveCommandsAllowed || OnlySaveAsCommandAllowed);
        }

        public ICommand LoadWithoutExternalRoutesCommand
        {
            get { return loadWithoutExternalRoutesCommand; }
        }

        public ICommand LoadWithOwnershipOverrideCommand
        {
            get { return loadWithOwnershipOverrideCommand; }
        }

        public ICommand LoadCommand
        {
            get { return loadCommand; }
        }

        public ICommand SaveAsCommand
        {
            get { return saveAsCommand; }
        }

        public ICommand SaveCommand
        {
            get { return saveCommand; }
        }
    }
}
