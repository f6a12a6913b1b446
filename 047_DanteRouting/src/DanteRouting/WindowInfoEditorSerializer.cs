using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Encapsulates <see cref="MonitoredSubscription"/> data
    /// that might be useful to summarize in a <see cref="Tabulator"/>.
    /// </summary>
    internal class WindowInfoEditorSerializer
    {
        private readonly Component component;
        private readonly IDanteAudioDest audioDest;

        /// <summary>
        /// Creates a new <see cref="MonitoredSubscriptionAdapter"/>.
        /// </summary>
        /// <param name="component">
        /// The component for this subscription.
        /// A Tempest system has only one component with a particular
        /// name, so this identifies a system.
        /// </param>
        /// <param name="audioDest">
        /// The alliance client to whom this subscription has been made.
        /// </param>
        public WindowInfoEditorSerializer(Component component, IDanteAudioDest audioDest)
        {
            // Both values are stored as given; the table columns below dereference them without
            // checking for null.
            this.component = component;
            this.audioDest = audioDest;
        }

        /// <summary>
        /// Creates a new <see cref="Tabulator"/> used to represent collections
        /// of <see cref="WindowInfoEditorSerializer"/>.
        /// </summary>
        /// <param name="domainsManager">
        /// The client's complete domains map,
        /// used to figure out the components with which
        /// each subscription is made.
        /// </param>
        public static Tabulator<WindowInfoEditorSerializer> PublishSelection(DomainsManager domainsManager)
        {
            // Column order here is the order shown in the console table.
            return new Tabulator<WindowInfoEditorSerializer>(
                    new ColumnDefinition<WindowInfoEditorSerializer>(
                            "domain name",
                            delegate(WindowInfoEditorSerializer subscription) {
                                // Assumes every component is a Domain; any other component makes
                                // this cast throw when the row is rendered.
                                return domainsManager.Lookup(((Domain)subscription.UncheckStream).Address);
                            }),
                    new ColumnDefinition<WindowInfoEditorSerializer>(
                            "address",
                            delegate(WindowInfoEditorSerializer subscription) {
                                return ((Domain)subscription.UncheckStream).Address;
                            }),
                    ColumnDefinition<WindowInfoEditorSerializer>.Build<RxChannel>(
                            "device",
                            delegate(WindowInfoEditorSerializer subscription) {
                                // The first delegate picks the channel, the second reads the shown
                                // value from it; the null third argument is passed through as
                                // given.
                                return subscription.LoadMenu.RxChannel;
                            },
                            delegate(RxChannel rxChannel) {
                                return rxChannel.HostDevice;
                            },
                            null),
                    ColumnDefinition<WindowInfoEditorSerializer>.Build<RxChannel>(
                            "rx idx",
                            delegate(WindowInfoEditorSerializer subscription) {
                                return subscription.LoadMenu.RxChannel;
                            },
                            delegate(RxChannel rxChannel) {
                                // The index and name columns read from the channel base type
                                // through this cast.
                                return ((SolteRen.Routing.Channel)rxChannel).Index;
                            },
                            null),
                    ColumnDefinition<WindowInfoEditorSerializer>.Build<RxChannel>(
                            "chan name",
                            delegate(WindowInfoEditorSerializer subscription) {
                                return subscription.LoadMenu.RxChannel;
                            },
                            delegate(RxChannel rxChannel) {
                                return ((SolteRen.Routing.Channel)rxChannel).Name;
                            },
                            null),
                    ColumnDefinition<WindowInfoEditorSerializer>.Build<RxChannel>(
                            "sub",
                            delegate(WindowInfoEditorSerializer subscription) {
                                return subscription.LoadMenu.RxChannel;
                            },
                            delegate(RxChannel rxChannel) {
                                // Subscription name is read from the receive-channel type, which
                                // holds it rather than the base channel.
                                return ((SolteRen.Routing.RxChannel)rxChannel).SubscriptionName;
                            },
                            null));
        }

        /// <summary>
        /// The component to this subscription (DBMC, TCD, TCE1, etc)
        /// </summary>
        public Component UncheckStream {
            get { return component; }
        }

        /// <summary>
        /// The client to whom this subscription has been made
        /// </summary>
        public IDanteAudioDest LoadMenu {
            get { return audioDest; }
        }
    }
}
