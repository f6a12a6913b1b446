namespace ChannelView.ViewModels.Live.Common
{
    #region Using Directives

    using System;

    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;

    using PRIRORA.Severity;

    #endregion

    /// <summary>
    ///     A class to control a raster of contiguous groups of on/off buttons.
    /// </summary>
    /// <remarks>
    ///     A raster of contiguous groups of on/off buttons is made up of red buttons and dry buttons and a raster of names that identify the buttons.
    ///     Additionally the raster can have titles for each column and line and the red button group can have a title.
    /// </remarks>
    public class GroupRasterControlWithTitleViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        ///     The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GroupRasterControlWithTitleViewModel");

        /// <summary>
        ///     The title of the raster.
        /// </summary>
        private string title;

        /// <summary>
        ///     Indicates whether this instance is visible.
        /// </summary>
        private bool visibility;

        /// <summary>
        ///     The group raster control.
        /// </summary>
        private readonly GroupRasterControlViewModel groupRaster;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupRasterControlWithTitleViewModel" /> class.
        /// </summary>
        /// <param name="title">The title of the raster.</param>
        /// <param name="hasDryItems">If true the <see cref="GroupRasterControlViewModel" /> also controls a dry button group raster.</param>
        public GroupRasterControlWithTitleViewModel(string title, bool hasDryItems)
        {
            // The title is set before any children exist, so its PropertyChanged is raised while
            // the instance is still being built.
            this.Title = title;
            
            // Add GroupRaster.
            AddChildren(this.groupRaster = new GroupRasterControlViewModel(hasDryItems, false));

            // Handle changes.
            this.GroupRaster.Items.IntListChanged += this.UpdateVisibilityAndPublish;
            // DryItems is watched even when hasDryItems is false; its list then stays whatever it
            // holds, which is still counted.
            this.GroupRaster.DryItems.IntListChanged += this.UpdateVisibilityAndPublish;
        }

        #region Public Properties

        /// <summary>
        ///     Gets and sets the title of this instance.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        ///     Gets and sets a value indicating whether this instance is visible.
        /// </summary>
        public bool Visibility
        {
            get
            {
                return this.visibility;
            }

            set
            {
                if (this.visibility != value)
                {
                    this.visibility = value;
                    this.OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        ///     Gets the group raster control.
        /// </summary>
        public GroupRasterControlViewModel GroupRaster
        {
            get
            {
                return this.groupRaster;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Initializes the assigner controls created by this class using the passed <paramref name="assignerScope" />.
        /// </summary>
        /// <param name="assignerScope">The assigner scope that creates the assigner controls assigned to the current instance.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Loading is delegated as a whole, so the dry items are built only if the inner raster
            // was created with them.
            this.GroupRaster.LoadInScope(assignerScope);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Updates the visibility property and publishes the change.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event args.</param>
        private void UpdateVisibilityAndPublish(object sender, EventArgs args)
        {
            // The view is visible when at least one value is selected in either list, for example
            // 2 items plus 0 dry items gives true. Regularity changes alone never change
            // visibility, only list changes do.
            this.Visibility = this.GroupRaster.Items.CurrentValue.Count + this.GroupRaster.DryItems.CurrentValue.Count != 0;
        }

        #endregion
    }
}
