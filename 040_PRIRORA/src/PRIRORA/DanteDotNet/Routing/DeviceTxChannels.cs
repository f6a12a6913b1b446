using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceTxChannels : DeviceChannels<TxChannel>
    {
        internal DeviceTxChannels(Func<IntPtr[]> channelHandleFunc)
            : base(channelHandleFunc)
        {
        }

        public override String Description
        {
            get { return "TX channels"; }
        }

        protected override TxChannel GetChannelByHandle(IntPtr channelHandle)
        {
            return TxChannel.GetOrBuild(channelHandle);
        }

        /// <summary>
        /// The channel of this name, else the first with this label; null when there is none.
        /// </summary>
        public TxChannel GetChannelByNameOrLabel(String nameOrLabel)
        {
            return GetChannelByName(nameOrLabel) ?? AllChannels.FirstOrDefault(channel => channel.Labels.ContainsValue(nameOrLabel));
        }

        /// <summary>
        /// Reads every channel's name and labels again; each change raises that channel's
        /// NameChanged or LabelsChanged.
        /// </summary>
        internal void RefreshNames()
        {
            foreach (TxChannel channel in AllChannels)
            {
                channel.RefreshName();
                channel.RefreshLabels();
            }
        }
    }
}
