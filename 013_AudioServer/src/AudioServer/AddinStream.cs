using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// The core of the path is live system.
    /// This is the core path processor, adding a PathLive to a path adds these.
    /// this is linked with many objects using the PathLive to build up capability and emulated function.
    /// </summary>
    /// <seealso cref="ProcessingBlock" />
    /// <seealso cref="EmulatorProvider" />
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    internal class AddinStream : ProcessingBlock, EmulatorProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddinStream"/> class.
        /// </summary>
        /// <param name="assignerGroup">The assigner group.</param>
        /// <param name="xPosition">The x position for the assigner.</param>
        /// <param name="settingsHandler">The path live settings handler.</param>
        /// <param name="transmissionSettings">The transmission mode settings.</param>
        /// <param name="autoSection">Section with path settings.</param>
        /// <param name="source">The block whose path live configuration is copied.</param>
        /// <param name="withStreamType">if set to <c>true</c> a stream type is attached.</param>
        public AddinStream(AssignerRegularity assignerGroup, int xPosition, ProjectHelper settingsHandler, OutlineTree transmissionSettings, AutoSection autoSection = AutoSection.Section1, AddinStream source = null, bool withStreamType = false) : base(assignerGroup, xPosition, autoSection, LedColourType.PaleBlue, true)
        {
            // Registration happens first so the handler and settings block are linked before any
            // functions or events exist; a second block registering with the same handler is
            // refused and only traced.
            settingsHandler.JoinCommand(this);

            transmissionSettings.ToggleControl(this);

            // Read-only LED on the panel; it shows rapid flashing by default and is driven by
            // RaiseLiveChanged.
            liveLedFunction = new ReadonlyLedAssignerFunction("PathLive", assignerGroup, xPosition, 0, LedStatus.Rapid, liveLedNames);

            // Test switch that forces the block live without real path-live logic; see ExitVector.
            StoreFunction(testFunction = new EditorHelper("PathLiveTest", assignerGroup, xPosition, 0, this), LedColourType.Red);

            // When a source block is given, its config is passed in so this block starts from the
            // same path live configuration.
            PathLiveConfig = new PluginProvider(this, source?.PathLiveConfig);
            PathLiveLogic = new TreeNodeSite(this);

            if (withStreamType)
            {
                // The instance is not kept; the constructor is relied on to attach itself to this
                // block.
                new StreamType(this);
            }
        }

        #region Fields

        private PluginProvider pathLiveConfig;
        private TreeNodeSite pathLiveLogic;
        private static readonly LedValueEventArgs liveLedValue = LedValueEventArgs.Create(LedStatus.Fast, LedColourType.Red);
        private static readonly LedValueEventArgs offLedValue = LedValueEventArgs.Off;
        private readonly ReadonlyLedAssignerFunction liveLedFunction;
        private readonly EditorHelper testFunction;
        private HashSet<Path> users;
        private HashSet<Path> inputUsers;
        private HashSet<Path> inputPinUsers;
        private static readonly string[] liveLedNames =
        {
            "Live",
            "Mic Live"
        };

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this PathLive is live.
        /// </summary>
        /// <value>
        /// <c>true</c> if live; otherwise, <c>false</c>.
        /// </value>
        public bool ExitVector
        {
            get
            {
                // Live if either the path-live logic reports live or the test switch is on, so
                // testing can light the LED on an idle path.
                return PathLiveLogic.PathLive || testFunction.CurrentBoolValue.BoolValue;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ID of the LED showing this path is live.
        /// </summary>
        /// <value>
        /// The LED showing if this path is live.
        /// </value>
        public FunctionId SelectTextFile
        {
            get { return liveLedFunction.Id; }
        }

        /// <summary>
        /// Gets the collection of users for this block.
        /// </summary>
        /// <value>
        /// The users.
        /// </value>
        public HashSet<Path> FreeStream
        {
            get
            {
                if (users == null)
                {
                    // Cached on first read; AllocateStore clears the cache so the next read
                    // fetches a fresh set.
                    users = PathLiveLogic.ExitConfig;
                }

                return users;
            }
        }

        /// <summary>
        /// Gets the collection of input users for this block.
        /// </summary>
        /// <value>
        /// The input users.
        /// </value>
        public HashSet<Path> EnableNetwork
        {
            get
            {
                if (inputUsers == null)
                {
                    inputUsers = PathLiveLogic.EditPartition;
                }

                return inputUsers;
            }
        }

        /// <summary>
        /// Gets the input pin users for all inputs.
        /// </summary>
        /// <value>
        /// The input pin users indexed by input path ID.
        /// </value>
        public HashSet<Path> SelectConnection
        {
            get
            {
                if (inputPinUsers == null)
                {
                    inputPinUsers = PathLiveLogic.PrintCommand;
                }

                return inputPinUsers;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when this PathLive block becomes live or stops being live.
        /// </summary>
        public event EventHandler nodeID;

        private void RaiseLiveChanged()
        {
            // The LED is updated before listeners run, so it reflects the state they will read
            // from ExitVector.
            liveLedFunction.SendToDisplays(ExitVector ? liveLedValue : offLedValue);

            nodeID?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the inputs have changed to allow users to be reset.
        /// </summary>
        public event EventHandler pathAvailable;

        private void RaiseUsersChanged()
        {
            pathAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the output have changed to allow input user updates.
        /// </summary>
        public event EventHandler timer;

        private void RaiseInputUsersChanged()
        {
            timer?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when the input pins have changed to allow input user updates.
        /// </summary>
        public event EventHandler previousCaption;

        private void RaiseInputPinUsersChanged()
        {
            previousCaption?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the path is live block.
        /// </summary>
        /// <value>The path is live block.</value>
        public PluginProvider PathLiveConfig
        {
            get { return pathLiveConfig; }
            private set { pathLiveConfig = value; }
        }

        /// <summary>
        /// Gets or sets the path is live object.
        /// </summary>
        /// <value>The path is live object.</value>
        public TreeNodeSite PathLiveLogic
        {
            get { return pathLiveLogic; }
            private set { pathLiveLogic = value; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Updates captures or replaces the input pins and output pins of this PathLive block.
        /// </summary>
        public void AttachXmlFile()
        {
            // Only re-evaluates live state; the user caches are left untouched.
            RaiseLiveChanged();
        }

        /// <summary>
        /// Updates captures or replaces the outputs of this PathLive block.
        /// </summary>
        public void AllocateStore()
        {
            // The cache is cleared before the event so handlers reading FreeStream get the new
            // set, not the stale one.
            users = null;

            RaiseUsersChanged();
        }

        /// <summary>
        /// Updates captures or replaces the inputs of this PathLive block.
        /// </summary>
        public void PublishAssembly()
        {
            // Same order as AllocateStore: clear the cache, then notify.
            inputUsers = null;

            RaiseInputUsersChanged();
        }

        /// <summary>
        /// Updates captures or replaces the input pins of the path is live block.
        /// </summary>
        public void TestSymbol()
        {
            // Same order as AllocateStore: clear the cache, then notify.
            inputPinUsers = null;

            RaiseInputPinUsersChanged();
        }

        #endregion
    }
}
