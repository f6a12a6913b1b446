/*
 * Defines a "SUBscriptions" command level and four commands that ask the ConMon client to
 * subscribe or unsubscribe, either globally per channel type or per device and channel. Each
 * handler parses its arguments with the shared Extract helpers and returns early if a required one
 * is absent. It then builds a request with a callback attached and submits it. The submit call's
 * boolean is traced at once as accepted or rejected, and the attached callback traces the
 * request's ErrorString as the response when it is invoked.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using static PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;
using Command = PRIRORA.DanteDotNet.Diagnostics.ConMon.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The level itself is exported as a Command, while its members are exported under the nested
    /// SubscriptionCommand contract, so an import of the Command contract does not receive them.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class SubscriptionsCommandLevel : TemplateSettings<SubscriptionsCommandLevel.SubscriptionCommand>
    {
        public abstract class SubscriptionCommand : Command
        {
            protected SubscriptionCommand() { }
        }

        public SubscriptionsCommandLevel() { }

        public override CmdLevel FindDrive
        {
            get
            {
                // A fresh CmdLevel is returned on every read of FindDrive.
                return new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
            }
        }
    }

    [Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
    internal class GlobalUnsubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "GUNSUBscribe",
                    desc: "Globally unsubscribe from monitoring messages",
                    handler: GlobalUnsubscribe,
                    args: MandatoryChannelTypeArg);
            }
        }

        private void GlobalUnsubscribe(UserArgumentValues args)
        {
            ChannelType channel;
            // A global request needs only the channel type; if it can't be extracted, nothing is
            // submitted or traced here.
            if (!ExtractChannelType(args, out channel))
                return;

            var request = new GlobalSubscriptionRequest(channel)
            {
                Callback = OnGlobalUnsubscribeResponse
            };

            // A rejected global unsubscribe is traced at Error level, whereas a rejected global
            // subscribe below is traced only as a Warning.
            if (Client.GlobalSubscriber.GlobalUnsubscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0, $"Request to globally-unsubscribe from {channel} accepted");
            else
                Trace.TraceEvent(TraceEventType.Error, 0, $"Request to globally-unsubscribe from {channel} rejected.");
        }

        /// <summary>
        /// Public and static so it can be attached as the request callback without an instance. It
        /// logs the channel together with the request's ErrorString.
        /// </summary>
        public static void OnGlobalUnsubscribeResponse(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to global-unsubscribe from {request.Channel}: {request.ErrorString}");
        }
    }

    [Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
    internal class GlobalSubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "GSUBscribe",
                    desc: "Globally subscribe to monitoring messages",
                    handler: GlobalSubscribe,
                    args: MandatoryChannelTypeArg);
            }
        }

        private void GlobalSubscribe(UserArgumentValues args)
        {
            ChannelType channel;
            if (!ExtractChannelType(args, out channel))
                return;

            var request = new GlobalSubscriptionRequest(channel)
            {
                Callback = OnGlobalSubscribeResponse
            };

            if (Client.GlobalSubscriber.GlobalSubscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0, $"Request to globally-subscribe to {channel} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Warning, 0, $"Request to globally-subscribe to {channel} rejected.");
        }

        public static void OnGlobalSubscribeResponse(GlobalSubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Response to request to global-subscribe to {request.Channel}: {request.ErrorString}");
        }
    }

    [Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
    internal class SubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "SUBscribe",
                    desc: "Subscribe to a channel on a device",
                    handler: Subscribe,
                    args: new[] { CommonDiagnostics.MandatoryDeviceNameArg, MandatoryChannelTypeArg });
            }
        }

        private void Subscribe(UserArgumentValues args)
        {
            string deviceName = ExtractMandatoryDeviceName(args);
            // The device name is checked before the channel type, so when both are missing only
            // the name extraction runs.
            if (deviceName == null) return;

            ChannelType channel;
            if (!ExtractChannelType(args, out channel)) return;

            var request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = OnSubscribeResponse
            };
            // Per-device requests go through ChannelsSubscriber, while the global ones above use
            // GlobalSubscriber.
            if (Client.ChannelsSubscriber.Subscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0, $"Request to subscribe to {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Warning, 0, $"Request to subscribe to {channel} channel of {deviceName} rejected.");
        }

        public static void OnSubscribeResponse(SubscriptionRequest request)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                $"Response to request to subscribe to {request.Channel} of {request.DeviceName}: {request.ErrorString}");
        }
    }

    [Export(typeof(SubscriptionsCommandLevel.SubscriptionCommand))]
    internal class UnsubscribeCommand : SubscriptionsCommandLevel.SubscriptionCommand
    {
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    name: "UNSUBscribe",
                    desc: "Unsubscribe from a device",
                    handler: Unsubscribe,
                    args: new[] { CommonDiagnostics.MandatoryDeviceNameArg, OptionalChannelTypeArg });
            }
        }

        private void Unsubscribe(UserArgumentValues args)
        {
            // The filter object holds the device name so its Matches method can be passed to Where
            // as a predicate.
            var filter = new DeviceNameFilter {deviceName = ExtractMandatoryDeviceName(args)};
            if (filter.deviceName == null)
                return;

            ChannelType channel;
            // The channel type is optional here. When it is given, exactly one unsubscribe request
            // is sent for that channel and the method stops.
            if (ExtractChannelType(args, out channel))
            {
                RequestUnsubscribe(channel, filter.deviceName);
                return;
            }

            // With no channel given, one request is sent per configured subscription whose device
            // name equals the argument. For example, subscriptions to two channels of one device
            // produce two requests, and if none match, nothing is sent or traced.
            foreach (ClientSubscription subscription in Client.ConfiguredChannelSubscriptions.AllSubscriptions
                .Where(filter.Matches))
                RequestUnsubscribe(subscription.Channel, filter.deviceName);
        }

        /// <summary>
        /// Shared by both branches of Unsubscribe, so each channel gets one request and one trace
        /// line; a rejection is traced at Error level.
        /// </summary>
        private void RequestUnsubscribe(ChannelType channel, string deviceName)
        {
            var request = new SubscriptionRequest(channel, deviceName)
            {
                Callback = OnUnsubscribeResponse
            };

            if (Client.ChannelsSubscriber.Unsubscribe(request))
                Trace.TraceEvent(TraceEventType.Information, 0,
                    $"Request to unsubscribe from {channel} channel of {deviceName} accepted.");
            else
                Trace.TraceEvent(TraceEventType.Error, 0,
                    $"Request to unsubscribe from {channel} channel of {deviceName} rejected.");
        }

        public static void OnUnsubscribeResponse(SubscriptionRequest request)
        {
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                $"Response to request to unsubscribe from {request.Channel} of {request.DeviceName}: {request.ErrorString}");
        }

        private sealed class DeviceNameFilter
        {
            public string deviceName;

            internal bool Matches(ClientSubscription subscription)
            {
                // Plain string equality, so this match is case-sensitive and must cover the whole
                // name.
                return subscription.DeviceName == deviceName;
            }
        }
    }
}
