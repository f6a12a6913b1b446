/*
 * Presents the fade-time panel. It owns two crossfade filter children, a scene one and a default
 * one, both built with the same automation modifier reporter, and exposes one of them as the
 * active filter. SetGlobalMode and SetSceneMode switch the active filter and raise change
 * notifications. Edit commands and row expansion go to the active filter only, while edit-mode
 * changes reach both filters. GroupValid and GroupColour are derived from the active filter's
 * update mode and the cue from SelectedCueReporter, and are re-raised when either filter's
 * FilterUpdateMode changes, the selected cue changes or the mode is switched.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>The fader times view model</summary>
    public class FadeTimersViewModel : SelectablePanelViewModel, ILoadsInAssignerScope, IEditsAutomation
    {
        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="FadeTimersViewModel"/> class.</summary>
        /// <param name="automationModifierReporter">The automation modifier reporter.</param>
        public FadeTimersViewModel(IReportsAutomationModifiers automationModifierReporter)
        {
            // Assigned before the filters are created because both children are given
            // AutomationModifierReporter, which would otherwise still be null.
            AutomationModifierReporter = automationModifierReporter;
            // The only selectable control is keyed "FaderTimesSelected", and the same instance is
            // exposed through Selected.
            this.SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
                                              {
                                                  //Fader Times
                                                  {
                                                      "FaderTimesSelected",
                                                      this.Selected = new LedSwitchAssignerControlViewModel()
                                                  }
                                              };

            // The filters are assigned inside the AddChildren call, so both properties are set
            // before the handlers below subscribe and before SetGlobalMode reads
            // GlobalCrossfadeFilter.
            this.AddChildren(
                this.SceneCrossfadeFilter = new AutomationCrossfadeFilterViewModel("Scene", this.AutomationModifierReporter),
                this.GlobalCrossfadeFilter = new AutomationCrossfadeFilterViewModel("Default", this.AutomationModifierReporter));
            // Both filters are watched whichever one is active, so a FilterUpdateMode change on
            // the inactive one also re-raises GroupValid and GroupColour.
            this.SceneCrossfadeFilter.PropertyChanged += this.SceneCrossfadeFilterPropertyChanged;
            this.GlobalCrossfadeFilter.PropertyChanged += this.GlobalCrossfadeFilterPropertyChanged;
            // Makes the default filter active from the start; GroupValid and GroupColour
            // dereference ActiveFilter, so it has to be set before anything reads them.
            this.SetGlobalMode();
            // Overwritten by every construction, so TheInstance refers to the most recently built
            // view model.
            TheInstance = this;
        }

        #endregion Public Constructors

        #region Private Fields

        /// <summary>tracing output</summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FadeTimersViewModel");

        /// <summary>
        /// Backing field for ActiveFilter; it only ever holds SceneCrossfadeFilter or
        /// GlobalCrossfadeFilter, assigned by SetSceneMode or SetGlobalMode.
        /// </summary>
        private AutomationCrossfadeFilterViewModel activeFilter;

        /// <summary>The selected cue reporter</summary>
        private IReportsCueListSelected selectedCueReporter;

        /// <summary>The automation modifier reporter.</summary>
        private IReportsAutomationModifiers automationModifierReporter;

        #endregion Private Fields

        #region Public Properties

        /// <summary>Gets the selected.</summary>
        /// <value>The selected.</value>
        public LedSwitchAssignerControlViewModel Selected { get; }

        /// <summary>Gets the scene cross-fade filter</summary>
        public AutomationCrossfadeFilterViewModel SceneCrossfadeFilter { get; }

        /// <summary>Gets the global cross-fade filter</summary>
        public AutomationCrossfadeFilterViewModel GlobalCrossfadeFilter { get; }

        /// <summary>Gets or sets the active filter</summary>
        public AutomationCrossfadeFilterViewModel ActiveFilter
        {
            get
            {
                return this.activeFilter;
            }

            // Raises no notification itself; SetGlobalMode and SetSceneMode raise
            // ActiveFilterChanged and PropertyChanged after assigning.
            private set
            {
                this.activeFilter = value;
            }
        }

        /// <summary>The active filter changed event.</summary>
        public event EventHandler ActiveFilterChanged;

        /// <summary>Gets a value indicating whether [group valid].</summary>
        public bool GroupValid
        {
            get
            {
                // EditSingle is always valid, EditGroup depends on the selected cue's group, and
                // any other mode is invalid. Example: in EditGroup, a selected cue whose
                // GroupId.InGroup is false gives false.
                if (this.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditSingle)
                {
                    return true;
                }
                else if (this.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditGroup)
                {
                    // The null-conditional covers both a missing reporter and no selected cue, and
                    // either case falls through to false.
                    if (this.SelectedCueReporter?.SelectedCue != null)
                    {
                        return this.SelectedCueReporter.SelectedCue.GroupId.InGroup;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>Gets the color of the group.</summary>
        public LedColourType GroupColour
        {
            get
            {
                // Follows the same branches as GroupValid: green for EditSingle, a per-group
                // colour for EditGroup with a selected cue, otherwise NotSet.
                if (this.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditSingle)
                {
                    return LedColourType.Green;
                }
                else if (this.ActiveFilter.FilterUpdateMode == FilterUpdateMode.EditGroup)
                {
                    if (this.SelectedCueReporter?.SelectedCue == null)
                    {
                        return LedColourType.NotSet;
                    }

                    // The colour comes from indexing EditGroupLedColours with the cue's
                    // GroupId.GroupId; InGroup is not consulted here.
                    return DisplayUtils.ColourConstants.EditGroupLedColours[this.SelectedCueReporter.SelectedCue.GroupId.GroupId];
                }
                else
                {
                    return LedColourType.NotSet;
                }
            }
        }

        /// <summary>
        /// Both derived properties depend on the same inputs, so every trigger raises them as a
        /// pair.
        /// </summary>
        private void EmitPropertyChangedNotifications()
        {
            this.OnPropertyChanged("GroupValid");
            this.OnPropertyChanged("GroupColour");
        }

        /// <summary>Gets or sets the selected cue reporter</summary>
        public IReportsCueListSelected SelectedCueReporter
        {
            get
            {
                return this.selectedCueReporter;
            }

            set
            {
                // Detaching from the previous reporter first stops it from driving notifications
                // after it is replaced. Assigning the same reporter again detaches and then
                // reattaches it, leaving a single handler.
                if (this.selectedCueReporter != null)
                {
                    this.selectedCueReporter.SelectedCueChanged -= this.SelectedCueChanged;
                }

                this.selectedCueReporter = value;

                if (this.selectedCueReporter != null)
                {
                    this.selectedCueReporter.SelectedCueChanged += this.SelectedCueChanged;
                }

                // Only SelectedCueReporter is raised here. GroupValid and GroupColour are next
                // raised when the new reporter's cue changes, a filter's mode changes or the mode
                // is switched.
                this.OnPropertyChanged("SelectedCueReporter");
            }
        }

        /// <summary>Handle the selected cue changed</summary>
        /// <param name="sender">The sender source</param>
        /// <param name="args">The event args</param>
        private void SelectedCueChanged(object sender, EventArgs args)
        {
            this.EmitPropertyChangedNotifications();
        }

        /// <summary>Gets the automation modifier reporter.</summary>
        /// <value>The automation modifier reporter.</value>
        public IReportsAutomationModifiers AutomationModifierReporter
        {
            get
            {
                return this.automationModifierReporter;
            }

            private set
            {
                this.automationModifierReporter = value;
                this.OnPropertyChanged("AutomationModifierReporter");
            }
        }

        /// <summary>Gets the instance.</summary>
        /// <value>The instance.</value>
        public static FadeTimersViewModel TheInstance { get; private set; }

        #endregion Public Properties

        private void GlobalCrossfadeFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only FilterUpdateMode affects GroupValid and GroupColour; other property changes on
            // the filter are ignored.
            if (e.PropertyName.Equals("FilterUpdateMode"))
            {
                this.EmitPropertyChangedNotifications();
            }
        }

        /// <summary>Handle the scene cross-fade filter property changed</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SceneCrossfadeFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same rule as the default filter's handler, applied to the scene filter.
            if (e.PropertyName.Equals("FilterUpdateMode"))
            {
                this.EmitPropertyChangedNotifications();
            }
        }

        /// <summary>Sets global mode.</summary>
        public void SetGlobalMode()
        {
            // The filter is assigned first, so ActiveFilterChanged listeners and the
            // PropertyChanged notifications all read the new value. These events are raised even
            // if the default filter was already active.
            this.ActiveFilter = this.GlobalCrossfadeFilter;
            this.ActiveFilterChanged?.Invoke(this, EventArgs.Empty);
            this.OnPropertyChanged("ActiveFilter");
            this.EmitPropertyChangedNotifications();
        }

        /// <summary>Sets scene mode.</summary>
        public void SetSceneMode()
        {
            // Same sequence as SetGlobalMode, using the scene filter.
            this.ActiveFilter = this.SceneCrossfadeFilter;
            this.ActiveFilterChanged?.Invoke(this, EventArgs.Empty);
            this.OnPropertyChanged("ActiveFilter");
            this.EmitPropertyChangedNotifications();
        }

        /// <summary>
        /// Sets the new current expanded row name.
        /// </summary>
        /// <param name="rowName">The new row name.</param>
        public void SetExpandedRowName(string rowName)
        {
            // A null name, or the name the active filter already has, is ignored, so only real
            // changes reach it; the inactive filter keeps its own expanded row.
            if (rowName != null && !rowName.Equals(this.ActiveFilter.ExpandedRowName))
            {
                this.ActiveFilter.SetExpandedRowName(rowName);
            }
        }

        /// <summary>
        /// Explicit interface member, reachable only through IEditsAutomation; it notifies both
        /// editors, not only the active filter's.
        /// </summary>
        void IEditsAutomation.EditModeEnabledChanged()
        {
            this.SceneCrossfadeFilter.Editor.EditModeEnabledChanged();
            this.GlobalCrossfadeFilter.Editor.EditModeEnabledChanged();
        }

        void IEditsAutomation.ApplyEditCommand(EditType editType)
        {
            // Row and column edits apply to the active filter only, so switching mode first
            // changes which filter receives them.
            this.ActiveFilter.Editor.ApplyRowColumnEditCommand(editType);
        }

        /// <summary>Loads in assigner scope.</summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope carries the "CrossfadeTimer." prefix and is disposed at the end
            // of the using block, after both steps below.
            using (var scope = assignerScope.Extend("CrossfadeTimer."))
            {
                // Children are loaded before the assigner controls are built, both within the
                // extended scope.
                this.LoadAllScopedChildren(scope);

                scope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                        {
                            { this.SceneCrossfadeFilter, "SelectedCueCrossfadeFilter" },
                            { this.GlobalCrossfadeFilter, "DefaultCrossfadeFilter" }
                        });
            }
        }
    }
}
