/*
 * Provides the overview window and a resource lookup class. OverviewWindow acts as the selection
 * manager for the selection banks inside banksPanel and remembers the last selected strip. When
 * the window loads, it publishes its native handle through the OverviewHandle assigner variable.
 * Once Increase has run, it shows itself when the FPLoaded variable turns true. A touch drag in
 * the grid scrolls the scroll viewer vertically after a dead zone. Switching the link mode to
 * LinksOff clears the remembered strip. Resources creates its ResourceManager on first access and
 * then keeps it for reuse.
 */
namespace OverviewScreen { using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Resources;
using PRIRORA.GUICommon;
using PRIRORA.ViewModel.Channel;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using System.Linq;
using System.Collections.Generic;

    
    
    /// <summary>
    /// OverviewWindow interaction logic
    /// </summary>
    public partial class OverviewWindow : PRIRORA.GUICommon.FrontPanelWindow, PRIRORA.ViewModel.Channel.ISelectionManager
    {
        
        #region Fields
        /// <summary>
        /// Set to the window's native handle in Window_Loaded so other assigner users can find this
        /// window.
        /// </summary>
        private AssignerVariable<nint> overviewHandle;
        /// <summary>
        /// Stays null until Increase runs; after that, its change event is what shows the window.
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;
        /// <summary>
        /// Set on each touch down; it is moved to the current point once a drag passes the dead
        /// zone.
        /// </summary>
        private TouchPoint touchStartPoint;
        /// <summary>
        /// The scroll viewer's offset at touch down; the drag distance is added to it.
        /// </summary>
        private double touchStartOffset;
        /// <summary>
        /// False until a drag passes the dead zone; reset on every touch down.
        /// </summary>
        private bool isScrolling;
        private ISelectionStrip lastSelectedStrip;
        #endregion
        #region Constructor

        public OverviewWindow()
        {
            InitializeComponent();

            this.overviewHandle = new AssignerVariable<nint>("OverviewHandle", AssignerFunctionLocation.Local);

            this.ConfigureManagedStrips();
        }
        #endregion

        #region ISelectionManager Members

        /// <summary>
        /// Enumerated lazily, so it always reflects banksPanel's children at that moment and skips
        /// any child that is not an ISelectionBank.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks => this.banksPanel.Children.OfType<ISelectionBank>();
        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get => this.lastSelectedStrip;
            set => this.lastSelectedStrip = value;
        }

        #endregion

        #region Overview loaded methods

        /// <summary>
        /// Each call creates a new FPLoaded variable and subscribes ConnectView to it.
        /// </summary>
        public void Increase()
        {
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Local);
            frontPanelLoaded.OnValueChanged += ConnectView;
        }


        /// <summary>
        /// Queues Show on the window's dispatcher so it runs on the UI thread, whatever thread
        /// raised the change. A false value does not hide the window.
        /// </summary>
        private void ConnectView(string name, bool value)
        {
            if (value)
                this.Dispatcher.BeginInvoke(new Action(this.Show));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Read at Loaded time, when the window's native handle exists.
            nint handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            this.overviewHandle.Value = handle;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes each time the DataContext becomes a ConditionProviderMethodTree, so the
            // remembered strip is cleared whenever that configuration switches links off.
            if (this.DataContext is ConditionProviderMethodTree projectConfig)
                projectConfig.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
        }

        private void OverviewGridTouchMove(object sender, TouchEventArgs e)
        {
            // Skips moves that arrive before any touch down has been recorded.
            if (this.touchStartPoint != null)
            {
                // A positive value means the finger moved up, which scrolls the content down.
                double delta = this.touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (this.isScrolling == false)
                {
                    // A 20-unit dead zone keeps taps from scrolling. The start point is then moved
                    // to the current point, so the content does not jump by the distance already
                    // travelled.
                    if (Math.Abs(delta) > 20)
                    {
                        this.isScrolling = true;
                        this.touchStartPoint = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    // Example: the offset at touch down is 100, scrolling starts with the finger
                    // at Y 300, and the finger is now at Y 250. The delta is 50, so the view
                    // scrolls to 150.
                    delta += this.touchStartOffset;
                    this.overviewScrollViewer.ScrollToVerticalOffset(delta);
                }
            }
        }

        private void OverviewGridTouchDown(object sender, TouchEventArgs e)
        {
            this.touchStartOffset = this.overviewScrollViewer.ContentVerticalOffset;
            this.touchStartPoint = e.GetTouchPoint(this);
            this.isScrolling = false;
        }

        private void LinkMode_ValueChanged(object? sender, EventArgs e)
        {
            if (this.DataContext is ConditionProviderMethodTree projectConfig)
            {
                // Only LinksOff clears the last selected strip; any other mode leaves it as it
                // was.
                if (projectConfig.OverviewScreenControlsLinkMode.Value == PathLinkMode.LinksOff)
                    ((ISelectionManager)this).LastSelectedStrip = null;
            }
        }
        #endregion
    }

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        /// <summary>
        /// Created on the first read of ResourceManager and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless Culture is set.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Builds the manager from this assembly the first time only; later reads return
                // the same instance.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OverviewScreen.BookmarkInvokerMethodTree", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
