namespace PRIRORA.UIFramework.FileBrowser
{
    using PRIRORA.NetworkTypes;
    using System;
    using System.Windows.Input;
    using AttachedCommandBehavior;

    /// <summary>
    /// Responsible for holding the state required for
    /// File Browser templates mode and handling user input.
    /// </summary>
    /// <remarks>
    /// Templates mode has three possible "sub-modes" of operation:
    /// 1. 'Load system templates'. This mode enables the browser to
    /// display a set of simple and readonly templates
    /// that are held client-side in a specified location.
    /// 2. 'Load user templates'. Similar to the above except that this mode
    /// displays a different set of templates that are stored on
    /// a server.
    /// 3. 'Manage user templates'. This mode allows the user to add and remove
    /// templates to the server holding them as well as editing their properties.
    /// </remarks>
    public class TemplatesViewModel : ViewModel
    {
        /// <summary>
        /// The two load modes share one field, so at most one of them is active at a time; manage
        /// mode is tracked separately and can be on alongside user templates.
        /// </summary>
        private enum LoadTemplatesMode { None = 0, LoadSystemTemplates = 1, LoadUserTemplates = 2 }
        public event EventHandler LoadTemplatesModeActiveChanged;
        public event EventHandler ManageTemplatesModeActiveChanged;
        public ICommand ShowSystemTemplatesCommand { get; private set; }
        public ICommand ShowUserTemplatesCommand { get; private set; }
        public ICommand ManageUserTemplatesCommand { get; private set; }

        /// <summary>
        /// Determines whether any of the commands are allowed to activate their
        /// associated modes.
        /// </summary>
        public bool AnyTemplatesModeCommandsAllowed { get; private set; }
        /// <summary>
        /// Determines whether we have permission to see and activate the
        /// manage user templates command
        /// </summary>
        public bool ManageUserTemplatesModeAuthorised { get; private set; }
        public bool UserTemplatesModeVisible { get; private set; }

        private string SystemTemplatesDirPath { get; set; }
        private bool m_loadSystemTemplatesModeAvailable;
        public bool LoadSystemTemplatesModeAvailable {
            get {
                return this.m_loadSystemTemplatesModeAvailable;
            }
            private set {
                if (this.m_loadSystemTemplatesModeAvailable != value) {
                    this.m_loadSystemTemplatesModeAvailable = value;
                    base.OnPropertyChanged("LoadSystemTemplatesModeAvailable");
                }
            }
        }
        private bool m_loadUserTemplatesModeAvailable;
        public bool LoadUserTemplatesModeAvailable {
            get {
                return this.m_loadUserTemplatesModeAvailable;
            }
            private set {
                if (this.m_loadUserTemplatesModeAvailable != value) {
                    this.m_loadUserTemplatesModeAvailable = value;
                    base.OnPropertyChanged("LoadUserTemplatesModeAvailable");
                }
            }
        }
        private bool m_manageUserTemplatesModeAvailable;
        public bool ManageUserTemplatesModeAvailable {
            get {
                return this.m_manageUserTemplatesModeAvailable;
            }
            private set {
                if (this.m_manageUserTemplatesModeAvailable != value) {
                    this.m_manageUserTemplatesModeAvailable = value;
                    base.OnPropertyChanged("ManageUserTemplatesModeAvailable");
                }
            }
        }
        private LoadTemplatesMode m_activeLoadMode;
        /// <summary>
        /// These have no setters; SetActiveLoadMode raises change notifications for both whenever
        /// the shared field changes.
        /// </summary>
        public bool LoadSystemTemplatesModeActive { get { return this.m_activeLoadMode == LoadTemplatesMode.LoadSystemTemplates; } }
        public bool LoadUserTemplatesModeActive { get { return this.m_activeLoadMode == LoadTemplatesMode.LoadUserTemplates; } }
        private bool m_manageUserTemplatesModeActive;
        public bool ManageUserTemplatesModeActive {
            get {
                return this.m_manageUserTemplatesModeActive;
            }
            private set {
                if (this.m_manageUserTemplatesModeActive != value) {
                    this.m_manageUserTemplatesModeActive = value;
                    // The event fires before PropertyChanged, so its handlers see the new value
                    // before bindings refresh.
                    this.OnManageTemplatesModeActiveChanged();
                    base.OnPropertyChanged("ManageUserTemplatesModeActive");
                }
            }
        }
        /// <summary>
        /// No templates mode.
        /// </summary>
        public bool NoTemplatesModeActive {
            get {
                return !this.LoadSystemTemplatesModeActive && !this.ManageUserTemplatesModeActive && !this.LoadUserTemplatesModeActive;
            }
        }

        private readonly IFileSystemCommandHandler m_cmdHandler;

        public TemplatesViewModel(IFileSystemCommandHandler cmdHandler, bool userTemplatesModeVisible)
        {
            this.m_cmdHandler = cmdHandler;
            this.UserTemplatesModeVisible = userTemplatesModeVisible;
            this.ShowSystemTemplatesCommand = new SimpleCommand() { ExecuteDelegate = this.ExecuteShowSystemTemplates };
            this.ShowUserTemplatesCommand = new SimpleCommand() { ExecuteDelegate = this.ExecuteShowUserTemplates };
            this.ManageUserTemplatesCommand = new SimpleCommand() { ExecuteDelegate = this.ExecuteManageUserTemplates };
            // Runs UpdateModesAvailability once, so the availability flags reflect the constructor
            // arguments before any command executes.
            this.SetAnyTemplatesModeCommandsAllowed(allowed: true);
        }

        /// <summary>
        /// Sets whether this mode is active or not.
        /// </summary>
        public void SetLoadSystemTemplatesModeOn(bool on)
        {
            // When the mode is unavailable the request is ignored and the command handler is not
            // told, but availability is still recomputed.
            if (this.LoadSystemTemplatesModeAvailable)
            {
                this.SetActiveLoadMode(on ? LoadTemplatesMode.LoadSystemTemplates : LoadTemplatesMode.None);
                // System and user load modes both drive the primary pane, while manage mode drives
                // the secondary pane.
                this.m_cmdHandler.SetSystemTemplatesMode(BrowserPaneType.LeftPane, on);
            }
            // Availability is recomputed after every switch because each mode's availability
            // depends on whether the others are active.
            this.UpdateModesAvailability();
        }

        /// <summary>
        /// Sets whether this mode is active or not.
        /// </summary>
        public void SetLoadUserTemplatesModeOn(bool on)
        {
            if (this.LoadUserTemplatesModeAvailable)
            {
                // Switching off sets None even if a different load mode was active, though the
                // toggle commands only switch off the mode that is on.
                this.SetActiveLoadMode(on ? LoadTemplatesMode.LoadUserTemplates : LoadTemplatesMode.None);
                this.m_cmdHandler.SetUserTemplatesMode(BrowserPaneType.LeftPane, on);
            }
            this.UpdateModesAvailability();
        }

        /// <summary>
        /// Sets whether this mode is active or not.
        /// </summary>
        public void SetManageUserTemplatesModeOn(bool on)
        {
            // Checks visibility as well, although availability already requires
            // UserTemplatesModeVisible.
            if (this.UserTemplatesModeVisible && this.ManageUserTemplatesModeAvailable)
            {
                // Set before telling the command handler, so ManageTemplatesModeActiveChanged
                // listeners run before the secondary pane changes.
                this.ManageUserTemplatesModeActive = on;
                this.m_cmdHandler.SetUserTemplatesMode(BrowserPaneType.RightPane, on);
            }
            this.UpdateModesAvailability();
        }

        /// <summary>
        /// Updates the path that templates mode expects to find
        /// system templates in, or where it should create/load them from.
        /// </summary>
        public void UpdateSystemTemplatesDirPath(string path)
        {
            // All active modes are switched off after a path change so that no pane keeps showing
            // templates from the previous location.
            this.SystemTemplatesDirPath = path;
            //Turn off whichever mode is currently active.
            if (this.LoadSystemTemplatesModeActive)
            {
                this.SetLoadSystemTemplatesModeOn(false);
            }
            else if (this.LoadUserTemplatesModeActive)
            {
                // Because the load modes exclude each other, at most one of these two branches can
                // apply.
                this.SetLoadUserTemplatesModeOn(false);
            }
            // Manage mode is checked on its own, since it can be active together with user
            // templates.
            if (this.ManageUserTemplatesModeActive)
            {
                this.SetManageUserTemplatesModeOn(false);
            }
        }

        /// <summary>
        /// Sets whether we should allow the use of all functionality
        /// related to manage/edit user templates.
        /// </summary>
        public void SetManageUserTemplatesModeAuthorised(bool allowed)
        {
            // Close manage templates mode if it's open and we're stopping authorisation.
            if (this.ManageUserTemplatesModeActive)
            {
                // This runs before the flag changes, while manage mode is still available, so it
                // can still be switched off; once authorisation is revoked,
                // SetManageUserTemplatesModeOn would ignore the request.
                this.SetManageUserTemplatesModeOn(false);
            }
            this.ManageUserTemplatesModeAuthorised = allowed;
            this.UpdateModesAvailability();
        }

        /// <summary>
        /// Disable some or all templates mode commands.
        /// May be necessary for templates mode to make sense.
        /// </summary>
        /// <param name="allowed"></param>
        public void SetAnyTemplatesModeCommandsAllowed(bool allowed)
        {
            this.AnyTemplatesModeCommandsAllowed = allowed;
            // Disallowing only makes modes unavailable; any active mode stays on until it is
            // switched off explicitly.
            this.UpdateModesAvailability();
        }

        private void ToggleLoadSystemTemplatesMode(object parameter)
        {
            this.SetLoadSystemTemplatesModeOn(!this.LoadSystemTemplatesModeActive);
        }

        private void ToggleLoadUserTemplatesMode(object parameter)
        {
            this.SetLoadUserTemplatesModeOn(!this.LoadUserTemplatesModeActive);
        }

        private void ToggleManageUserTemplatesMode(object parameter)
        {
            this.SetManageUserTemplatesModeOn(!this.ManageUserTemplatesModeActive);
        }

        private void UpdateModesAvailability()
        {
            // System templates cannot be opened while manage mode is active, and manage mode
            // cannot be opened while system templates are shown.
            this.LoadSystemTemplatesModeAvailable = this.AnyTemplatesModeCommandsAllowed && !this.ManageUserTemplatesModeActive;
            this.LoadUserTemplatesModeAvailable = this.AnyTemplatesModeCommandsAllowed && this.UserTemplatesModeVisible;
            // We do not allow the user to enter manage templates mode while viewing the actual
            // system templates.
            this.ManageUserTemplatesModeAvailable = this.UserTemplatesModeVisible && this.AnyTemplatesModeCommandsAllowed
                && this.ManageUserTemplatesModeAuthorised && !this.LoadSystemTemplatesModeActive;
        }

        private void OnLoadTemplatesModeActiveChanged()
        {
            // The delegate is copied first so an unsubscribe on another thread between the null
            // check and the call cannot cause a null invocation.
            var tmp = this.LoadTemplatesModeActiveChanged;
            if (tmp != null)
            {
                tmp(this, EventArgs.Empty);
            }
        }

        private void OnManageTemplatesModeActiveChanged()
        {
            var tmp = this.ManageTemplatesModeActiveChanged;
            if (tmp != null)
            {
                tmp(this, EventArgs.Empty);
            }
        }

        private void SetActiveLoadMode(LoadTemplatesMode mode)
        {
            // Setting the mode that is already active raises no notifications or events.
            if (mode != this.m_activeLoadMode)
            {
                this.m_activeLoadMode = mode;
                this.OnPropertyChanged("LoadUserTemplatesModeActive");
                this.OnPropertyChanged("LoadSystemTemplatesModeActive");
                this.OnLoadTemplatesModeActiveChanged();
            }
        }

        private void ExecuteShowSystemTemplates(object parameter)
        {
            this.ToggleLoadSystemTemplatesMode(parameter);
        }

        private void ExecuteShowUserTemplates(object parameter)
        {
            this.ToggleLoadUserTemplatesMode(parameter);
        }

        private void ExecuteManageUserTemplates(object parameter)
        {
            this.ToggleManageUserTemplatesMode(parameter);
        }
    }
}
