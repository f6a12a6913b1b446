/*
 * Implements an FFT overlay section that a master block shares with up to two slave blocks. The
 * constructor creates and stores the offset, feed point, select, meter graph and id functions, and
 * subscribes to node-initialisation and slave-group changes. When the slaves change, the master
 * decides validity and pushes that flag and its Id to each slave. DisposeClient makes every slave
 * resolve the master's feed point into its own feedRoute. CopyDevice later reads those routes back
 * on the master, so routes stay SILENCE until DisposeClient has run.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class FunctionEventArgs
        : PaneConverter, ImageConverter
    {


        public FunctionEventArgs([NotNull] string prefix, AssignerRegularity regularity, int regular, [NotNull] IconAttribute section,
                         [NotNull] ProcessingBlockGroupingAwareFunction groupingAware,
                         FftOverlayControllerType controllerType,
                         AutoSection autoSection)
        {
            // Starts with a silent route, invalid, and Id 0 until slave-group changes and
            // feed-point updates set real values.
            this.feedRoute = FixedRoutes.SILENCE;
            this.isValid = false;
            Id = 0;

            Type = controllerType;

            groupingAwareFunction = groupingAware;
            this.section = section;
            this.regularity = regularity;

            BitmapSettings settings = this.section.CheckToolbox();
            settings.StoreFunction(
                this.offsetFunction = new SolutionConverter(prefix + "FFTOverlayOffset", regularity, regular, 0, this, Type, autoSection));
            settings.StoreFunction(
                this.feedPointFunction = new FormFactory(prefix + "FFTOverlayFeedPoint", regularity, regular, 0, this, autoSection));
            // Only a master gets the FFT overlay contenders set for its select function; a slave
            // passes null.
            settings.StoreFunction(
                SelectIntercancellingFunction = new ActionSite(prefix + "FFTOverlaySelect", regularity, regular, 0,
                                       this.regularity.IsMasterRegularity()
                                           ? TempestCentreSection.EarlyAccess.SearchVector.FftOverlayContendersSet
                                           : null,
                                       this));

            settings.StoreAssignerFunction(
                meterGraphFunction = new CommandDesigner(prefix + "FFTOverlayMeterGraph", regularity, regular, 0, settings, 0,
                                        DisplayAs.DisplayAsGraph));

            if (this.regularity.IsMasterRegularity())
            {
                TempestCentreSection.EarlyAccess.SearchVector.LoadVector(this);
            }
            // This handler lets a slave that finishes initialising prompt its masters to push
            // their feed point to it.
            settings.nodeInitialized += OnNodeInitialized;

            settings.StoreAssignerFunction(idFunction = new ReadonlyIntAssignerFunction(prefix + "FFTOverlayId", regularity, regular, 0,
                                                                   Id, 0));

            // Validity and Id are recomputed whenever the slave set changes, not at construction.
            groupingAware.SlaveGroupsChangedEvent += OnSlaveGroupsChanged;

            CreateFeedPointSwitches(prefix);
        }

        public FftOverlayControllerType Type { get; }

        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("FftOverlaySection");

        private void OnNodeInitialized([NotNull] BitmapSettings settings, int index)
        {
            if (regularity.IsSlaveRegularity())
            {
                // Each master re-runs DisposeClient, so every one of its slaves, including this
                // one, picks up the master's current feed point.
                foreach (
                    IconAttribute masterFftOverlaySection in
                        groupingAwareFunction.GetMasterBlocks().OfType<IconAttribute>())
                {
                    masterFftOverlaySection.QuoteVector().DisposeClient();
                }
            }
        }

        private void CreateFeedPointSwitches(string prefix)
        {
            foreach (FftOverlaySectionFeedPoint value in Enum.GetValues(typeof (FftOverlaySectionFeedPoint)))
            {
                // Feed-point values with no entry in FormFactory.uriCount get no switch.
                if (FormFactory.uriCount.TryGetValue(value, out string[] feedPointNames))
                {
                    new EnumToSwitch<FftOverlaySectionFeedPoint>(feedPointFunction.GenericAssignerFunction.Id, // lgtm [cs/unused-local-variable]
                                                        prefix + "FFTOverlayFeedPoint" + value.ToDescription(),
                                                        feedPointNames, value);
                }
            }
        }

        private void OnSlaveGroupsChanged([CanBeNull] object sender, [NotNull] EventArgs e)
        {
            IconAttribute[] slaves = groupingAwareFunction.GetSlaveBlocks().OfType<IconAttribute>().ToArray();
            // Because the length is never negative, this means valid for zero, one or two slaves.
            // For example, three slaves give false, and the master and all three slaves mark their
            // functions invalid.
            isValid = (0 <= slaves.Length) && (slaves.Length <= 2);
            UpdateValidity();
            // The master's Id is copied into each slave so that slaves report the same Id as the
            // master.
            idFunction.SendValue(Id);
            foreach (IconAttribute slave in slaves)
            {
                slave.QuoteVector().isValid = isValid;
                slave.QuoteVector().UpdateValidity();
                slave.QuoteVector().Id = Id;
                slave.QuoteVector().idFunction.SendValue(Id);
            }
        }

        private void UpdateValidity()
        {
            // All four user-facing functions share the single isValid flag.
            SelectIntercancellingFunction.OrderPath(isValid); // lgtm [cs/dereferenced-value-may-be-null]
            feedPointFunction.GenericAssignerFunction.SetValidity(isValid); // lgtm [cs/dereferenced-value-may-be-null]
            offsetFunction.GenericAssignerFunction.SetValidity(isValid); // lgtm [cs/dereferenced-value-may-be-null]
            meterGraphFunction.SetValidity(isValid);
        }


        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public ActionSite SelectIntercancellingFunction { get; }

        public float CopyServer()
        {
            // The offset is stored in dB and returned as linear gain.
            return (float) ProcessingBlockUtils.DBToGain(offsetFunction.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Yields the feed routes of up to two slaves in slave order. Example: with one slave the
        /// result is (slave 0 route, SILENCE); with two it is (slave 0, slave 1). A slave route
        /// that has not yet been set by DisposeClient is still SILENCE.
        /// </summary>
        public void CopyDevice(out int firstRoute, out int secondRoute)
        {
            if (regularity.IsMasterRegularity() && isValid)
            {
                IconAttribute[] slaves = groupingAwareFunction.GetSlaveBlocks().OfType<IconAttribute>().ToArray();
                firstRoute = (slaves.Length == 0) ? FixedRoutes.SILENCE : slaves[0].QuoteVector().feedRoute;
                secondRoute = (slaves.Length == 2) ? slaves[1].QuoteVector().feedRoute : FixedRoutes.SILENCE;
            }
            else
            {
                // Slaves and invalid masters always report silence on both routes.
                firstRoute = secondRoute = FixedRoutes.SILENCE;
            }
        }


        public event EventHandler<RealValueEventArgs> nextKeywords;

        public event EventHandler
            nameInstance;


        /// <summary>
        /// Has the same effect as DisposeClient.
        /// </summary>
        public void ExtractAddin()
        {
            DisposeClient();
        }

        public void EnableActivity()
        {
            if (regularity.IsMasterRegularity())
            {
                // Only a master raises nextKeywords, and the event carries the current offset as
                // linear gain.
                var args = new RealValueEventArgs(CopyServer());
                nextKeywords?.Invoke(this, args);
            }
        }

        public void AttachDialog() // lgtm [cs/not-asynchronous]
        {
            // Acts only when the select function is on and the section is a valid master. The
            // centre section's cluster is cleaned before the feed points are pushed again.
            if (SelectIntercancellingFunction.CurrentBoolValue.BoolValue &&
                regularity.IsMasterRegularity() && isValid)
            {
                var sectionMaster = TempestCentreSection.TheCentreSection;
                var masterFftOverlaySectionCluster = sectionMaster.BatchBuildGroup;
                masterFftOverlaySectionCluster.CleanNetwork(this);
                DisposeClient();
            }
        }

        public void DisposeClient()
        {
            // On a slave this method does nothing; slaves receive their feed point only from their
            // master.
            if (regularity.IsMasterRegularity())
            {
                foreach (
                    IconAttribute slaveFftOverlaySection in
                        groupingAwareFunction.GetSlaveBlocks().OfType<IconAttribute>())
                {
                    slaveFftOverlaySection.QuoteVector().SetFeedPoint(
                        feedPointFunction.CurrentEnumValue.EnumValue);
                }

                // Raised after every slave has updated its feedRoute, so subscribers that call
                // CopyDevice see the new routes.
                nameInstance?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetFeedPoint(FftOverlaySectionFeedPoint feedPoint)
        {
            // Pre and every other value use different toolbox calls, each of which writes
            // the route into feedRoute.
            if (feedPoint == FftOverlaySectionFeedPoint.Pre)
            {
                section.CheckToolbox().ExitComponent(out feedRoute, 0);
            }
            else
            {
                section.CheckToolbox().EditContext(out feedRoute, 0);
            }
        }

        private readonly ProcessingBlockGroupingAwareFunction groupingAwareFunction;

        /// <summary>
        /// The route resolved for this section's feed point. On a slave it is read by the master in
        /// CopyDevice.
        /// </summary>
        private int feedRoute;

        private bool isValid;

        private readonly AssignerRegularity regularity;

        private readonly IconAttribute section;


        private readonly FormFactory feedPointFunction;

        private readonly SolutionConverter offsetFunction;

        private readonly CommandDesigner meterGraphFunction;

        private readonly ReadonlyIntAssignerFunction idFunction;

        private int id;
    }


}
