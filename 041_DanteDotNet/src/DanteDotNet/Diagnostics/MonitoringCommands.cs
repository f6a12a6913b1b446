/*
 * Builds the subscriptions branch of the diagnostics command tree and the commands behind it.
 * MonitoringCommands creates one CmdLevel in its constructor and adds the Cmd of five command
 * objects to it. Each command's Cmd property builds a Cmd that binds a name, help text, a handler
 * and argument descriptors. Handlers read their arguments and return early when a required value
 * is missing. They then build a request with a static ReportResponse callback, pass it to Client,
 * and trace whether it was accepted. PrintSubscriptions instead filters Client's configured
 * subscriptions and hands the result to DatabaseEditor.AttachConnection, and SerializerOptions
 * builds a second level the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using SolteRen;
using SolteRen.ConMon;
using Client = SolteRen.Client;
using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {

    /// <summary>
    /// Subscriptions level of the command tree.
    /// </summary>
    sealed class MonitoringCommands : Command {

        /// <summary>
        /// Built once in the constructor and returned by Cmd, so every read of Cmd gives the same
        /// level with the same five commands.
        /// </summary>
        private readonly CmdLevel commLevel;

        /// <summary>
        /// Constructor that creates some 'base' commands and populates them.
        /// </summary>
        internal MonitoringCommands( ) : base( ) {
            commLevel = new CmdLevel( "SUBscriptions", "Commands that configure subscriptions" );

            // Each command object is created only to read its Cmd; the object itself is not kept.
            commLevel.AddCmd( new ConMonSubscribeGlobal( ).Cmd );
            commLevel.AddCmd( new ConMonUnsubscribeGlobal( ).Cmd );
            commLevel.AddCmd( new PrintSubscriptions( ).Cmd );
            commLevel.AddCmd( new ConMonSubscribe( ).Cmd );
            commLevel.AddCmd( new ConMonUnsubscribe( ).Cmd );
        }

        public override CmdBase Cmd => commLevel;

    }

    /// <summary>
    /// Globally subscribes to a monitoring channel.
    /// </summary>
    class ConMonSubscribeGlobal : Command {

        public ConMonSubscribeGlobal() { }

        /// <summary>
        /// Expression-bodied, so each read builds a new Cmd; the mandatory channel type declared
        /// here is what GlobalSubscribe reads back through ExtractChannelType.
        /// </summary>
        public override CmdBase Cmd => new Cmd( "GSUBscribe", "Globally subscribe to monitoring messages", GlobalSubscribe, MandatoryChannelTypeArg );

        private void GlobalSubscribe( UserArgumentValues args ) {
            
            // When no channel type can be extracted, nothing is sent and nothing is traced here.
            if ( !ExtractChannelType(args, out ChannelType channel ) )
                return;

            // ReportResponse is attached as the callback so the outcome, with its ErrorString, is
            // traced apart from the accepted or rejected result below.
            var request = new GlobalSubscriptionRequest( channel ){ Callback = ReportResponse };

            // True means GlobalSubscribe accepted the request; a rejection is traced only as a
            // warning.
            if ( Client.GlobalSubscriber.GlobalSubscribe( request ) )
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to globally-subscribe to " + channel + " accepted." );
            else
                Trace.TraceEvent(TraceEventType.Warning, 0, "Request to globally-subscribe to " + channel + " rejected.");
        }

        /// <summary>
        /// Static, so it can be attached as a method group without an instance; it reports only
        /// Channel and ErrorString from the request it is given.
        /// </summary>
        public static void ReportResponse( GlobalSubscriptionRequest request ) {
            
            Trace.TraceEvent( TraceEventType.Information, 0, "Response to request to global-subscribe to " + request.Channel + ": " + request.ErrorString );
        }
    }

    /// <summary>
    /// Globally unsubscribes from a monitoring channel.
    /// </summary>
    class ConMonUnsubscribeGlobal : Command {

        public ConMonUnsubscribeGlobal( ) { }

        public override CmdBase Cmd => 
            new Cmd( "GUNSUBscribe",  "Globally unsubscribe from monitoring messages", GlobalUnsubscribe, MandatoryChannelTypeArg );

        private void GlobalUnsubscribe( UserArgumentValues args ) {
            
            if ( !ExtractChannelType(args, out ChannelType channel ) )
                return;

            // Uses the same GlobalSubscriptionRequest type as subscribing; only the
            // GlobalUnsubscribe call below and this class's ReportResponse wording differ.
            var request = new GlobalSubscriptionRequest( channel ){ Callback = ReportResponse };

            // A rejected unsubscribe is traced at Error level, whereas a rejected global subscribe
            // is only a Warning.
            if ( Client.GlobalSubscriber.GlobalUnsubscribe( request ) )
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to globally-unsubscribe from "  + channel + " accepted");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, "Request to globally-unsubscribe from " + channel + " rejected.");
        }

        public static void ReportResponse( GlobalSubscriptionRequest request) {
            
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to global-unsubscribe from " + request.Channel + ": " + request.ErrorString);
        }
    }

    /// <summary>
    /// Prints ConMon channel subscriptions, optionally filtered by channel, receive status and device name.
    /// </summary>
    sealed class PrintSubscriptions : Command {

        /// <summary>
        /// Name under which the optional device filter is declared in BuildArgumentList and read
        /// back in PrintSubscriptionList; both must use this same constant.
        /// </summary>
        const string DeviceArg = "device";

        /// <summary>
        /// Maps single-letter switches to channel types; a duplicate key would make the Dictionary
        /// initializer throw when the type is initialized. None of these letters appear in
        /// statusSwitches, and both sets become switches of the same Print command.
        /// </summary>
        static readonly EnumSwitchArgumentsHelper<ChannelType> channelSwitches =
            new EnumSwitchArgumentsHelper<ChannelType>(new Dictionary<char, ChannelType>
            {
                { 'k', ChannelType.Monitoring_KeepAlive },
                { 'm', ChannelType.Latency },
                { 's', ChannelType.Conmon_state },
                { 'c', ChannelType.XCP_lev_0 },
                { 'l', ChannelType.Clock_state },
                { 'b', ChannelType.Batt_Status },
                { 'v', ChannelType.Cpu_vddcorestate },
                { 'e', ChannelType.XCP_lev_1 },
                { 'a', ChannelType.Unicast_Ack }
            });

        /// <summary>
        /// Maps single-letter switches to receive statuses, matched against
        /// ClientSubscription.RxStatus in PrintSubscriptionList.
        /// </summary>
        static readonly EnumSwitchArgumentsHelper<RxStatus> statusSwitches =
            new EnumSwitchArgumentsHelper<RxStatus>(new Dictionary<char, RxStatus>
            {
                { 'o', RxStatus.AwaitingData },
                { 'i', RxStatus.Timeout },
                { 't', RxStatus.Subscribing_XCP_lev_0 },
                { 'n', RxStatus.Grace },
                { 'z', RxStatus.NotSubscribed },
                { 'p', RxStatus.PrimaryOK },
                { 'r', RxStatus.RedundantOK },
                { 'x', RxStatus.SubscriptionDenied },
                { 'u', RxStatus.Subscribing_Primary},
                { 'd', RxStatus.Subscribing}
            } );

        /// <summary>
        /// Yields the device argument first, then one switch per channel entry and one per status
        /// entry, each with help text formatted from its enum value.
        /// </summary>
        static IEnumerable<Argument> BuildArgumentList( ) {
            yield return new OptionalArgument( DeviceArg, @"Whole or partial device name to filter by." );

            foreach ( SwitchArgument entry in channelSwitches.BuildArguments( (channel ) => $"Filter by the {channel} channel.") )
                yield return entry;

            foreach ( SwitchArgument entry in statusSwitches.BuildArguments( (status ) => $"Filter by the {status} receive status.") )
                yield return entry;
        }

        internal PrintSubscriptions( ) { }

        /// <summary>
        /// BuildArgumentList is enumerated anew and copied to an array each time Cmd is read.
        /// </summary>
        public override CmdBase Cmd => new Cmd("Print", "Print ConMon channel subscriptions; omit switches to print all subscribed channels." ,
                     PrintSubscriptionList, BuildArgumentList( ).ToArray( ) );

        private void PrintSubscriptionList( UserArgumentValues args ) {

            // The filters below only wrap this sequence; nothing is evaluated until ToArray at the
            // end, so each filter applies to the subscriptions as they stand then.
            IEnumerable<ClientSubscription> subsList = 
                                Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable<ClientSubscription>( );

            ChannelType[] channels = channelSwitches.GetPresentEnumEntries( args );

            // Within one group the chosen values are alternatives: switches k and m keep a
            // subscription whose channel is either Monitoring_KeepAlive or Latency. With no
            // channel switch the list is not filtered by channel.
            if ( channels.Length > 0 ) {
                Console.WriteLine("Filtering by ConMon channel {0}.", channels.AsString( ) );
                subsList = subsList.Where( sub => channels.Contains( sub.Channel ) );
            }

            RxStatus[] statuses = statusSwitches.GetPresentEnumEntries( args );

            // Status filtering stacks on the channel filter, so when both groups are given a
            // subscription must match one value from each.
            if ( statuses.Length > 0 ) {
                Console.WriteLine("Filtering by rx status {0}.", statuses.AsString( ) );
                subsList = subsList.Where( sub => statuses.Contains( sub.RxStatus ) );
            }  

            // The device filter is a case-insensitive substring match using current-culture
            // lower-casing: a name of "amp" keeps a device named "Stage-AMP-2".
            if ( args.GetValueForArgument(DeviceArg, out string deviceName ) ) {
                Console.WriteLine("Filtering by device name {0}.", deviceName );
                string lowerName = deviceName.ToLower();
                subsList = subsList.Where( sub => sub.DeviceName.ToLower().Contains( lowerName ) );
            }  

            // ToArray runs every filter at once; the resulting array, possibly empty, is what
            // DatabaseEditor.AttachConnection receives.
            DatabaseEditor.AttachConnection( subsList.ToArray() );  
        }
    }

    /// <summary>
    /// Subscribes to the named monitoring data channel on the named device.
    /// </summary>
    class ConMonSubscribe : Command {

        public ConMonSubscribe( ) { }

        /// <summary>
        /// Device name comes before channel type in the argument list.
        /// </summary>
        public override CmdBase Cmd => new Cmd( "SUBscribe", "Subscribe to a channel on a device", SubscribeToChannel, CommonDiagnostics.MandatoryDeviceNameArg, MandatoryChannelTypeArg );

        private void SubscribeToChannel( UserArgumentValues args ) {

            // A null name means the mandatory device argument could not be read, and the handler
            // stops before reading the channel.
            string deviceName = ExtractMandatoryDeviceName( args );
            if ( deviceName == null )
                return;

            if ( !ExtractChannelType(args, out ChannelType channel ) )
                return;

            // Unlike the global requests, this request carries the device name, which
            // ReportResponse echoes alongside the channel.
            var request = new SubscriptionRequest( channel, deviceName ){ Callback = ReportResponse };

            if ( Client.ChannelsSubscriber.Subscribe( request) )
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " accepted.");
            else
                Trace.TraceEvent(TraceEventType.Warning, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " rejected.");
        }

        /// <summary>
        /// Static so it can be attached as the callback without an instance; it traces channel,
        /// device and ErrorString from the request it receives.
        /// </summary>
        public static void ReportResponse( SubscriptionRequest request ) {
            Trace.TraceEvent( TraceEventType.Information, 0, "Response to request to subscribe to " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString );
        }
    }

    /// <summary>
    /// Unsubscribes from the named monitoring data channel on the named device, or from all its subscribed channels.
    /// </summary>
    class ConMonUnsubscribe : Command {

        public ConMonUnsubscribe( ) { }

        /// <summary>
        /// The channel type is optional here; without it UnsubscribeFromDevice takes the
        /// all-channels path.
        /// </summary>
        public override CmdBase Cmd => new Cmd( "UNSUBscribe", "Unsubscribe from a device", UnsubscribeFromDevice, CommonDiagnostics.MandatoryDeviceNameArg, OptionalChannelTypeArg );

        /// <summary>
        /// With no channel, every configured subscription whose DeviceName equals deviceName
        /// exactly, case included, gets its own unsubscribe request; if none match, nothing is sent
        /// or traced. This exact match differs from the partial, case-insensitive device filter in
        /// PrintSubscriptions.
        /// </summary>
        private void UnsubscribeFromDevice( UserArgumentValues args ) {

            string deviceName = ExtractMandatoryDeviceName(args);
            if ( deviceName == null )
                return;

            // When a channel is given, only that one request is sent and the loop below is
            // skipped.
            if ( ExtractChannelType(args, out ChannelType channel ) ){
                Unsubscribe( channel, deviceName );
                return;
            }

            // Loop over all subscriptions to same server.
            foreach ( ClientSubscription sub in from chip in Client.ConfiguredChannelSubscriptions.AllSubscriptions
                                                where chip.DeviceName == deviceName
                                                select chip )
                Unsubscribe( sub.Channel, deviceName );
        }

        /// <summary>
        /// Shared by both paths above, so single-channel and all-channels unsubscribes send the
        /// same request type and each channel gets its own accepted or rejected trace.
        /// </summary>
        private void Unsubscribe( ChannelType channel, string deviceName ) {
            
            var request = new SubscriptionRequest( channel, deviceName ){ Callback = ReportResponse };

            if ( Client.ChannelsSubscriber.Unsubscribe( request	 ))
                Trace.TraceEvent(TraceEventType.Information, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " accepted.");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName + " rejected.");
        }

        public static void ReportResponse( SubscriptionRequest request) {
            
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to unsubscribe from " + request.Channel + " of " + request.DeviceName + ": " + request.ErrorString);
        }

    }

    /// <summary>
    /// Sends a control message to the named device, optionally with payload data.
    /// </summary>
    class ConMonSendControlMessage : Command {

        public ConMonSendControlMessage( ) {}

        /// <summary>
        /// The device name is mandatory and the data optional; SendControl reads them in that
        /// order.
        /// </summary>
        public override CmdBase Cmd => new Cmd( "CONTrol", 
                                                "Send a unicast control message using Fabrikam vendor ID, optionally with data.",
                                                SendControl, 
                                                CommonDiagnostics.MandatoryDeviceNameArg, OptionalDataArgument );

        private void SendControl( UserArgumentValues args ) {

            string deviceName = ExtractMandatoryDeviceName(args);
            if ( deviceName == null )
                return;

            // The payload wraps whatever ExtractOptionalData returns, so a message is built even
            // when no data was given.
            var payload = new MessagePayload( ExtractOptionalData(args) );
            var message = new TxMessageRequest( new TxMessage(deviceName, JalveVikId, payload, "Diagnostics.ControlCommand") )
                                                                            { Callback=ReportResponse };
            // No accept or reject value is checked here, unlike the subscription commands;
            // StandardPrintResult reports the request, and the outcome reaches ReportResponse
            // through Callback.
            Client.RequestSendControlMessage(message);
            StandardPrintResult("Request to send control message to " + deviceName);
        }

        public static void ReportResponse( TxMessageRequest request ) {
            // Reads the destination from the message inside the request, as the request itself has
            // no separate device field here.
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send control message to " + request.Message.DestinationDeviceName + ": " + request.ErrorString );
        }
    }

    /// <summary>
    /// Sends a message to the named device requesting an identification message back.
    /// </summary>
    class ConMonSendIdentifyMessage : Command {

        public ConMonSendIdentifyMessage( ) { }

        public override CmdBase Cmd => new Cmd("IDentify", "Send an identification request to a device.", SendIdentify, 
                                                CommonDiagnostics.MandatoryDeviceNameArg );

        private void SendIdentify( UserArgumentValues args ) {

            string deviceName = ExtractMandatoryDeviceName(args);
            if ( deviceName == null )
                return;

            // The message comes from IdentifyQueryMessageFactory for the given device and goes
            // through the same RequestSendControlMessage path as ConMonSendControlMessage.
            var request = new TxMessageRequest( new IdentifyQueryMessageFactory().BuildMessage(deviceName) ) { Callback=ReportResponse };
            Client.RequestSendControlMessage( request );
            StandardPrintResult("Request to send identify message to " + deviceName);
        }

        public static void ReportResponse( TxMessageRequest request ) {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send identify message to " + request.Message.DestinationDeviceName + ": " + request.ErrorString );
        }
    }

    /// <summary>
    /// Base for commands that send a monitoring message on a channel.
    /// </summary>
    abstract class SendMonitoringMessage : Command {

        protected SendMonitoringMessage( ) {}

        /// <summary>
        /// Helper for derived commands: they supply the channel and raw data, and this method
        /// builds and sends the request.
        /// </summary>
        protected void RebuildAssistant( ChannelType channel, byte[] data) {

            // XCP_lev_0 is refused before any request is built, so nothing reaches Client for that
            // channel.
            if (  channel  == ChannelType.XCP_lev_0 ) { 
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0} is invalid for monitoring messages; message not sent.", channel );
                return;
            }

            // This TxMessage is built without a destination device; the only target given is the
            // channel passed to RequestSendMonitoringMessage below.
            var message = new TxMessageRequest(new TxMessage( JalveVikId, 
                                                                new MessagePayload(data), "Diagnostics.MonitoringCommand")) 
                                                                { Callback=ReportResponse };

            Client.RequestSendMonitoringMessage( message, channel );
            StandardPrintResult("Request to send monitoring message on " + channel + " channel");
        }

        /// <summary>
        /// Reports only ErrorString, since the message built in RebuildAssistant carries no device
        /// name to show.
        /// </summary>
        public static void ReportResponse(TxMessageRequest request) {
            Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to send monitoring message: " + request.ErrorString );
        }
    }

    /// <summary>
    /// Monitoring-reception level of the command tree.
    /// </summary>
    class SerializerOptions : Command {

        /// <summary>
        /// Built once in the constructor, as in MonitoringCommands, and returned unchanged by Cmd.
        /// </summary>
        private readonly CmdLevel commLevel;

        /// <summary>
        /// Constructor that creates some 'base' commands and populates them.
        /// </summary>
        internal SerializerOptions( ) : base( ) {
            commLevel =        new CmdLevel( "RXMONitoring", "Commands that configure the reception of monitoring messages." );

            commLevel.AddCmd( new ConMonSubscribeReply().Cmd );
            commLevel.AddCmd( new ConMonSelfSend().Cmd );
        }

        public override CmdBase Cmd => commLevel;

    }
}
