/*
 * Holds a channel's configuration controls and keeps one switch legend in step with the path name.
 * The constructor creates the switches, the Ralvodor details and the processing order display as
 * children. It then subscribes to the path name's text change and runs the handler once. Load
 * opens a per-console scope, binds the seven controls by name in it and loads Ralvodor in an
 * extended scope; the scope is disposed when Load returns.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    using NetworkTypes;
    using UIFramework.Assigner;
    using UtilsLib;
    using PRIRORA.ViewModels.DetailsWindow;
    using System;

    /// <summary>
    /// Channel configuration: follow and lock switches, processing order display and the Ralvodor
    /// name details.
    /// </summary>
    public class ChannelConfigViewModel : ContainerViewModel
    {
        #region privates

        RalvodorDetailsViewModel ralvodor;
        LedSwitchAssignerControlViewModel followPan;
        LedSwitchAssignerControlViewModel followMute;
        LedSwitchAssignerControlViewModel useAltFolddown;
        /// <summary>
        /// Unlike its neighbours this field is readonly, so the constructor assigns it directly and
        /// the public property has no setter.
        /// </summary>
        readonly LedSwitchAssignerControlViewModel copySendPansFromPathMainPans;
        LedSwitchAssignerControlViewModel configLockButton;
        LedSwitchAssignerControlViewModel automationRecallProtect;
        ProcessingOrderViewModel processingOrderDisplay;
        /// <summary>
        /// Cached legend text, written only by OnPathNameChanged.
        /// </summary>
        string copySendPansFromPathMainPansSwitchLegend;

        #endregion

        #region constructors

        public ChannelConfigViewModel()
        {
            AddChildren(
            FollowPan = new LedSwitchAssignerControlViewModel(),
            FollowMute = new LedSwitchAssignerControlViewModel(),
            UseAltFolddown = new LedSwitchAssignerControlViewModel(),
            copySendPansFromPathMainPans = new LedSwitchAssignerControlViewModel(),
            ConfigLockButton = new LedSwitchAssignerControlViewModel(),
            Ralvodor = new RalvodorDetailsViewModel(),
            ProcessingOrderDisplay = new ProcessingOrderViewModel(),
            AutomationRecallProtect = new LedSwitchAssignerControlViewModel()
            );
            // The legend follows the path name; the handler is subscribed after Ralvodor is
            // created, since it reads Ralvodor.Name.
            Ralvodor.Name.PathName.InputTextChanged += OnPathNameChanged;
            // Runs the handler once by hand so the legend is filled before the first text change;
            // without this call the legend stays null until the path name is edited.
            OnPathNameChanged(this, EventArgs.Empty);
        }

        #endregion

        #region public properties

        public RalvodorDetailsViewModel Ralvodor
        {
            get { return this.ralvodor; }
            private set { this.ralvodor = value; }
        }

        public LedSwitchAssignerControlViewModel FollowPan
        {
            get { return this.followPan; }
            private set { this.followPan = value; }
        }

        public LedSwitchAssignerControlViewModel FollowMute
        {
            get { return this.followMute; }
            private set { this.followMute = value; }
        }

        public LedSwitchAssignerControlViewModel UseAltFolddown
        {
            get { return this.useAltFolddown; }
            private set { this.useAltFolddown = value; }
        }

        public LedSwitchAssignerControlViewModel CopySendPansFromPathMainPans { get { return copySendPansFromPathMainPans; } }

        public LedSwitchAssignerControlViewModel ConfigLockButton
        {
            get { return this.configLockButton; }
            private set { this.configLockButton = value; }
        }

        public LedSwitchAssignerControlViewModel AutomationRecallProtect
        {
            get { return this.automationRecallProtect; }
            private set { this.automationRecallProtect = value; }
        }

        public ProcessingOrderViewModel ProcessingOrderDisplay
        {
            get { return this.processingOrderDisplay; }
            private set { this.processingOrderDisplay = value; }
        }

        /// <summary>
        /// The private setter raises no change notice by itself; OnPathNameChanged raises it after
        /// each write.
        /// </summary>
        public string CopySendPansFromPathMainPansSwitchLegend
        {
            get { return copySendPansFromPathMainPansSwitchLegend; }
            private set { copySendPansFromPathMainPansSwitchLegend = value; }
        }


        #endregion

        #region private methods

        /// <summary>
        /// Rebuilds the legend from the current path name text. For a path name of "Ch 1" the
        /// legend becomes "Copy Ch 1 Send Pans", then a line break, then "from Main Path Pans".
        /// </summary>
        void OnPathNameChanged(object sender, EventArgs e)
        {
            var name = Ralvodor.Name.PathName.InputText;
            CopySendPansFromPathMainPansSwitchLegend = "Copy " + name + " Send Pans\nfrom Main Path Pans";
            // Bindings are notified by the property name as a string, so renaming the property
            // without changing this string stops the legend from updating on screen.
            OnPropertyChanged("CopySendPansFromPathMainPansSwitchLegend");
        }

        #endregion

        #region loading methods

        /// <summary>
        /// Binds the switches and display by name first, then loads Ralvodor under its own
        /// "RalvodorControl." prefix.
        /// </summary>
        public override void Load()
        {
            // Base loading runs before any assigner binding is built.
            base.Load();
            // Regularity is PerConsole, and Regular is derived from it through
            // AssignerRegularityHelper.Min. Every control in this Load is bound under this one
            // scope.
            using (var topScope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) })
            {
                // The controls are the dictionary keys and their names are the values, so each
                // control can appear only once; a second entry for the same control throws while
                // the dictionary is being built.
                topScope.BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
                    {
                        { FollowPan, "FollowPan" },
                        { FollowMute, "FollowMute" },
                        { UseAltFolddown, "UseAltFolddown" },
                        { CopySendPansFromPathMainPans, "CopySendPansFromPathMainPans" },
                        { ConfigLockButton, "ConfigLockButton" },
                        { ProcessingOrderDisplay, "ProcessingOrderDisplay" },
                        { AutomationRecallProtect, "AutomationRecallProtect" }
                    });

                // Ralvodor's names are resolved with "RalvodorControl." in front, which keeps them
                // apart from the names bound above.
                Ralvodor.LoadInScope(topScope.Extend("RalvodorControl."));

            }
        }

        #endregion
    }
}
