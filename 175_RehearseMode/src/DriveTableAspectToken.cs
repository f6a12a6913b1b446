namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The rehearse mode on.
    /// </summary>
    internal class DriveTableAspectToken : DisableableAssignerFunction
    {

        #region Constants

        /// <summary>
        /// Function id.
        /// </summary>
        public const string logLength = "RecorderSlotRehearseEngaged";

        /// <summary>
        /// Output array index.
        /// </summary>
        private const int currentReason = 1;

        /// <summary>
        /// The initial LED output message.
        /// </summary>
        private static readonly LedValueEventArgs managerPosition = new LedValueEventArgs(LedStatus.LEDHMIOff);

        #endregion

        #region Fields

        /// <summary>
        /// The <see cref="ClearAction"/>.
        /// </summary>
        private ConfigSerializerAspectToken sessionHandle;

        /// <summary>
        /// Synchronization for access to <see cref="sessionHandle"/>.
        /// </summary>
        private readonly object firstKeywords = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveTableAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">
        /// The recorder number.
        /// </param>
        public DriveTableAspectToken(int queryID)
            : base(DriveTableAspectToken.FreeGroup(queryID), initialOutput: DisplayAs.LED, initialDisplayValue: DriveTableAspectToken.managerPosition)
        {
            // Every request change re-resolves which recorder currently holds this slot number.
            GroupDesignerAspectToken.uriHandle += this.OrderRegistry;
            // Legends start as the slot number twice, because no recorder is linked yet.
            this.AddLegends(this.GenerateControl().ToArray());
            this.IncreaseDeployment();
        }

        /// <summary>
        /// Gets functionId of rehearse mode status of recorder with number queryID.
        /// </summary>
        /// <param name="queryID">
        /// Recorder number.
        /// </param>
        /// <returns>
        /// Status FC identifier.
        /// </returns>
        private static FunctionId FreeGroup(int queryID)
        {
            // The recorder number becomes the FunctionId index, which UncheckPartition reads back.
            return new FunctionId(DriveTableAspectToken.logLength, AssignerRegularity.OutputArray0Input, 0, queryID);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the recorder number.
        /// </summary>
        public int UncheckPartition
        {
            get
            {
                // The slot number is fixed at construction through the FunctionId index.
                return this.Id.Index;
            }
        }

        /// <summary>
        /// Gets or sets the recorder.
        /// </summary>
        public ConfigSerializerAspectToken ClearAction
        {
            get
            {
                lock (this.firstKeywords)
                {
                    return this.sessionHandle;
                }
            }

            private set
            {
                lock (this.firstKeywords)
                {
                    // An unchanged recorder skips resubscription, but the legend is still
                    // refreshed below.
                    if (this.sessionHandle == value)
                    {
                        return;
                    }

                    if (this.sessionHandle != null)
                    {
                        // Both handlers added on link are removed, so the previous recorder no
                        // longer updates the LED or legend.
                        this.sessionHandle.previousHandler -= this.DisconnectNode;
                        this.sessionHandle.activePropStore -= this.HideSymbol;
                    }

                    this.sessionHandle = value;

                    if (this.sessionHandle == null)
                    {
                        // With no recorder in this slot the function is marked invalid.
                        this.SetValidity(false);
                    }
                    else
                    {
                        this.sessionHandle.previousHandler += this.DisconnectNode;
                        this.sessionHandle.activePropStore += this.HideSymbol;
                        this.SetValidity(true);

                        // For linked recorders RM status will not change so update now
                        this.DeletePlugin(this.sessionHandle);
                    }
                }

                // Runs outside the lock because ClearAspect takes the same lock itself.
                this.PublishServer();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The generate control.
        /// </summary>
        /// <returns>
        /// The legends.
        /// </returns>
        private IEnumerable<string> GenerateControl()
        {
            // The first legend is the plain slot number.
            yield return this.UncheckPartition.ToString(CultureInfo.InvariantCulture);

            // The second legend adds the recorder's QuoteStub when one is linked; for slot 3 that
            // gives "3 (x)".
            yield return this.ClearAspect();
        }

        /// <summary>
        /// The get legends for recorder.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string ClearAspect()
        {
            string e = this.UncheckPartition.ToString(CultureInfo.InvariantCulture);

            lock (this.firstKeywords)
            {
                ConfigSerializerAspectToken l = this.sessionHandle;
                if (l != null)
                {
                    // Appends in the form " (name)", so an unlinked slot shows only the number.
                    e += string.Format(" ({0})", l.QuoteStub);
                }
            }

            return e;
        }

        /// <summary>
        /// Send status to display.
        /// </summary>
        /// <param name="queryID">
        /// The recorder.
        /// </param>
        private void DeletePlugin(ConfigSerializerAspectToken queryID)
        {
            // Flashing means rehearsing and HMI-off means not, the same mapping as the aggregate
            // LED.
            this.SendToDisplays(new LedValueEventArgs(queryID.ReplaceToolbar ? LedStatus.LEDFlashing : LedStatus.LEDHMIOff));
        }

        /// <summary>
        /// Retrieve recorder and update function id and out legends.
        /// </summary>
        private void IncreaseDeployment()
        {
            // Takes the first recorder whose number matches the slot; if none match, ClearAction
            // becomes null and the slot is marked invalid.
            this.ClearAction = GroupDesignerAspectToken.ExitXmlFile.FirstOrDefault(this.AllocateEmulator);
        }

        #endregion

        #region AssignerFunction overrides

        /// <summary>
        /// Process input.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            var l = e as SwitchValueEventArgs;
            // Inputs that are not switch events are ignored.
            if (l == null)
            {
                return;
            }

            switch (l.SwitchValue)
            {
                case SwitchEventType.Off:
                    // Off toggles, while Up and Down set the state explicitly; other switch values
                    // do nothing.
                    this.HideStream();
                    break;
                case SwitchEventType.Up:
                    this.EnableSolution(true);
                    break;
                case SwitchEventType.Down:
                    this.EnableSolution(false);
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Switch rehearse mode on with toggle.
        /// </summary>
        /// <param name="queryID">
        /// The toggle value.
        /// </param>
        private void EnableSolution(bool queryID)
        {
            lock (this.firstKeywords)
            {
                if (this.sessionHandle != null)
                {
                    // Assigns under the lock so it cannot race with the recorder link changing.
                    this.sessionHandle.ReplaceToolbar = queryID;
                }
            }
        }

        /// <summary>
        /// Toggle rehearse mode on.
        /// </summary>
        private void HideStream()
        {
            lock (this.firstKeywords)
            {
                if (this.sessionHandle != null)
                {
                    // Reading and writing happen under one lock so the toggle is applied to a
                    // single linked recorder.
                    this.sessionHandle.ReplaceToolbar = !this.sessionHandle.ReplaceToolbar;
                }
            }
        }

        /// <summary>
        /// The update legends.
        /// </summary>
        private void PublishServer()
        {
            // Only the second legend (index 1) changes; the first stays as the slot number.
            this.ReplaceLegend(this.ClearAspect(), DriveTableAspectToken.currentReason);
        }

        /// <summary>
        /// Handle request changed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void OrderRegistry(object queryID, EventArgs activeFont)
        {
            this.IncreaseDeployment();
        }

        /// <summary>
        /// Handle rehearse mode change on recorder.
        /// </summary>
        /// <param name="queryID">
        /// The recorder.
        /// </param>
        /// <param name="activeFont">
        /// The event args.
        /// </param>
        private void DisconnectNode(object queryID, BoolValueEventArgs activeFont)
        {
            lock (this.firstKeywords)
            {
                if (this.sessionHandle != null)
                {
                    // Reads the recorder's current state rather than the event args, so the LED
                    // shows the latest value.
                    this.DeletePlugin(this.sessionHandle);
                }
            }
        }

        /// <summary>
        /// The handle recorder number changed.
        /// </summary>
        /// <param name="queryID">
        /// The recorder.
        /// </param>
        /// <param name="activeFont">
        /// The event args.
        /// </param>
        private void HideSymbol(object queryID, EventArgs activeFont)
        {
            // A name or number change on the recorder refreshes the second legend.
            this.PublishServer();
        }

        /// <summary>
        /// Determine if this recorder number output is for the recorder.
        /// </summary>
        /// <param name="queryID">
        /// The recorder.
        /// </param>
        /// <returns>
        /// True if the recorder number output is for the recorder, else false.
        /// </returns>
        private bool AllocateEmulator(ConfigSerializerAspectToken queryID)
        {
            // Matches on SaveStub, the recorder's number, against this slot's number.
            return queryID.SaveStub == this.UncheckPartition;
        }

        #endregion

    }
}
