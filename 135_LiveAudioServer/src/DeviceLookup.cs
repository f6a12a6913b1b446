/*
 * Exposes the Live and LiveAux regularities to rehearse mode through two shared MEF parts.
 * LiveRehearsalPaths listens to the map viewer control of each regularity and re-raises its
 * ValueChanged as DisplayedRegularsChanged. It resolves sub-hosts through the imported
 * SubHostLookup and translates visible display numbers into regular numbers.
 * LiveRehearseModeClient hands that same instance out as its paths specifier and maps an address's
 * sub-host back to a regularity. It also keeps SampleRate in step with ConsoleSampleRateStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.IO;
using PRIRORA.ConsoleIO;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace LiveAudioServer
{
    [Export, PartCreationPolicy(CreationPolicy.Shared), Export(typeof(ISpecifiesRehearsalPaths))]
    internal sealed class LiveRehearsalPaths : ISpecifiesRehearsalPaths
    {
        private readonly SubHostLookup subHostLookup;

        [ImportingConstructor]
        private LiveRehearsalPaths(SubHostLookup lookup)
        {
            subHostLookup = lookup;

            // Runs once in the constructor: one handler is attached per regularity in
            // AllRegularities.
            foreach (var viewer in AllRegularities.Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
                viewer.ValueChanged += OnMapViewerValueChanged;
        }

        /// <summary>
        /// This array decides both which viewers are watched and which sub-hosts the client's
        /// reverse dictionary recognises, so adding a value here extends both.
        /// </summary>
        private static readonly AssignerRegularity[] regularities = { AssignerRegularity.Live, AssignerRegularity.LiveAux };

        public static AssignerRegularity[] AllRegularities => regularities;

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities => AllRegularities;

        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            // The regularity is read from the sending control, so one handler serves every viewer
            // subscribed above.
            var s = (sender as PathNumMapViewerControl).PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(s));
        }

        public PRIRORA.SolraLor.Domains.SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var s = regularity.ToSubHostId();
            return subHostLookup.GetSubHost(s);
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Visible display numbers with no entry in this map are dropped. For example, visible
            // {1,2,3} with map {1→10, 3→12} yields 10 and 12. The map is fetched now, but the
            // filtering runs only when the result is enumerated.
            var dictionary = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            return PathNumMapViewer.TheViewer
                .GetVisibleDisplayNumbers(regularity)
                .Where(dictionary.ContainsKey)
                .Select(d => dictionary[d]);
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            DisplayedRegularsChanged?.Invoke(this, e);
        }
    }

    [Export(typeof(Client))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LiveRehearseModeClient : Client
    {
        private readonly LiveRehearsalPaths rehearsalPaths;

        [ImportingConstructor]
        private LiveRehearseModeClient(LiveRehearsalPaths paths)
        {
            // The handler is attached before the initial rate is read, so a change after that
            // point still reaches the handler. Value requires the status to already hold a rate.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
            SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;

            rehearsalPaths = paths;
        }

        /// <summary>
        /// ToDictionary throws on duplicate keys, so two regularities with the same SubHostID would
        /// fail type initialisation.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> regularitiesBySubHost = LiveRehearsalPaths.AllRegularities.ToDictionary(c => c.ToSubHostId(), c => c);

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier => rehearsalPaths;

        public override AssignerRegularity GetRegularityFromAddress(PRIRORA.SolraLor.Address address)
        {
            // Any sub-host outside the Live and LiveAux mapping gives AssignerRegularity.None.
            var s = (SubHostID)address.SubHost;
            return !regularitiesBySubHost.ContainsKey(s) 
                ? AssignerRegularity.None 
                : regularitiesBySubHost[s];
        }

        public override AssignerControlLocation AssignerControlLocation { get; } = AssignerControlLocation.Server;
        public override AssignerFunctionLocation AssignerFunctionLocation { get; } = AssignerFunctionLocation.Server;

        private void OnSampleRateChanged(object sender, PRIRORA.IODevice.SampleRateEventArgs e)
        {
            // The new rate is read from the sending status object, not from the event arguments.
            SampleRate = ((PRIRORA.IODevice.SampleRateStatus)sender).SampleRate.Value;
        }
    }
}
