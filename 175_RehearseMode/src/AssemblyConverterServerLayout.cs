/*
 * Keeps a running total of record channels over a fixed set of regulars taken from a
 * DeviceListServerLayout, and raises firstName with the new total when it changes. The constructor
 * copies the regulars, builds the path monitor, counts once and only then subscribes to the
 * source's activeManager event. Each change notification recounts every regular from scratch,
 * raises firstName only if the total differs from the old one, and then passes the changed regular
 * to the path monitor. Counting reads the domain manager in EmulatorHelperServerLayout, so that
 * environment must be initialised before an instance is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed partial class AssemblyConverterServerLayout
    {
        readonly DeviceListServerLayout regularsSource;
        /// <summary>
        /// Filled once in the constructor, so later notifications recount these same regulars
        /// rather than a fresh list from the source.
        /// </summary>
        readonly AssignerRegularity[] regulars;
        readonly CommandTypeServerLayout<AssignerRegularity> pathMonitor;

        internal AssemblyConverterServerLayout(DeviceListServerLayout regularsSource)
        {
            this.regularsSource = regularsSource;

            regulars = regularsSource.UncheckMethod.ToArray();

            // The monitor logs through the shared trace source and is told about each regular
            // whose displayed regulars change.
            pathMonitor = new CommandTypeServerLayout<AssignerRegularity>("PathMonitor", EmulatorHelperServerLayout.syncObjectCache, DisableWindow, 1000);

            // Counted before subscribing, so the first notification has a baseline to compare
            // against and no firstName event is raised for the initial total.
            UpdateChannelCount();

            // The source's event holds a reference to this instance for as long as the
            // subscription lasts, since nothing here removes it.
            regularsSource.activeManager += OnDisplayedRegularsChanged;
        }

        IEnumerable<AssignerRegularity> Regulars
        {
            get { return regulars; }
        }

        int channelCount;

        int ChannelCount
        {
            get { return channelCount; }
            set { channelCount = value; }
        }

        void UpdateChannelCount()
        {
            // Folds over the regulars starting from 0; for example, two regulars with 3 and 5
            // record channels give 8, and an empty set gives 0.
            ChannelCount = Regulars.Aggregate(0, AddRecordChannels);
        }

        int CountRecordChannels(AssignerRegularity regular)
        {
            var domains = EmulatorHelperServerLayout.UncheckMethod;
            var subHost = regularsSource.DisconnectAspect(regular);

            // For each channel of the regular, finds the first sub-domain of that channel whose
            // name contains "Record" and adds the number of that domain's own sub-domains.
            // Channels without such a domain add nothing, so channels 1 and 2, where only channel
            // 1 has a Record domain with 4 children, give 4.
            return regularsSource.QuoteReference(regular).Aggregate(0,
                                                                   (total, channel) =>
                                                                       {
                                                                           // The sub-host is cast to Domain to reach its
                                                                           // address, and the channel number is cast to ushort
                                                                           // to form the nested address.
                                                                           var address = ((Domain)subHost).Address.CreateNested((ushort)channel, default(IoStyle));
                                                                           var potentialGaltons = domains.GetSubDomains(address, default(IoStyle), default(Signals));

                                                                           // Contains is an ordinal, case-sensitive match, and
                                                                           // only the first matching sub-domain counts.
                                                                           var domain =
                                                                               potentialGaltons.FirstOrDefault(
                                                                                   d =>
                                                                                   d.Name.Contains("Record"));
                                                                           return domain == null
                                                                                      ? total
                                                                                      : total +
                                                                                        domains.GetSubDomains(domain.Address,
                                                                                                              default(IoStyle),
                                                                                                              default(Signals)).
                                                                                            Count();
                                                                       });
        }

        void OnDisplayedRegularsChanged(object sender, SolutionLoaderServerLayout e)
        {
            var regular = e.LoadPage;
            EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Information, 0,
                               "Displayed regulars of {0} have changed.", regular);

            // The old total is kept so that firstName fires only when the recount actually
            // differs.
            var previousCount = ChannelCount;
            UpdateChannelCount();

            if (previousCount != ChannelCount)
                OnChannelCountChanged();

            // The path monitor is told about the regular even when the total did not change.
            pathMonitor.ExitActivator(regular);
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public event EventHandler<TemplateInfoServerLayout> wrapperDisposed;

        void ExitActivator(TemplateInfoServerLayout args)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = wrapperDisposed;
            if (handler != null)
                handler(this, args);
        }

        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "This is an event.")]
        public event EventHandler<IntValueEventArgs> firstName;

        void OnChannelCountChanged()
        {
            var handler = firstName;
            if (handler != null)
                handler(this, new IntValueEventArgs(ChannelCount));
        }

        /// <summary>
        /// Adapts CountRecordChannels to the accumulator shape that Aggregate expects.
        /// </summary>
        int AddRecordChannels(int total, AssignerRegularity regular)
        {
            return total + CountRecordChannels(regular);
        }
    }
}
