/*
 * Manages one bus's main-solo feed option. The constructor picks a default feed point, stores an
 * editable feed function and a read-only display of the active feed with the owner, and builds a
 * switch view. It also subscribes FindMemory to the ReplacePage and ShowNetwork settings.
 * FindActivator, DisableAction and BuildAddin answer only for AuxMainSoloFeedType with this bus
 * number. CloseMenu reads the selected feed point and decides, through one of those two settings,
 * whether solo follows the fader-side processing.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Option selecting the point from which a bus feeds the main solo.
    /// </summary>
    internal class SolutionAttribute
        : OptionsToken
    {
        /// <summary>
        /// Non-standalone buses may select AfterPanner, Input or Output; standalone ones may choose Input or Output.
        /// </summary>
        private static readonly PathMainSoloFeedPoint[] busFeedPoints = new PathMainSoloFeedPoint[]
        {PathMainSoloFeedPoint.AfterPanner, PathMainSoloFeedPoint.Input, PathMainSoloFeedPoint.Output};

        /// <summary>
        /// Used when standalone is true, so AfterPanner is never offered to standalone buses.
        /// </summary>
        private static readonly PathMainSoloFeedPoint[] standaloneFeedPoints = new PathMainSoloFeedPoint[]
        {
            PathMainSoloFeedPoint.Input, PathMainSoloFeedPoint.Output
        };

        /// <summary>
        /// The bus number is matched against the regular argument in DisableAction and BuildAddin
        /// and passed to SortStream.
        /// </summary>
        private readonly int bus;
        private readonly FormInvoker feedFunction;
        private readonly ReadonlyEnumAssignerFunction<PathMainSoloFeedPoint> activeFeedFunction;

        public SolutionAttribute(ProcessDictionary owner, int busNumber, bool standalone, AspectInfo aspect)
            : base(owner, aspect)
        {
            bus = busNumber;

            // Stays null for standalone buses. It also stays null when no SoloBus block is found
            // or when that block's function is null.
            MenuItemEditor mixBusPanFunction = null;

            // Get valid solo bus setting options
            if (standalone == false)
            {
                ClientStack soloFollowsPanner =
                    CentreSection.EarlyAccess.RemovePlugin(busNumber);
                if (soloFollowsPanner == null)
                {
                    OptionsToken.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                         "Failed to find dest SoloBus block for solo bus {0}.",
                                                          busNumber);
                }
                else
                {
                    mixBusPanFunction = soloFollowsPanner.DefaultPathSoloMainFeedPointFunction;
                }
            }

            // Examples: a standalone bus defaults to Input; a non-standalone bus whose block
            // lookup fails also defaults to Input, even though AfterPanner is still offered. Only
            // a found block with a non-null function gives AfterPanner.
            PathMainSoloFeedPoint defaultValue = (mixBusPanFunction != null)
                                                      ? PathMainSoloFeedPoint.AfterPanner
                                                      : PathMainSoloFeedPoint.Input;
            // feedFunction is assigned inside the argument, so the field is set before
            // StoreFunction runs.
            owner.StoreFunction(
                feedFunction = new FormInvoker("MainSoloFeed", owner.Regularity, owner.Regular, busNumber, this,
                                      defaultValue, 
                                      standalone
                                          ? standaloneFeedPoints
                                          : busFeedPoints, standalone, mixBusPanFunction));
            // The display starts at Input and is corrected straight after by DeleteDeployment.
            owner.StoreAssignerFunction(
                activeFeedFunction = new ReadonlyEnumAssignerFunction<PathMainSoloFeedPoint>("ActiveMainSoloFeed", owner.Regularity, owner.Regular, busNumber, PathMainSoloFeedPoint.Input));
    
            // This must come after both assignments above, because it reads feedFunction and
            // writes to activeFeedFunction.
            DeleteDeployment();

            new EnumToSwitch<PathMainSoloFeedPoint>("MainSoloFeed",
                                                     owner.Regularity, owner.Regular, busNumber, "MainSoloFeedSelect",
                                                     null,
                                                     new List<PathMainSoloFeedPoint>
                                                         {
                                                             PathMainSoloFeedPoint.AfterPanner,
                                                             PathMainSoloFeedPoint.Input,
                                                             PathMainSoloFeedPoint.InsertOut,
                                                             PathMainSoloFeedPoint.Output
                                                         });

            // If either follow setting is changed,
            // refresh the bus solo feed point accordingly.
            CentreSection.EarlyAccess.ReplacePage.firstUserData
                += this.FindMemory;

            // Both subscriptions are made for standalone buses too, and both route to FindMemory.
            CentreSection.EarlyAccess.ShowNetwork.firstUserData
                += this.FindMemory;
        }


        private ProcessDictionary PublishDirectory
        {
            get
            {
                // The as cast yields null if lastPathAndlastLog is not a ProcessDictionary.
                // DisableAction and ResolveComponent would then throw when they dereference it.
                return lastPathAndlastLog as ProcessDictionary;
            }
        }

        #region Overrides of OptionsToken
        protected override IEnumerable<DomainSerializer> FindActivator
        {
            get
            {

                // Being an iterator, this runs SortStream on each enumeration, not when the object
                // is built.
                yield return CentreSection.TheCentreSection.SortStream(AssignerRegularity.AuxMainSoloFeedType,bus);
            }
        }


        public override bool DisableAction(AssignerRegularity regularity, int regular)
        {
            // Short-circuit evaluation means PublishDirectory is consulted only when both the
            // regularity and the bus match. Any other pair returns false.
            return (regularity == AssignerRegularity.AuxMainSoloFeedType
                    && regular == bus
                    && PublishDirectory.DisableAction(
                        SoloSourceImplemented, regularity, regular));
        }

        public override bool BuildAddin(AssignerRegularity regularity, int regular)
        {
            // True only for AuxMainSoloFeedType with this object's bus number.
            return (regularity == AssignerRegularity.AuxMainSoloFeedType && regular == bus);
        }

        #endregion

        public override PathMainSoloFeedPoint ReduceFile()
        {
            return feedFunction.QuoteGroup;
        }

        protected override bool CloseMenu()
        {
            // Starts as true, so Input, and any case where no setting is found, both report that
            // solo follows.
            bool follows = true;
            PathMainSoloFeedPoint feedPoint = ReduceFile();
            if (feedPoint != PathMainSoloFeedPoint.Input)
            {
                // Only the Pan and Width results select a setting. Any other result leaves setting
                // null.
                BusFeedRelativeToFader relativeToFader = SoloFeedHelpers.SoloFeedPointRelativeToFader
                                                                 (feedPoint);
                OptionsDesigner setting = null;
                switch (relativeToFader)
                {
                    case BusFeedRelativeToFader.Pan:
                        setting = CentreSection.EarlyAccess.ReplacePage;
                        break;
                    case BusFeedRelativeToFader.Width:
                        setting = CentreSection.EarlyAccess.ShowNetwork;
                        break;
                }

                if (setting != null)
                {
                    // Example: if the helper returns Pan and ReplacePage currently holds false,
                    // CloseMenu returns false.
                    follows = setting.CurrentBoolValue.BoolValue;
                }
                else
                {
                    // On this path follows keeps its initial true.
                    OptionsToken.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                                        "SoloFollowsPanner failed to find setting for whether solo follows pan (feed {0}).",
                                        relativeToFader);
                }
            }
            return follows;
        }

        #region Overrides of DeviceComponent

        public override void ResolveComponent()
        {
            // Delegates to the owner, so a non-ProcessDictionary owner throws here.
            PublishDirectory.ResolveComponent();
        }
        #endregion

        /// <summary>
        /// Publish the solo feed state
        /// </summary>
        public void PublishResource()
        {
            // Resolving comes first, so the display is updated after the owner has resolved.
            ResolveComponent();
            DeleteDeployment();
        }

        /// <summary>
        /// The sender and event arguments are ignored, so a change to either setting triggers the
        /// same CheckAssistant call.
        /// </summary>
        public void FindMemory(object sender,EventArgs e)
        {
            CheckAssistant();
        }

        private void DeleteDeployment()
        {
            // Copies the feed function's current QuoteGroup to the read-only active-feed display.
            activeFeedFunction.SendEnumValueToDisplays(feedFunction.QuoteGroup);
        }
    }
}
