/*
 * Pairs one I/O Net domain component with its Dante transmit source and defines how such pairings
 * are laid out as table columns for diagnostic output. LoadEditor returns a tabulator whose six
 * columns read the component's address and the source's underlying transmit channel. Callers
 * create RouTable rows and pass them to that tabulator.
 */
using System.Linq;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// Helper class for displaying Dante ROUTables information.
    /// </summary>
    internal class RouTable
    {
        private readonly Component domain;
        private readonly IDanteAudioSource txChannel;

        /// <summary>
        /// Neither argument is checked, and txChannel may be null if the registry had no source at
        /// the address. The shown caller drops such rows before tabulating.
        /// </summary>
        public RouTable(Component domain, IDanteAudioSource txChannel)
        {
            this.domain = domain;
            this.txChannel = txChannel;
        }

        /// <summary>
        /// Loads an object for displaying network info to the user.
        /// </summary>
        public static Tabulator<RouTable> LoadEditor(DomainsManager domainsManager)
        {
            // The domain name column calls Lookup on each row's address through the captured
            // domainsManager. Each of the four channel columns passes a selector that reaches
            // TxChannel, a projection onto one channel member, and null as the last Build
            // argument. Labels are joined from the channel's label values with commas, so values A
            // and B show as "A,B".
            return
                new Tabulator<RouTable>(
                    new ColumnDefinition<RouTable>[]
                        {
                            new ColumnDefinition<RouTable>("domain name",
                                                           instance => domainsManager.Lookup(
                                                               instance.domain.Address)),
                            new ColumnDefinition<RouTable>("address", instance => instance.domain.Address),
                            ColumnDefinition<RouTable>.Build<TxChannel>("device", instance => instance.txChannel.TxChannel,
                                                                        channel => channel.HostDevice, null),
                            ColumnDefinition<RouTable>.Build<TxChannel>("tx idx", instance => instance.txChannel.TxChannel,
                                                                        channel => channel.Index, null),
                            ColumnDefinition<RouTable>.Build<TxChannel>("chan name", instance => instance.txChannel.TxChannel,
                                                                        channel => channel.Name, null),
                            ColumnDefinition<RouTable>.Build<TxChannel>("labels", instance => instance.txChannel.TxChannel,
                                                                        channel => channel.Labels.Values.AsString(false, false,
                                                                                                                  ","), null)
                        });
        }

        public Component Domain
        {
            get { return domain; }
        }

        public IDanteAudioSource TxChannel
        {
            get { return txChannel; }
        }
    }
}
