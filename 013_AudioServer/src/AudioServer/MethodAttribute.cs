namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.AudioServer.Common.CentreSectionLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Encapsulates the status bar details for the solo bus this choice
    /// assigner function belongs to.
    /// </summary>
    class MethodAttribute : ContextManager
    {
        #region Fields

        /// <summary>
        /// Never assigned in the shown code; the constructor hands the matching one of these two
        /// arrays to the feed function, keyed on syncObjectLength.
        /// </summary>
        private static readonly PathMainSoloFeedPoint[] nodeInitializedAndreasonCount;
        private static readonly PathMainSoloFeedPoint[] reasonAvailableAndreasonCount;

        private readonly int lastDataAndreasonCount;
        private readonly SoloMainFeedPointFunction url;
        private readonly ReadonlyEnumAssignerFunction<PathMainSoloFeedPoint> rootCaptionAndreasonCount;
        #endregion

        #region Constructors

        /// <summary>
        /// When syncObjectLength is true no centre section block is looked up, so the feed function
        /// starts with a null stub list and the Nothing point.
        /// </summary>
        public MethodAttribute(FormLayout nameToken, int reasonCount, bool syncObjectLength, PartitionLayout activeKeywords)
          : base(nameToken, activeKeywords)
        {
            this.lastDataAndreasonCount = reasonCount;
            StubList d = null;
            PathMainSoloFeedPoint e;

            if (!syncObjectLength)
            {
                // A null result means no dest SoloBus block exists for this bus number; this is
                // logged and construction carries on with a null stub list.
                XmlFileInfo o = TempestCentreSection.EarlyAccess.FormatStream(reasonCount);

                if (o != null)
                {
                    d = o.DefaultPathSoloMainFeedPointFunction;
                }
                else
                {
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to find dest SoloBus block for solo bus {0}.", reasonCount);
                }
            }

            // The initial feed point follows whether a stub list was found: Scheduled when one
            // was, Nothing otherwise.
            if (d != null)
            {
                e = PathMainSoloFeedPoint.UseBusDefault;
            }
            else
            {
                e = PathMainSoloFeedPoint.NoFeed;
            }

            // The feed function is stored in url before DisposeSelection runs, since that method
            // reads url.DisconnectDeployment.
            nameToken.StoreFunction(url = new SoloMainFeedPointFunction("MainSoloFeed", nameToken.Regularity, nameToken.Regular, reasonCount, this, e, syncObjectLength ? reasonAvailableAndreasonCount : nodeInitializedAndreasonCount, syncObjectLength, d));
            // The read-only display function starts at Nothing and is brought in line with the
            // feed function by the DisposeSelection call below.
            nameToken.StoreAssignerFunction(rootCaptionAndreasonCount = new ReadonlyEnumAssignerFunction<PathMainSoloFeedPoint>("ActiveMainSoloFeed", nameToken.Regularity, nameToken.Regular, reasonCount, PathMainSoloFeedPoint.NoFeed));

            // Must run after both url and rootCaptionAndreasonCount are assigned, or it would
            // dereference a null field.
            this.DisposeSelection();
            // The instance is not kept; the list fixes which feed points the select switch offers
            // and the order it steps through them.
            new EnumToSwitch<PathMainSoloFeedPoint>(
                "MainSoloFeed",
                nameToken.Regularity,
                nameToken.Regular,
                reasonCount,
                "MainSoloFeedSelect",
                null,
                new List<PathMainSoloFeedPoint>
                {
                  PathMainSoloFeedPoint.UseBusDefault,
                  PathMainSoloFeedPoint.NoFeed,
                  PathMainSoloFeedPoint.PreFader,
                  PathMainSoloFeedPoint.PostAll,
                });

            // Either "solo follows pan" option changing triggers PublishPlugin, because ExitMemory
            // reads whichever one matches the current feed point.
            TempestCentreSection.EarlyAccess.CheckComponent.OptionChanged += this.ToggleAssembly;
            TempestCentreSection.EarlyAccess.CleanAspect.OptionChanged += this.ToggleAssembly;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the FormLayout object.  The same as the windowHandleAndreasonCount field but returns
        /// it as a FormLayout.
        /// </summary>
        private FormLayout EnableTemplate => this.windowHandleAndreasonCount as FormLayout;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets an enumerable collection of any backup state change
        /// events since the last save/load behaviour.
        /// </summary>
        protected override IEnumerable<OptionsEventArgs> FormatTemplate
        {
            get
            {
                // Yields exactly one entry, the solo bus options for this bus number.
                yield return TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerSoloBus, this.lastDataAndreasonCount);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether this instance CanAssign the specified interface type.
        /// </summary>
        /// <param name="nameToken">Type of the interface.</param>
        /// <param name="reasonCount">The interface number.</param>
        /// <returns>
        /// True iff this instance can assign presses from the specified interface type and number.
        /// </returns>
        public override bool OrderDeployment(AssignerRegularity nameToken, int reasonCount)
        {
            // Adds a check by the owning FormLayout on top of the bus type and number match that
            // InsertOutline does alone.
            return nameToken == AssignerRegularity.PerSoloBus && reasonCount == this.lastDataAndreasonCount && this.EnableTemplate.OrderDeployment(SoloSourceImplemented, nameToken, reasonCount);
        }

        /// <summary>
        /// Determines whether this instance CanAssign the specified interface type.
        /// </summary>
        /// <param name="nameToken">Type of the interface.</param>
        /// <param name="reasonCount">The interface number.</param>
        /// <returns>
        /// True iff this instance can assign presses from the specified interface type and number.
        /// </returns>
        public override bool InsertOutline(AssignerRegularity nameToken, int reasonCount)
        {
            return nameToken == AssignerRegularity.PerSoloBus && reasonCount == this.lastDataAndreasonCount;
        }

        /// <summary>
        /// Gets the currently selected main solo feed point.
        /// </summary>
        /// <returns>
        /// The feed point held by the main solo feed function.
        /// </returns>
        public override PathMainSoloFeedPoint UnregisterTextFile()
        {
            return this.url.DisconnectDeployment;
        }

        /// <summary>
        /// Retrieves a value indicating whether solo follows the panner.
        /// </summary>
        /// <returns>
        /// True iff the solo feed point is relative to the pan.
        /// </returns>
        protected override bool ExitMemory()
        {
            // Defaults to true, which is returned for the Nothing feed point, for a pre/post
            // classification with no matching option, and when lookup fails.
            bool d = true;
            PathMainSoloFeedPoint e = this.UnregisterTextFile();

            if (e != PathMainSoloFeedPoint.NoFeed)
            {
                // Pre-fader feed points read CheckComponent and post-fader ones read CleanAspect;
                // any other classification leaves q null.
                BusFeedRelativeToFader o = SoloFeedHelpers.SoloFeedPointRelativeToFader(e);
                BoolOptionFunction q = null;

                switch (o)
                {
                    case BusFeedRelativeToFader.BeforeFader:
                        q = TempestCentreSection.EarlyAccess.CheckComponent;
                        break;
                    case BusFeedRelativeToFader.AfterFader:
                        q = TempestCentreSection.EarlyAccess.CleanAspect;
                        break;
                }

                if (q != null)
                {
                    // The cast assumes both option functions derive from BoolGenericFunction.
                    d = ((BoolGenericFunction)q).CurrentBoolValue.BoolValue;
                }
                else
                {
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "SoloFollowsPanner failed to find setting for whether solo follows pan (feed {0}).", o);
                }
            }

            return d;
        }

        ///<inheritdoc/>
        public override void AllocateBuilder()
        {
            this.EnableTemplate.AllocateBuilder();
        }

        public void PrintBitmap()
        {
            // The FormLayout is reset first, then the display is resent from the feed function's
            // current value.
            this.AllocateBuilder();
            this.DisposeSelection();
        }
        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Called when the value of a property associated with this status bar function
        /// changes (i.e. when the user changes it on the console).
        /// </summary>
        /// <param name="nameToken">The sender.</param>
        /// <param name="reasonCount">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void ToggleAssembly(object nameToken, EventArgs reasonCount)
        {
            this.PublishPlugin();
        }
        #endregion

        #region Private Methods

        private void DisposeSelection()
        {
            // Mirrors the feed function's value to the read-only ActiveMainSoloFeed function.
            this.rootCaptionAndreasonCount.SendEnumValueToDisplays(this.url.DisconnectDeployment);
        }
        #endregion
    }
}
