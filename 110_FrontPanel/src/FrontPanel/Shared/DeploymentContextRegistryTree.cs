using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    /// <summary>
    /// A class that makes changes to a Route when buttons are pressed.
    /// </summary>
    public abstract class DeploymentContextRegistryTree
    {
        #region Constants

        /// <summary>
        /// Shared with FormConverterRegistryTree, which rebinds the routes built from this name.
        /// </summary>
        private const string ScrollRoutesName = "ScrollRoutes";
        private const PRIRORA.NetworkTypes.AssignerRegularity MenuRegularity = PRIRORA.NetworkTypes.AssignerRegularity.LedMenuItem;

        /// <summary>
        /// AssignerFunctionLocation of candidates
        /// </summary>
        protected const PRIRORA.NetworkTypes.AssignerFunctionLocation parentVersion = AssignerFunctionLocation.Route;

        #endregion Constants

        #region Private Members

        /// <summary>
        /// Keep track of pressed AssignerControl
        /// </summary>
        private PRIRORA.AssignerLib.AssignableControl _pressedAssignable;

        /// <summary>
        /// Maps the candidate to AssignerFunctionIds
        /// </summary>
        protected static readonly Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, ServerStreamRegistryTree[]> childUrl;

        #endregion Private Members

        #region Abstracts

        /// <summary>
        /// Optional Index (from 0....) that gives the rank of the
        /// button that enables the menu. If the value is not 
        /// provided then regardless of what button is pressed
        /// the menu is enabled.
        /// </summary>
        protected abstract int? HideMethod { get; }

        /// <summary>
        /// Number of buttons.
        /// </summary>
        protected abstract int ExtractBuilder { get; }

        /// <summary>
        /// Unique directory name.
        /// </summary>
        protected abstract string DisposeDirectory { get; }

        /// <summary>
        /// Function to call when a button is pressed.
        /// </summary>
        /// <param name="button">1 indexed button</param>
        protected abstract void ProcessNetwork(int button);

        #endregion Abstracts

        #region Constructors

        /// <summary>
        /// A constructor that maps the button index to a function.
        /// </summary>
        protected DeploymentContextRegistryTree() { }

        /// <summary>
        /// One set of scroll route managers is built per included regularity and shared across all
        /// menus, so clearing routes in one menu clears them for every menu.
        /// </summary>
        static DeploymentContextRegistryTree()
        {
            var digits = from digit in PRIRORA.UIConfig.ImageEditorStubLoader.ReplaceResource where IncludeRegularity(digit) select digit;
            childUrl = digits.ToDictionary(digit => digit, digit =>
            {
                return
                    (from index in AssignerRegularityHelper.AllRegulars(digit)
                     select new FunctionId(ScrollRoutesName, digit, index, 0)).Select(
                        id => new ServerStreamRegistryTree(id)).ToArray();
            });
        }

        #endregion Constructors

        #region Public Interface

        /// <summary>
        /// Invoke upon a button press.
        /// </summary>
        public void ListMemory()
        {
            GeneratePane();
        }

        /// <summary>
        /// Controls whether the routing can be set to equal
        /// the current input.
        /// </summary>
        protected virtual bool CheckMenuItem
        {
            get
            {
                return false;
            }
        }

        #endregion Public Interface

        #region Internal Methods

        /// <summary>
        /// Code to activate when button gets pressed.
        /// An InterceptCommand id that is used to invoke the
        /// cascade.
        /// </summary>
        public PRIRORA.NetworkTypes.NetworkFunctionId[] SplitStub
        {
            get
            {
                // This returns the commands for every button, 1 to ExtractBuilder.
                return
                    (from index in Enumerable.Range(1, ExtractBuilder) select AllocateCommand(index)).ToArray();
            }
        }

        /// <summary>
        /// Create an AssignerCotrol that responds to a button press.
        /// </summary>
        /// <param name="index">button index, 1 indexed</param>
        /// <returns>AssignerControl derived object</returns>
        private EventAssignerControl CreateScrollHelperControl(int index)
        {
            return new EventAssignerControl(this.DisposeDirectory + "_ScrollHelperControl", PRIRORA.NetworkTypes.AssignerRegularity.LedMenuItem, 0, index);
        }

        /// <summary>
        /// Create an InterceptCommand id that is used to invoke the cascade.
        /// </summary>
        /// <param name="index">button index, 1 indexed</param>
        /// <returns>NetworkFunctionlId</returns>
        protected NetworkFunctionId AllocateCommand(int index)
        {
            return new NetworkFunctionId(this.DisposeDirectory, PRIRORA.NetworkTypes.AssignerRegularity.LedMenuItem, 0, index, AssignerFunctionLocation.File);
        }

        /// <summary>
        /// Setup the menu pane.
        /// </summary>
        private void GeneratePane()
        {
            // Passing HideMethod ties menu enabling to one button; when it is null, any button
            // enables the menu.
            var pane = new GraphicsAssigner.DirectoryServiceRegistryTree(this.DisposeDirectory, ExtractBuilder, PRIRORA.NetworkTypes.AssignerRegularity.LedMenuItem, 0, HideMethod, default(PRIRORA.NetworkTypes.LedColourType));
            pane.AllowNoSelection = CheckMenuItem;

            /*
             * Create assigner controls to respond to button presses
             */
            var changedHandlers = from index in Enumerable.Range(1, ExtractBuilder) select CreateScrollHelperControl(index);

            foreach (var changedHandler in changedHandlers)
            {
                // Each call adds handlers and assignments again, so invoking ListMemory twice
                // doubles the handling of every press.
                changedHandler.DisplayChanged += OnDisplayChanged;

                NetworkFunctionId id = AllocateCommand(changedHandler.Id.Index);
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(changedHandler, id, id.Location);
            }
        }

        /// <summary>
        /// Respond to a button press.
        /// </summary>
        /// <param name="s">sender</param>
        /// <param name="e">event info - intercept has been pressed/released</param>
        private void OnDisplayChanged(object s, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.AssignerLib.AssignableControl sender = s as PRIRORA.AssignerLib.AssignableControl;

            PRIRORA.NetworkTypes.LedValueEventArgs value = e as PRIRORA.NetworkTypes.LedValueEventArgs;

            if (value == null)
            {
                System.Console.WriteLine("Warning: unexpected event args");
                return;
            }

            switch (value.LedStatus)
            {
                case PRIRORA.NetworkTypes.LedStatus.Pressed:
                    ProcessNetwork(sender.Id.Index);
                    // The control is recorded so that only the release of that same button clears
                    // the routes.
                    _pressedAssignable = sender;
                    break;

                case PRIRORA.NetworkTypes.LedStatus.Released:
                    // Check it is still the AssignerControl that we pressed, and
                    // not another one we have moved over.
                    if (Object.ReferenceEquals(_pressedAssignable, sender))
                    {
                        // Routes set on press hold only while the button is held down.
                        FormatQueue();
                        _pressedAssignable = null;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Clear all scroll routes.
        /// </summary>
        protected void FormatQueue()
        {
            foreach (var unrouteManager in childUrl.SelectMany(kvp => kvp.Value))
            {
                unrouteManager.FreeSolutionAndTestStream();
            }
        }

        private static bool IncludeRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return PRIRORA.UIConfig.ImageEditorStubLoader.SortWindow(regularity);
        }

        #endregion Internal Methods
    }
}
