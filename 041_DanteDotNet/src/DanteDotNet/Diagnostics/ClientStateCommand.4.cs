/*
 * Implements the STate diagnostic command, which prints a one-row table describing the current
 * client. A static Tabulator defines the columns once. When the command runs, ShowState wraps the
 * inherited Client in a single-element array, passes it to Tabulate and writes the resulting text
 * to the console. The column lambdas read the client's messaging configuration, subscription sets
 * and subscriber limit at the moment the command is run, not when the table was built.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    /// <summary>
    /// Exported as a Command, so it is among the commands that ConMonCommandLevel collects through
    /// ImportMany.
    /// </summary>
    [Export(typeof (Command))]
    sealed internal class ClientStateCommand: Command {
        /// <summary>
        /// Built once per type and shared by all instances. Name and State are read through a cast
        /// to SolteRen.ConMon.Client, so tabulating an object of any other runtime type throws
        /// InvalidCastException. The num subs column counts the AllSubscriptions array, while
        /// global subs prints that array's contents as a string.
        /// </summary>
        static private readonly Tabulator<Client> ClientTable = new Tabulator<Client>(
                                                                                    new ColumnDefinition<Client>(
                                                                                        "name",
                                                                                        m => ((SolteRen.ConMon.Client) m).Name),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "state",
                                                                                        m => ((SolteRen.ConMon.Client) m).State),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "rx ctrl?",
                                                                                        m => m.MessagingConfiguration.ReceivingControlMessages.ToCheckMarkString()),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "rx mon",
                                                                                        m => m.MessagingConfiguration.InboundMonitoringChannels.AsString()),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "tx mon",
                                                                                        m => m.MessagingConfiguration.OutboundMonitoringChannels.AsString()),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "num subs",
                                                                                        m => m.ConfiguredChannelSubscriptions.AllSubscriptions.Length),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "max subs",
                                                                                        m => m.ChannelsSubscriber.MaxSubscriptions),
                                                                                    new ColumnDefinition<Client>(
                                                                                        "global subs",
                                                                                        m => m.ConfiguredGlobalSubscriptions.AllSubscriptions.AsString())
                                                                                    );

        public override CmdBase Cmd {
            get { return new Cmd("STate", "Show client state.", ShowState); }
        }

        /// <summary>
        /// Tabulate takes a sequence of rows, so the single-element array produces a table with
        /// exactly one row, for the current client.
        /// </summary>
        private void ShowState() {
            Console.WriteLine(ClientTable.Tabulate(new[] { Client }));
        }
    }
}
