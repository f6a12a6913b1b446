/*
 * Decodes vendor-specific ConMon messages from native head and body pointers and hands the results
 * to overridable hooks. ProcessMessage reads the message type from the body. It then either builds
 * the payload inline or calls a private decoder. Each path reads the source device from the head,
 * turns body fields into managed objects and calls the matching Process hook synchronously. Every
 * hook has an empty default, so a subclass overrides only the updates it needs. Types not listed
 * in the switch are ignored.
 */
using SolteRen.Routing;

namespace SolteRen.ConMon
{
    /// <summary>
    /// None of the hooks is abstract, so a hook that is not overridden drops its update silently.
    /// </summary>
    public abstract class FenrovoVendorMessagesHandler
    {
        protected virtual void ProcessTopologyChange(DeviceId deviceId)
        {
        }

        /// <summary>
        /// Receives one entry per interface reported in the body; the array is empty when the
        /// device reports zero interfaces.
        /// </summary>
        protected virtual void ProcessDeviceInterfacesUpdate(DeviceId deviceId, NetworkInterfaceStatus[] networkInterfaces)
        {
        }

        /// <summary>
        /// Called only when the message carries at least one config; current and onReboot are the
        /// config ids read from the body's current and reboot fields.
        /// </summary>
        protected virtual void ProcessDeviceSwitchVlanStatusUpdate(DeviceId deviceId, SwitchVlanConfig[] configs,
            SwitchVlanId current, SwitchVlanId onReboot)
        {
        }

        protected virtual void ProcessClockingStatus(DeviceId deviceId, ClockingStatus clockingStatus)
        {
        }

        protected virtual void ProcessMasterStatus(DeviceId deviceId, MasterStatus masterStatus)
        {
        }

		protected virtual void ProcessUnicastClockingStatus(DeviceId deviceId, UnicastClockingStatus unicastClockingStatus)
        {}

        protected virtual void ProcessInterfaceStatsStatus(DeviceId deviceId, IfStatsStatus ifStatsStatus)
        {
        }

        /// <summary>
        /// indices holds id bytes for types 257 to 261 and is null for type 262 (Properties), so
        /// overrides must handle null.
        /// </summary>
        protected virtual void ProcessRoutingDeviceComponentChange(DeviceId deviceId, DeviceComponentId routingDeviceComponentId, byte[] indices)
        {
        }

        protected virtual void ProcessDeviceRoutingReadyUpdate(DeviceId deviceId, RoutingReadyStatus routingReadyStatus)
        {
        }

        protected virtual void ProcessDeviceVersionsUpdate(DeviceId deviceId, DeviceVersionsStatus deviceVersionsStatus)
        {
        }

        protected virtual void ProcessDeviceManufacturerVersionsUpdate(DeviceId deviceId,
            DeviceManufacturerVersionsStatus deviceManufacturerVersionsStatus)
        {
        }

        protected virtual void ProcessDeviceSampleRateUpdate(DeviceId deviceId, DeviceSampleRateStatus deviceSampleRateStatus)
        {
        }

		protected virtual void ProcessAudioInterfaceStatus(DeviceId deviceId, AudioInterfaceStatus audioInterfaceStatus)
		{}

        protected virtual void ProcessRxFlowErrorChange(DeviceId deviceId)
        {
        }

        protected virtual void ProcessRxChannelRxError(DeviceId deviceId, RxChannelRxErrorMessage rxChannelRxErrorMessage)
        {
        }

        /// <summary>
        /// The hook chosen depends only on the message type read from the body.
        /// </summary>
        internal unsafe void ProcessMessage(ChannelType channelType, ChannelDirection direction, conmon_message_head* head,
            conmon_message_body_t* body)
        {
            ushort messageType = Module1.conmon_fenrovo_message_get_type(body);
            switch (messageType)
            {
                // Types that carry nothing beyond the header, or whose payload object is built
                // straight from the body, are handled inline rather than through a private
                // decoder.
                case 16:
                    {
                        var messageHead = new MessageHead(head);
                        ProcessTopologyChange(messageHead.SourceDeviceId);
                        break;
                    }
                case 17:
                    ProcessInterfaceStatusMessage(head, body);
                    break;
                case 20:
                    ProcessSwitchVlanStatusMessage(head, body);
                    break;
                case 32:
                    ProcessClockingStatusMessage(head, body);
                    break;
                case 34:
                    ProcessMasterStatusMessage(head, body);
                    break;
                case 36:
                    ProcessUnicastClockingStatusMessage(head, body);
                    break;
                case 64:
                    ProcessIfStatsStatusMessage(head, body);
                    break;
                case 96:
                    {
                        var messageHead = new MessageHead(head);
                        ProcessDeviceVersionsUpdate(messageHead.SourceDeviceId, new DeviceVersionsStatus(body));
                        break;
                    }
                case 128:
                    {
                        var messageHead = new MessageHead(head);
                        ProcessDeviceSampleRateUpdate(messageHead.SourceDeviceId, new DeviceSampleRateStatus(body));
                        break;
                    }
                case 134:
                    ProcessAudioInterfaceStatusMessage(head, body);
                    break;
                case 192:
                    {
                        var messageHead = new MessageHead(head);
                        ProcessDeviceManufacturerVersionsUpdate(messageHead.SourceDeviceId, new DeviceManufacturerVersionsStatus(body));
                        break;
                    }
                case 256:
                    ProcessRoutingReadyStatusMessage(head, body);
                    break;
                // Six consecutive types share one decoder, which maps the type minus 257 to a
                // component: 257 TxChannels, 258 RxChannels, 259 TxLabels, 260 TxFlows, 261
                // RxFlows, 262 Properties.
                case 257:
                case 258:
                case 259:
                case 260:
                case 261:
                case 262:
                    ProcessRoutingDeviceComponentChangeStatusMessage(messageType, head, body);
                    break;
                case 264:
                    {
                        var messageHead = new MessageHead(head);
                        ProcessRxFlowErrorChange(messageHead.SourceDeviceId);
                        break;
                    }
                // Type 268 is decoded as if it were 259, so it raises a TxLabels change with id
                // bytes read from this body.
                case 268:
                    ProcessRoutingDeviceComponentChangeStatusMessage(259, head, body);
                    break;
                case 272:
                    ProcessRxChannelRxErrorMessage(head, body);
                    break;
                // Type 4108 raises two callbacks in order from the same body: first a TxChannels
                // change (as 257), then a TxLabels change (as 259), each reading the id bytes
                // again.
                case 4108:
                    ProcessRoutingDeviceComponentChangeStatusMessage(257, head, body);
                    ProcessRoutingDeviceComponentChangeStatusMessage(259, head, body);
                    break;
            }
        }

        /// <summary>
        /// Does the same work as the inline branch for type 16: only the source device is reported,
        /// and the body is not read.
        /// </summary>
        private unsafe void ProcessTopologyChangeMessage(conmon_message_head* messageHead, conmon_message_body_t* messageBody)
        {
            var messageHead_ = new MessageHead(messageHead);
            ProcessTopologyChange(messageHead_.SourceDeviceId);
        }

        private unsafe void ProcessInterfaceStatusMessage(conmon_message_head* messageHead, conmon_message_body_t* messageBody)
        {
            int j, n;
            MessageHead messageHead_;
            ushort n_1, bodyMaxSize;
            NetworkInterfaceStatus[] networkInterfaces;
            messageHead_ = new MessageHead(messageHead);
            DeviceId sourceDeviceId = messageHead_.SourceDeviceId;
            bodyMaxSize = Module1.conmon_message_head_get_body_size(messageHead);
            n_1 = Module1.conmon_fenrovo_interface_status_num_interfaces(messageBody);
            networkInterfaces = new NetworkInterfaceStatus[(int)n_1];
            n = n_1;
            // Each entry is built from its index, the body and the body size taken from the head;
            // for 3 interfaces the loop builds entries 0, 1 and 2.
            for (j = 0; j < n; ++j)
            {
                networkInterfaces[j] = new NetworkInterfaceStatus(j, messageBody, bodyMaxSize);
            }

            ProcessDeviceInterfacesUpdate(sourceDeviceId, networkInterfaces);
        }

        unsafe void ProcessSwitchVlanStatusMessage(conmon_message_head* messageHead, conmon_message_body_t* messageBody)
        {
            int j, n;
            var messageHead_ = new MessageHead(messageHead);
            DeviceId sourceDeviceId = messageHead_.SourceDeviceId;
            ushort bodyMaxSize = Module1.conmon_message_head_get_body_size(messageHead);
            ushort numConfigs = Module1.conmon_fenrovo_switch_vlan_status_num_configs(messageBody);
            // With zero configs no hook is called at all, unlike the interface status decoder,
            // which still reports an empty array.
            if (numConfigs != 0)
            {
                ushort maxVlans;
                SwitchVlanConfig[] configs;
                SwitchVlanId id =
                    (SwitchVlanId)Module1.conmon_fenrovo_switch_vlan_status_get_current_config_id(messageBody);
                SwitchVlanId id_ =
                    (SwitchVlanId)Module1.conmon_fenrovo_switch_vlan_status_get_reboot_config_id(messageBody);
                maxVlans = Module1.conmon_fenrovo_switch_vlan_status_max_vlans(messageBody);
                configs = new SwitchVlanConfig[numConfigs];
                n = numConfigs;
                for (j = 0; j < n; ++j)
                {
                    // Every config reads exactly maxVlans port masks, a count read once from the
                    // body and shared by all configs.
                    configs[j] = new SwitchVlanConfig(j, messageBody, maxVlans);
                }

                ProcessDeviceSwitchVlanStatusUpdate(sourceDeviceId, configs, id, id_);
            }
        }

        private unsafe void ProcessClockingStatusMessage(conmon_message_head* messageHead, conmon_message_body_t* messageBody)
        {
            var messageHead_ = new MessageHead(messageHead);
            // The status object receives the head's body size along with the body pointer; the
            // master, unicast clocking, interface stats and audio interface decoders pass the same
            // pair.
            ProcessClockingStatus(messageHead_.SourceDeviceId,
                new ClockingStatus(Module1.conmon_message_head_get_body_size(messageHead), messageBody));
        }

        private unsafe void ProcessMasterStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessMasterStatus(messageHead_.SourceDeviceId, new MasterStatus(Module1.conmon_message_head_get_body_size(head), body));
        }

        private unsafe void ProcessUnicastClockingStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessUnicastClockingStatus(messageHead_.SourceDeviceId, new UnicastClockingStatus(Module1.conmon_message_head_get_body_size(head), body));
        }

        unsafe void ProcessIfStatsStatusMessage(conmon_message_head* messageHead, conmon_message_body_t* messageBody)
        {
            var messageHead_ = new MessageHead(messageHead);
            ProcessInterfaceStatsStatus(messageHead_.SourceDeviceId,
                new IfStatsStatus(Module1.conmon_message_head_get_body_size(messageHead), messageBody));
        }

        unsafe void ProcessRoutingDeviceComponentChangeStatusMessage(ushort messageType, conmon_message_head* head,
            conmon_message_body_t* body)
        {
            DeviceComponentId routingDeviceComponentId;
            byte[] indices;

            var messageHead = new MessageHead(head);
            DeviceId sourceDeviceId = messageHead.SourceDeviceId;
            // Subtracting 257 turns the accepted range into 0 to 5; for example, type 260 gives 3
            // and selects TxFlows, while type 256 gives -1 and returns without calling the hook.
            switch (messageType - 257)
            {
                case 0:
                    routingDeviceComponentId = DeviceComponentId.TxChannels;
                    break;
                case 1:
                    routingDeviceComponentId = DeviceComponentId.RxChannels;
                    break;
                case 2:
                    routingDeviceComponentId = DeviceComponentId.TxLabels;
                    break;
                case 3:
                    routingDeviceComponentId = DeviceComponentId.TxFlows;
                    break;
                case 4:
                    routingDeviceComponentId = DeviceComponentId.RxFlows;
                    break;
                case 5:
                    routingDeviceComponentId = DeviceComponentId.Properties;
                    break;
                default:
                    return;
            }

            // Only 257 to 261 read id bytes, so 262 gets null; types 268 and 4108 arrive here as
            // 257 or 259 and therefore read id bytes.
            switch (messageType)
            {
                case 257:
                case 258:
                case 259:
                case 260:
                case 261:
                    indices = Module1.GetIdBytes(body);
                    break;
                default:
                    indices = null;
                    break;
            }

            ProcessRoutingDeviceComponentChange(sourceDeviceId, routingDeviceComponentId, indices);
        }

        unsafe void ProcessRoutingReadyStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            MessageHead messageHead;
            byte link;
            ushort numRx, numTx;
            int ready;
            messageHead = new MessageHead(head);
            DeviceId sourceDeviceId = messageHead.SourceDeviceId;
            // Readiness is true only when the native call returns exactly 1; any other value, such
            // as 2, gives false.
            ready = (Module1.conmon_fenrovo_routing_ready_status_is_ready(body) == 1u) ? 1 : 0;
            numTx = Module1.conmon_fenrovo_routing_ready_status_num_txchannels(body);
            numRx = Module1.conmon_fenrovo_routing_ready_status_num_rxchannels(body);
            link = Module1.conmon_fenrovo_routing_ready_status_link(body);
            // The tx count, rx count and link byte are passed as read, after the ready flag and in
            // that order.
            ProcessDeviceRoutingReadyUpdate(sourceDeviceId,
                new RoutingReadyStatus(ready != 0, numTx, numRx, link));
        }

        /// <summary>
        /// Builds the same payload as the inline branch for type 192.
        /// </summary>
        unsafe void ProcessManufacturerVersionsStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessDeviceManufacturerVersionsUpdate(messageHead_.SourceDeviceId,
                new DeviceManufacturerVersionsStatus(body));
        }

        /// <summary>
        /// Builds the same payload as the inline branch for type 96.
        /// </summary>
        unsafe void ProcessVersionsStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessDeviceVersionsUpdate(messageHead_.SourceDeviceId, new DeviceVersionsStatus(body));
        }

        /// <summary>
        /// Builds the same payload as the inline branch for type 128.
        /// </summary>
        unsafe void ProcessSampleRateStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessDeviceSampleRateUpdate(messageHead_.SourceDeviceId, new DeviceSampleRateStatus(body));
        }

        unsafe void ProcessAudioInterfaceStatusMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessAudioInterfaceStatus(messageHead_.SourceDeviceId,
                new AudioInterfaceStatus(Module1.conmon_message_head_get_body_size(head), body));
        }

        /// <summary>
        /// Does the same work as the inline branch for type 264: only the source device is
        /// reported.
        /// </summary>
        unsafe void ProcessRxFlowErrorChangeMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            ProcessRxFlowErrorChange(messageHead_.SourceDeviceId);
        }

        unsafe void ProcessRxChannelRxErrorMessage(conmon_message_head* head, conmon_message_body_t* body)
        {
            var messageHead_ = new MessageHead(head);
            // The id bytes read from the body are the whole payload of the rx channel error object
            // passed to the hook.
            ProcessRxChannelRxError(messageHead_.SourceDeviceId, new RxChannelRxErrorMessage(Module1.GetIdBytes(body)));
        }
    }
}
